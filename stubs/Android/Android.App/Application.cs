// Stand-in for Android.App.Application, Service, ActivityManager, PendingIntent and Notification (Mono.Android).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }

        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
        public virtual void OnTrimMemory(TrimMemory level) { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (_callbacks) _callbacks.Add(callback); }
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (_callbacks) _callbacks.Remove(callback); }

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            var app = Host.Application;
            if (app == null) return;
            List<IActivityLifecycleCallbacks> list;
            lock (app._callbacks) list = app._callbacks.ToList();
            foreach (var c in list) call(c);
        }
    }

    public abstract class Service : ContextWrapper
    {
        /// <summary>
        /// Start ids here count across all services together, while Android numbers them separately
        /// for each service.
        /// </summary>
        private static int _startId;

        protected Service() { }

        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }

        /// <summary>Creates the service once (OnCreate), then delivers the start (OnStartCommand).</summary>
        internal static void Start(Type type, Intent intent)
        {
            var service = Host.Services.FirstOrDefault(s => s.GetType() == type);
            if (service == null)
            {
                service = (Service)Activator.CreateInstance(type, nonPublic: true);
                Host.Services.Add(service);
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, ++_startId);
        }

        /// <summary>The running (or newly created) service of the given type.</summary>
        internal static T Get<T>() where T : Service => (T)GetOrCreate(typeof(T));

        internal static Service GetOrCreate(Type type)
        {
            var service = Host.Services.FirstOrDefault(s => type.IsInstanceOfType(s));
            if (service != null) return service;
            service = (Service)Activator.CreateInstance(type, nonPublic: true);
            Host.Services.Add(service);
            service.OnCreate();
            return service;
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        internal static readonly ActivityManager Instance = new ActivityManager();

        public class RunningTaskInfo : Java.Lang.Object
        {
            public ComponentName TopActivity { get; internal set; }
        }

        /// <summary>
        /// maxNum is ignored here, and the list holds at most the top activity's task, while
        /// Android returns up to maxNum tasks.
        /// </summary>
        public virtual IList<RunningTaskInfo> GetRunningTasks(int maxNum)
        {
            var top = Host.TopActivity;
            if (top == null) return new List<RunningTaskInfo>();
            return new List<RunningTaskInfo> { new RunningTaskInfo { TopActivity = new ComponentName(Host.PackageName, top.GetType()) } };
        }
    }

    /// <summary>
    /// As the system keeps them: asking again with the same request code and an equal intent (extras aside) gives back
    /// the live one, which takes the new extras only with UpdateCurrent; a OneShot one is gone once sent.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly List<PendingIntent> Live = new List<PendingIntent>();
        private readonly int _requestCode;
        private readonly PendingIntentFlags _flags;

        private PendingIntent(int requestCode, Intent intent, PendingIntentFlags flags) { _requestCode = requestCode; Intent = intent; _flags = flags; }
        internal Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Live)
            {
                var live = Live.Find(p => p._requestCode == requestCode && p.Intent.FilterEquals(intent));
                if (live == null) Live.Add(live = new PendingIntent(requestCode, intent, flags));
                else if ((flags & PendingIntentFlags.UpdateCurrent) != 0) live.Intent = intent;
                return live;
            }
        }

        /// <summary>Runs the pending intent as the system would when the notification is tapped.</summary>
        internal void Send()
        {
            if ((_flags & PendingIntentFlags.OneShot) != 0) lock (Live) Live.Remove(this);
            Activity.Launch(null, Intent, -1, null);
        }

        internal static void Reset() { lock (Live) Live.Clear(); }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title { get; set; }
        internal string Text { get; set; }
        internal string Ticker { get; set; }
        internal PendingIntent ContentIntent { get; set; }
        public override string ToString() => (Title ?? string.Empty) + (string.IsNullOrEmpty(Text) ? string.Empty : " — " + Text);
    }

    public class ActionBar : Java.Lang.Object
    {
        public class LayoutParams : Android.Views.ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    /// <summary>
    /// This class has none of the members of Android's DialogFragment.
    /// </summary>
    public class DialogFragment : Java.Lang.Object
    {
    }
}
