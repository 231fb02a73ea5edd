/*
 * Carries the ids and visitor details for a conversation request; WhoSendId and AdId may be null,
 * while WhomSendId always holds a value.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class CreateOrGetConversationCommand : CommandBase<long?>
    {
        public long? WhoSendId { get; set; }
        public long WhomSendId { get; set; }
        public long? AdId { get; set; }
        public string VisitorEmail { get; set; }
        public string VisitorName { get; set; }
    }
}
