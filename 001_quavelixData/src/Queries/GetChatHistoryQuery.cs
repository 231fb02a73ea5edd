/*
 * Groups a paged chat history result with the nested query that requests one page of it by
 * conversation and date.
 */
using System;
using System.Collections.Generic;
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetChatHistoryQuery
    {
        [Android.Runtime.PreserveAttribute(AllMembers = true)]
        public class Response
        {
            public bool IsEmpty { get; set; }
            public bool IsLastPage { get; set; }
            /// <summary>
            /// Reuses the block shape of GetChatMessagesQuery, so both queries return the same kind
            /// of blocks.
            /// </summary>
            public List<GetChatMessagesQuery.Response> MessageBlocks { get; set; }
        }

        [Android.Runtime.PreserveAttribute(AllMembers = true)]
        public class ForAppSinceDate : QueryBase<GetChatHistoryQuery.Response>
        {
            public long ConversationId { get; set; }
            /// <summary>
            /// Both page bounds are nullable, so a caller can leave the start date and the size
            /// unset.
            /// </summary>
            public DateTime? BeforeDate { get; set; }
            public int? PageSize { get; set; }
        }



    }
}
