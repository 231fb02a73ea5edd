/*
 * Shows one ad, or a swipeable run of ads, inside a pager or a single child frame, and adds save
 * and share menu actions for it. The pager path builds an adapter over AdItems, opens it at
 * Position, and asks the adapter for more ads once the selected page nears the end, appending them
 * on the UI thread. The static AdId, AdUrl and AdTitle drive the single-ad frame, the share intent
 * and the saved-state query and toggle, so they must be set before the view is bound and the menu
 * created. Position and AdItems are written to the saved bundle and read back in OnCreate, and the
 * drawer is locked closed while the fragment is resumed.
 */
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using Android.Widget;
using quavelix.Data.Base;
using quavelix.Data.Res;
using quavelix.Data.SharedModels;
using quavelix.Droid.Components;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.Fragment.App;
using AndroidX.Core.App;
using AndroidX.Core.View;
using Newtonsoft.Json;
using Android.Content;
using quavelix.Data.Extensions;
using quavelix.Data.Commands;
using quavelix.Data.Queries;
using quavelix.Data.Shared;
using ShareActionProvider = AndroidX.AppCompat.Widget.ShareActionProvider;

namespace quavelix.Droid.Fragments
{
    public class AdDetailHolderFragment : BaseFragment
    {
        private PazarViewPager _adPager;
        /// <summary>
        /// Looked up on first access and cached, so it is only valid once the root view exists.
        /// </summary>
        public PazarViewPager AdPager => _adPager ?? (_adPager = this.FindViewById<PazarViewPager>(Resource.Id.pager_adholder));

        private LinearLayout _ad_frame;
        public LinearLayout ad_frame => _ad_frame ?? (_ad_frame = this.FindViewById<LinearLayout>(Resource.Id.ad_frame));

        /// <summary>
        /// Static, so every instance of this fragment reads and overwrites the same ad id, url and
        /// title.
        /// </summary>
        public static long AdId { get; set; }
        public static string AdUrl { get; set; }
        public static string AdTitle { get; set; }
        /// <summary>
        /// When true, BindView shows the single ad in ad_frame and ignores AdItems.
        /// </summary>
        public bool ForStores{ get; set; }

        /// <summary>
        /// Index of the ad on screen, kept current by the page-selected handler and saved with the
        /// instance state.
        /// </summary>
        private int Position;
        private ShareActionProvider _shareActionProvider;
        private IMenuItem _addToFavoritesMenuItem;

        private View _rootView;

        public IList<AdData> AdItems { get; private set; }
        public AdDetailsFragmentPagerAdapter AdDetailsFragmentPagerAdapter;

        public AdDetailHolderFragment()
        {

        }
        /// <summary>
        /// The list is kept by reference, so later AddItems calls on the adapter do not change it
        /// here.
        /// </summary>
        public AdDetailHolderFragment(IList<AdData> adItems, int position)
        {
            Position = position;
            AdItems = adItems;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            Crashlytics.Crashlytics.SetString("WhereLast", "Create AdDetailHolder");
            base.OnCreate(savedInstanceState);
            // Restores what OnSaveInstanceState wrote; AdItems comes back as a new list
            // deserialized from JSON, not the instance first passed in.
            if (savedInstanceState != null)
            {
                Position = savedInstanceState.GetInt("position");
                AdItems = JsonConvert.DeserializeObject<List<AdData>>(savedInstanceState.GetString("addItems"));
            }
            // Needed for OnCreateOptionsMenu and OnOptionsItemSelected to be called for this
            // fragment.
            HasOptionsMenu = true;
        }

        /// <summary>
        /// Set only when a new root view is inflated, so BindView runs once per root view and not
        /// again when a cached view is returned.
        /// </summary>
        private bool _isFirstLoading;
        private bool IsAdSaved;

        public override void OnResume()
        {
            Crashlytics.Crashlytics.SetString("WhereLast", "Resume AdDetailHolder");
            base.OnResume();

            this.GetMain()?.DrawerLayout.SetDrawerLockMode(global::AndroidX.DrawerLayout.Widget.DrawerLayout.LockModeLockedClosed,
                                                           this.GetMain().DrawerLayout.FindViewById(Resource.Id.left_drawer));

            // Guards against a position restored from state that no longer fits the list, for
            // example when AdItems came back empty; the title is then left unchanged.
            if (Position < AdItems.Count() && Position >= 0)
            {
                string title = AdItems[Position].Title;
                // A null title falls back to the generic ads list title.
                this.GetMain().SetToolbarTitle(title != null ? title : Strings.Fragment_AdsList_Title);
            }
        }

