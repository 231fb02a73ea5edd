/*
 * Turns Android activity lifecycle callbacks into optional delegate fields, so a caller can react
 * to activity creation and destruction without writing a full IActivityLifecycleCallbacks class.
 */
using System;
using Android.App;
using Android.OS;

namespace quavelix.Droid.Components.Bridge
{
    public class ActivityLifecycleCallbacksAdapter : Java.Lang.Object, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Both delegates may be left null; the matching callback then does nothing. The other five
        /// callbacks are always empty.
        /// </summary>
        public Action<Activity, Bundle> OnCreated;
        public Action<Activity> OnDestroyed;

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            OnCreated?.Invoke(activity, savedInstanceState);
        }

        public void OnActivityDestroyed(Activity activity)
        {
            OnDestroyed?.Invoke(activity);
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }
}
