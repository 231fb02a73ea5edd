/*
 * Shows the ads found by the user's saved searches, one search at a time, with paging,
 * pull-to-refresh and a menu action that deletes the selected search. BindView runs once per
 * inflated root view. It wires the refresh, scroll and click handlers and starts BindResultList,
 * which loads the saved searches, fills the picker, selects the first one and loads its page 1
 * through Search. Search, scrolling and OnRefresh share _Page, _isLoading and isEmptyResult to
 * decide which page to request next and whether a request may start. SelectedId ties the picker,
 * the result query, the options menu and DeleteSearch together.
 */
using Android.Views;
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.SharedModels;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace quavelix.Droid.Fragments
{
    using global::Android.Runtime;


    /// <summary>
    /// Both swipe layouts register this fragment as their listener, so either pull gesture ends up
    /// in OnRefresh.
    /// </summary>
    public class SavedSearchesFragment : BaseFragment, SwipeRefreshLayout.IOnRefreshListener
    {


        private AdListViewAdapter _AdListViewAdapter;

        /// <summary>
        /// Set by the scroll handler before a page request and cleared when Search finishes, on
        /// success or failure, so only one scroll-triggered request runs at a time.
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// True when the last fetched page had no items; it stops scroll paging until a later
        /// Search returns rows.
        /// </summary>
        bool isEmptyResult;

        /// <summary>
        /// Number of the page last requested, counted from 1. Search(page) stores page + 1, so
        /// Search(0) asks for page 1, and after that the scroll handler's Search(_Page) asks for
        /// _Page + 1.
        /// </summary>
        int _Page = 0;

        View _rootView;

        /// <summary>
        /// Set only when the root view is inflated, so BindView runs once even though OnViewCreated
        /// runs again for the reused view.
        /// </summary>
        bool isFirstLoad;

        /// <summary>
        /// Id of the saved search whose results are shown. A null or 0 value hides the first menu
        /// item and makes DeleteSearch return at once.
        /// </summary>
        public long? SelectedId;

        /// <summary>
        /// Each view is looked up on first access and cached in the matching backing field below.
        /// </summary>
        public LinearLayout watchListContainer =>
            _watchListContainer
                ?? (_watchListContainer = this.FindViewById<LinearLayout>(Resource.Id.watchListContainer));

        public Spinner spnSearchList =>
            _spnSearchList
                ?? (_spnSearchList = this.FindViewById<Spinner>(Resource.Id.spnSearchList));

        public SwipeRefreshLayout AdsSwipeRefreshLayout =>
            _adsSwipeRefreshLayout
                ?? (_adsSwipeRefreshLayout = this.FindViewById<SwipeRefreshLayout>(Resource.Id.adsSwipeRefreshLayout));

        public ListView AdsListView =>
            _adsListView
                ?? (_adsListView = this.FindViewById<ListView>(Resource.Id.adsListView));

        public SwipeRefreshLayout NoResultsSwipeRefreshLayout =>
            _noResultsSwipeRefreshLayout
                ?? (_noResultsSwipeRefreshLayout = this.FindViewById<SwipeRefreshLayout>(Resource.Id.noResultsSwipeRefreshLayout));

        public LinearLayout AdsListNoResult =>
            _adsListNoResult
                ?? (_adsListNoResult = this.FindViewById<LinearLayout>(Resource.Id.adsListNoResult));


        LinearLayout _watchListContainer;

        Spinner _spnSearchList;

        SwipeRefreshLayout _adsSwipeRefreshLayout;

        ListView _adsListView;

        SwipeRefreshLayout _noResultsSwipeRefreshLayout;

        LinearLayout _adsListNoResult;


        public SavedSearchesFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public SavedSearchesFragment() { }
        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
        }

        public override void OnResume()
        {
            base.OnResume();

            this.GetMain().SetToolbarTitle(Strings.Fragment_SavedSearches_Title);

            // The adapter is created only in BindView, so this relies on OnViewCreated having run
            // first; it reloads page 1 only when a search is selected but nothing is shown yet.
            if (_AdListViewAdapter.Count == 0 && SelectedId.HasValue)
                TaskExt.RunSafe(() => Search(0));

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // The root view is inflated once and returned again on later calls, so the list,
            // adapter and picker keep their state when the fragment is shown again.
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.fragment_savedsearches, container, false);
                isFirstLoad = true;
            }

            return _rootView;
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            if (isFirstLoad)
            {
                isFirstLoad = false;

                BindView();
            }
        }

        void BindView()
        {
            AdsSwipeRefreshLayout.SetOnRefreshListener(this);

            NoResultsSwipeRefreshLayout.SetOnRefreshListener(this);


            var isCarfaxEnabled = false;
            // The setting is not waited for on the UI thread: when it arrives the adapter takes the
            // flag and redraws its rows; when the query fails the flag stays false.
            TaskExt.RunSafe(async () =>
            {
                var result = await new GetSystemSettingQuery() { Name = GetSystemSettingQuery.CarfaxEnabled }.Execute().ConfigureAwait(false);
                if (result.Success)
                {
                    isCarfaxEnabled = Convert.ToBoolean(result.Data);
                    this.RunOnUi(() => { _AdListViewAdapter.IsCarfaxEnabled = isCarfaxEnabled; _AdListViewAdapter.NotifyDataSetChanged(); });
                }
            });

            _AdListViewAdapter = new AdListViewAdapter(Activity);
            _AdListViewAdapter.IsCarfaxEnabled = isCarfaxEnabled;
            _AdListViewAdapter.RedirectToCarFax = RedirectByUrl;

            AdsListView.Adapter = _AdListViewAdapter;


            // Loads the next page when the last row comes into view and the list holds more than
            // 10 rows. Example: FirstVisibleItem 12 + VisibleItemCount 8 = 20 >= TotalItemCount
            // 20, and 20 > 10, so Search(_Page) runs. A list of 10 rows or fewer never pages.
            AdsListView.Scroll += (sender, args) =>
            {
                var endContent = args.FirstVisibleItem + args.VisibleItemCount >= args.TotalItemCount && args.TotalItemCount > 10;
                if (endContent && _isLoading == false && isEmptyResult == false)
                {
                    _isLoading = true;
                    TaskExt.RunSafe(() => Search(_Page));
                }
            };


            TaskExt.RunSafe(BindResultList);


            AdsListView.ItemClick += (sender, args) =>
            {
                // The click position indexes the adapter directly.
                var item = _AdListViewAdapter[args.Position];
                this.GetMain().GoToAdDetails(item.Id, item.Title, Android.Resource.Transition.SlideLeft, true);
            };
        }


        public void RedirectByUrl(string url)
        {
            Android.Content.Intent browserIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));

            StartActivity(browserIntent);
        }


        /// <summary>
        /// Loads the saved searches. With none it shows only the empty view. Otherwise it builds
        /// the picker entries, selects the first search and loads its page 1, keeping the progress
        /// indicator up until that page arrives.
        /// </summary>
        async Task BindResultList()
        {
            this.GetMain().ShowProgressLoading();


            var result = await new GetAdvertiserSearchResultsQuery().Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

            // On failure the progress indicator shown above is hidden; validation errors are
            // passed to ProceedValidations.
            if (!result.Success) { this.GetMain().HideProgress(); return; }


            if (result.Data.Count == 0)
            {
                this.RunOnUi(() =>
                {
                    watchListContainer.Visibility = ViewStates.Gone;
                    NoResultsSwipeRefreshLayout.Visibility = ViewStates.Visible;
                    AdsSwipeRefreshLayout.Visibility = ViewStates.Gone;
                });

                this.GetMain().HideProgress();
                return;
            }

            this.RunOnUi(() =>
            {
                watchListContainer.Visibility = ViewStates.Visible;
            });


            // Each entry carries the title and count, plus an italic red HTML marker when HasNew
            // is set. Example: Title "Cars", Count 12, HasNew false gives "Cars, 12".
            var items = result.Data.Select(r => new GetAdvertiserSearchResultsQuery.ResponseVm
            {
                Id = r.SearchResultId,
                Name = $@"{r.Title}, {r.Count}{(r.HasNew ? $" <i><font color=\"#ff0000\">{Strings.HasNew}</font></i>" : string.Empty)}",
            }).ToList();


            // Selection always resets to the first search, including after a delete.
            SelectedId = result.Data.FirstOrDefault()?.SearchResultId;


            // Rebuilding the menu makes OnPrepareOptionsMenu check SelectedId again.
            this.RunOnUi(() => this.GetMain().InvalidateOptionsMenu());


            this.RunOnUi(() =>
            {
                var adapter = new DropDownListAdapter(
                Activity,
                Resource.Layout.simple_spinner_item_2);

                spnSearchList.Adapter = adapter;

                // The spinner is made non-clickable, and selection goes through the
                // SimpleTouchAdapter settings set up below.
                spnSearchList.Clickable = false;

                spnSearchList.SetOnTouchListener(new SimpleTouchAdapter<GetAdvertiserSearchResultsQuery.ResponseVm, long>(
                Activity,
                adapter,
                items,
                settings =>
                {
                    settings.DialogTitle = Strings.Fragment_SavedSearches_Title;

                    settings.Selected = SelectedId.GetValueOrDefault();

                    // Picking a search (null gives a null SelectedId) refreshes the menu and
                    // reloads from page 1.
                    settings.OnSelect = (search) =>
                    {
                        SelectedId = search?.Id;

                        this.RunOnUi(() => this.GetMain().InvalidateOptionsMenu());

                        TaskExt.RunSafe(() => Search(0));
                    };
                }));
            });


            await Search(0).ConfigureAwait(false);
        }


        /// <summary>
        /// page is the number of the last loaded page, 0 for a fresh load. swipeDown tells it to
        /// stop the pull-to-refresh indicators when it finishes.
        /// </summary>
        public async Task Search(int page, bool swipeDown = false)
        {
            _Page = page + 1;

            this.GetMain().ShowProgressLoading();


            var result = await new GetAdvertiserSearchResultExecuteQuery
            {
                SearchResultId = SelectedId,
                Sort = SortBy.DateDesc,
                Page = _Page
            }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

            if (!result.Success)
            {
                // _Page goes back to the value passed in, so the next scroll asks for the same
                // page again.
                _Page = page;
                _isLoading = false;
                this.GetMain().HideProgress();
                if (swipeDown)
                    this.RunOnUi(() => { NoResultsSwipeRefreshLayout.Refreshing = false; AdsSwipeRefreshLayout.Refreshing = false; });
                return;
            }


            this.RunOnUi(() =>
            {
                isEmptyResult = result.Data.Items.Count == 0;

                // The second argument is true only when page 1 was requested.
                _AdListViewAdapter.SetItems(result.Data.Items, _Page == 1);

                if (swipeDown)
                {
                    if (NoResultsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                        NoResultsSwipeRefreshLayout.Refreshing = false;

                    if (AdsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                        AdsSwipeRefreshLayout.Refreshing = false;
                }

                // With rows in the adapter the list is shown and the empty view hidden.
                var hasItems = _AdListViewAdapter.Count > 0;

                NoResultsSwipeRefreshLayout.Visibility = hasItems ? ViewStates.Gone : ViewStates.Visible;

                AdsSwipeRefreshLayout.Visibility = hasItems ? ViewStates.Visible : ViewStates.Gone;


                // A fresh load scrolls the list back to the top.
                if (_Page == 1) AdsListView.SetSelection(0);
            });

            this.GetMain().HideProgress();

            _isLoading = false;
        }


        /// <summary>
        /// Starts the indicator of whichever layout is visible, then reloads page 1; Search stops
        /// the indicator afterwards.
        /// </summary>
        public void OnRefresh()
        {
            if (NoResultsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                NoResultsSwipeRefreshLayout.Refreshing = true;

            if (AdsSwipeRefreshLayout.Visibility == ViewStates.Visible)
                AdsSwipeRefreshLayout.Refreshing = true;


            TaskExt.RunSafe(() => Search(0, swipeDown: true));
        }


        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            // The first menu item is visible only while a search is selected.
            menu.GetItem(0).SetVisible(SelectedId.GetValueOrDefault() != 0);

            base.OnPrepareOptionsMenu(menu);
        }


        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.actions_saved_search, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.actions_remove:
                    TaskExt.RunSafe(DeleteSearch);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        async Task DeleteSearch()
        {
            if (SelectedId.GetValueOrDefault() == 0) return;

            this.GetMain().ShowProgressLoading();

            await new DeleteSearchResultCommand
            {
                Id = SelectedId.GetValueOrDefault()
            }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

            // The list is reloaded whatever the command returned, and this reselects the first
            // remaining search when any are left.
            await BindResultList().ConfigureAwait(false);
        }
    }
}
