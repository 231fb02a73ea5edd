// Stand-in for the small Android namespaces (Mono.Android): Android.Util (Log, Base64, DisplayMetrics, IAttributeSet,
// AndroidException), Android.Text (Html, ISpanned, IEditable), Android.Net (Uri, ConnectivityManager), Android.Media,
// Android.Views.Animations, Android.Views.InputMethods, Android.Annotation and the framework ids of Android.Resource.
using System;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Runtime;
using AndroidStandIn;

namespace Android
{
    /// <summary>The framework resource ids the app names (android.R).</summary>
    public sealed class Resource
    {
        public sealed class Animation
        {
            public const int FadeIn = 17432576;
            public const int FadeOut = 17432577;
        }

        public sealed class Color
        {
            public const int White = 17170443;
        }

        public sealed class Drawable
        {
            public const int IcMenuCamera = 17301559;
            public const int IcMenuCompass = 17301560;
            public const int IcMenuDelete = 17301564;
            public const int IcMenuEdit = 17301566;
            public const int IcMenuGallery = 17301567;
        }

        public sealed class Layout
        {
            public const int SimpleDropDownItem1Line = 17367050;
        }

        public sealed class Transition
        {
            public const int SlideLeft = 17760263;
        }
    }
}

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class SuppressLintAttribute : Attribute
    {
        public SuppressLintAttribute() { }
        public string[] Value { get; set; }
    }
}

namespace Android.Util
{
    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException() { }
        public AndroidException(string message) : base(message) { }
    }

    public interface IAttributeSet : IJavaObject
    {
    }

    [Flags]
    public enum Base64Flags
    {
        Default = 0,
        NoWrap = 2,
    }

    public class Base64 : Java.Lang.Object
    {
        /// <summary>Android's DEFAULT adds a line break every 76 characters and at the end.</summary>
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            if (flags.HasFlag(Base64Flags.NoWrap)) return Convert.ToBase64String(input);
            return Convert.ToBase64String(input, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n") + "\n";
        }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        internal const float DefaultDensity = 1f;
        public DisplayMetrics() { }
        public float Density { get; internal set; } = DefaultDensity;
        internal int WidthPixels { get; set; } = Android.Views.Display.DefaultWidth;
        internal int HeightPixels { get; set; } = Android.Views.Display.DefaultHeight;
    }

    public sealed class Log
    {
        /// <summary>Set AndroidStandIn.Device.Logcat to see the log.</summary>
        internal static bool Echo;

        public static int Debug(string tag, string msg) { if (Echo) Console.Error.WriteLine("D/" + tag + ": " + msg); return 0; }
        public static int Error(string tag, Java.Lang.Throwable tr, string msg) { if (Echo) Console.Error.WriteLine("E/" + tag + ": " + msg + " " + tr?.Message); return 0; }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
        IEditable Delete(int st, int en);
        IEditable Insert(int where, string text);
        char CharAt(int index);
        int Length();
    }

    [Flags]
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
    }

    public class Html : Java.Lang.Object
    {
        private sealed class Spanned : Java.Lang.Object, ISpanned
        {
            private readonly string _text;
            public Spanned(string text) { _text = text; }
            public override string ToString() => _text;
        }

        /// <summary>The text of the HTML: tags dropped, &lt;br&gt; and paragraphs as line breaks, entities decoded.</summary>
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var s = source ?? string.Empty;
            s = Regex.Replace(s, @"\s+", " ");
            s = Regex.Replace(s, @"<\s*br\s*/?>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"</\s*(p|div|h\d|li)\s*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]*>", string.Empty);
            s = System.Net.WebUtility.HtmlDecode(s);
            return new Spanned(s.Trim());
        }
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        private sealed class StringUri : Uri
        {
            private readonly string _text;
            public StringUri(string text) { _text = text; }
            public override string ToString() => _text;
        }

        internal string Scheme { get { var s = ToString(); var i = s.IndexOf(':'); return i > 0 ? s.Substring(0, i) : null; } }

        internal string Path
        {
            get
            {
                return System.Uri.TryCreate(ToString(), UriKind.Absolute, out var u) ? u.AbsolutePath : null;
            }
        }

        public static Uri Parse(string uriString) => new StringUri(uriString);
        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);
        public static Uri FromParts(string scheme, string ssp, string fragment)
            => new StringUri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : string.Empty));

        public override bool Equals(object obj) => obj is Uri u && u.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }
        public virtual bool IsConnectedOrConnecting => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        internal static readonly ConnectivityManager Instance = new ConnectivityManager();
        /// <summary>The device's network switch (Device.Online).</summary>
        internal static bool Online = true;
        public virtual NetworkInfo ActiveNetworkInfo => Online ? new NetworkInfo() : null;
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
    }

    public class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

namespace Android.Views.Animations
{
    public class Transformation : Java.Lang.Object
    {
    }

    public abstract class Animation : Java.Lang.Object
    {
        protected Animation() { }
        protected Animation(Context context, Android.Util.IAttributeSet attrs) { }
        protected Animation(IntPtr javaReference, JniHandleOwnership transfer) { }

        public virtual long Duration { get; set; }

        protected virtual void ApplyTransformation(float interpolatedTime, Transformation t) { }

        /// <summary>Jumps to the end of the animation (there are no frames).</summary>
        internal void RunToEnd() => ApplyTransformation(1f, new Transformation());
    }

    internal sealed class XmlAnimation : Animation
    {
        public XmlAnimation(string name) { Name = name; }
        public string Name { get; }
    }

    public class AnimationUtils : Java.Lang.Object
    {
        public static Animation LoadAnimation(Context context, int id) => new XmlAnimation(Host.Resources.NameOf(id) ?? id.ToString());
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}
