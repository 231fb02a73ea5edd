/*
 * Carries a reporter's name and email, the ad URL and a free-text description, all as strings.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class SubmitPotentialFraudCommand : CommandBase
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string AdUrl { get; set; }
        public string Description { get; set; }
    }
}
