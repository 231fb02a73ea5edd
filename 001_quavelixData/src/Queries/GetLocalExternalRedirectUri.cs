/*
 * Builds the external login callback URL for one provider under the site root.
 */
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetLocalExternalRedirectUri
    {
        private readonly Enums.ExternalLoginProviders _provider;
        public GetLocalExternalRedirectUri(Enums.ExternalLoginProviders provider)
        {
            _provider = provider;
        }
        public string Execute()
        {

            string siteBaseUrl = Helpers.SettingsHelper.SiteUrl;


            // Facebook gets a bare trailing "?". Any other provider adds __provider__ with its
            // enum name, so a provider named X gives ExternalLoginXCallback?__provider__=X.
            if (_provider == Enums.ExternalLoginProviders.Facebook)
            {
                return $"{siteBaseUrl}Registration/Login/ExternalLogin{_provider}Callback?";
            }
            else
            {
                return $"{siteBaseUrl}Registration/Login/ExternalLogin{_provider}Callback?__provider__={_provider}";
            }
        }
    }
}
