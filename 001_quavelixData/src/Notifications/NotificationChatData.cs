/*
 * Holds a chat notification's conversation and message ids, uid, text, sender and title. Preserve
 * keeps the Android linker from removing the members.
 */
using Android.Runtime;

namespace quavelix.Data.Notifications
{
    [Preserve(AllMembers = true)]
    public class NotificationChatData
    {
        public long ConversationId { get; set; }

        public long MessageId { get; set; }

        public string Uid { get; set; }

        public string Message { get; set; }

        public string From { get; set; }

        public string Title { get; set; }
    }
}
