// Stand-in for Android.Content.ISharedPreferences and ISharedPreferencesEditor (Mono.Android): kept in an XML file under
// the device's data folder (shared_prefs/NAME.xml), like Android does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AndroidStandIn;

namespace Android.Content
{
    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor Clear();
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> Open = new Dictionary<string, SharedPreferences>();
        private readonly string _file;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        private SharedPreferences(string file)
        {
            _file = file;
            if (File.Exists(file))
                foreach (var e in XDocument.Load(file).Root.Elements("string"))
                    _values[(string)e.Attribute("name")] = e.Value;
        }

        public static SharedPreferences Get(string name)
        {
            var dir = Path.Combine(Host.DataDir ?? Path.GetTempPath(), "shared_prefs");
            var file = Path.Combine(dir, name + ".xml");
            lock (Open)
            {
                if (!Open.TryGetValue(file, out var prefs)) Open[file] = prefs = new SharedPreferences(file);
                return prefs;
            }
        }

        internal static void ForgetOpenFiles() { lock (Open) Open.Clear(); }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public string GetString(string key, string defValue)
        {
            lock (_values) return _values.TryGetValue(key, out var v) ? v : defValue;
        }

        private void Commit(bool clear, Dictionary<string, string> puts, HashSet<string> removes)
        {
            lock (_values)
            {
                if (clear) _values.Clear();
                foreach (var r in removes) _values.Remove(r);
                foreach (var kv in puts) _values[kv.Key] = kv.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                new XDocument(new XElement("map", _values.Select(kv => new XElement("string", new XAttribute("name", kv.Key), kv.Value)))).Save(_file);
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, string> _puts = new Dictionary<string, string>();
            private readonly HashSet<string> _removes = new HashSet<string>();
            private bool _clear;

            public Editor(SharedPreferences owner) { _owner = owner; }

            public ISharedPreferencesEditor Clear() { _clear = true; return this; }
            public ISharedPreferencesEditor PutString(string key, string value)
            {
                if (value == null) return Remove(key);
                _puts[key] = value; _removes.Remove(key); return this;
            }
            public ISharedPreferencesEditor Remove(string key) { _removes.Add(key); _puts.Remove(key); return this; }
            public void Apply() => _owner.Commit(_clear, _puts, _removes);
        }
    }
}
