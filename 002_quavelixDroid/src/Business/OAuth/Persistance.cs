namespace Pazar.Business.OAuth
{
    /// <summary>
    /// The Google authenticator shared by the sign-in screen and the activity that catches its
    /// redirect.
    /// </summary>
    public static class Persistance
    {
        public static OAuth2AuthenticatorCustomIgnoreError Authenticator { get; private set; }

        /// <summary>
        /// A fresh authenticator, so handlers attached for an earlier attempt are gone.
        /// </summary>
        public static void ResetAuth()
        {
            Authenticator = new OAuth2AuthenticatorCustomIgnoreError(
                "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com",
                "email profile",
                new System.Uri("https://accounts.google.com/o/oauth2/auth"),
                new System.Uri("com.googleusercontent.apps.your-google-client-id:/oauth2redirect"),
                new System.Uri("https://www.googleapis.com/oauth2/v4/token"));
        }
    }
}
