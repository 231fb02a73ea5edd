using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// The sign-up fields shared by advertisers, stores and external (Facebook, Google) accounts.
    /// Server field errors come back under these names, for example "Email".
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class SignUpAccountCommand : CommandBase
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Telephone { get; set; }

        /// <summary>
        /// The ExternalLoginProviders member name, for example "Facebook"; only set for external
        /// sign-ups.
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// The user's id at the external provider.
        /// </summary>
        public string ProviderUserId { get; set; }

        /// <summary>
        /// True when the account comes from an external provider, so no password is needed.
        /// </summary>
        public bool IsExternal { get; set; }
    }
}
