/*
 * Carries only the id of the message whose status is set.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class SetChatMessageStatusCommand : CommandBase
    {
        public long MessageId { get; set; }
    }
}
