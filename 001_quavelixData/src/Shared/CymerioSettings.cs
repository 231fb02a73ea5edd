namespace quavelix.Data.Shared
{
    /// <summary>
    /// The same settings as PazarSettings under the product's other name.
    /// </summary>
    public static class CymerioSettings
    {
        public static string DeviceToken
        {
            get => PazarSettings.DeviceToken;
            set => PazarSettings.DeviceToken = value;
        }

        public static bool IsLoggedIn => PazarSettings.IsLoggedIn;

        public static long AdvertiserId => PazarSettings.AdvertiserId;

        public static bool IsVip
        {
            set => PazarSettings.IsVip = value;
        }
    }
}
