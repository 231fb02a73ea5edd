using Plugin.Settings;

namespace quavelix.Data.Base
{
    public static class LocalDb
    {
        /// <summary>
        /// The culture the user picked, kept across restarts; null until a language is chosen.
        /// Requests follow it once it is set.
        /// </summary>
        public static string Language
        {
            get => CrossSettings.Current.GetValueOrDefault<string>(nameof(Language), null);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(Language), value);
        }
    }
}
