using quavelix.Data.Helpers;

namespace quavelix.Data.Bindings
{
    public static class Constants
    {
        /// <summary>
        /// The site's pages, on the same host as the API (SettingsHelper.SiteUrl).
        /// </summary>
        public static string FRONTEND_URL => SettingsHelper.SiteUrl;
    }
}
