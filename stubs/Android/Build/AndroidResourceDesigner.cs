// Stand-in for Xamarin.Android's resource build step (the task that makes Resource.designer.cs): gives Debian's aapt
// lower-cased copies of the app's Resources, runs it to make R.java, and turns R.java into
// the C# class {Namespace}.Resource with nested Layout, Id, Drawable, Color, Dimension, String, Style, Menu, Animation...
// of public const ints, file-based names given back their original case. Compiled by MSBuild's RoslynCodeTaskFactory
// (see AndroidResources.targets); not part of the stand-in assembly.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class AndroidResourceDesigner : Task
{
    [Required] public string ResourcesDir { get; set; }
    [Required] public string ManifestFile { get; set; }
    [Required] public string IntermediateDir { get; set; }
    [Required] public string Namespace { get; set; }
    [Required] public string OutputFile { get; set; }
    public string AaptPath { get; set; } = "aapt";
    public string FrameworkApk { get; set; } = "/usr/share/android-framework-res/framework-res.apk";

    /// <summary>Resource kinds whose names come from file names (aapt sees them lower-cased).</summary>
    private static readonly HashSet<string> FileKinds = new HashSet<string>
    {
        "layout", "menu", "drawable", "anim", "animator", "mipmap", "xml", "raw", "font", "transition", "interpolator", "color",
    };

    /// <summary>R.java inner class → the nested class name Xamarin uses.</summary>
    private static readonly Dictionary<string, string> ClassNames = new Dictionary<string, string>
    {
        ["anim"] = "Animation", ["animator"] = "Animator", ["array"] = "Array", ["attr"] = "Attribute", ["bool"] = "Boolean",
        ["color"] = "Color", ["dimen"] = "Dimension", ["drawable"] = "Drawable", ["font"] = "Font", ["id"] = "Id",
        ["integer"] = "Integer", ["interpolator"] = "Interpolator", ["layout"] = "Layout", ["menu"] = "Menu",
        ["mipmap"] = "Mipmap", ["plurals"] = "Plurals", ["raw"] = "Raw", ["string"] = "String", ["style"] = "Style",
        ["transition"] = "Transition", ["xml"] = "Xml", ["fraction"] = "Fraction",
    };

    private static readonly Regex FileReference = new Regex(@"@(\+?)(layout|menu|drawable|anim|animator|mipmap|xml|raw|font|transition|interpolator)/([A-Za-z0-9_.]+)");

    public override bool Execute()
    {
        var res = Path.Combine(IntermediateDir, "res");
        var gen = Path.Combine(IntermediateDir, "gen");
        if (Directory.Exists(res)) Directory.Delete(res, true);
        if (Directory.Exists(gen)) Directory.Delete(gen, true);
        Directory.CreateDirectory(res);
        Directory.CreateDirectory(gen);

        CollectLocalNames();

        // kind → lower-case name → original name
        var originals = new Dictionary<string, Dictionary<string, string>>();
        foreach (var dir in Directory.GetDirectories(ResourcesDir))
        {
            var folder = Path.GetFileName(dir);
            var kind = folder.Split('-')[0].ToLowerInvariant();
            var target = Path.Combine(res, folder.ToLowerInvariant());
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(dir))
            {
                var name = Path.GetFileName(file);
                if (name.StartsWith(".")) continue;
                var lower = name.ToLowerInvariant();
                var baseName = name.Substring(0, name.IndexOf('.') < 0 ? name.Length : name.IndexOf('.'));
                if (!originals.TryGetValue(kind, out var map)) originals[kind] = map = new Dictionary<string, string>();
                map[baseName.ToLowerInvariant()] = baseName;
                var dest = Path.Combine(target, lower);
                if (lower.EndsWith(".xml") || lower.EndsWith(".axml"))
                {
                    if (lower.EndsWith(".axml")) dest = Path.ChangeExtension(dest, ".xml");
                    File.WriteAllText(dest, ForAapt(File.ReadAllText(file), kind == "values"));
                }
                else File.Copy(file, dest, true);
            }
        }

        var args = "package -f -m -J \"" + gen + "\" -M \"" + ManifestFile + "\" -S \"" + res + "\" -I \"" + FrameworkApk + "\" --auto-add-overlay";
        var psi = new ProcessStartInfo(AaptPath, args) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        if (!File.Exists(FrameworkApk))
        {
            Log.LogError(FrameworkApk + " is missing; install it with: apt-get install -y android-framework-res");
            return false;
        }
        Process started;
        try { started = Process.Start(psi); }
        catch (Exception e)
        {
            Log.LogError("cannot run " + AaptPath + " (" + e.Message + "); install it with: apt-get install -y aapt android-framework-res");
            return false;
        }
        using (var p = started)
        {
            var stdout = p.StandardOutput.ReadToEndAsync();
            var stderr = p.StandardError.ReadToEnd();
            p.WaitForExit();
            foreach (var line in (stdout.Result + stderr).Split('\n').Where(l => l.Trim().Length > 0))
                Log.LogMessage(MessageImportance.Normal, "aapt: " + line);
            if (p.ExitCode != 0)
            {
                Log.LogError("aapt failed (exit " + p.ExitCode + "): " + stderr.Trim());
                return false;
            }
        }

        var rjava = Directory.GetFiles(gen, "R.java", SearchOption.AllDirectories).FirstOrDefault();
        if (rjava == null) { Log.LogError("aapt made no R.java"); return false; }
        var code = ToCSharp(File.ReadAllText(rjava), originals);
        if (!File.Exists(OutputFile) || File.ReadAllText(OutputFile) != code)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(OutputFile));
            File.WriteAllText(OutputFile, code);
        }
        return true;
    }

    private readonly HashSet<string> _localStyles = new HashSet<string>();
    private readonly HashSet<string> _localAttrs = new HashSet<string>();

    /// <summary>The styles and attrs the app declares itself (values*/ files).</summary>
    private void CollectLocalNames()
    {
        foreach (var dir in Directory.GetDirectories(ResourcesDir, "values*"))
            foreach (var file in Directory.GetFiles(dir, "*.xml"))
            {
                XDocument doc;
                try { doc = XDocument.Load(file); } catch { continue; }
                foreach (var e in doc.Descendants())
                {
                    var name = (string)e.Attribute("name");
                    if (name == null) continue;
                    if (e.Name.LocalName == "style") _localStyles.Add(name);
                    if (e.Name.LocalName == "attr") _localAttrs.Add(name);
                }
            }
    }

    /// <summary>
    /// What aapt is given. References to file-based resources are lower-cased (the copies are). What belongs to
    /// libraries that are not in framework-res (AppCompat themes, app:/res-auto attributes, ?attr/ theme references,
    /// library styles) is left out: only styling, nothing the stand-in reads.
    /// </summary>
    private string ForAapt(string xml, bool values)
    {
        xml = FileReference.Replace(xml, m => "@" + m.Groups[1].Value + m.Groups[2].Value + "/" + m.Groups[3].Value.ToLowerInvariant());
        XDocument doc;
        try { doc = XDocument.Parse(xml, LoadOptions.PreserveWhitespace); }
        catch (Exception e) { Log.LogWarning("Resource XML not well formed: " + e.Message); return xml; }
        XNamespace android = "http://schemas.android.com/apk/res/android";
        foreach (var e in doc.Descendants().ToList())
        {
            foreach (var a in e.Attributes().ToList())
            {
                if (a.IsNamespaceDeclaration) continue;
                var ns = a.Name.NamespaceName;
                if (ns.Length > 0 && ns != android.NamespaceName && !ns.Contains("schemas.android.com/tools")) { a.Remove(); continue; }
                var v = a.Value;
                if (v.StartsWith("?") && !v.StartsWith("?android:")) { a.Remove(); continue; }
                if (v.StartsWith("@style/") && !_localStyles.Contains(v.Substring(7))) { a.Remove(); continue; }
            }
            if (!values) continue;
            if (e.Name.LocalName == "style")
            {
                var parent = (string)e.Attribute("parent");
                if (parent != null && parent.Length > 0)
                {
                    var p = parent.StartsWith("@style/") ? parent.Substring(7) : parent;
                    if (!p.StartsWith("@android:") && !p.StartsWith("android:") && !_localStyles.Contains(p)) parent = null;
                }
                // a dotted name implies its prefix as parent; with none declared here, say "no parent"
                var styleName = (string)e.Attribute("name") ?? string.Empty;
                var dot = styleName.LastIndexOf('.');
                if (parent == null && (dot < 0 || !_localStyles.Contains(styleName.Substring(0, dot)))) parent = string.Empty;
                e.SetAttributeValue("parent", parent);
            }
            if (e.Name.LocalName == "item" && e.Parent?.Name.LocalName == "style")
            {
                var name = (string)e.Attribute("name") ?? string.Empty;
                var value = e.Value.Trim();
                bool foreign = !name.StartsWith("android:") && !_localAttrs.Contains(name);
                bool foreignValue = (value.StartsWith("?") && !value.StartsWith("?android:")) || (value.StartsWith("@style/") && !_localStyles.Contains(value.Substring(7)));
                if (foreign || foreignValue) e.Remove();
            }
        }
        return doc.Declaration + doc.ToString(SaveOptions.DisableFormatting);
    }

    private string ToCSharp(string java, Dictionary<string, Dictionary<string, string>> originals)
    {
        var sb = new StringBuilder();
        sb.AppendLine("// <auto-generated>");
        sb.AppendLine("// Made by stubs/Android/Build (AndroidResources.targets) from Resources and aapt's R.java; do not edit.");
        sb.AppendLine("// </auto-generated>");
        sb.AppendLine("#pragma warning disable 1591");
        sb.AppendLine("namespace " + Namespace);
        sb.AppendLine("{");
        sb.AppendLine("    public partial class Resource");
        sb.AppendLine("    {");
        foreach (Match cls in Regex.Matches(java, @"public static final class (\w+) \{(.*?)\n    \}", RegexOptions.Singleline))
        {
            var kind = cls.Groups[1].Value;
            if (kind == "styleable") continue;
            var name = ClassNames.TryGetValue(kind, out var n) ? n : char.ToUpperInvariant(kind[0]) + kind.Substring(1);
            originals.TryGetValue(kind, out var map);
            sb.AppendLine("        public partial class " + name);
            sb.AppendLine("        {");
            var seen = new HashSet<string>();
            foreach (Match f in Regex.Matches(cls.Groups[2].Value, @"public static final int (\w+)\s*=\s*(0x[0-9a-fA-F]+|-?\d+);"))
            {
                var field = f.Groups[1].Value;
                if (FileKinds.Contains(kind) && map != null && map.TryGetValue(field, out var original))
                    field = original.Replace('.', '_').Replace('-', '_');
                if (!seen.Add(field)) { Log.LogWarning("Resource." + name + "." + field + " appears twice; the second is left out"); continue; }
                sb.AppendLine("            public const int " + field + " = " + f.Groups[2].Value + ";");
            }
            sb.AppendLine("        }");
        }
        sb.AppendLine("    }");
        sb.AppendLine("}");
        return sb.ToString();
    }
}
