namespace quavelix.Data.Helpers.SocialMediaHelper
{
    /// <summary>
    /// Outcome of a social login. Loggedout is zero, so an unset LoginResult never reads as
    /// logged in.
    /// </summary>
    public enum LoginState
    {
        Loggedout = 0,
        Logged = 1,
        /// <summary>
        /// The login was cancelled or returned no profile.
        /// </summary>
        Failed = 2,
        /// <summary>
        /// The provider reported an error; LoginResult.ErrorString holds its message.
        /// </summary>
        Error = 3
    }
}
