/*
 * Shows pages of ad search results produced by the shared query
 * StaticPersistance.Instance.SearchListing, with pull-to-refresh, a refresh button, load-more on
 * scroll and a button that saves or removes the current search as a watch. The root view is
 * inflated once and kept, so BindView attaches handlers only on the first OnViewCreated, and
 * OnResume reloads page 1 whenever the adapter is empty. Search puts the page number and filter
 * props on the shared query, runs it, then applies the items on the UI thread, telling the adapter
 * whether they are page 1. _Page, _isLoading and isEmptyResult gate load-more; the static
 * SearchSaved and SearchSavedId hold the watch state for every instance.
 */
using Android.OS;
using quavelix.Droid.Extensions;
using Android.Views;
using Android.Widget;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Base;
using quavelix.Data.Bindings;
using AndroidX.SwipeRefreshLayout.Widget;
using quavelix.Droid.Helpers;
using Android.Content;
using Android.Runtime;
using quavelix.Data;
using quavelix.Data.Res;
using AndroidX.Core.Content.Resources;
using quavelix.Data.Commands;
using quavelix.Data.Shared;
using System;
using Java.Lang;
using Exception = System.Exception;
using System.Threading.Tasks;

namespace quavelix.Droid.Fragments
{
    public class SearchListingFragment : BaseFragment, SwipeRefreshLayout.IOnRefreshListener
    {
        private AdListViewAdapter _AdListViewAdapter;
        /// <summary>
        /// The page last requested, counting from 1; 0 before any search. Passing it to Search asks
        /// for the next page.
        /// </summary>
        private int _Page = 0;
        /// <summary>
        /// Set by the scroll handler before a load-more starts and cleared when Search ends, so
        /// scrolling starts at most one load-more at a time.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// True after a page came back with no items; stops load-more until a search returns items
        /// again.
        /// </summary>
        private bool isEmptyResult;
        private View _rootView;
        /// <summary>
        /// True only just after a fresh inflate, so handlers are not attached twice when the kept
        /// view is returned again.
        /// </summary>
        private bool isFirstLoad;
        /// <summary>
        /// Static, so every instance of this fragment sees the same watch state.
        /// </summary>
        public static bool SearchSaved { get; set; }
        public static long SearchSavedId { get; set; }


        public SearchListingFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference,
            transfer)
        {
        }

        public SearchListingFragment()
        {
        }


