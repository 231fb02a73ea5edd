/*
 * A command naming the chat conversation to block by its id.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class BlockChatConversationCommand : CommandBase
    {
        public long ConversationId { get; set; }
    }
}
