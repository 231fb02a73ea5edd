// Stand-in for the PCLAppConfig library (not served by any registry here): reads the
// <appSettings> of an App.config stream, as quavelix.Data's SettingsHelper asks.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace PCLAppConfig
{
    public static class ConfigurationManager
    {
        public static AppSettingsSection AppSettings { get; private set; } = new AppSettingsSection();

        public static void Initialise(Stream configStream)
        {
            var settings = new AppSettingsSection();
            foreach (var add in XDocument.Load(configStream).Root.Element("appSettings").Elements("add"))
                settings.Values[(string)add.Attribute("key")] = (string)add.Attribute("value");
            AppSettings = settings;
        }
    }

    public class AppSettingsSection
    {
        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        /// <summary>Null when the key is missing.</summary>
        public string this[string key]
        {
            get => Values.TryGetValue(key, out var value) ? value : null;
            set => Values[key] = value;
        }
    }
}
