// Stand-in for Android.Content.PM (PackageManager, PackageInfo, Signature, enums) and Android.Content.Res (Resources,
// Configuration, ColorStateList, AssetManager) (Mono.Android). Versions come from the app's AndroidManifest.xml,
// colors and dimens from its values XML.
using System;
using System.Linq;
using AndroidStandIn;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenLayout = 256,
        ScreenSize = 1024,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Signatures = 64,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Locked = 14,
    }

    public class Signature : Java.Lang.Object
    {
        private readonly byte[] _bytes;
        internal Signature(byte[] bytes) { _bytes = bytes; }
        public byte[] ToByteArray() => (byte[])_bytes.Clone();
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo() { }
        public int VersionCode { get; internal set; }
        public Signature[] Signatures { get; internal set; }
    }

    public abstract class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException() { }
            public NameNotFoundException(string message) : base(message) { }
        }

        public abstract PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags);
    }

    internal sealed class StandInPackageManager : PackageManager
    {
        public static readonly StandInPackageManager Instance = new StandInPackageManager();

        public override PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Only the app's own package is known in this stub, while Android also answers for any
            // other installed package.
            if (packageName != Host.PackageName) throw new NameNotFoundException(packageName);
            var info = new PackageInfo { VersionCode = Host.VersionCode };
            // The signature is bytes built from fixed text and the package name, not the app's
            // signing certificate as on Android.
            if (flags.HasFlag(PackageInfoFlags.Signatures))
                info.Signatures = new[] { new Signature(System.Text.Encoding.UTF8.GetBytes("stand-in signature of " + packageName)) };
            return info;
        }
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
    }

    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(Android.Graphics.Color color) { DefaultColor = color.ToArgb(); }
        internal int DefaultColor { get; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public sealed class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// Starts as portrait, whereas Android reports the device's current orientation.
        /// </summary>
        public Orientation Orientation { get; internal set; } = Orientation.Portrait;
        internal Java.Util.Locale Locale { get; private set; }
        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        internal class NotFoundException : Android.Util.AndroidException
        {
            public NotFoundException(string message) : base(message) { }
        }

        public class Theme : Java.Lang.Object
        {
        }

        public virtual Configuration Configuration { get; } = new Configuration();
        public virtual Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>A color from values XML (a color resource referring to another color is followed).</summary>
        public virtual Android.Graphics.Color GetColor(int id) => new Android.Graphics.Color(ColorValue(id));

        internal static int ColorValue(int id)
        {
            if (id == Android.Resource.Color.White) return unchecked((int)0xFFFFFFFF);
            var name = Host.Resources.NameOf(id) ?? throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));
            return ColorByName(name, 0);
        }

        /// <summary>A values color, a framework color, or the default color of a res/color state list.</summary>
        private static int ColorByName(string name, int depth)
        {
            var text = Host.Resources.Value("color", name);
            if (text == null)
            {
                var list = Host.Resources.Document("color", name);
                text = list?.Root.Elements().Select(e => (string)e.Attribute(ResourceTable.AndroidNs + "color")).LastOrDefault(c => c != null);
            }
            if (text == null) throw new NotFoundException("Color resource " + name + " not found");
            switch (text)
            {
                case "@android:color/white": return unchecked((int)0xFFFFFFFF);
                case "@android:color/black": return unchecked((int)0xFF000000);
                case "@android:color/transparent": return 0;
            }
            if (text.StartsWith("@color/", StringComparison.Ordinal) && depth < 8) return ColorByName(text.Substring(7), depth + 1);
            return ResourceTable.ParseColor(text);
        }

        public virtual Android.Graphics.Drawables.Drawable GetDrawable(int id) => Android.Graphics.Drawables.Drawable.FromResource(id);

        /// <summary>A dimension from values XML in pixels (density 1).</summary>
        public virtual float GetDimension(int id)
        {
            var text = Host.Resources.ValueOf(id, "dimen");
            if (text == null) throw new NotFoundException("Dimension resource ID #0x" + id.ToString("x"));
            return ResourceTable.ParseDimension(text);
        }

        public virtual int GetIdentifier(string name, string defType, string defPackage)
        {
            var kind = defPackage == "android" ? "android:" + defType : defType;
            return Host.Resources.Find(kind, name) ?? 0;
        }

        internal string GetString(int id) => Host.Resources.ValueOf(id, "string");

        /// <summary>The type of a resource id ("layout", "id", "transition"...).</summary>
        public virtual string GetResourceTypeName(int resid)
        {
            var r = Host.Resources.Lookup(resid);
            if (r == null) throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
            var kind = r.Value.Kind;
            return kind.StartsWith("android:") ? kind.Substring(8) : kind;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Android, which applies the configuration (such as a
        /// new locale) and the metrics to these resources.
        /// </summary>
        public virtual void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics) { }
    }
}

namespace Android.Content.PM
{
    /// <summary>Grant results for OnRequestPermissionsResult.</summary>
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
