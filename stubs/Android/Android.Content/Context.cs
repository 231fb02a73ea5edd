// Stand-in for Android.Content.Context and ContextWrapper (Mono.Android). Every context of the simulated process shares
// the device's resources, package manager, system services and SharedPreferences files.
using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Content.Res;
using AndroidStandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        internal const string WindowService = "window";

        protected Context() { }
        protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public abstract Resources Resources { get; }
        public abstract Context ApplicationContext { get; }
        public abstract PackageManager PackageManager { get; }
        public abstract string PackageName { get; }
        public abstract ComponentName StartService(Intent service);
        public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);
        public abstract Java.Lang.Object GetSystemService(string name);
        public abstract void StartActivity(Intent intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// This gives the application, or this wrapper, rather than the context it wraps, which is
        /// what Android's BaseContext gives.
        /// </summary>
        public Context BaseContext => (Context)Host.Application ?? this;

        public override Resources Resources => Resources.Instance;
        public override Context ApplicationContext => (Context)Host.Application ?? this;
        public override PackageManager PackageManager => StandInPackageManager.Instance;
        public override string PackageName => Host.PackageName;

        public override ComponentName StartService(Intent service)
        {
            var type = service?.ComponentType;
            // An intent with no component gives null here, while Android throws for an implicit
            // service intent.
            if (type == null) return null;
            Host.RunOnMain(() => Android.App.Service.Start(type, service));
            return new ComponentName(Host.PackageName, type);
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public override Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ActivityService: return Android.App.ActivityManager.Instance;
                case ConnectivityService: return Android.Net.ConnectivityManager.Instance;
                case InputMethodService: return Android.Views.InputMethods.InputMethodManager.Instance;
                case LayoutInflaterService: return Android.Views.LayoutInflater.From(this);
                case WindowService: return Android.Views.StandInWindowManager.Instance;
                default: return null;
            }
        }

        /// <summary>
        /// This launches even without FLAG_ACTIVITY_NEW_TASK, which Android requires when starting
        /// from a non-activity context.
        /// </summary>
        public override void StartActivity(Intent intent) => Android.App.Activity.Launch(null, intent, -1, null);
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        internal ComponentName(string package, Type type) : this(package, type.FullName) { Type = type; }
        internal ComponentName(string package, string className) { Package = package; ClassName = className; }
        internal string Package { get; }
        internal string ClassName { get; }
        internal Type Type { get; }
        public override string ToString() => "ComponentInfo{" + Package + "/" + ClassName + "}";
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public enum TrimMemory
    {
        RunningCritical = 15,
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
    }

    public interface IDialogInterfaceOnCancelListener : Android.Runtime.IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnMultiChoiceClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which, bool isChecked);
    }
}
