/*
 * Declares a query for a list of chat conversation summaries, narrowed by a filter value. Each
 * entry carries the partner, the last message, an unread count and the status.
 */
using System;
using System.Collections.Generic;
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Res;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetChatConversationsQuery : QueryBase<List<GetChatConversationsQuery.Response>>
    {
        [Android.Runtime.PreserveAttribute(AllMembers = true)]
        public class Response
        {
            public long ConversationId { get; set; }
            public long? UserId { get; set; }

            public string ConversationImgDate { get; set; }
            public string ConversationImgTitle { get; set; }

            public string ConversationTitle { get; set; }

            public bool IsBlockedConversation { get; set; }
            public bool IsBlockedUser { get; set; }

            public string LabelCssClass { get; set; }
            /// <summary>
            /// Nullable, so a conversation can be represented without any last message date.
            /// </summary>
            public DateTime? LastMessageDate { get; set; }

            public string Status { get; set; }
            /// <summary>
            /// Status appears as raw text, as an enum value and as display text; the three are
            /// separate properties with no link between them here.
            /// </summary>
            public Enums.ChatStatusType StatusValue { get; set; }
            public string StatusText { get; set; }
            public string LastMessage { get; set; }

            public int UnreadedCount { get; set; }
            public string UserName { get; set; }
        }

        /// <summary>
        /// Sole input, selecting which conversations the list holds.
        /// </summary>
        public Enums.ChatConversationFilter Filter { get; set; }
    }
}
