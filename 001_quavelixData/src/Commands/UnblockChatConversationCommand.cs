/*
 * Carries only the id of the conversation to unblock.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class UnblockChatConversationCommand : CommandBase
    {
        public long ConversationId { get; set; }
    }
}
