/*
 * Lists stores in a paged ListView with pull-to-refresh and load-on-scroll. Pages come from the
 * shared StaticPersistance.Instance.StoreListing query, and its search text is read from the
 * filter drawer. _Page holds the next page to request: Search(page) sets it to page + 1, so
 * Search(0) asks for page 1. The scroll handler, OnRefresh and OnResume (when the list is empty)
 * all go through Search. The _isLoading and isEmptyResult flags stop more scroll loads while a
 * request is running or after an empty page. The filter drawer is unlocked only while the fragment
 * is resumed.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using quavelix.Droid.Extensions;

using quavelix.Droid.Helpers;
using quavelix.Data.Base;
using quavelix.Data.Bindings;
using quavelix.Data.Queries;
using quavelix.Data.Extensions;
using quavelix.Data.Res;

namespace quavelix.Droid.Fragments
{
    public class StoresListingFragment : BaseFragment, SwipeRefreshLayout.IOnRefreshListener
    {
        #region Props

        private StoreListViewAdapter StoreListViewAdapter;
        /// <summary>
        /// Next page number to request, set by Search before each query.
        /// </summary>
        int _Page = 0;
        #endregion


        #region Lifecycle

        private View _rootView;
        private bool isFirstLoad;
        /// <summary>
        /// True once the last fetched page had no items, which stops further scroll loading.
        /// </summary>
        private bool isEmptyResult;
        /// <summary>
        /// Set by the scroll handler before a load and cleared at the end of Search, so a burst of
        /// scroll events starts only one request.
        /// </summary>
        private bool _isLoading;

        public StoresListingFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        public StoresListingFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.StoreListing, null);
                isFirstLoad = true;
            }

            return _rootView;
        }

        public override void OnResume()
        {
            base.OnResume();

            this.GetMain().UnlockDrawer(Resource.Id.content_drawerfilters);
            this.GetMain().SetToolbarTitle(Strings.Fragment_StoresList_Title);

            // The adapter is created in BindView, which OnViewCreated runs before the fragment
            // resumes. An empty list here triggers a first load of page 1.
            if (StoreListViewAdapter.Count == 0)
                new Func<Task>(() => this.Search(0, false, true)).RunSafe();
        }

        public override void OnPause()
        {
            base.OnPause();

            this.GetMain().LockDrawer(Resource.Id.content_drawerfilters);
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

        #endregion

        #region Views
        public SwipeRefreshLayout StoresSwipeRefreshLayout => _storesSwipeRefreshLayout ?? (_storesSwipeRefreshLayout = this.FindViewById<SwipeRefreshLayout>(Resource.Id.storesSwipeRefreshLayout));
        private SwipeRefreshLayout _storesSwipeRefreshLayout;
        public ListView StoresListView => _storesListView ?? (_storesListView = this.FindViewById<ListView>(Resource.Id.storesListView));
        private ListView _storesListView;
        #endregion

        #region View

        private void BindView()
        {
            this.StoresSwipeRefreshLayout.SetOnRefreshListener(this);
            this.StoreListViewAdapter = new StoreListViewAdapter(Activity);
            this.StoresListView.Adapter = this.StoreListViewAdapter;

            this.StoresListView.Scroll += (sender, args) =>
            {
                // Example: with 40 items, first visible 5 and 6 visible, 11 >= 10, so it loads.
                // With 30 items or fewer the right side is 0 or less, so any scroll loads once
                // there are more than 10 items.
                var goLoad = ((args.FirstVisibleItem + args.VisibleItemCount) >= (args.TotalItemCount - 30)) && args.TotalItemCount > 10;
                if (goLoad && !_isLoading && !isEmptyResult)
                {
                    _isLoading = true;
                    new Func<Task>(() => this.Search(_Page, false, false)).RunSafe();
                }
            };

            this.StoresListView.ItemClick += (o, args) => this._StoreClicked(args.Position);
        }

        public async Task Search(int page, bool swipeDown = false, bool showLoading = true)
        {
            // Set before the request, so page 1 is identified by _Page == 1 below.
            _Page = page + 1;

            if (showLoading)
            {
                this.GetMain().ShowProgressLoading();
            }

            // The search text is read from the filter EditText in the drawer on every call, so
            // each page uses the current filter.
            StaticPersistance.Instance.StoreListing.Search = this.GetMain().DrawerLayout.FindViewById<EditText>(Resource.Id.txtAdTitleFilter).Text;
            StaticPersistance.Instance.StoreListing.Page = _Page;

            await StaticPersistance.Instance.StoreListing
                .Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);
            this.RunOnUi(() =>
            {
                isEmptyResult = StaticPersistance.Instance.StoreListing.Result.Items.Count == 0;
                // The second argument is true only for page 1, which tells the adapter whether
                // this is the first page or a later one.
                this.StoreListViewAdapter.SetItems(StaticPersistance.Instance.StoreListing.Result.Items, _Page == 1);
                if (swipeDown) this.StoresSwipeRefreshLayout.Refreshing = false;

                if (_Page == 1)
                {
                    this.StoresListView.SetSelection(0);
                }
            });
            // Called even when showLoading was false.
            this.GetMain().HideProgress();
            _isLoading = false;
        }

        private void _StoreClicked(int position)
        {
            // Position comes from ItemClick and indexes the adapter's current items.
            var store = this.StoreListViewAdapter[position];
            this.GetMain().GoToStoreDetails(store.Login, store.Name);
        }

        public void OnRefresh()
        {
            // Search(0, true) resets paging to page 1 and clears this spinner once results arrive.
            this.StoresSwipeRefreshLayout.Refreshing = true;
            new Func<Task>(() => this.Search(0, true)).RunSafe();
        }
        #endregion
    }
}
