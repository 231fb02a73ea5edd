using System.Globalization;
using System.Threading;
using Android.Content;
using quavelix.Data.Res;

namespace quavelix.Droid.Platform
{
    public static class LocaleUtils
    {
        /// <summary>
        /// Makes the app's texts, number and date formats follow the chosen culture. Does nothing
        /// for a null or blank name, and may be called off the UI thread.
        /// </summary>
        public static void UpdateCulture(Context context, string cultureName)
        {
            if (string.IsNullOrWhiteSpace(cultureName))
                return;

            var culture = new CultureInfo(cultureName);
            Strings.Culture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            var locale = new Java.Util.Locale(cultureName);
            Java.Util.Locale.Default = locale;
            var configuration = context.Resources.Configuration;
            configuration.SetLocale(locale);
            context.Resources.UpdateConfiguration(configuration, context.Resources.DisplayMetrics);
        }
    }
}
