// Stand-in for the PCLAppConfig library (not served by any registry here): reads the
// <appSettings> of an App.config stream, as quavelix.Data's SettingsHelper asks.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace PCLAppConfig
{
    public static class ConfigurationManager
    {
        public static AppSettingsSection AppSettings { get; } = new AppSettingsSection();

        /// <summary>
        /// Reads the file's values; a value set in code (as tests do) stays over the file's.
        /// </summary>
        public static void Initialise(Stream configStream)
        {
            AppSettings.FileValues.Clear();
            foreach (var add in XDocument.Load(configStream).Root.Element("appSettings").Elements("add"))
                AppSettings.FileValues[(string)add.Attribute("key")] = (string)add.Attribute("value");
        }
    }

    public class AppSettingsSection
    {
        internal Dictionary<string, string> FileValues { get; } = new Dictionary<string, string>();

        private readonly Dictionary<string, string> _setValues = new Dictionary<string, string>();

        /// <summary>Null when the key is missing.</summary>
        public string this[string key]
        {
            get => _setValues.TryGetValue(key, out var value) || FileValues.TryGetValue(key, out value) ? value : null;
            set => _setValues[key] = value;
        }
    }
}
