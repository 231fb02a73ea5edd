/*
 * Adds ReEmail and RePassword to the fields inherited from SignUpAccountCommand.
 */
namespace quavelix.Data.Commands
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class SignUpAdvertiserCommand : SignUpAccountCommand
    {
        public string ReEmail { get; set; }
        public string RePassword { get; set; }
    }
}
