/*
 * Carries sign-in credentials and flags, and its Response gives the account kind, a name and a VIP
 * flag.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class SignInAccountCommand : CommandBase<SignInAccountCommand.Response>
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
        public string ReturnUrl { get; set; }

        [Android.Runtime.Preserve(AllMembers = true)]
        public class Response
        {
            public OfType Type { get; set; }
            public string Name { get; set; }
            public bool IsVip { get; set; }

            /// <summary>
            /// Members start at 1, so a Response whose Type was never set holds 0, which matches
            /// none of the three.
            /// </summary>
            public enum OfType
            {
                Advertiser = 1,
                Store = 2,
                Shop = 3
            }
        }
    }
}
