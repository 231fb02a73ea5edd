/*
 * Extends SignUpAccountCommand with only a Gender value.
 */
namespace quavelix.Data.Commands
{
    using Enums;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class ExternalSignUpAccountCommand : SignUpAccountCommand
    {
        public GenderEnum Gender { get; set; }
    }
}