        public override void OnCreate(Bundle savedInstanceState)
        {
            Crashlytics.Crashlytics.SetString("WhereLast", "Create SearchListing");
            base.OnCreate(savedInstanceState);
        }
        public override void OnResume()
        {
            Crashlytics.Crashlytics.SetString("WhereLast", "Resume SearchListing");

            base.OnResume();

            this.GetMain().UnlockDrawer(Resource.Id.framelayout);
            this.GetMain().InsertAdBtn.Visibility = ViewStates.Visible;
            this.GetMain().SetToolbarTitle(Strings.Fragment_AdsList_Title);
            // Relies on BindView having created the adapter in OnViewCreated, which runs before
            // OnResume.
            bool notEmpty = _AdListViewAdapter.Count > 0;
            if (notEmpty)
            {
                // Rebuilds the header from the shared query before the existing results are shown
                // again.
                UpdateSearchBreadCrumbsText();
                NoResultsSwipeRefreshLayout.Visibility = ViewStates.Gone;
                AdsSwipeRefreshLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                // An empty adapter means nothing has loaded yet, or page 1 came back empty, so
                // resuming fetches page 1.
                Data.Extensions.TaskExt.RunSafe(() => Search(0));
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Measures the saved state by writing it into a Parcel; above 400000 bytes the size is
            // recorded as a Crashlytics key.
            Parcel parcel = Parcel.Obtain();
            parcel.WriteBundle(outState);
            int bundleSize = parcel.DataSize();
            if (bundleSize > 400000)
            {
                Crashlytics.Crashlytics.SetString("SearchListingParcel", bundleSize.ToString());
            }
            base.OnSaveInstanceState(outState);
        }

        public override void OnPause()
        {
            Crashlytics.Crashlytics.SetString("WhereLast", "Pause SearchListing");
            base.OnPause();
            this.GetMain().InsertAdBtn.Visibility = ViewStates.Gone;
            this.GetMain().LockDrawer(Resource.Id.framelayout);
            // Clears the static keyboard callbacks on MainActivity when this fragment leaves the
            // screen.
            MainActivity.OnKeyboardOpened = null;
            MainActivity.OnKeyboardClosed = null;
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Keeping _rootView preserves the list, adapter and cached views when the fragment
            // comes back from the back stack.
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.Search, container, false);
                isFirstLoad = true;
            }
            return _rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            try
            {
                if (isFirstLoad)
                {
                    this.isFirstLoad = false;
                    BindView();
                }
                this.GetMain().StartShowCase();
            }
            catch (Exception e) { }
        }

        private void BindView()
        {
            AdsSwipeRefreshLayout.SetOnRefreshListener(this);
            NoResultsSwipeRefreshLayout.SetOnRefreshListener(this);
            bool isCarfaxEnabled = false;
            // The setting query is not waited for on the UI thread: when it finishes the adapter
            // takes the flag and redraws its rows. isCarfaxEnabled stays false if the query fails.
            Data.Extensions.TaskExt.RunSafe(async () =>
            {
                var result = await new GetSystemSettingQuery
                {
                    Name = GetSystemSettingQuery.CarfaxEnabled
                }.Execute().ConfigureAwait(false);
                if (result.Success)
                {
                    isCarfaxEnabled = Convert.ToBoolean(result.Data);
                    this.RunOnUi(() => { _AdListViewAdapter.IsCarfaxEnabled = isCarfaxEnabled; _AdListViewAdapter.NotifyDataSetChanged(); });
                }
            });
            // Built right away with the flag as it stands now; the query above later updates the
            // adapter on the UI thread.
            _AdListViewAdapter = new AdListViewAdapter(Activity)
            {
                IsStatic = true,
                IsCarfaxEnabled = isCarfaxEnabled
            };
            _AdListViewAdapter.RedirectToCarFax = RedirectByUrl;
            AdsListView.Adapter = _AdListViewAdapter;
            AdsListView.ScrollingCacheEnabled = true;
            // Starts a load-more when within 30 rows of the end: with 40 rows, first visible 5 and
            // 6 visible, 11 >= 10 and 40 > 10, so it loads; lists of 10 rows or fewer never load
            // more.
            AdsListView.Scroll += (sender, args) =>
            {
                bool end =
                    args.FirstVisibleItem + args.VisibleItemCount >= args.TotalItemCount - 30 && args.TotalItemCount > 10;
                if (end && !_isLoading && !isEmptyResult)
                {
                    _isLoading = true;
                    // After page 1 loaded _Page is 1, so this asks for page 2.
                    Data.Extensions.TaskExt.RunSafe(() => Search(_Page));
                }
            };
            BtnSaveWatch.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.ic_saved_search, null));
            Data.Extensions.TaskExt.RunSafe(CheckWatchExist);
            BtnRefresh.Click += (sender, args) =>
            {
                Data.Extensions.TaskExt.RunSafe(() => Search(0));
            };

            BtnSaveWatch.Click += (sender, args) =>
            {
                // Logged-out users only get a toast; otherwise the static SearchSaved picks saving
                // or removing.
                if (!PazarSettings.IsLoggedIn)
                {
                    Activity.ShowToast(Strings.Menu_Listing_SaveWatch_NotRegistered);
                }
                else
                {
                    if (!SearchSaved)
                        Data.Extensions.TaskExt.RunSafe(SaveWatch);
                    else
                        Data.Extensions.TaskExt.RunSafe(RemoveWatch);
                }
            };
            CurrentSearchTitle.Click += (sender, args) =>
            {
                this.GetMain().SearchAdsOpenSearch();
            };
            AdsListView.ItemClick += (sender, args) =>
            {
                // Opens the ad details by its position in the list.
                this.GetMain().GoToSwipeAdDetails(args.Position, Android.Resource.Transition.SlideLeft, true);
            };

        }

        /// <summary>
        /// Method is used to open carfax url clicked on ad
        /// </summary>
        public void RedirectByUrl(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            StartActivity(intent);
        }

        public async Task CheckWatchExist()
        {
            // Without a login there is nothing to look up, so the icon is reset and no query runs.
            if (!PazarSettings.IsLoggedIn)
            {
                this.RunOnUi(() =>
                {
                    BtnSaveWatch.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ic_saved_search));
                });
                return;
            }
            var result = await new AppIsSearchExistQuery
            {
                Query = StaticPersistance.Instance.SearchListing
            }.Execute(error => this.ProceedValidations(error))
            .ConfigureAwait(false);
            if (result.Success)
            {
                this.RunOnUi(() =>
                {
                    // The static watch state is written on the UI thread together with the icon it
                    // selects.
                    SearchSaved = result.Data.Exist;
                    SearchSavedId = result.Data.WatchId;
                    int resource = SearchSaved ? Resource.Drawable.ic_saved_search_selected : Resource.Drawable.ic_saved_search;
                    BtnSaveWatch.SetImageDrawable(Resources.GetDrawable(resource));
                });
            }
        }

        public async Task Search(int page, bool swipeDown = false)
        {
            if (this.IsFinishing())
                return;
            _Page = page + 1;
            // Only page 1 shows the progress overlay; load-more pages do not.
            if (_Page == 1)
                this.GetMain().ShowProgressLoading();
            // The filter props come from the main activity's filter adapter; without that adapter
            // they become null.
            StaticPersistance.Instance.SearchListing.Prop = this.GetMain().CategoryFilterPropertiesAdapter?.GetProps();
            StaticPersistance.Instance.SearchListing.Page = _Page;
            var result = await StaticPersistance.Instance.SearchListing.Execute(error => this.ProceedValidations(error))
                .ConfigureAwait(false);
            // This request's own page and items: a refresh or load-more started meanwhile changes
            // _Page and the shared query's Result.
            var resultPage = page + 1;
            if (!result.Success)
            {
                this.GetMain().HideProgress();
                // Rolls _Page back so the next load-more asks for the same page again: a failed
                // Search(2) leaves _Page at 2 and the next scroll calls Search(2) again.
                _Page = page;
                this._isLoading = false;
                if (swipeDown)
                    this.RunOnUi(() => { NoResultsSwipeRefreshLayout.Refreshing = false; AdsSwipeRefreshLayout.Refreshing = false; });
                return;
            }
            this.RunOnUi(() =>
            {
                if (this.IsFinishing())
                {
                    return;//Prevent crash if activity terminated before call finishes 
                }
                // Results reaching a fragment that is no longer current are dropped.
                if (this.GetMain().GetCurrentFragment() != this)
                    return;
                // So is a further page once a later search has started: the list it was asked for
                // is being replaced.
                if (resultPage > 1 && _Page != resultPage)
                    return;
                UpdateSearchBreadCrumbsText();
                // Recorded before the items are handed over, so an empty page stops later
                // load-more calls.
                isEmptyResult = result.Data.Items.Count == 0;
                // The second argument is true only for page 1.
                this._AdListViewAdapter.SetItems(result.Data.Items, resultPage == 1);
                if (swipeDown)
                {
                    if (NoResultsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                        NoResultsSwipeRefreshLayout.Refreshing = false;
                    if (AdsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                        AdsSwipeRefreshLayout.Refreshing = false;
                }
                // Whichever swipe layout matches the item count is shown; both have refresh
                // listeners, so the empty view can be pulled to refresh too.
                bool haveAds = _AdListViewAdapter.Count != 0;
                NoResultsSwipeRefreshLayout.Visibility = haveAds ? ViewStates.Gone : ViewStates.Visible;
                AdsSwipeRefreshLayout.Visibility = haveAds ? ViewStates.Visible : ViewStates.Gone;
                // Page 1 scrolls the list back to the top.
                if (resultPage == 1)
                    AdsListView.SetSelection(0);
            });
            // Runs outside the UI block, so the progress is hidden and _isLoading cleared even
            // when that block returned early.
            if (resultPage == 1)
                this.GetMain().HideProgress();
            this._isLoading = false;
        }

        private void UpdateSearchBreadCrumbsText()
        {
            long cat = StaticPersistance.Instance.SearchListing.CategoryId;
            long loc = StaticPersistance.Instance.SearchListing.LocationId;
            // CarGroupId wins over CarMakeId when both are set.
            var carMakeId = StaticPersistance.Instance.SearchListing.CarGroupId ?? StaticPersistance.Instance.SearchListing.CarMakeId;
            string carPartString = "";
            string carModel = "";
            var carModelId = StaticPersistance.Instance.SearchListing.CarModelId;
            if (carModelId.GetValueOrDefault() != 0)
            {
                // The trailing space separates the model name from the make text: model "Golf"
                // plus a make breadcrumb gives "Golf " followed by that text.
                carModel = StaticPersistance.Instance.SearchListing.CarModelName + " ";
                carPartString = carModel;
            }
            if (carMakeId.GetValueOrDefault() != 0)
            {
                var query = new GetCarMakeBreadCrumbsQuery(
                    makeId: carMakeId);
                carPartString +=
                    query.Execute();
            }
            // The category breadcrumb is used only when neither model nor make produced any text.
            if (string.IsNullOrWhiteSpace(carPartString))
            {
                var query = new GetCategoryBreadCrumbsQuery(cat);
                carPartString = query.Execute();
            }

            // Reads as "<car or category> <In label> <location>".
            CurrentSearchTitle.Text =
                $"{carPartString} {Strings.Fragment_Search_Title_In} {new GetLocationBreadCrumbsQuery(loc).Execute()}";
        }


        async Task SaveWatch()
        {
            var saveResult = await new AppSaveListingSearchCommand
            {
                Query = StaticPersistance.Instance.SearchListing,
                IsNew = true
            }.Execute(error => this.ProceedValidations(error))
            .ConfigureAwait(false);
            // A failed or unauthorized save resets the icon; TooMany shows a toast and leaves the
            // icon and state unchanged.
            if (saveResult.Success && saveResult.Data.Authorized)
            {
                if (saveResult.Data.TooMany)
                {
                    Activity.ShowToast(Strings.Menu_Listing_SaveWatch_TooMany);
                    return;
                }
                this.RunOnUi(() =>
                {
                    BtnSaveWatch.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ic_saved_search_selected));
                });
                // The static watch state is updated only after a save that was accepted and not
                // over the limit.
                SearchSavedId = saveResult.Data.WatchId;
                SearchSaved = true;
            }
            else
            {
                this.RunOnUi(() =>
                {
                    BtnSaveWatch.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ic_saved_search));
                });
            }
        }

        async Task RemoveWatch()
        {
            // The command's result is not checked: the state is cleared and the icon reset in
            // every case.
            await new DeleteVisitorSearchResultBySearchResultIdCommand
            {
                SearchId = SearchSavedId,
                AdvertiserId = PazarSettings.AdvertiserId
            }.Execute(error => this.ProceedValidations(error))
            .ConfigureAwait(false);
            SearchSaved = false;
            SearchSavedId = 0;
            this.RunOnUi(() =>
            {
                BtnSaveWatch.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ic_saved_search));
            });
        }

        public void OnRefresh()
        {
            // Only the swipe layout now visible shows its spinner; Search(0, true) reloads page 1
            // and turns the spinners off.
            if (NoResultsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                NoResultsSwipeRefreshLayout.Refreshing = true;
            if (AdsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                AdsSwipeRefreshLayout.Refreshing = true;
            Data.Extensions.TaskExt.RunSafe(() => Search(0, true));
        }

        private TextView _currentSearchTitle;
        /// <summary>
        /// Each view is looked up on first use and cached in its backing field; since the root view
        /// is kept, the cached views stay attached.
        /// </summary>
        public TextView CurrentSearchTitle => _currentSearchTitle ?? (_currentSearchTitle = this.FindViewById<TextView>(Resource.Id.search_result_title));

        private ImageView _btnRefresh;
        public ImageView BtnRefresh => _btnRefresh ?? (_btnRefresh = this.FindViewById<ImageView>(Resource.Id.btn_refresh));

        private ImageView _btnSaveWatch;
        public ImageView BtnSaveWatch => _btnSaveWatch ?? (_btnSaveWatch = this.FindViewById<ImageView>(Resource.Id.btn_add_watch));

        private SwipeRefreshLayout _adsSwipeRefreshLayout;
        public SwipeRefreshLayout AdsSwipeRefreshLayout => _adsSwipeRefreshLayout ?? (_adsSwipeRefreshLayout = this.FindViewById<SwipeRefreshLayout>(Resource.Id.ads_srl));

        private ListView _adsListView;
        public ListView AdsListView => _adsListView ?? (_adsListView = this.FindViewById<ListView>(Resource.Id.ads_lv));

        private SwipeRefreshLayout _noResultsSwipeRefreshLayout;
        public SwipeRefreshLayout NoResultsSwipeRefreshLayout => _noResultsSwipeRefreshLayout ?? (_noResultsSwipeRefreshLayout = this.FindViewById<SwipeRefreshLayout>(Resource.Id.noads_srl));

        private LinearLayout _noadsfound;
        public LinearLayout noadsfound => _noadsfound ?? (_noadsfound = this.FindViewById<LinearLayout>(Resource.Id.noadsfound));

    }
}
