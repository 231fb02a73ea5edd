/*
 * Carries only the id of the chat conversation to hide.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class HideChatConversationCommand : CommandBase
    {
        public long ConversationId { get; set; }
    }
}
