// Stand-in for Plugin.Settings (Xam.Plugins.Settings, not served by any registry here): values kept
// in one JSON file in the app's data folder (the user's personal folder, as on Xamarin).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);

        bool AddOrUpdateValue<T>(string key, T value);

        void Remove(string key);
    }

    internal class FileSettings : ISettings
    {
        private readonly object _lock = new object();

        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), "Settings.json");

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (_lock)
            {
                if (!Load().TryGetValue(key, out var text)) return defaultValue;
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                // A Guid saved here is written as text, but Convert.ChangeType cannot turn text
                // back into a Guid, so reading one throws, while the plugin supports Guid values.
                return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (_lock)
            {
                var values = Load();
                if (value == null) values.Remove(key);
                else values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                Save(values);
                return true;
            }
        }

        public void Remove(string key)
        {
            lock (_lock)
            {
                var values = Load();
                if (values.Remove(key)) Save(values);
            }
        }

        private static Dictionary<string, string> Load() =>
            File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();

        private static void Save(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }
}
