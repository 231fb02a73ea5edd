using System;
using Xamarin.Auth;

namespace Pazar.Business.OAuth
{
    /// <summary>
    /// A native-UI OAuth 2 authenticator that ignores the error reported when the custom-scheme
    /// redirect comes back: completion is reported through Completed alone.
    /// </summary>
    public class OAuth2AuthenticatorCustomIgnoreError : OAuth2Authenticator
    {
        public OAuth2AuthenticatorCustomIgnoreError(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl)
            : base(clientId, null, scope, authorizeUrl, redirectUrl, accessTokenUrl, null, true)
        {
        }

        public override void OnError(string message)
        {
        }
    }
}
