/*
 * Carries only the email address for the forgotten-password request.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class ForgetPasswordAccountCommand : CommandBase
    {
        public string Email { get; set; }
    }
}
