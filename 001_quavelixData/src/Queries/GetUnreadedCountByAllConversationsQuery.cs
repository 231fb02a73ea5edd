/*
 * A query for unread chat messages across all conversations. Its Response holds a flag and a
 * count.
 */
using quavelix.Data.Base;
using Android.Runtime;

namespace quavelix.Data.Queries
{
    [Preserve(AllMembers = true)]
    public class GetUnreadedCountByAllConversationsQuery : QueryBase<GetUnreadedCountByAllConversationsQuery.Response>
    {
		public class Response
        {
            public bool HasUnreaded { get; set; }

            public int UnreadedCount { get; set; }
        }
    }
}
