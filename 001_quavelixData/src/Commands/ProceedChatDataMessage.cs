/*
 * Fetches the chat message named in a notification's data and returns it, or null when the query
 * fails, returns no data or returns an empty list.
 */
namespace quavelix.Data.Commands
{
    using Notifications;
    using Queries;
    using System.Linq;
    using System.Threading.Tasks;

    public class ProceedChatDataMessage
    {
        public NotificationChatData Data { get; set; }

        public async Task<GetChatMessagesQuery.Response> Execute()
        {
            // Data must be set before Execute is called, and the single message id is sent as a
            // string.
            var query = new GetChatMessagesQuery { MessageIds = Data.MessageId.ToString() };

            var response = await query.Execute().ConfigureAwait(false);

            if (response.Success && response.Data != null)
            {
                return response.Data.FirstOrDefault();
            }

            return null;
        }
    }
}
