using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Plugin.Settings;
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Shared
{
    /// <summary>
    /// The app's settings and session, kept across restarts in the settings store.
    /// </summary>
    public static class PazarSettings
    {
        private static string _locale;

        public static bool IsLoggedIn
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(IsLoggedIn), false);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(IsLoggedIn), value);
        }

        public static long AdvertiserId
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(AdvertiserId), 0L);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(AdvertiserId), value);
        }

        public static string UserName
        {
            get => CrossSettings.Current.GetValueOrDefault<string>(nameof(UserName), null);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(UserName), value);
        }

        public static bool IsVip
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(IsVip), false);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(IsVip), value);
        }

        /// <summary>
        /// The server data version the local tables were last filled from.
        /// </summary>
        public static string AppVersion
        {
            get => CrossSettings.Current.GetValueOrDefault<string>(nameof(AppVersion), null);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(AppVersion), value);
        }

        /// <summary>
        /// Drops the local tables when the database connection is next built.
        /// </summary>
        public static bool CleanDbNow
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(CleanDbNow), false);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(CleanDbNow), value);
        }

        public static int LanguagesCount
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(LanguagesCount), 0);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(LanguagesCount), value);
        }

        public static string DeviceToken
        {
            get => CrossSettings.Current.GetValueOrDefault<string>(nameof(DeviceToken), null);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(DeviceToken), value);
        }

        public static string MailDataInfoName
        {
            get => CrossSettings.Current.GetValueOrDefault<string>(nameof(MailDataInfoName), null);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(MailDataInfoName), value);
        }

        public static string MailDataInfoEmail
        {
            get => CrossSettings.Current.GetValueOrDefault<string>(nameof(MailDataInfoEmail), null);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(MailDataInfoEmail), value);
        }

        public static string MailDataInfoPhone
        {
            get => CrossSettings.Current.GetValueOrDefault<string>(nameof(MailDataInfoPhone), null);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(MailDataInfoPhone), value);
        }

        /// <summary>
        /// The server's "IsMobileRegisterAvailable" system setting: a phone number may then stand
        /// in for the e-mail address.
        /// </summary>
        public static bool IsMobileRegisterAvailable =>
            string.Equals(new Repository<SystemSettings>().Find(r => r.Name == "IsMobileRegisterAvailable")?.Value,
                "true", StringComparison.OrdinalIgnoreCase);

        public static bool IsRedirectedToAuthorize { get; set; }

        public static bool CheckUserAd { get; set; }

        public static long UserAdId { get; set; }

        /// <summary>
        /// The locale of server texts until a language is chosen.
        /// </summary>
        public static void SetLocale(string locale)
        {
            _locale = locale;
        }

        /// <summary>
        /// The locale path segment with its trailing slash ("sq/"), or "" when none is set.
        /// </summary>
        public static string GetUrlLocale()
        {
            var locale = LocalDb.Language ?? _locale;
            return string.IsNullOrEmpty(locale) ? string.Empty : locale + "/";
        }

        /// <summary>
        /// The cookies kept for a host ("host:port"); empty, never null, when there are none.
        /// </summary>
        public static CookieCollection GetCookiesCollection(string authority)
        {
            var collection = new CookieCollection();
            var stored = CrossSettings.Current.GetValueOrDefault<string>("Cookies_" + authority, null);
            if (stored == null) return collection;
            foreach (var cookie in JsonConvert.DeserializeObject<List<Cookie>>(stored).Where(c => !c.Expired))
                collection.Add(new Cookie(cookie.Name, cookie.Value, "/"));
            return collection;
        }

        /// <summary>
        /// Keeps the cookies of a response's Set-Cookie headers for the request's host; a cookie
        /// set to expire is removed.
        /// </summary>
        public static void SaveCookies(Uri uri, IEnumerable<string> setCookieHeaders)
        {
            var container = new CookieContainer();
            var root = new Uri(uri.GetLeftPart(UriPartial.Authority) + "/");
            container.Add(root, GetCookiesCollection(uri.Authority));
            foreach (var header in setCookieHeaders)
                container.SetCookies(root, header);
            var cookies = container.GetAllCookies().Where(c => !c.Expired)
                .Select(c => new Cookie(c.Name, c.Value) { Expires = c.Expires }).ToList();
            CrossSettings.Current.AddOrUpdateValue("Cookies_" + uri.Authority, JsonConvert.SerializeObject(cookies));
        }
    }
}
