/*
 * Shows a paged list of ads from the shared MyAds query, with pull-to-refresh and loading of the
 * next page when the list is scrolled to its end. The view is inflated and bound once. OnResume,
 * OnRefresh and the scroll handler all go through Search, which sets the query's page, awaits it
 * and then updates the adapter and view visibility on the UI thread. _Page, _isLoading and
 * isEmptyResult are shared by those paths to decide which page comes next and whether another load
 * may start.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using quavelix.Data.Bindings;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;
using Xamarin.Facebook;
using quavelix.Data.Models;
using quavelix.Data.Extensions;
using static quavelix.Droid.Extensions.ValidationExtensions;

namespace quavelix.Droid.Fragments
{
    public partial class MyAdsFragment : BaseFragment, SwipeRefreshLayout.IOnRefreshListener
    {
        private MyAdListViewAdapter MyAdListViewAdapter;
        private View _rootView;
        /// <summary>
        /// Set when the root view is inflated so OnViewCreated binds listeners only once; the
        /// cached view is returned again later, and binding twice would add a second scroll
        /// handler.
        /// </summary>
        private bool isFirstLoad = false;
        private bool isEmptyResult = false;
        private bool _isLoading;
        /// <summary>
        /// Number of the last page asked for, starting at 1 and zero before any search; the scroll
        /// handler passes it to Search, which asks for the page after it.
        /// </summary>
        private int _Page = 0;
        public MyAdsFragment() { }
        public MyAdsFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void OnResume()
        {
            base.OnResume();
            this.GetMain().SetToolbarTitle(Strings.Fragment_MyAds_Title);
            // Nothing is loaded yet, or the last page 1 came back empty, so page 1 is asked for.
            if (MyAdListViewAdapter.Count == 0)
                TaskExt.RunSafe(() => Search(0));
              
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.fragment_myads, null);
                isFirstLoad = true;
            }
            return _rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            if (isFirstLoad)
            {
                BindView();
                isFirstLoad = false;
            }
        }

        private void BindView()
        {
            AdsSwipeRefreshLayout.SetOnRefreshListener(this);
            NoResultsSwipeRefreshLayout.SetOnRefreshListener(this);

            MyAdListViewAdapter = new MyAdListViewAdapter(Activity);
            AdsListView.Adapter = MyAdListViewAdapter;

            AdsListView.Scroll += (sender, args) =>
            {
                // Near the end: with 15 rows, first visible 8 and 7 visible, 8 + 7 >= 15 and 15 >
                // 10, so the next page loads; lists of 10 rows or fewer never page.
                bool endContent = (args.FirstVisibleItem + args.VisibleItemCount >= args.TotalItemCount) && (args.TotalItemCount > 10);

                if (endContent && !_isLoading && !isEmptyResult)
                {
                    _isLoading = true;
                    TaskExt.RunSafe(() => Search(_Page));
                }
            }; 
        }
        private async Task Search(int page, bool swipeDown=false)
        {
            // Search(0) asks for page 1 and Search(1) for page 2; SetItems gets true only for page
            // 1.
            _Page = page + 1;
            this.GetMain().ShowProgressLoading();
            StaticPersistance.Instance.MyAds.Page = _Page;
            await StaticPersistance.Instance.MyAds
                .Execute(error => this.ProceedValidations(error, null), null)
                .ConfigureAwait(false);
            // After ConfigureAwait(false) the rest may run off the UI thread, so all view and
            // adapter changes are posted through RunOnUi.
            this.RunOnUi(() =>
            {
                isEmptyResult = (StaticPersistance.Instance.MyAds.Result.Items.Count == 0);
                MyAdListViewAdapter.SetItems(StaticPersistance.Instance.MyAds.Result.Items, (_Page == 1));
                // Stops the spinner that OnRefresh started before visibility is switched, so it is
                // cleared on the layout that was showing when the refresh began.
                if (swipeDown)
                {
                    if (NoResultsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                        NoResultsSwipeRefreshLayout.Refreshing = false;
                    if (AdsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                        AdsSwipeRefreshLayout.Refreshing = false;
                }
                // Only one of the two refresh layouts is visible: the list's when the adapter has
                // rows, the empty panel's otherwise.
                bool haveResult = (MyAdListViewAdapter.Count > 0);
                NoResultsSwipeRefreshLayout.Visibility = haveResult ? ViewStates.Gone : ViewStates.Visible;
                AdsSwipeRefreshLayout.Visibility = haveResult ? ViewStates.Visible : ViewStates.Gone;
                if(_Page==1)
                    AdsListView.SetSelection(0);
            });
            this.GetMain().HideProgress();
            _isLoading = false;
        }

        public void OnRefresh()
        {
            if (NoResultsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                NoResultsSwipeRefreshLayout.Refreshing = true;
            if (AdsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                AdsSwipeRefreshLayout.Refreshing = true;
            TaskExt.RunSafe(() => Search(0, true));
        }
    }
}
