/*
 * Holds static callbacks and shared state for notifications. ChatHubClient invokes the callbacks
 * through ?., so any left unset are simply skipped. ConversationId marks the conversation on
 * screen, and PushMessage tags a pushed payload with its kind.
 */
using System;
using quavelix.Data.Queries;
using Android.Runtime;

namespace quavelix.Data.Notifications
{
    [Preserve(AllMembers = true)]
    public class NotificationData
    {
        public const string DataKey = "pzmessage";

        public static Action<NotificationTestData, bool> OnTest { get; set; }

        public static Action<GetChatMessagesQuery.Response, long, string, string, string> OnMessage { get; set; }

        public static Action<long?, bool> Blocked { get; set; }

        public static Action ContactListUpdate { get; set; }

        public static Action<GetChatMessagesQuery.Response, long, string, string, string, string, bool> OnGlobalMessage
        {
            get;
            set;
        }

        public static Action<NotificationPriceLoweredData, bool> OnPriceReduction { get; set; }

        public static Action<NotificationSavedSearchData, bool> OnSavedSearched { get; set; }

        public static Action UpdateMessageBadge { get; set; }

        /// <summary>
        /// The open conversation, or null when none is open. ChatHubClient compares incoming
        /// conversation ids with it to route block events and global messages.
        /// </summary>
        public static long? ConversationId { get; set; }

        [Preserve(AllMembers = true)]
        public enum MessageType
        {
            Watch = 0,
            Chat = 1,
            PriceLowered = 2,
            Test = 3
        }

        [Preserve(AllMembers = true)]
        public class PushMessage
        {
            public MessageType Type { get; set; }
        }

        /// <summary>
        /// Derives from PushMessage, so any PushMessage&lt;T&gt; can be handled through its Type
        /// alone.
        /// </summary>
        [Preserve(AllMembers = true)]
        public class PushMessage<T> : PushMessage
        {
            public T Data { get; set; }
        }
    }
}
