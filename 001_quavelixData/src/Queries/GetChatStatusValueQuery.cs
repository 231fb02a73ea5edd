/*
 * Declares a query that yields a chat status enum value for the given user id.
 */
using quavelix.Data.Base;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetChatStatusValueQuery : QueryBase<Enums.ChatStatusType>
    {
        public long UserId { get; set; }
    }
}
