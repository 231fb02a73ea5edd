/*
 * Helpers that extend activities, fragments and views for the app's Android UI: hiding the
 * keyboard, toasts, screen and image sizing and version lookup. Most UI helpers go through the
 * Activity RunOnUi, which runs the action at once on the main looper and otherwise posts it. A
 * posted action is skipped if the activity is finishing, or if a named fragment is no longer the
 * one tagged "MainFragment". The Fragment RunOnUi supplies that name, so posted work from a
 * fragment that has been replaced is dropped. GetImgSize builds on GetRealScreenSize.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Java.Lang;
using Plugin.CurrentActivity;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace quavelix.Droid.Extensions
{
    public static class ActivityExtensions
    {
        public static void HideSoftInput(this Activity activity)
        {
            // RunOnUi gets no fragment name here, so the current fragment never filters this
            // action. With no focused view there is no window token and nothing happens.
            activity.RunOnUi(() =>
            {
                if (activity.GetSystemService(Context.InputMethodService) is InputMethodManager inputMethodManager
                    && activity.CurrentFocus is View currentFocus)
                {
                    inputMethodManager.HideSoftInputFromWindow(currentFocus.WindowToken, HideSoftInputFlags.None);
                }
            });
        }

        public static void SetSoftInputMode(this Activity activity, SoftInput softInput)
        {
            activity.RunOnUi(() => { activity.Window.SetSoftInputMode(softInput); });
        }

        /// <summary>
        /// Reads the integer version code of this package; flag 0 asks for no extra package data.
        /// </summary>
        public static int GetAppVersion(this Activity activity)
        {
            var info = activity.PackageManager.GetPackageInfo(activity.PackageName, 0);
            return info.VersionCode;
        }

        public static void CallNestedScrollingEnabled(this RecyclerView view, bool enabled)
        {
            // Below Lollipop the property is not set, so the call does nothing there.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                view.NestedScrollingEnabled = enabled;
        }

        public static MainActivity GetMain(
            this Fragment fragment)
        {
            // A hard cast: a host activity of another type throws InvalidCastException, and a
            // detached fragment yields null.
            return (MainActivity)fragment.Activity;
        }

        public static Fragment GetCurrentFragment(this Activity activity)
        {
            // Only a MainActivity has a current fragment here. Other activities, or no fragment
            // tagged "MainFragment", give null. RunOnUi compares this fragment's type name with
            // the caller's.
            return (activity as MainActivity)?.SupportFragmentManager?.FindFragmentByTag("MainFragment");
        }

        public static void ShowToast(this Activity activity, string message)
        {
            // Finishing is checked here and again on the main thread, because the activity can
            // start finishing between posting and running.
            if (activity == null || activity.IsFinishing) return;
            activity.RunOnUi(() =>
            {
                if (activity.IsFinishing) return;
                try
                {
                    var toast = Toast.MakeText(activity, message, ToastLength.Long);
                    // Shown at the top, 20 pixels down, instead of the default bottom position.
                    toast.SetGravity(GravityFlags.Top, 0, 20);
                    toast.Show();
                }
                catch (Exception e)
                {
                    // A failure to create or show the toast is recorded as a Crashlytics key and
                    // is not rethrown.
                    Crashlytics.Crashlytics.SetString("ActivityExtenstions-ShowToast issue", e.Message.ToString());
                }
            });
        }

        public static Point GetImgSize(this Activity context)
        {
            var size = new Point();
            var realScreenSize = GetRealScreenSize(context);
            // Portrait screens use a sixth of the height and landscape screens a quarter; the
            // width is the height times 1.3333, a 4:3 box. Example: 1080x1920 gives Y = 320 and X
            // = round(426.656) = 427, while 1920x1080 gives Y = 270 and X = 360. A zero size from
            // GetRealScreenSize gives 0x0.
            if (realScreenSize.Y > realScreenSize.X)
            {
                size.Y = realScreenSize.Y / 6;
            }
            else
            {
                size.Y = realScreenSize.Y / 4;
            }

            size.X = (int)System.Math.Round(size.Y * 1.3333);

            return size;
        }

        public static bool IsAppRunning(this Context context)
        {
            // Looks only at the first task from GetRunningTasks and checks whether its top
            // activity's text contains a fixed string. No task or no top activity gives false.
            var activityManager = (ActivityManager)context.GetSystemService(Context.ActivityService);
            var runningTasks = activityManager.GetRunningTasks(int.MaxValue);
            var runningTask = runningTasks.FirstOrDefault();
            return runningTask?.TopActivity?.ToString().Contains("al.galladex") ?? false;
        }

        public static void RunOnUi(this Activity activity, Action action, string fragmentName = null)
        {
            // On the main looper the action runs synchronously and the fragment name is not
            // checked; it only labels a logged error.
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                try
                {
                    if (activity == null || activity.IsFinishing) return;
                    action();
                }
                catch (Exception e)
                {
                    var fragmentText = !string.IsNullOrWhiteSpace(fragmentName) ? fragmentName + ":" : "";
                    Crashlytics.Crashlytics.LogException(new Throwable(
                        $"RunOnUi: Fragment: {fragmentText}, Activity: {activity?.LocalClassName}, Message: {e.Message}"));
                }
            }
            else
            {
                // Checked before posting so that no work is queued for a finishing activity.
                if (activity == null || activity.IsFinishing) return;

                activity.RunOnUiThread(() =>
                    {
                        // Checked again because the activity may have finished while the action
                        // waited in the queue.
                        if (activity == null || activity.IsFinishing) return;

                        var isActiveFragment = false;
                        // If the fragment lookup throws, isActiveFragment stays false and the
                        // action is skipped.
                        try
                        {
                            var currentFragment = activity.GetCurrentFragment();
                            var currentFragmentName = currentFragment?.GetType().GetTypeInfo().Name;
                            // A null name always runs the action. AdDetailFragment and AdFragment
                            // are also accepted while AdDetailHolderFragment is current.
                            isActiveFragment = fragmentName == null || fragmentName == currentFragmentName || (fragmentName == "AdDetailFragment" || fragmentName == "AdFragment") && currentFragmentName == "AdDetailHolderFragment";
                        }
                        catch (Exception)
                        {
                            // ignored
                        }

                        try
                        {
                            if (isActiveFragment)
                            {
                                action();
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions from the action are not rethrown. They are logged to
                            // Crashlytics as a Throwable that carries the fragment name, the
                            // activity class and the message.
                            var fragmentText = !string.IsNullOrWhiteSpace(fragmentName) ? fragmentName + ":" : "";
                            Crashlytics.Crashlytics.LogException(new Throwable(
                                $"RunOnUi: Fragment: {fragmentText}, Activity: {activity?.LocalClassName}, Message: {e.Message}"));
                        }
                    }
                );
            }
        }

        public static bool IsFinishing(this Fragment fragment)
        {
            // A fragment with no activity counts as finishing.
            return fragment.Activity == null || fragment.Activity.IsFinishing;
        }

        public static void RunOnUi(this Fragment fragment, Action action)
        {
            if (fragment == null || fragment.Activity == null || fragment.Activity.IsFinishing) return;
            // Only the direct base type and its base are compared. A dialog or alert dialog three
            // or more levels down is treated as an ordinary fragment.
            var typeInfo = fragment.GetType().GetTypeInfo();
            var isDialog = typeInfo.BaseType == typeof(Android.App.DialogFragment)
                           || typeInfo.BaseType.GetTypeInfo().BaseType == typeof(Android.App.DialogFragment);

            var isDialogSupport = typeInfo.BaseType == typeof(AndroidX.Fragment.App.DialogFragment)
                                  || typeInfo.BaseType.GetTypeInfo().BaseType == typeof(AndroidX.Fragment.App.DialogFragment);

            var isAlertDialog = typeInfo.BaseType == typeof(Android.App.AlertDialog)
                                || typeInfo.BaseType.GetTypeInfo().BaseType == typeof(Android.App.AlertDialog);

            var isAlertDialogSupport = typeInfo.BaseType == typeof(AndroidX.AppCompat.App.AlertDialog)
                                       || typeInfo.BaseType.GetTypeInfo().BaseType == typeof(AndroidX.AppCompat.App.AlertDialog);
            // Dialogs pass a null name and so always run. Any other fragment passes its own type
            // name, so its posted work runs only while it is the current main fragment.
            fragment.Activity.RunOnUi(action, (isDialog || isDialogSupport || isAlertDialog || isAlertDialogSupport) ? null : fragment.GetType().GetTypeInfo().Name);
        }

        public static Point GetRealScreenSize(this Activity activity)
        {
            var display = activity.WindowManager.DefaultDisplay;
            var realScreenSize = new Point();

            // From API 18, GetRealSize reports the full display size. From API 14 to 17, the raw
            // size comes from Display's getRawWidth and getRawHeight through Java reflection.
            // Below API 14, or when reflection fails, any coordinate not yet set stays zero.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr2)
            {
                display.GetRealSize(realScreenSize);
            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich)
            {
                try
                {
                    realScreenSize.X = (int)Class.FromType(typeof(Display))
                        .GetMethod("getRawWidth").Invoke(display);
                    realScreenSize.Y = (int)Class.FromType(typeof(Display))
                        .GetMethod("getRawHeight").Invoke(display);
                }
                catch (IllegalAccessException ex)
                {
                    Crashlytics.Crashlytics.SetString("ActivityExtensions-GetRealScreenSize issue", ex.Message.ToString());
                }
                catch (Java.Lang.Reflect.InvocationTargetException ex)
                {
                    Crashlytics.Crashlytics.SetString("ActivityExtensions-GetRealScreenSize issue", ex.Message.ToString());
                }
                catch (NoSuchMethodException ex)
                {
                    Crashlytics.Crashlytics.SetString("ActivityExtensions-GetRealScreenSize issue", ex.Message.ToString());
                }
            }

            return realScreenSize;
        }
    }
}
