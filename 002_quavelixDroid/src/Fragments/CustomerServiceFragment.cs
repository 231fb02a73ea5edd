/*
 * Shows the fixed CustomerService layout and sets the main activity's toolbar title each time it
 * resumes; the instance is retained across configuration changes and holds no other state.
 */
using System;
using Android.OS;
using quavelix.Droid.Extensions;
using Android.Views;
using quavelix.Data.Res;

namespace quavelix.Droid.Fragments
{
    public class CustomerServiceFragment : BaseFragment
    {
        /// <summary>
        /// Used by the Xamarin.Android runtime to wrap an existing Java-side instance.
        /// </summary>
        public CustomerServiceFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        public CustomerServiceFragment()
        {
            this.RetainInstance = true;
        }

        public override void OnResume()
        {
            base.OnResume();
            this.GetMain().SetToolbarTitle(Strings.Fragment_CustomerService_Title);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated with no parent, so the layout root's layout_ attributes are not applied
            // against a container.
            return inflater.Inflate(Resource.Layout.CustomerService, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }
    }
}
