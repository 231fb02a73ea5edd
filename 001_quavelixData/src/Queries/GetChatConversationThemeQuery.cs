/*
 * Declares a query keyed by conversation id. Its result describes one chat conversation: the ad it
 * concerns, the partner user and several block flags.
 */
using System.Collections.Generic;
using quavelix.Data.Base;
using quavelix.Data.SharedModels;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetChatConversationThemeQuery : QueryBase<GetChatConversationThemeQuery.Response>
    {
        /// <summary>
        /// Result shape: ad fields come as text and name-link pairs, while ConversationId and AdId
        /// are plain longs.
        /// </summary>
        public class Response
        {
            public List<NameWithLink> AdCategories { get; set; }
            public string AdImgTitle { get; set; }
            public string AdImgDate { get; set; }
            public List<NameWithLink> AdLocations { get; set; }
            public string AdPrice { get; set; }
            public NameWithLink AdTitle { get; set; }
            public string StatusText { get; set; }
            public Enums.ChatStatusType StatusValue { get; set; }
            public long ConversationId { get; set; }
            /// <summary>
            /// Kept apart from AdId, which is a non-nullable long and so has no null state of its
            /// own.
            /// </summary>
            public bool IsAdNull { get; set; }

            public bool IsBlockedConversation { get; set; }
            public bool IsBlockedUser { get; set; }
            public bool IsBlockedByPartner { get; set; }
            /// <summary>
            /// All four block flags are stored independently, and nothing here derives IsAnyBlocked
            /// from the other three, so it has to be set along with them.
            /// </summary>
            public bool IsAnyBlocked { get; set; }
            public bool IsStore { get; set; }
            public long? UserId { get; set; }

            public string UserImgTitle { get; set; }
            public string UserImgDate { get; set; }
            public string UserLogin { get; set; }
            public long AdId { get; set; }
            public string UserName { get; set; }
        }

        /// <summary>
        /// Only input: the conversation whose details are requested.
        /// </summary>
        public long ConversationId { get; set; }
    }
}
