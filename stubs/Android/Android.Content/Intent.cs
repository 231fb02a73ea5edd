// Stand-in for Android.Content.Intent and ActivityFlags (Mono.Android): action, data, type, flags, extras and the target class.
using System;
using System.Linq;
using Android.Content.PM;
using Android.OS;
using AndroidStandIn;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        ClearTask = 32768,
        NewDocument = 524288,
        ClearTop = 67108864,
        NewTask = 268435456,
        SingleTop = 536870912,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionView = "android.intent.action.VIEW";
        internal const string ActionSend = "android.intent.action.SEND";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        private Bundle _extras;

        public Intent(Context packageContext, Type type) { ComponentType = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        internal Intent() { }

        internal string Action { get; set; }
        internal Type ComponentType { get; set; }
        internal string MimeType { get; set; }

        public ActivityFlags Flags { get; private set; }
        public Android.Net.Uri Data { get; private set; }

        /// <summary>Null until an extra is put, as on Android.</summary>
        public Bundle Extras => _extras;

        internal Bundle EnsureExtras() => _extras ??= new Bundle();

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, string value) { EnsureExtras().PutString(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { EnsureExtras().PutParcelable(name, value); return this; }
        public string GetStringExtra(string name) => _extras?.GetString(name);
        public void RemoveExtra(string name) => _extras?.Remove(name);
        /// <summary>The same action, data, type and class; extras aside.</summary>
        internal bool FilterEquals(Intent other) => Action == other.Action && Data?.ToString() == other.Data?.ToString() && MimeType == other.MimeType && ComponentType == other.ComponentType;
        public Intent SetData(Android.Net.Uri data) { Data = data; MimeType = null; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; MimeType = type; return this; }
        internal Intent SetType(string type) { MimeType = type; return this; }

        /// <summary>The app activity that takes this intent, or for a VIEW/CALL/SEND intent a system one; else null.</summary>
        public ComponentName ResolveActivity(PackageManager pm)
        {
            // The pm argument is ignored here. Android returns null when no installed activity
            // matches, but this stub resolves any VIEW, CALL or SEND intent to a made-up component
            // in the android package, whatever its data.
            if (ComponentType != null) return new ComponentName(Host.PackageName, ComponentType);
            var own = Android.App.Activity.FindByIntentFilter(this);
            if (own != null) return new ComponentName(Host.PackageName, own);
            if (Action == ActionView || Action == ActionCall || Action == ActionSend) return new ComponentName("android", "system." + Action.Split('.').Last());
            return null;
        }

        public override string ToString()
        {
            var parts = new System.Collections.Generic.List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (MimeType != null) parts.Add("typ=" + MimeType);
            if (ComponentType != null) parts.Add("cmp=" + ComponentType.Name);
            // Prints each extra's key and value, whereas Android's text only notes that extras are
            // present.
            if (_extras != null && !_extras.IsEmpty) parts.Add("extras=" + string.Join(",", _extras.KeySet().Select(k => k + ":" + _extras.GetRaw(k))));
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }
}
