/*
 * Shows a paged list of saved ads from the shared SavedAds query and lets the user select rows and
 * remove them. The view is inflated and bound once; Search loads a page, and scrolling to the end
 * asks for the next one. A long press switches between browsing, where a tap opens the ad's
 * details, and delete mode, where taps change the selection, the toolbar shows the count and the
 * first menu item appears. Deleting sends one command per selected ad, leaves delete mode and
 * reloads from page 1.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using Java.Lang;
using quavelix.Data.Base;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.SharedModels;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;
using static quavelix.Droid.Extensions.ValidationExtensions;
using static Android.Resource;

namespace quavelix.Droid.Fragments
{
    public partial class SavedAdsFragment : BaseFragment
    {
        private AdListViewAdapter AdListViewAdapter;
        private View _rootView;
        private bool isFirstLoad = false;
        private bool isEmptyResult = false;
        private bool _isLoading;
        /// <summary>
        /// True while rows are being chosen for removal; it decides what a tap does, the toolbar
        /// title and whether the first menu item is visible.
        /// </summary>
        private bool DeleteMode = false;
        private int _Page = 0;
        public SavedAdsFragment() { }
        public SavedAdsFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this the fragment's menu callbacks are not called and the delete item never
            // shows.
            HasOptionsMenu = true;
        }

        public override void OnResume()
        {
            base.OnResume();
            this.GetMain().SetToolbarTitle(Strings.Fragment_SavedAds_Title);
            // An empty list, also after a previous load, is asked again from page 1.
            if (AdListViewAdapter.Count == 0)
                TaskExt.RunSafe(() => Search(0));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (_rootView == null)
            {
                // Inflating against the container without attaching gives the root the container's
                // layout parameters while leaving the adding to the fragment manager.
                _rootView = inflater.Inflate(Resource.Layout.fragment_saved_ads, container,attachToRoot:false);
                isFirstLoad = true;
            }
            return _rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (isFirstLoad)
            {
                isFirstLoad = false;
                BindView();
            }
        }

        private void BindView()
        {
            AdListViewAdapter = new AdListViewAdapter(Activity);

            bool isCarfaxEnabled = false;
            // The setting query is not waited for on the UI thread: when it finishes the adapter
            // takes its flag and redraws its rows. If the query fails, the flag stays false.
            TaskExt.RunSafe(async () =>
            {
                ResultData<string> result = await new GetSystemSettingQuery()
                {
                    Name = GetSystemSettingQuery.CarfaxEnabled
                }.Execute().ConfigureAwait(false);

                if (result.Success)
                {
                    isCarfaxEnabled = Convert.ToBoolean(result.Data);
                    this.RunOnUi(() => { AdListViewAdapter.IsCarfaxEnabled = isCarfaxEnabled; AdListViewAdapter.NotifyDataSetChanged(); });
                }
            });

            // Gives the adapter the local's value before the query result is known; the callback
            // above overrides it on success.
            AdListViewAdapter.IsCarfaxEnabled = isCarfaxEnabled;

            AdListViewAdapter.RedirectToCarFax = RedirectByUrl;
            AdsListView.Adapter = AdListViewAdapter;

            AdsListView.Scroll += (sender, args) =>
            {
                bool endContent = (args.FirstVisibleItem + args.VisibleItemCount >= args.TotalItemCount) && (args.TotalItemCount > 10);

                if (endContent && !_isLoading && !isEmptyResult)
                {
                    // Set before the search starts, so the scroll events that keep arriving during
                    // the load start no second request; Search clears it.
                    _isLoading = true;
                    TaskExt.RunSafe(() => Search(_Page));
                }
            };
            AdsListView.ItemClick += (sender, args) =>
            {
                // In delete mode a tap only passes the row to the adapter's selection and
                // refreshes the title count.
                if (DeleteMode)
                {
                    AdListViewAdapter.SetSelection(args.Position);
                    UpdateItemsSelected();
                }
                else
                {
                    var adVm = AdListViewAdapter[args.Position];
                    this.GetMain().GoToAdDetails(adVm.Id, adVm.Title, Android.Resource.Transition.SlideLeft, true);
                }
            };
            AdsListView.ItemLongClick += (sender, args) =>
            {
                // A long press toggles the mode and always starts from an empty selection;
                // entering selects the pressed row, leaving restores the plain list title.
                DeleteMode = !DeleteMode;
                AdListViewAdapter.ClearSelections();
                if (DeleteMode)
                {
                    AdListViewAdapter.SetSelection(args.Position);
                }
                UpdateItemsSelected();
            };
        }

        /// <summary>
        /// Opens the url with an ACTION_VIEW intent, letting the system pick an activity that can
        /// show it.
        /// </summary>
        public void RedirectByUrl(string url)
        {
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            StartActivity(intent);
        }
        private void UpdateItemsSelected()
        {
            this.RunOnUi(() =>
            {
                if (DeleteMode)
                {
                    this.GetMain().SetToolbarTitle(string.Format(Strings.Fragment_SavedAds_Selected, AdListViewAdapter.GetSelectionCount()));
                }
                else
                {
                    this.GetMain().SetToolbarTitle(Strings.Fragment_SavedAds_Title);
                }
                // Makes the menu be prepared again, so OnPrepareOptionsMenu shows or hides the
                // delete item for the new DeleteMode.
                this.GetMain().InvalidateOptionsMenu();
            });       
        }
        private async Task Search(int page)
        {
            // _Page becomes the page asked for: Search(0) loads page 1, the only page for which
            // SetItems gets true, and Search(2) loads page 3.
            _Page = page + 1;
            this.GetMain().ShowProgressLoading();
            StaticPersistance.Instance.SavedAds.Page = _Page;
            var result = await StaticPersistance.Instance.SavedAds
                .Execute()
                .ConfigureAwait(false);
            // A failed page leaves the previous page in Result; it is not shown again, and the
            // failed page is asked again by the next scroll.
            if (!result.Success) { _Page = page; this.GetMain().HideProgress(); _isLoading = false; return; }
            // View updates go through RunOnUi because the await above does not return to the UI
            // thread.
            this.RunOnUi(() =>
            {
                isEmptyResult = (StaticPersistance.Instance.SavedAds.Result.Items.Count == 0);
                AdListViewAdapter.SetItems(StaticPersistance.Instance.SavedAds.Result.Items, (_Page == 1));
                bool haveResult = (AdListViewAdapter.Count > 0);
                // Only one of the list and the empty panel is visible; an empty first page shows
                // the panel.
                AdsListNoResult.Visibility = haveResult ? ViewStates.Gone : ViewStates.Visible;
                AdsListView.Visibility = haveResult ? ViewStates.Visible : ViewStates.Gone;
                if (_Page == 1)
                    AdsListView.SetSelection(0);
            });
            this.GetMain().HideProgress();
            _isLoading = false;
        }
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            // The first item of the inflated menu is shown only in delete mode.
            menu.GetItem(0).SetVisible(DeleteMode);
            base.OnPrepareOptionsMenu(menu);
        }
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.saved_ads_menu, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.savedads_delete:
                    // The deletion runs in the background; returning true marks the item as
                    // handled so it is not passed on to the base class.
                    TaskExt.RunSafe(DeleteItems);
                    return true;
                default:
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }
        private async Task DeleteItems()
        {
            this.RunOnUi(() =>
            {
                this.GetMain().ShowProgressSubmitting();
            });
            // Commands are awaited one at a time in the order the adapter returns the selections;
            // errors reported to the callback go to ProceedValidations.
            foreach (long adId in AdListViewAdapter.GetSelections())
            {
                await new AppClearVisitedSavedCommand()
                {
                    AdId = adId,
                    IsVisited = false
                }
                .Execute(error => this.ProceedValidations(error, null))
                .ConfigureAwait(false);
            }
            // Delete mode is left only after every command has been awaited, and the list is then
            // rebuilt from the query's page 1.
            this.RunOnUi(() =>
            {
                AdListViewAdapter.ClearSelections();
                DeleteMode = false;
                UpdateItemsSelected();  
            });
           
            await Search(0).ConfigureAwait(false);
        }
    }
}
