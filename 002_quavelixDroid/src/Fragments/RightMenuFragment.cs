/*
 * Shows the right-hand search menu panel and fills its controls from the shared saved search and
 * store filter state. The inflated view is cached on the instance, so later OnCreateView calls
 * return the same view. Once the view exists, the controls are filled first, and then the main
 * activity sets up the right drawer, starts its showcase and makes the shadow view visible.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using quavelix.Data.Bindings;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
    public class RightMenuFragment : BaseFragment
    {
        Android.Views.View _rootView;

        public RightMenuFragment()
        {
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout is inflated only once per fragment instance, without a parent, and that
            // view is returned on every later call.
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.fragment_right_menu, null);
            }

            return _rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // The controls are filled before the drawer is set up and the showcase starts, so both
            // see the saved values.
            InitControls();

            var shadow = this.GetMain().rootContainer.RootView.FindViewById(Resource.Id.shadow);
            base.OnViewCreated(view, savedInstanceState);
            this.GetMain().InitRightDrawer();
            this.GetMain().StartShowCase();
            shadow.Visibility = ViewStates.Visible;
        }

        private void InitControls()
        {
            var etSearchText = _rootView.FindViewById<EditText>(Resource.Id.et_search_text);
            etSearchText.Text = StaticPersistance.Instance.SearchListing.Search;
            etSearchText.TextChanged += (s, e) =>
            {
                // Each edit writes the box's full text back to the shared search state. The
                // checkboxes below are only set from that state.
                StaticPersistance.Instance.SearchListing.Search = _rootView.FindViewById<EditText>(Resource.Id.et_search_text).Text;
            };

            // These checkboxes are found through the main activity's root view and drawer layout,
            // not through this fragment's own view.
            var cbOnlineStores = this.GetMain().rootContainer.RootView.FindViewById<CheckBox>(Resource.Id.cb_online_stores);
            cbOnlineStores.Checked = StaticPersistance.Instance.StoreListing.IsOnline;

            var cbOnlineSearch = this.GetMain().DrawerLayout.FindViewById<CheckBox>(Resource.Id.cb_online);
            cbOnlineSearch.Checked = StaticPersistance.Instance.SearchListing.IsOnline;

            var cbImagesOnly = this.GetMain().DrawerLayout.FindViewById<CheckBox>(Resource.Id.cb_images_only);
            cbImagesOnly.Checked = StaticPersistance.Instance.SearchListing.ImagesOnly;
        }
    }
}
