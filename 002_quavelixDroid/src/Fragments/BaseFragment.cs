/*
 * Base class for these fragments. On every resume it sets the activity's soft input to resize,
 * locks the drawers of the object GetMain returns, and reapplies the stored LocalDb language to
 * the activity's culture.
 */
using System;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Views.InputMethods;
using quavelix.Droid.Extensions;
using quavelix.Droid.Platform;
using quavelix.Data.Base;

namespace quavelix.Droid.Fragments
{
    public class BaseFragment : Fragment
    {
        public BaseFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <inheritdoc />
        public BaseFragment() { }

        /// <inheritdoc />
        public override void OnResume()
        {
            base.OnResume();
            Activity.SetSoftInputMode(SoftInput.AdjustResize);
            this.GetMain().LockDrawers();

            LocaleUtils.UpdateCulture(Activity, LocalDb.Language);
        }
    }
}
