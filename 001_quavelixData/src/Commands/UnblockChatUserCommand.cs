/*
 * Carries only the id of the chat user to unblock.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class UnblockChatUserCommand : CommandBase
    {
        public long UnblockUserId { get; set; }
    }
}
