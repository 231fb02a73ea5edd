// Stand-in for AndroidX AppCompat (AppCompatActivity, AlertDialog and its Builder, AppCompatDialog, AppCompatDelegate,
// AppCompatResources, AppCompatEditText, ShareActionProvider), AndroidX Core (ComponentActivity, ContextCompat,
// ResourcesCompat, MenuItemCompat, ActionProvider, NotificationCompat, NotificationManagerCompat, ShareCompat, FileProvider)
// and AndroidX.Annotations.NonNull (Xamarin.AndroidX.*).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace AndroidX.Annotations
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.ReturnValue)]
    public sealed class NonNullAttribute : Attribute
    {
    }
}

namespace AndroidX.Core.App
{
    public class ComponentActivity : Activity
    {
        public ComponentActivity() { }
        protected ComponentActivity(IntPtr javaReference, JniHandleOwnership transfer) { }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _n = new Notification();
            public Builder(Context context) { }
            public Notification Build() => _n;
            /// <summary>
            /// SetAutoCancel, SetLargeIcon, SetSmallIcon and SetSound return the builder without
            /// recording their value, so the built notification has no auto-cancel, icons or sound,
            /// unlike AndroidX, which stores them in the notification.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetLargeIcon(Bitmap icon) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetTicker(string text) { _n.Ticker = text; return this; }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        /// <summary>Notifications posted, newest last (the device lists them and can open one).</summary>
        internal static readonly List<Notification> Posted = new List<Notification>();

        private NotificationManagerCompat() { }
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>
        /// The id is ignored and every call appends, so a second notification with the same id is
        /// listed beside the first, unlike Android, which replaces the earlier one.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (Posted) Posted.Add(notification);
            Host.Note("notification: " + notification);
        }
    }

    public class ShareCompat : Java.Lang.Object
    {
        public class IntentBuilder : Java.Lang.Object
        {
            private readonly Intent _intent = new Intent(Intent.ActionSend);
            private IntentBuilder() { }
            public static IntentBuilder From(Activity launchingActivity) => new IntentBuilder();
            public Intent Intent => _intent;
            public IntentBuilder SetSubject(string subject) { _intent.PutExtra(Intent.ExtraSubject, subject); return this; }
            public IntentBuilder SetText(string text) { _intent.PutExtra(Intent.ExtraText, text); return this; }
            public IntentBuilder SetType(string mimeType) { _intent.SetType(mimeType); return this; }
        }
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int GetColor(Context context, int id) => Android.Content.Res.Resources.ColorValue(id);
    }

    /// <summary>
    /// GetUriForFile puts the file's absolute path straight after the authority and never checks
    /// it, unlike AndroidX, which maps the file through the provider's configured path roots and
    /// throws for a file outside them.
    /// </summary>
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>A content URI of the provider's authority that names the file.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
    }
}

namespace AndroidX.Core.Content.Resources
{
    public sealed class ResourcesCompat : Java.Lang.Object
    {
        /// <summary>
        /// The resources and theme are ignored and the drawable comes from the id alone, unlike
        /// AndroidX, which applies the theme.
        /// </summary>
        public static Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => Drawable.FromResource(id);
    }
}

namespace AndroidX.Core.View
{
    public abstract class ActionProvider : Java.Lang.Object
    {
        protected ActionProvider(Context context) { }
    }

    public class GravityCompat : Java.Lang.Object
    {
        public const int Start = 8388611;
        public const int End = 8388613;
    }

    public sealed class MenuItemCompat : Java.Lang.Object
    {
        public static ActionProvider GetActionProvider(IMenuItem item) => (item as Android.Views.MenuItem)?.ActionProvider;
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context) : base(context) { }
        public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>The share item of an options menu; choosing it sends the share intent to another app.</summary>
    public class ShareActionProvider : AndroidX.Core.View.ActionProvider
    {
        public ShareActionProvider(Context context) : base(context) { }
        internal Intent ShareIntent { get; private set; }
        public void SetShareIntent(Intent shareIntent) => ShareIntent = shareIntent;
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public sealed class AppCompatResources : Java.Lang.Object
    {
        public static Drawable GetDrawable(Context context, int resId) => Drawable.FromResource(resId);
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        private Toolbar _toolbar;
        private ActionBar _actionBar;

        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The toolbar's stand-in action bar (its Title is the toolbar's).</summary>
        public ActionBar SupportActionBar => _actionBar;

        public void SetSupportActionBar(Toolbar toolbar)
        {
            _toolbar = toolbar;
            _actionBar = toolbar == null ? null : new ActionBar(toolbar);
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly Toolbar _toolbar;
        internal ActionBar(Toolbar toolbar) { _toolbar = toolbar; }
        public string Title { get => _toolbar.Title; set => _toolbar.Title = value; }
        /// <summary>
        /// Both calls do nothing in this stub, unlike AppCompat, which shows or enables the home
        /// button of the action bar.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
        public void SetHomeButtonEnabled(bool enabled) { }
    }

    public abstract class AppCompatDelegate : Java.Lang.Object
    {
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        /// <summary>
        /// The theme is ignored here, unlike AppCompat, which styles the dialog with it.
        /// </summary>
        public AppCompatDialog(Context context, int theme) : base(context) { }
        protected AppCompatDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        internal readonly AlertController Alert = new AlertController();
        private bool _installed;

        protected AlertDialog(Context context) : base(context) { }
        protected AlertDialog(Context context, bool cancelable, EventHandler cancelHandler) : base(context)
        {
            Alert.Cancelable = cancelable;
            CancelHandler = cancelHandler;
        }
        protected AlertDialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context)
        {
            Alert.Cancelable = cancelable;
            CancelListener = cancelListener;
        }
        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }
        protected AlertDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ListView ListView { get { Install(); return Alert.ListView; } }

        public Button GetButton(int whichButton)
        {
            Install();
            return Alert.ButtonViews.TryGetValue(whichButton, out var b) ? b : null;
        }

        /// <summary>As on Android, a view set after Create (before Show) is shown too.</summary>
        public void SetView(View view)
        {
            Alert.View = view;
            if (_installed) Content.AddView(view);
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Install();
        }

        internal void Install()
        {
            if (_installed) return;
            _installed = true;
            Alert.Install(this);
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly AlertController _p = new AlertController();

            /// <summary>
            /// The theme is ignored, unlike AppCompat, which styles the built dialog with it.
            /// </summary>
            public Builder(Context context, int themeResId) { _context = context; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                Android.App.AlertDialog.Copy(_p, dialog.Alert);
                dialog.Install();
                return dialog;
            }

            public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) { _p.Adapter = adapter; _p.ItemHandler = handler; return this; }
            public Builder SetCustomTitle(View customTitleView) { _p.CustomTitle = customTitleView; return this; }
            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, IDialogInterfaceOnMultiChoiceClickListener listener)
            {
                _p.MultiChoiceItems = items; _p.CheckedItems = checkedItems ?? new bool[items.Length]; _p.MultiChoiceListener = listener; return this;
            }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _p.Buttons[(int)DialogButtonType.Negative] = (text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _p.Buttons[(int)DialogButtonType.Neutral] = (text, handler); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _p.Buttons[(int)DialogButtonType.Positive] = (text, handler); return this; }
            public Builder SetTitle(string title) { _p.Title = title; return this; }
        }
    }
}
