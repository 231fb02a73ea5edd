// Stand-in for the Android resource table: maps the app's generated Resource constants (quavelix.Droid.Resource,
// made by the resource build step) to names, and reads the app's Resources XML (layouts, menus, values, anims)
// from the app assembly's embedded "Resources/..." files or from a folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AndroidStandIn
{
    internal sealed class ResourceTable
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        /// <summary>kind (layout, id, menu, drawable, color, dimen, string, style, anim, array...) → name → value.</summary>
        private readonly Dictionary<string, Dictionary<string, int>> _byName = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, (string Kind, string Name)> _byId = new Dictionary<int, (string, string)>();
        /// <summary>relative path ("layout/AddFunds.xml") → loader.</summary>
        private readonly Dictionary<string, Func<Stream>> _files = new Dictionary<string, Func<Stream>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, XDocument> _parsed = new Dictionary<string, XDocument>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly Dictionary<string, List<string>> _arrays = new Dictionary<string, List<string>>();
        public XDocument Manifest { get; private set; }
        private int _nextDynamicId = 0x7f7f0000;

        private static readonly Dictionary<string, string> KindOfClass = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Layout"] = "layout", ["Id"] = "id", ["Menu"] = "menu", ["Drawable"] = "drawable", ["Mipmap"] = "mipmap",
            ["Color"] = "color", ["Dimension"] = "dimen", ["String"] = "string", ["Style"] = "style", ["Animation"] = "anim",
            ["Animator"] = "animator", ["Array"] = "array", ["Xml"] = "xml", ["Boolean"] = "bool", ["Integer"] = "integer",
            ["Attribute"] = "attr", ["Raw"] = "raw", ["Font"] = "font", ["Transition"] = "transition", ["Styleable"] = "styleable",
        };

        public static ResourceTable Load(Assembly app, string resourcesDir)
        {
            var table = new ResourceTable();
            table.AddFramework();
            if (app != null)
            {
                var resourceType = GetTypes(app).FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null)
                    ?? GetTypes(app).FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
                if (resourceType != null) table.AddClass(resourceType);
                foreach (var name in app.GetManifestResourceNames())
                {
                    var n = name.Replace('\\', '/');
                    if (n.StartsWith("Resources/", StringComparison.OrdinalIgnoreCase))
                        table._files[n.Substring("Resources/".Length)] = () => app.GetManifestResourceStream(name);
                    else if (n.EndsWith("AndroidManifest.xml", StringComparison.OrdinalIgnoreCase))
                        table.Manifest = XDocument.Load(app.GetManifestResourceStream(name));
                }
            }
            if (resourcesDir != null && Directory.Exists(resourcesDir))
            {
                foreach (var file in Directory.EnumerateFiles(resourcesDir, "*", SearchOption.AllDirectories))
                {
                    var rel = Path.GetRelativePath(resourcesDir, file).Replace('\\', '/');
                    table._files[rel] = () => File.OpenRead(file);
                }
                var manifest = Path.Combine(resourcesDir, "..", "Properties", "AndroidManifest.xml");
                if (table.Manifest == null && File.Exists(manifest)) table.Manifest = XDocument.Load(manifest);
            }
            table.LoadValues();
            return table;
        }

        private static IEnumerable<Type> GetTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private void AddClass(Type resourceType)
        {
            foreach (var nested in resourceType.GetNestedTypes())
            {
                if (!KindOfClass.TryGetValue(nested.Name, out var kind)) kind = nested.Name.ToLowerInvariant();
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (f.FieldType != typeof(int)) continue;
                    var value = (int)f.GetValue(null);
                    Add(kind, f.Name, value);
                }
            }
        }

        private void AddFramework()
        {
            foreach (var nested in typeof(Android.Resource).GetNestedTypes())
            {
                KindOfClass.TryGetValue(nested.Name, out var kind);
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                    Add("android:" + kind, f.Name, (int)f.GetValue(null));
            }
        }

        private void Add(string kind, string name, int value)
        {
            if (!_byName.TryGetValue(kind, out var map)) _byName[kind] = map = new Dictionary<string, int>(StringComparer.Ordinal);
            map[name] = value;
            if (!_byId.ContainsKey(value)) _byId[value] = (kind, name);
        }

        /// <summary>The (kind, name) of a resource id, or null.</summary>
        public (string Kind, string Name)? Lookup(int id) => _byId.TryGetValue(id, out var r) ? r : ((string, string)?)null;

        public string NameOf(int id) => _byId.TryGetValue(id, out var r) ? r.Name : null;

        /// <summary>The value of Resource.{kind}.{name}; generated names keep the Xamarin form (dots become underscores).</summary>
        public int? Find(string kind, string name)
        {
            name = name.Replace('.', '_');
            if (!_byName.TryGetValue(kind, out var map)) return null;
            if (map.TryGetValue(name, out var v)) return v;
            // A name that differs only in letter case still matches here, unlike Android, where
            // resource names must match exactly.
            var ci = map.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase));
            return ci.Key != null ? ci.Value : (int?)null;
        }

        /// <summary>The id for "@+id/x", "@id/x" or "@android:id/x" (an unknown name gets a new id kept for the run).</summary>
        public int IdFor(string reference)
        {
            var (kind, name, framework) = Parse(reference);
            if (name == null) return -1;
            var k = framework ? "android:" + kind : kind;
            var found = Find(k, name);
            if (found.HasValue) return found.Value;
            // An unknown id name gets a number made at run time, counting up from _nextDynamicId,
            // unlike Android, where every id is assigned when the app is built.
            var id = _nextDynamicId++;
            Add(k, name, id);
            return id;
        }

        public static (string Kind, string Name, bool Framework) Parse(string reference)
        {
            if (string.IsNullOrEmpty(reference) || (reference[0] != '@' && reference[0] != '?')) return (null, null, false);
            var s = reference.Substring(1).TrimStart('+');
            bool framework = false;
            if (s.StartsWith("android:", StringComparison.Ordinal)) { framework = true; s = s.Substring(8); }
            var slash = s.IndexOf('/');
            if (slash < 0) return (null, s, framework);
            var kind = s.Substring(0, slash);
            var colon = kind.IndexOf(':');
            if (colon >= 0) { framework = kind.Substring(0, colon) == "android"; kind = kind.Substring(colon + 1); }
            return (kind, s.Substring(slash + 1), framework);
        }

        /// <summary>The XML file of a file-based resource (layout, menu, anim, drawable, xml), or null.</summary>
        public XDocument Document(string folder, string name)
        {
            var key = folder + "/" + name;
            if (_parsed.TryGetValue(key, out var doc)) return doc;
            var file = _files.Keys.FirstOrDefault(k => string.Equals(k, key + ".xml", StringComparison.Ordinal))
                ?? _files.Keys.FirstOrDefault(k => string.Equals(k, key + ".xml", StringComparison.OrdinalIgnoreCase))
                ?? _files.Keys.FirstOrDefault(k => string.Equals(k, key + ".axml", StringComparison.OrdinalIgnoreCase));
            if (file == null) return null;
            using (var s = _files[file]()) doc = XDocument.Load(s);
            _parsed[key] = doc;
            return doc;
        }

        public XDocument DocumentOf(int id, string expectedKind)
        {
            var r = Lookup(id);
            if (r == null) throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            var doc = Document(r.Value.Kind, r.Value.Name);
            if (doc == null) throw new Android.Content.Res.Resources.NotFoundException(expectedKind + " resource '" + r.Value.Name + "' has no XML file");
            return doc;
        }

        private void LoadValues()
        {
            // Only the unqualified values folder is read, so folders such as values-night or
            // values-v21 are skipped, unlike Android, which chooses among them by the device
            // configuration.
            foreach (var key in _files.Keys.Where(k => k.StartsWith("values/", StringComparison.OrdinalIgnoreCase) && k.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                XDocument doc;
                try { using (var s = _files[key]()) doc = XDocument.Load(s); }
                catch { continue; }
                foreach (var e in doc.Root.Elements())
                {
                    var name = (string)e.Attribute("name");
                    if (name == null) continue;
                    var kind = e.Name.LocalName;
                    if (kind == "item") kind = (string)e.Attribute("type") ?? "item";
                    if (kind == "string-array" || kind == "integer-array" || kind == "array")
                        _arrays[name.Replace('.', '_')] = e.Elements("item").Select(i => i.Value).ToList();
                    else
                        _values[kind + "/" + name.Replace('.', '_')] = kind == "style" ? name : e.Value.Trim();
                }
            }
        }

        /// <summary>The raw text of a values resource (resolving @kind/name references), or null.</summary>
        public string Value(string kind, string name, int depth = 0)
        {
            if (!_values.TryGetValue(kind + "/" + name.Replace('.', '_'), out var v)) return null;
            if (depth < 8 && v.StartsWith("@", StringComparison.Ordinal))
            {
                var (k, n, _) = Parse(v);
                if (k != null) return Value(k, n, depth + 1) ?? v;
            }
            return v;
        }

        public string ValueOf(int id, string kind)
        {
            var r = Lookup(id);
            return r == null ? null : Value(kind, r.Value.Name);
        }

        public IList<string> Array(string name) => _arrays.TryGetValue(name, out var a) ? a : null;

        /// <summary>An attribute's text with "@string/x" resolved.</summary>
        public string Text(string raw)
        {
            if (raw == null) return null;
            // Only string references are resolved; any other reference, such as @color/x, comes
            // back as written, unlike an Android layout, which resolves it.
            if (raw.StartsWith("@string/", StringComparison.Ordinal) || raw.StartsWith("@android:string/", StringComparison.Ordinal))
                return Value("string", raw.Substring(raw.IndexOf('/') + 1)) ?? raw;
            return raw.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
        }

        public static int ParseColor(string text)
        {
            if (string.IsNullOrEmpty(text) || text[0] != '#') throw new ArgumentException("Unknown color " + text);
            var hex = text.Substring(1);
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 6) value |= 0xFF000000;
            return unchecked((int)value);
        }

        /// <summary>A dimension in pixels ("12dp", "14sp", "3px"); density 1.</summary>
        public static float ParseDimension(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            var number = new string(text.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            // The unit suffix is ignored, so 3px gets the same factor as 12dp, unlike Android,
            // where px is not scaled and sp also follows the font scale.
            return float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f * Android.Util.DisplayMetrics.DefaultDensity : 0;
        }
    }
}