        public override void OnPause()
        {
            Crashlytics.Crashlytics.SetString("WhereLast", "Pause AdDetailHolder");
            base.OnPause();

            // Undoes the lock applied in OnResume so other screens get a working drawer.
            this.GetMain()?.DrawerLayout.SetDrawerLockMode(global::AndroidX.DrawerLayout.Widget.DrawerLayout.LockModeUnlocked,
                                                           this.GetMain().DrawerLayout.FindViewById(Resource.Id.left_drawer));
        }

        /// <summary>
        /// The inflated view is kept in _rootView and reused, so coming back to this fragment keeps
        /// the pager and its pages instead of rebuilding them.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Saves View Hierarchy State
            if (_rootView == null)
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                _rootView = inflater.Inflate(Resource.Layout.AdDetailsHolder, container, false);
                _isFirstLoading = true;
            }
            return _rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (_isFirstLoading)
            {
                _isFirstLoading = false;
                BindView();
            }
        }

        private void BindView()
        {
            if (ForStores)
            {
                AdPager.Visibility = ViewStates.Gone;
                ad_frame.Visibility = ViewStates.Visible;
                // AdFragment gets the static id and title, not an entry from AdItems.
                var fragment = new AdFragment(AdId, AdTitle);
                var fragmentTransaction = ChildFragmentManager.BeginTransaction();
                fragmentTransaction.Replace(Resource.Id.ad_frame, fragment, "MainFragment")
                                   .SetTransition(17760263);
                // Adds the child transaction to the child back stack, so Back first pops the ad
                // frame inside this fragment.
                fragmentTransaction.AddToBackStack(null);
                fragmentTransaction.Commit();
            }
            else
            {
                this.RunOnUi(() =>
                {
                    // Pages are built from ChildFragmentManager, so they are kept, stopped and
                    // destroyed with this fragment.
                    AdDetailsFragmentPagerAdapter = new AdDetailsFragmentPagerAdapter(ChildFragmentManager);
                    if (AdItems.Any())
                        AdDetailsFragmentPagerAdapter.AddItems(AdItems);
                    // Subscribed once per adapter build; when the page is within 50 of the
                    // adapter's end and no load is running, a fetch starts, for example Count 60
                    // and Position 11 gives 11 > 10 and loads more.
                    AdPager.PageSelected += (sender, args) =>
                    {
                        Position = args.Position;
                        if (args.Position > AdDetailsFragmentPagerAdapter.Count - 50 && !AdDetailsFragmentPagerAdapter.IsLoading)
                        {
                            // Set before the fetch starts so that quick swipes do not start a
                            // second fetch; clearing it is left to the adapter.
                            AdDetailsFragmentPagerAdapter.IsLoading = true;
                            TaskExt.RunSafe(FetchNext);
                        }
                    };
                    var offsetPageLimit = 2;
                    // Keeps at most two pages on each side alive; with fewer pages it uses Count -
                    // 1, for example 2 ads gives a limit of 1.
                    AdPager.OffscreenPageLimit = AdDetailsFragmentPagerAdapter.Count > offsetPageLimit ? offsetPageLimit : AdDetailsFragmentPagerAdapter.Count - 1;
                    AdPager.Adapter = AdDetailsFragmentPagerAdapter;
                    // Set after the adapter is attached so the pager can move to the restored
                    // page.
                    AdPager.CurrentItem = Position;
                    AdDetailsFragmentPagerAdapter.NotifyDataSetChanged();
                });
            }
		} 

        /// <summary>
        /// Runs off the UI thread because of ConfigureAwait(false), so the adapter is only changed
        /// inside RunOnUi.
        /// </summary>
        private async Task FetchNext()
        {
            var ads = await AdDetailsFragmentPagerAdapter.PopulateNextAds()
                                                          .ConfigureAwait(false);
            // A null result adds nothing.
            if (ads != null)
            {
                this.RunOnUi(() =>
                {
                    AdDetailsFragmentPagerAdapter.AddItems(ads);
                });
            }
		} 

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.adDetails, menu);

            _addToFavoritesMenuItem = menu.FindItem(Resource.Id.menu_ad_details_save);

            var shareMenu = menu.FindItem(Resource.Id.menu_ad_details_share);
            // An AdId of 0 means no single ad is known, so save and share are hidden and the share
            // intent and saved-state query are skipped.
            if (AdId == 0)
            {
                _addToFavoritesMenuItem.SetVisible(false);
                shareMenu.SetVisible(false);
                return;
            }
            _addToFavoritesMenuItem.SetVisible(true);
            shareMenu.SetVisible(true);

            _shareActionProvider = (ShareActionProvider)MenuItemCompat.GetActionProvider(shareMenu);
            // Fetch and store ShareActionProvider
            string subject = AdTitle;
            string body = AdUrl;
            Intent sendIntent = ShareCompat.IntentBuilder.From(Activity)
                .SetType("text/plain")
                .SetSubject(subject)
                .SetText(body)
                .Intent;
            // The same subject and text are also put as explicit intent extras.
            sendIntent.PutExtra(Intent.ExtraSubject, subject);
            sendIntent.PutExtra(Intent.ExtraText, body);

            if (_shareActionProvider != null)
                _shareActionProvider.SetShareIntent(sendIntent);

            // Queries the saved state in the background; the icon is changed only when the ad is
            // found saved.
            TaskExt.RunSafe(GetSaveAdState);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutInt("position", Position);
            // The whole list is written as JSON under "addItems", so the bundle grows with the
            // number of ads loaded.
            outState.PutString("addItems", JsonConvert.SerializeObject(AdItems));
            // Writes the bundle to a temporary parcel only to measure its byte size, and records
            // it in Crashlytics when it exceeds 400000.
            using (Parcel p = Parcel.Obtain())
            {
                p.WriteBundle(outState);
                var dataSize = p.DataSize();
                if (dataSize > 400000)
                {
                    Crashlytics.Crashlytics.SetString("AdDetailHolderParcel", dataSize.ToString());
                }
            }
            base.OnSaveInstanceState(outState);
        }

        private async Task GetSaveAdState()
        {
            var visitedSaved = await new AppIsSavedVisitedAdQuery
            {
                AdId = AdId,
                IsSaved = true
            }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);
            // On a failed query or a not-saved result nothing changes, so IsAdSaved stays false
            // and the icon keeps its default.
            if (visitedSaved.Success && visitedSaved.Data)
            {
                IsAdSaved = true;
                UpdateSavedIcon();
            }
		}

        /// <summary>
        /// Can be called from background continuations, so the icon change is posted to the UI
        /// thread.
        /// </summary>
        private void UpdateSavedIcon()
        {
            this.RunOnUi(() =>
            {
                _addToFavoritesMenuItem.SetIcon(IsAdSaved ? Resource.Drawable.icon_save_active : Resource.Drawable.icon_save);
            });
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_ad_details_save:
                    // A logged-out user gets a toast and the item is still reported as handled.
                    if (!PazarSettings.IsLoggedIn)
                    {
                        Activity.ShowToast(Strings.Menu_AdDetails_SaveWatch_NotRegistered);
                        return true;
                    }
                    TaskExt.RunSafe(_AddToFavorites);
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
		}

        /// <summary>
        /// The flag and icon flip before the command is sent, so the UI responds at once; the old
        /// value chooses between clearing and saving the ad.
        /// </summary>
        private async Task _AddToFavorites()
        {
            var isSaved = IsAdSaved;
            IsAdSaved = !IsAdSaved;
            UpdateSavedIcon();
            // A saved ad is cleared, an unsaved one is saved; both calls pass IsVisited false.
            if (isSaved)
            {
                await new AppClearVisitedSavedCommand
                {
                    AdId = AdId,
                    IsVisited = false,
                }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);
            }
            else
            {
                await new AppSaveOrVisitAdCommand
                {
                    AdId = AdId,
                    IsVisited = false
                }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);
            }
        } 
	}
}
