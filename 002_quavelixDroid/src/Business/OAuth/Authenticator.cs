/*
 * Sets up web-page sign-in through Xamarin.Auth for several external providers and, once a
 * provider approves, registers and signs in the account on the site. Each provider subclass only
 * passes its endpoints and scope to ProviderBase. ProviderBase builds the authenticator, listens
 * for its outcome and runs sign-up and then local authorization in Finish. Callers set OnError and
 * AuthComplete before presenting Auth.
 */
using System;
using System.Threading.Tasks;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using Xamarin.Auth;

namespace Pazar.Business.OAuth
{
    /// <summary>
    /// The sign-in providers that go through a web page. Each signs the account up on the site,
    /// authorizes it locally and then reports the user name through AuthComplete.
    /// </summary>
    public static class Authenticator
    {
        /// <summary>
        /// One instance owns one OAuth2Authenticator; handlers are attached once in the
        /// constructor, so a new instance is needed for each fresh set of handlers on Auth.
        /// </summary>
        public abstract class ProviderBase
        {
            protected ProviderBase(ExternalLoginProviders provider, string authorizeUrl, string accessTokenUrl, string scope)
            {
                Provider = provider;
                // There is no client secret and no user name callback. The final false turns
                // native UI off, so IsNativeUI reports false. The redirect address is produced
                // locally for the provider by GetLocalExternalRedirectUri.
                Auth = new OAuth2Authenticator($"YOUR_{provider.ToString().ToUpperInvariant()}_CLIENT_ID", null, scope,
                    new Uri(authorizeUrl), new Uri(new GetLocalExternalRedirectUri(provider).Execute()),
                    new Uri(accessTokenUrl), null, false);
                // A completion without authentication, such as a cancel, reports OnError with null
                // instead of a ResponseError.
                Auth.Completed += (sender, args) =>
                {
                    if (args.IsAuthenticated)
                        TaskExt.RunSafe(() => Finish(args.Account));
                    else
                        OnError?.Invoke(null);
                };
                // Provider errors are reported as null too, so the handler never sees the
                // provider's own error text.
                Auth.Error += (sender, args) => OnError?.Invoke(null);
            }

            public ExternalLoginProviders Provider { get; }

            public OAuth2Authenticator Auth { get; }

            public bool IsNativeUI => Auth.IsUsingNativeUI;

            /// <summary>
            /// Called with null when the user was not authenticated for no specific reason.
            /// </summary>
            public Action<HttpMessageBase.ResponseError> OnError { get; set; }

            public Action<string> AuthComplete { get; set; }

            /// <summary>
            /// Sign-up must succeed before local authorization is tried, and AuthComplete fires
            /// only when both succeed. A sign-up failure reaches OnError through Execute; the local
            /// step gets the same handler.
            /// </summary>
            private async Task Finish(Account account)
            {
                var name = account.Username;
                // The provider's "user_id" property is used as ProviderUserId when present;
                // otherwise the user name stands in for it.
                var signUp = await new ExternalSignUpAccountCommand
                {
                    Provider = Provider.ToString(),
                    ProviderUserId = account.Properties.TryGetValue("user_id", out var id) ? id : name,
                    Name = name,
                    IsExternal = true
                }.Execute(OnError).ConfigureAwait(false);
                if (!signUp.Success)
                    return;

                // The local command reports success as a bool, and only true leads to
                // AuthComplete.
                if (await new AuthorizeLocallyCommand { Name = name, OnError = OnError }.Execute().ConfigureAwait(false))
                    AuthComplete?.Invoke(name);
            }
        }

        /// <summary>
        /// Each subclass only fixes the provider value, endpoints and scope; all behavior lives in
        /// ProviderBase.
        /// </summary>
        public class Yahoo : ProviderBase
        {
            public Yahoo() : base(ExternalLoginProviders.Yahoo, "https://api.login.yahoo.com/oauth2/request_auth",
                "https://api.login.yahoo.com/oauth2/get_token", "openid")
            {
            }
        }

        public class Microsoft : ProviderBase
        {
            public Microsoft() : base(ExternalLoginProviders.Microsoft,
                "https://login.microsoftonline.com/common/oauth2/v2.0/authorize",
                "https://login.microsoftonline.com/common/oauth2/v2.0/token", "User.Read")
            {
            }
        }

        public class LinkedIn : ProviderBase
        {
            public LinkedIn() : base(ExternalLoginProviders.LinkedIn, "https://www.linkedin.com/oauth/v2/authorization",
                "https://www.linkedin.com/oauth/v2/accessToken", "r_liteprofile")
            {
            }
        }

        public class Twitter : ProviderBase
        {
            public Twitter() : base(ExternalLoginProviders.Twitter, "https://twitter.com/i/oauth2/authorize",
                "https://api.twitter.com/2/oauth2/token", "users.read")
            {
            }
        }
    }
}
