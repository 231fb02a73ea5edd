/*
 * Runs the app's single activity: it owns the drawers, the toolbar, the progress overlay and the
 * fragment that fills the content area, and every navigation call ends in LoadMainFragment. The
 * left menu is rebuilt by BuildLeftMenu from the login state and the unread chat count, which
 * CheckUnreadCount fetches only while FlagCheckUnreadCount is set. The right drawer edits the
 * shared StaticPersistance search queries through pickers wired in InitRightDrawer, and its Search
 * and Reset buttons send the user back to a listing. Push messages arrive through the launch
 * intent, OnNewIntent or queued popups, and HandlePushMessage turns each into a screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using quavelix.Data.Base;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Models;
using quavelix.Data.Notifications;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;
using quavelix.Droid.Components.Bridge;
using quavelix.Droid.Extensions;
using quavelix.Droid.Extensions.SocialMediaService;
using quavelix.Droid.Fragments;
using quavelix.Droid.Helpers;
using AlertDialog = Android.App.AlertDialog;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace quavelix.Droid
{
    /// <summary>
    /// Hosts every screen as the fragment tagged "MainFragment", with the toolbar, the progress
    /// overlay, the navigation drawer on the left and the filter drawer on the right. Every
    /// public method may be called off the UI thread and posts its UI work itself.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// Every screen put into content_frame by LoadMainFragment carries this tag.
        /// </summary>
        private const string MainFragmentTag = "MainFragment";

        /// <summary>
        /// Called with the keyboard height in pixels, once each time CheckKeyboard sees the
        /// keyboard go from closed to open.
        /// </summary>
        public static Action<int> OnKeyboardOpened { get; set; }

        /// <summary>
        /// Called once each time the keyboard goes from open to closed.
        /// </summary>
        public static Action OnKeyboardClosed { get; set; }

        /// <summary>
        /// Set when the unread chat count may have changed; the left menu's chat badge is
        /// refreshed the next time the activity looks.
        /// </summary>
        public static bool FlagCheckUnreadCount { get; set; }

        /// <summary>
        /// Assigned in OnCreate; the public methods that touch it assume OnCreate has run.
        /// </summary>
        public DrawerLayout DrawerLayout { get; private set; }

        /// <summary>
        /// The view whose visible frame is measured to detect the keyboard.
        /// </summary>
        public View rootContainer { get; private set; }

        /// <summary>
        /// Hidden when the activity is created; tapping it pushes the ad creation screen onto the
        /// back stack.
        /// </summary>
        public View InsertAdBtn { get; private set; }

        /// <summary>
        /// Stays null until InitRightDrawer runs, and LoadCategoryProperties uses it.
        /// </summary>
        public CategoryFilterPropertiesAdapter CategoryFilterPropertiesAdapter { get; private set; }

        private Toolbar _toolbar;
        private View _progressOverlay;
        private TextView _progressText;
        private TextView _menuHeader;
        private ListView _menuList;
        /// <summary>
        /// Each position matches the row at the same position in the left menu's adapter;
        /// BuildLeftMenu replaces both together.
        /// </summary>
        private List<KeyValuePair<string, Action>> _menuItems = new List<KeyValuePair<string, Action>>();
        /// <summary>
        /// The last count fetched from the server; BuildLeftMenu shows it in the chat row when
        /// above zero.
        /// </summary>
        private int _unreadCount;
        /// <summary>
        /// The last keyboard state reported, so the callbacks fire only on a change.
        /// </summary>
        private bool _keyboardOpen;

        public MainActivity()
        {
        }

        /// <summary>
        /// Used by the Android runtime when it re-creates this managed object for an existing Java
        /// instance.
        /// </summary>
        protected MainActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The order matters: the layout must be set before any view is looked up, and the filter
        /// panel is added before the first screen is chosen.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Written in full: inside quavelix.Droid the simple name Platform is this app's namespace.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Pairs with the save in OnSaveInstanceState, so Bridge gets back what it stored for
            // this activity.
            Bridge.restoreInstanceState(this, savedInstanceState);
            SetContentView(Resource.Layout.activity_main);

            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            rootContainer = FindViewById(Resource.Id.ApplicationContainer);
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolbar);
            // The toolbar's navigation icon opens the left menu.
            _toolbar.NavigationClick += (sender, args) => DrawerLayout.OpenDrawer(GravityCompat.Start);
            _progressOverlay = FindViewById(Resource.Id.progress_overlay);
            _progressText = FindViewById<TextView>(Resource.Id.progress_text);

            var insertAdBtn = FindViewById<Button>(Resource.Id.insert_ad_btn);
            insertAdBtn.Text = Strings.Menu_Top_Button_CreateAd;
            InsertAdBtn = insertAdBtn;
            InsertAdBtn.Visibility = ViewStates.Gone;
            // Ad creation is pushed onto the back stack, so back returns to the current screen.
            InsertAdBtn.Click += (sender, args) => LoadMainFragment(new InsertAdFragment(), addtoStack: true);

            _menuHeader = FindViewById<TextView>(Resource.Id.left_menu_header);
            _menuList = FindViewById<ListView>(Resource.Id.left_menu_list);
            // The drawer closes before the action runs; the tapped position indexes the action
            // list built with the adapter.
            _menuList.ItemClick += (sender, args) =>
            {
                DrawerLayout.CloseDrawers();
                _menuItems[args.Position].Value();
            };
            // Opening any drawer asks for a fresh unread count, which CheckUnreadCount does only
            // when flagged and logged in.
            DrawerLayout.DrawerOpened += (sender, args) => CheckUnreadCount();
            BuildLeftMenu();

            // GlobalLayout fires on every layout pass; CheckKeyboard turns those passes into open
            // and close events.
            rootContainer.ViewTreeObserver.GlobalLayout += (sender, args) => CheckKeyboard();

            // The filter panel is added before the first screen, so its resume (which locks the
            // drawers) comes before the screen unlocks its own panel.
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.right_menu_container, new RightMenuFragment())
                .CommitAllowingStateLoss();

            // Only a fresh start picks the first screen: a push message in the launch intent wins,
            // and otherwise home is shown. After recreation the restored fragments stay as they
            // were.
            if (savedInstanceState == null && !HandlePushMessage(Intent))
                GotoHome();
        }

        /// <summary>
        /// With SingleTop a new launch reaches this instance here. Without a push message the
        /// current screen stays.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            HandlePushMessage(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // While the activity is resumed, new popups are shown at once through this action;
            // OnPause clears it so they wait in the queue.
            MainApplication.ShowToastAction = () => this.RunOnUi(ShowNextPopup);
            // Popups queued while the activity was away are shown now.
            ShowNextPopup();
            // Picks up an unread count change flagged while the activity was away.
            CheckUnreadCount();
        }

        protected override void OnPause()
        {
            // Cleared before pausing, so no popup is shown on an activity that is not in front.
            MainApplication.ShowToastAction = null;
            base.OnPause();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Lets Bridge store its own state in the same bundle after the framework has written
            // its part.
            Bridge.saveInstanceState(this, outState);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The Facebook sign-in only completes through this forwarded result.
            AndroidFacebookService.Instance.OnActivityResult(requestCode, (int)resultCode, data);
            // A Google credential save that asked the user goes on here.
            if (requestCode == LoginFragment.RC_RESOLUTION_ASK)
                Reload();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Hands the result to the permissions plugin so a permission request it started can
            // complete.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnBackPressed()
        {
            // Back closes an open drawer first and only leaves the screen when both drawers are
            // closed.
            if (DrawerLayout.IsDrawerOpen(GravityCompat.Start) || DrawerLayout.IsDrawerOpen(GravityCompat.End))
            {
                DrawerLayout.CloseDrawers();
                return;
            }
            base.OnBackPressed();
        }

        /// <summary>
        /// A null title shows as empty; nothing happens when there is no action bar.
        /// </summary>
        public void SetToolbarTitle(string title)
        {
            this.RunOnUi(() =>
            {
                if (SupportActionBar != null)
                    SupportActionBar.Title = title ?? string.Empty;
            });
        }

        public void ShowProgressLoading()
        {
            ShowProgress(Strings.Progress_Loading_Title);
        }

        public void ShowProgressSubmitting()
        {
            ShowProgress(Strings.Progress_Submit_Title);
        }

        /// <summary>
        /// One overlay, not counted: showing twice and hiding once leaves it hidden.
        /// </summary>
        private void ShowProgress(string title)
        {
            this.RunOnUi(() =>
            {
                // The overlay shows the title on one line and the wait text on the next.
                _progressText.Text = title + "\n" + Strings.Global_PleaseWait;
                _progressOverlay.Visibility = ViewStates.Visible;
            });
        }

        public void HideProgress()
        {
            this.RunOnUi(() => _progressOverlay.Visibility = ViewStates.Gone);
        }

        /// <summary>
        /// Locks the filter drawer closed with both panels hidden; the navigation drawer stays
        /// usable.
        /// </summary>
        public void LockDrawers()
        {
            this.RunOnUi(() =>
            {
                DrawerLayout.CloseDrawer(GravityCompat.End);
                DrawerLayout.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed, GravityCompat.End);
                // Both filter panels are hidden, so neither can show if the drawer is opened later
                // from code.
                FindViewById(Resource.Id.framelayout).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.content_drawerfilters).Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Shows the given filter panel as the filter drawer's content and unlocks that drawer.
        /// </summary>
        public void UnlockDrawer(int panelId)
        {
            // The two panels are exclusive. Passing framelayout shows it and hides
            // content_drawerfilters, and the reverse holds too. Any other id hides both, but the
            // drawer is still unlocked.
            this.RunOnUi(() =>
            {
                FindViewById(Resource.Id.framelayout).Visibility =
                    panelId == Resource.Id.framelayout ? ViewStates.Visible : ViewStates.Gone;
                FindViewById(Resource.Id.content_drawerfilters).Visibility =
                    panelId == Resource.Id.content_drawerfilters ? ViewStates.Visible : ViewStates.Gone;
                DrawerLayout.SetDrawerLockMode(DrawerLayout.LockModeUnlocked, GravityCompat.End);
            });
        }

        /// <summary>
        /// Unlike LockDrawers, only the given panel is hidden; the other keeps its visibility.
        /// </summary>
        public void LockDrawer(int panelId)
        {
            this.RunOnUi(() =>
            {
                DrawerLayout.CloseDrawer(GravityCompat.End);
                DrawerLayout.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed, GravityCompat.End);
                FindViewById(panelId).Visibility = ViewStates.Gone;
            });
        }

        public void SearchAdsOpenSearch()
        {
            this.RunOnUi(() => DrawerLayout.OpenDrawer(GravityCompat.End));
        }

        /// <summary>
        /// Wires the filter drawer's pickers to the shared listing and store queries. Called by
        /// RightMenuFragment once it has put the saved search text and flags in place.
        /// </summary>
        public void InitRightDrawer()
        {
            // The current query is read once for the initial selections. The handlers below always
            // write to StaticPersistance.Instance.SearchListing, so they follow a query object
            // that has been replaced.
            var search = StaticPersistance.Instance.SearchListing;

            var cbOnline = DrawerLayout.FindViewById<CheckBox>(Resource.Id.cb_online);
            cbOnline.Text = Strings.Fragment_Search_IsOnline;
            // The boxes' checked state is not set here, only their text and the write-back into
            // the query.
            cbOnline.CheckedChange += (sender, args) => StaticPersistance.Instance.SearchListing.IsOnline = args.IsChecked;
            var cbImagesOnly = DrawerLayout.FindViewById<CheckBox>(Resource.Id.cb_images_only);
            cbImagesOnly.Text = Strings.Fragment_Search_ImagesOnly;
            cbImagesOnly.CheckedChange += (sender, args) => StaticPersistance.Instance.SearchListing.ImagesOnly = args.IsChecked;

            // Created here, so CategoryFilterPropertiesAdapter is null until the right drawer has
            // been wired.
            CategoryFilterPropertiesAdapter = new CategoryFilterPropertiesAdapter(this);
            var properties = DrawerLayout.FindViewById<RecyclerView>(Resource.Id.rv_filter_properties);
            properties.SetLayoutManager(new LinearLayoutManager(this));
            properties.SetAdapter(CategoryFilterPropertiesAdapter);

            var category = FilterSpinner(Resource.Id.spn_filter_category);
            // Choosing a category drops the property filters, since they belong to the old
            // category. It then loads the new category's properties, and that load also refreshes
            // the price choices.
            category.SetOnTouchListener(new MultiLevelTouchAdapter<Categories>(this, (ArrayAdapter)category.Adapter, settings =>
            {
                settings.DialogTitle = Strings.Fragment_AdsList_Search_Category_All;
                settings.AllowTopSelection = true;
                // The top row stands for every category.
                settings.GetAllItemsTitle = parentId => new Categories { Title = Strings.Options_All };
                settings.GetAllItems = () => new Repository<Categories>().GetAll();
                settings.GetTitle = id => new GetCategoryBreadCrumbsQuery(id).Execute();
                settings.SelectedId = search.CategoryId;
                settings.OnSelect = item =>
                {
                    StaticPersistance.Instance.SearchListing.CategoryId = item.Id;
                    StaticPersistance.Instance.SearchListing.Prop = null;
                    TaskExt.RunSafe(() => LoadCategoryProperties(item.Id));
                };
            }));

            var location = FilterSpinner(Resource.Id.spn_filter_location);
            location.SetOnTouchListener(new MultiLevelTouchAdapter<Locations>(this, (ArrayAdapter)location.Adapter, settings =>
            {
                settings.DialogTitle = Strings.Fragment_AdsList_Search_Location_All;
                settings.AllowTopSelection = true;
                settings.GetAllItemsTitle = parentId => new Locations { Name = Strings.Options_All };
                settings.GetAllItems = () => new Repository<Locations>().GetAll();
                settings.GetTitle = id => new GetLocationBreadCrumbsQuery(id).Execute();
                settings.SelectedId = search.LocationId;
                // Picking a location only changes the query; nothing else reloads.
                settings.OnSelect = item => StaticPersistance.Instance.SearchListing.LocationId = item.Id;
            }));

            var make = FilterSpinner(Resource.Id.spn_filter_make);
            make.SetOnTouchListener(new MultiLevelTouchAdapter<CarMakes>(this, (ArrayAdapter)make.Adapter, settings =>
            {
                settings.DialogTitle = Strings.Options_All;
                settings.AllowTopSelection = true;
                settings.GetAllItemsTitle = parentId => new CarMakes { Name = Strings.Options_All };
                settings.GetAllItems = () => new Repository<CarMakes>().GetAll();
                settings.GetTitle = id => new GetCarMakeBreadCrumbsQuery(id).Execute();
                settings.SelectedId = search.CarMakeId;
                settings.OnSelect = item =>
                {
                    // The top row has id 0 and means any make, so it is stored as null. Any make
                    // change clears the chosen model, whose list is reloaded for the new make.
                    StaticPersistance.Instance.SearchListing.CarMakeId = item.Id == 0 ? (long?)null : item.Id;
                    StaticPersistance.Instance.SearchListing.CarModelId = null;
                    StaticPersistance.Instance.SearchListing.CarModelName = null;
                    TaskExt.RunSafe(() => LoadCarModels(item.Id));
                };
            }));
            // A make already in the saved query gets its model list at once, so the model picker
            // is filled before any tap.
            if (search.CarMakeId.HasValue)
                TaskExt.RunSafe(() => LoadCarModels(search.CarMakeId.Value));

            var types = FilterSpinner(Resource.Id.spn_filter_type);
            types.SetOnTouchListener(new SimpleEnumNameTouchAdapter<AdCategoryType>(this, (ArrayAdapter<string>)types.Adapter,
                new GetEnumValuesQuery().Execute<AdCategoryType>(), settings =>
                {
                    // Only the first saved type is shown. Choosing All stores null, and any other
                    // choice stores a one-element array.
                    settings.Selected = search.Types?.FirstOrDefault() ?? AdCategoryType.All;
                    settings.OnSelect = item => StaticPersistance.Instance.SearchListing.Types =
                        item.Id == AdCategoryType.All ? null : new[] { item.Id };
                }));

            var advertiser = FilterSpinner(Resource.Id.spn_filter_advertiser);
            advertiser.SetOnTouchListener(new SimpleEnumNameTouchAdapter<AdvertiserType>(this, (ArrayAdapter<string>)advertiser.Adapter,
                new GetEnumValuesQuery().Execute<AdvertiserType>(), settings =>
                {
                    // The query's three-way flag maps as null to All, true to Private and false to
                    // Company, and it is written back the same way.
                    settings.Selected = search.Private == null ? AdvertiserType.All
                        : search.Private.Value ? AdvertiserType.Private : AdvertiserType.Company;
                    settings.OnSelect = item => StaticPersistance.Instance.SearchListing.Private =
                        item.Id == AdvertiserType.All ? (bool?)null : item.Id == AdvertiserType.Private;
                }));

            var sort = FilterSpinner(Resource.Id.spn_filter_sort);
            sort.SetOnTouchListener(new SimpleEnumNameTouchAdapter<SortBy>(this, (ArrayAdapter<string>)sort.Adapter,
                new GetEnumValuesQuery().Execute<SortBy>(), settings =>
                {
                    // An unset sort shows as newest first.
                    settings.Selected = search.Sort ?? SortBy.DateDesc;
                    settings.OnSelect = item => StaticPersistance.Instance.SearchListing.Sort = item.Id;
                }));

            var price = FilterSpinner(Resource.Id.spn_filter_price);
            // Loaded for the saved category; a category id of 0 means none has been chosen.
            TaskExt.RunSafe(() => LoadPrices(price, search.CategoryId));

            var searchButton = DrawerLayout.FindViewById<Button>(Resource.Id.btn_filter_search);
            searchButton.Text = Strings.Fragment_AdsList_Search_Button_Search;
            searchButton.Click += (sender, args) =>
            {
                this.HideSoftInput();
                DrawerLayout.CloseDrawers();
                // An empty shared list makes the new home list search again with the new filters.
                AdListViewAdapter.TheItems = new List<ListingSearchAdVm>();
                // Home clears the back stack, so back does not return to the old results.
                GotoHome();
            };
            var resetButton = DrawerLayout.FindViewById<Button>(Resource.Id.btn_filter_reset);
            resetButton.Text = Strings.Fragment_AdsList_Search_Button_Reset;
            resetButton.Click += (sender, args) =>
            {
                // A fresh query object holds default values; the old object is dropped along with
                // any filters in it.
                StaticPersistance.Instance.SearchListing = new GetAppListingSearchQuery();
                AdListViewAdapter.TheItems = new List<ListingSearchAdVm>();
                DrawerLayout.CloseDrawers();
                // The drawer is rebuilt so every picker shows the cleared query.
                Recreate();
            };

            var storeSearch = DrawerLayout.FindViewById<EditText>(Resource.Id.txtAdTitleFilter);
            // The typed store text is copied into StoreListing only when the store search button
            // is tapped, not while typing.
            storeSearch.Text = StaticPersistance.Instance.StoreListing.Search;
            var cbOnlineStores = DrawerLayout.FindViewById<CheckBox>(Resource.Id.cb_online_stores);
            cbOnlineStores.Text = Strings.Fragment_Search_IsOnline;
            cbOnlineStores.CheckedChange += (sender, args) => StaticPersistance.Instance.StoreListing.IsOnline = args.IsChecked;
            var storeSearchButton = DrawerLayout.FindViewById<Button>(Resource.Id.btn_store_filter_search);
            storeSearchButton.Text = Strings.Fragment_AdsList_Search_Button_Search;
            storeSearchButton.Click += (sender, args) =>
            {
                StaticPersistance.Instance.StoreListing.Search = storeSearch.Text;
                this.HideSoftInput();
                DrawerLayout.CloseDrawers();
                // The store list clears the back stack, as the menu's store entry does.
                LoadMainFragment(new StoresListingFragment(), true);
            };

            // Property filters are reloaded for a saved category, so the drawer shows them without
            // a new choice.
            if (search.CategoryId != 0)
                TaskExt.RunSafe(() => LoadCategoryProperties(search.CategoryId));
        }

        /// <summary>
        /// A filter spinner shows one line, the current choice; its touch listener opens the
        /// picker.
        /// </summary>
        private Spinner FilterSpinner(int id)
        {
            // Each call gives the spinner a new one-row adapter holding the All label. It is also
            // made not clickable, so only the touch listener set by the caller reacts.
            var spinner = DrawerLayout.FindViewById<Spinner>(id);
            spinner.Adapter = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item,
                new List<string> { Strings.Options_All });
            spinner.Clickable = false;
            return spinner;
        }

        /// <summary>
        /// Errors show as a toast. On success the property list is shown and the price choices are
        /// reloaded for the same category; on failure the prices are left as they were.
        /// </summary>
        private async Task LoadCategoryProperties(long categoryId)
        {
            var result = await new GetPropertiesListByCategoryQuery { CategoryId = categoryId.ToString() }
                .Execute(error => this.ShowToast(error.Message)).ConfigureAwait(false);
            if (!result.Success)
                return;
            this.RunOnUi(() => CategoryFilterPropertiesAdapter.SetProperties(result.Data));
            await LoadPrices(DrawerLayout.FindViewById<Spinner>(Resource.Id.spn_filter_price), categoryId).ConfigureAwait(false);
        }

        /// <summary>
        /// The result's success is not checked, so a failed load gives an empty model list rather
        /// than an error. A model already in the query stays selected, and 0 means none.
        /// </summary>
        private async Task LoadCarModels(long makeId)
        {
            var models = await new GetAppCarModelsByMakeQuery { CarMakeId = makeId, Category = new GetLocalCarMakeCategoryId().Execute() }
                .Execute().ConfigureAwait(false);
            this.RunOnUi(() =>
            {
                var spinner = DrawerLayout.FindViewById<Spinner>(Resource.Id.spn_filter_model);
                var adapter = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item,
                    new List<string> { Strings.Options_All });
                spinner.Adapter = adapter;
                spinner.Clickable = false;
                spinner.SetOnTouchListener(new SimpleTouchAdapter<GetAppCarModelsByMakeQuery.Response, long>(this, adapter,
                    models.Data ?? new List<GetAppCarModelsByMakeQuery.Response>(), settings =>
                    {
                        settings.Selected = StaticPersistance.Instance.SearchListing.CarModelId ?? 0;
                        settings.OnSelect = item =>
                        {
                            StaticPersistance.Instance.SearchListing.CarModelId = item.Id;
                            StaticPersistance.Instance.SearchListing.CarModelName = item.Name;
                        };
                    }));
            });
        }

        /// <summary>
        /// Two queries give the lower and upper price choices, and both carry the current bounds.
        /// If either fails, the spinner keeps its old adapter and listener.
        /// </summary>
        private async Task LoadPrices(Spinner spinner, long categoryId)
        {
            var search = StaticPersistance.Instance.SearchListing;
            var from = await new GetPricesByCategoryByFromQuery { CategoryId = categoryId, IsFrom = true, AddOptional = true, PriceFrom = search.PriceFrom, PriceTo = search.PriceTo }
                .Execute().ConfigureAwait(false);
            var to = await new GetPricesByCategoryByFromQuery { CategoryId = categoryId, IsFrom = false, AddOptional = true, PriceFrom = search.PriceFrom, PriceTo = search.PriceTo }
                .Execute().ConfigureAwait(false);
            if (!from.Success || !to.Success)
                return;
            this.RunOnUi(() =>
            {
                var adapter = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item,
                    new List<string> { Strings.Options_All });
                spinner.Adapter = adapter;
                // A range with an empty end stores null for that bound, so a missing lower or
                // upper item removes that limit.
                spinner.SetOnTouchListener(new RangeTouchAdapter<DropDownExSelectListItem>(this, adapter, from.Data, to.Data, settings =>
                {
                    settings.SelectedFrom = StaticPersistance.Instance.SearchListing.PriceFrom;
                    settings.SelectedTo = StaticPersistance.Instance.SearchListing.PriceTo;
                    settings.OnSelect = (fromItem, toItem) =>
                    {
                        StaticPersistance.Instance.SearchListing.PriceFrom = fromItem?.Value;
                        StaticPersistance.Instance.SearchListing.PriceTo = toItem?.Value;
                    };
                }));
            });
        }

        /// <summary>
        /// The one-time tour of the home screen; after the first run it shows again only when
        /// SplashActivity resets the showcases.
        /// </summary>
        public void StartShowCase()
        {
            // The "home" key identifies this tour; the three steps show in the order given.
            this.RunOnUi(() => AppExtras.Showcases.Showcase.Start(this, "home",
                new AppExtras.Showcases.ShowcaseStep(Strings.ShowCase_HomeMenu_Title, Strings.ShowCase_HomeMenu_Text),
                new AppExtras.Showcases.ShowcaseStep(Strings.ShowCase_InsertAd_Title, Strings.ShowCase_InsertAd_Text),
                new AppExtras.Showcases.ShowcaseStep(Strings.ShowCase_SearchFilter_Title, Strings.ShowCase_SearchFilter_Text)));
        }

        /// <summary>
        /// Signs out on the server and clears the local session, then shows the signed-out menu.
        /// </summary>
        public async Task Logout()
        {
            // The command's result is not checked: the local session below is cleared whether or
            // not the server call worked.
            await new SignOutAccountCommand().Execute().ConfigureAwait(false);
            PazarSettings.IsLoggedIn = false;
            PazarSettings.AdvertiserId = 0;
            PazarSettings.UserName = null;
            PazarSettings.IsVip = false;
            // Overwrites the stored auth cookie for the site with an expired empty value, so later
            // requests carry no session.
            PazarSettings.SaveCookies(new Uri(Data.Helpers.SettingsHelper.SiteUrl),
                new[] { "PazarAdvAuth=; expires=Thu, 01 Jan 1970 00:00:00 GMT; path=/" });
            AndroidFacebookService.Instance.Logout();
            // The menu touches views, so it is rebuilt on the UI thread; GotoHome posts its own
            // work.
            this.RunOnUi(BuildLeftMenu);
            GotoHome();
        }

        /// <summary>
        /// Shows the signed-in state after a login, then returns to the screen that asked for it
        /// or goes home.
        /// </summary>
        public void Reload()
        {
            this.RunOnUi(() =>
            {
                // The menu is rebuilt first so the signed-in entries show. The unread count is
                // then forced to refresh.
                BuildLeftMenu();
                FlagCheckUnreadCount = true;
                CheckUnreadCount();
                // Popping the back stack leaves the login screen, which was pushed onto it, and
                // returns to the screen that sent the user there.
                if (PazarSettings.IsRedirectedToAuthorize)
                    SupportFragmentManager.PopBackStack();
                else
                    GotoHome();
            });
        }

        private void BuildLeftMenu()
        {
            // Must run on the UI thread because it sets the header and the list adapter. The first
            // five entries are always present, and account entries follow only for a signed-in
            // user.
            var items = new List<KeyValuePair<string, Action>>
            {
                Item(Strings.Menu_Left_Button_AdsList, GotoHome),
                Item(Strings.Menu_Left_Button_CreateAd, () => LoadMainFragment(new InsertAdFragment(), true)),
                Item(Strings.Menu_Left_Button_StoresList, () => LoadMainFragment(new StoresListingFragment(), true)),
                Item(Strings.Menu_Left_Button_SavedAds, () => LoadMainFragment(new SavedAdsFragment(), true)),
                Item(Strings.Menu_Left_Button_SavedSearches, () => LoadMainFragment(new SavedSearchesFragment(), true)),
            };
            if (PazarSettings.IsLoggedIn)
            {
                // With three unread chats the row shows the chat label followed by "(3)"; with
                // none it shows the label alone.
                items.Add(Item(_unreadCount > 0 ? $"{Strings.Menu_Left_Button_Chat} ({_unreadCount})" : Strings.Menu_Left_Button_Chat,
                    () => GotoChatList(true)));
                items.Add(Item(Strings.Menu_Left_Button_MyAds, GotoMyAds));
                items.Add(Item(Strings.AddFundsLabel, () => LoadMainFragment(new AddFundsFragment(), true)));
                items.Add(Item(Strings.AccountSettings_SavedCardsLabel, () => LoadMainFragment(new UserSavedCardListFragment(), true)));
                // A VIP user sees VIP management, and anyone else sees the upgrade screen in the
                // same position.
                items.Add(PazarSettings.IsVip
                    ? Item(Strings.AccountSettings_VipManagementLabel, () => LoadMainFragment(new VipManagementFragment(), true))
                    : Item(Strings.AccountSettings_UpdateToVipLabel, () => LoadMainFragment(new UpdateToVipFragment(), true)));
                items.Add(Item(Strings.Fragment_UserSettings_Title, () => LoadMainFragment(new UserSettingsFragment(), true)));
            }
            items.Add(Item(Strings.Fragment_CustomerService_Title, () => LoadMainFragment(new CustomerServiceFragment(), true)));
            // The language entry appears only when more than one language is available.
            if (PazarSettings.LanguagesCount > 1)
                items.Add(Item(Strings.Menu_Left_ChangeLanguage, ChangeLanguage));
            // The last row signs out when signed in and opens login otherwise.
            items.Add(PazarSettings.IsLoggedIn
                ? Item(Strings.UserAction_SignOut, () => TaskExt.RunSafe(Logout))
                : Item(Strings.Menu_Left_Button_Login, GotoLogin));

            // Assigned just before the adapter is set, so each tapped position finds the action
            // built for it.
            _menuItems = items;
            _menuHeader.Text = PazarSettings.IsLoggedIn ? PazarSettings.UserName : string.Empty;
            _menuList.Adapter = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item,
                items.Select(r => r.Key).ToList());
        }

        private static KeyValuePair<string, Action> Item(string title, Action action) =>
            new KeyValuePair<string, Action>(title, action);

        /// <summary>
        /// Forgets the chosen language and starts again from the language choice.
        /// </summary>
        private void ChangeLanguage()
        {
            // Clearing both values makes SplashActivity start over. The new task flags close this
            // activity and everything under it.
            LocalDb.Language = null;
            PazarSettings.AppVersion = null;
            var intent = new Intent(this, typeof(SplashActivity));
            intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            StartActivity(intent);
        }

        private void CheckUnreadCount()
        {
            // The flag is reset before the request, so calls made while it runs do not start
            // another one. A failed request leaves the count unchanged and the flag off.
            if (!FlagCheckUnreadCount || !PazarSettings.IsLoggedIn)
                return;
            FlagCheckUnreadCount = false;
            TaskExt.RunSafe(async () =>
            {
                var count = await new GetUnreadedCountByAllConversationsQuery().Execute().ConfigureAwait(false);
                if (!count.Success)
                    return;
                // The count is stored before the rebuild, so the new menu shows it.
                _unreadCount = count.Data.UnreadedCount;
                this.RunOnUi(BuildLeftMenu);
            });
        }

        /// <summary>
        /// The keyboard counts as open when it covers more than 15% of the screen.
        /// </summary>
        private void CheckKeyboard()
        {
            // With a root view 2000 pixels high and a visible bottom at 1200, the gap is 800. That
            // is above 300, 15% of 2000, so the keyboard counts as open and OnKeyboardOpened gets
            // 800. A gap of 50 counts as closed.
            var visible = new Android.Graphics.Rect();
            rootContainer.GetWindowVisibleDisplayFrame(visible);
            var screenHeight = rootContainer.RootView.Height;
            var keypadHeight = screenHeight - visible.Bottom;
            var open = keypadHeight > screenHeight * 0.15;
            if (open == _keyboardOpen)
                return;
            _keyboardOpen = open;
            if (open)
                OnKeyboardOpened?.Invoke(keypadHeight);
            else
                OnKeyboardClosed?.Invoke();
        }

        /// <summary>
        /// Shows the next queued popup; when it is closed, the one after it follows.
        /// </summary>
        private void ShowNextPopup()
        {
            // Only one popup is open at a time. The IsShowingPopup flag blocks overlapping calls,
            // and the queue is drained one item per dismissal.
            if (MainApplication.IsShowingPopup || MainApplication.PopupWindows.Count == 0)
                return;
            MainApplication.IsShowingPopup = true;
            var popup = MainApplication.PopupWindows.Dequeue();
            // The positive button treats the popup's Extra as push message JSON and opens its
            // target; the negative button only closes the dialog.
            var dialog = new AlertDialog.Builder(this)
                .SetTitle(popup.Title)
                .SetMessage(popup.Message)
                .SetPositiveButton(Strings.Showcase_OK, (sender, args) => HandlePushMessage(popup.Extra))
                .SetNegativeButton(Strings.Dialog_HttpRequestFailure_Button_Cancel, (sender, args) => { })
                .Create();
            // Dismissal follows either button and a back press, so the queue moves on whatever the
            // user chose.
            dialog.DismissEvent += (sender, args) =>
            {
                MainApplication.IsShowingPopup = false;
                ShowNextPopup();
            };
            dialog.Show();
        }

        private bool HandlePushMessage(Intent intent)
        {
            // A missing intent or extra gives null, which the string overload treats as no
            // message.
            var json = intent?.GetStringExtra(NotificationData.DataKey);
            // Removed once read, so the message is not handled again when the activity comes back.
            intent?.RemoveExtra(NotificationData.DataKey);
            return HandlePushMessage(json);
        }

        /// <summary>
        /// Opens what a push message (or its popup) points at. Returns false when there is none.
        /// </summary>
        private bool HandlePushMessage(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return false;
            // The message is read once to learn its type and again with the typed payload for that
            // type.
            switch (JsonConvert.DeserializeObject<NotificationData.PushMessage>(json).Type)
            {
                case NotificationData.MessageType.Chat:
                    var chat = JsonConvert.DeserializeObject<NotificationData.PushMessage<NotificationChatData>>(json).Data;
                    GotoChatMessage(chat.ConversationId, chat.From, chat.Title);
                    return true;
                case NotificationData.MessageType.PriceLowered:
                    var ad = JsonConvert.DeserializeObject<NotificationData.PushMessage<NotificationPriceLoweredData>>(json).Data;
                    GoToAdDetails(ad.AdId, ad.Title);
                    return true;
                case NotificationData.MessageType.Watch:
                    LoadMainFragment(new SavedSearchesFragment(), true);
                    return true;
                // A test message only shows its title and returns false, so at startup home is
                // still shown after it.
                case NotificationData.MessageType.Test:
                    var test = JsonConvert.DeserializeObject<NotificationData.PushMessage<NotificationTestData>>(json).Data;
                    this.ShowToast(test.Title);
                    return false;
            }
            // Unknown types open nothing and return false.
            return false;
        }

        /// <summary>
        /// Shows the fragment as the current screen, tagged "MainFragment". A transition id is a
        /// framework transition or an app animation.
        /// </summary>
        public void LoadMainFragment(Fragment fragment, bool clearBackStack = false, int? transition = null, bool addtoStack = false)
        {
            this.RunOnUi(() =>
            {
                // Clearing pops every back stack entry at once, before the new screen replaces the
                // current one.
                if (clearBackStack)
                    SupportFragmentManager.PopBackStackImmediate(null, AndroidX.Fragment.App.FragmentManager.PopBackStackInclusive);

                var transaction = SupportFragmentManager.BeginTransaction();
                if (transition.HasValue)
                {
                    // A transition resource becomes the fragment's enter transition. Any other
                    // resource, such as an animation, is used only as the enter animation of this
                    // transaction.
                    if (Resources.GetResourceTypeName(transition.Value) == "transition")
                        fragment.EnterTransition = AndroidX.Transitions.TransitionInflater.From(this).InflateTransition(transition.Value);
                    else
                        transaction.SetCustomAnimations(transition.Value, 0, 0, 0);
                }
                // Replacing in content_frame removes the current screen; with addtoStack the
                // replaced screen comes back on back.
                transaction.Replace(Resource.Id.content_frame, fragment, MainFragmentTag);
                if (addtoStack)
                    transaction.AddToBackStack(null);
                // Committing with state loss allowed lets navigation run after the activity's
                // state has been saved, at the risk of losing this step if the activity is
                // restored.
                transaction.CommitAllowingStateLoss();
                // Any navigation closes both drawers and rechecks the unread count when flagged.
                DrawerLayout.CloseDrawers();
                CheckUnreadCount();
            });
        }

        /// <summary>
        /// Home always clears the back stack and is not added to it, so back from home leaves the
        /// activity.
        /// </summary>
        public void GotoHome() => LoadMainFragment(new SearchListingFragment(), true);

        public void GotoLogin() => LoadMainFragment(new LoginFragment(), addtoStack: true);

        public void GotoCreateAccount() => LoadMainFragment(new CreateAccountFragment(), addtoStack: true);

        public void GotoForgotPassword() => LoadMainFragment(new ForgotPasswordFragment(), addtoStack: true);

        public void GotoConfirmPage(string phone) => LoadMainFragment(new ConfirmFragment { PhoneNumber = phone }, addtoStack: true);

        public void GotoMyAds() => LoadMainFragment(new MyAdsFragment(), true);

        public void GotoEditAd(long adId) => LoadMainFragment(new EditAdFragment(adId), addtoStack: true);

        public void GotoRenewAd(long adId) => LoadMainFragment(new RenewAdFragment { AdId = adId }, addtoStack: true);

        /// <summary>
        /// Neither clears nor adds to the back stack, so back skips the review screen and returns
        /// to the screen before the one it replaced.
        /// </summary>
        public void GotoReviewAd(long adId, PaymentReason reason = PaymentReason.Create) =>
            LoadMainFragment(new ReviewAdFragment { AdId = adId, Reason = reason });

        /// <summary>
        /// Neither clears the back stack; by default the ad is pushed onto it, and a transition id
        /// can be passed.
        /// </summary>
        public void GoToAdDetails(long adId, string title, int? transition = null, bool addtoStack = true) =>
            LoadMainFragment(new AdFragment(adId, title), false, transition, addtoStack);

        /// <summary>
        /// Another ad of a store, opened on its own page rather than in the swipe pager.
        /// </summary>
        public void GoToStoreAdDetails(long adId, string title) =>
            LoadMainFragment(new AdFragment(adId, title), addtoStack: true);

        /// <summary>
        /// The swipe pager over the home list, starting at the tapped row.
        /// </summary>
        public void GoToSwipeAdDetails(int position, int transition, bool addtoStack)
        {
            // The pager gets a copy of the shared home list, so position must index
            // AdListViewAdapter.TheItems. FRONTEND_URL loses its trailing slash before AdUrl is
            // appended, so only the slash, if any, at the start of AdUrl separates the two.
            var items = AdListViewAdapter.TheItems.Select(r => new AdData
            {
                Id = r.Id,
                Title = r.Title,
                HasImages = r.HasImage(),
                Url = Constants.FRONTEND_URL.TrimEnd('/') + r.AdUrl
            }).ToList();
            LoadMainFragment(new AdDetailHolderFragment(items, position), false, transition, addtoStack);
        }

        public void GoToStoreDetails(string login, string storeName) =>
            LoadMainFragment(new StoreDetailFragment(login, storeName), addtoStack: true);

        public void GotoMap(string latitude, string longitude, string title = null) =>
            LoadMainFragment(new MapFragment { Latitude = latitude, Longitude = longitude, Name = title }, addtoStack: true);

        public void GotoAdSendMail(long adId, string userName, string title) =>
            LoadMainFragment(new SendMailFragment { AdId = adId, UserName = userName, Title = title }, addtoStack: true);

        public void GotoStoreSendMail(long storeId, string storeName) =>
            LoadMainFragment(new SendMailFragment { StoreId = storeId, UserName = storeName, Title = storeName }, addtoStack: true);

        /// <summary>
        /// The caller decides whether the chat list clears the back stack; the menu entry clears
        /// it.
        /// </summary>
        public void GotoChatList(bool clearBackStack) => LoadMainFragment(new ChatListFragment(), clearBackStack);

        /// <summary>
        /// Opens the conversation with OUTNO as the fourth value, while GotoChatMessageWithBack
        /// passes OUTBACK.
        /// </summary>
        public void GotoChatMessage(long conversationId, string userName, string title = null) =>
            LoadMainFragment(new ChatMessageFragment(conversationId, userName, title, ChatMessageFragment.OUTNO), addtoStack: true);

        public void GotoChatMessageWithBack(long conversationId, string userName, string title) =>
            LoadMainFragment(new ChatMessageFragment(conversationId, userName, title, ChatMessageFragment.OUTBACK), addtoStack: true);

        public void GotoSavedCardPage(RedirectPage role = RedirectPage.None, VipItemModel vipItemModel = null, long adId = 0) =>
            LoadMainFragment(new SavedCardPage(role, vipItemModel, adId), addtoStack: true);

        public void GotoUserSavedCards() => LoadMainFragment(new UserSavedCardListFragment(), addtoStack: true);

        public void GoCardEditFragment(CardViewModel card) => LoadMainFragment(new PaymentFragment(card), addtoStack: true);

        public void GoToAddCardWebViewFragment() => LoadMainFragment(new AddCardWebViewFragment(), addtoStack: true);

        public void GoToSelectpaymentPage(VipItemModel vipItemModel = null) =>
            LoadMainFragment(new SelectPaymentMethodFragment(vipItemModel), addtoStack: true);

        public void GoToCardPayment(long adId = 0, long paymentId = 0, string smsType = null) =>
            LoadMainFragment(new CardPaymentFragment { AdId = adId, PaymentId = paymentId, SmsType = smsType }, addtoStack: true);

        /// <summary>
        /// Only the ad, the payment and the SMS type reach the card form.
        /// </summary>
        public void GoToCustomCardPayment(long adId, long paymentId, string smsType = null, string paymentType = null) =>
            LoadMainFragment(new CustomCardPaymentFragment { AdId = adId, PaymentId = paymentId, SmsType = smsType }, addtoStack: true);

        public void GoToPaypal(string url) => LoadMainFragment(new PaypalFragment { PaypalUrl = url }, addtoStack: true);

        public void GotoBankTransfer(long adId, string email) =>
            LoadMainFragment(new BankTransferFragment(adId, email), addtoStack: true);

        /// <summary>
        /// The finished transfer page clears the back stack, so back cannot return into the payment
        /// steps.
        /// </summary>
        public void GotoBankTransferDone(long invoiceId = 0) =>
            LoadMainFragment(new BankTransferInvoiceDoneFragment(invoiceId), true);

        public void GotoUserPaymentsListFragment() => LoadMainFragment(new UserPaymentsListFragment(), addtoStack: true);

        public void GotoUrl(string url) => LoadMainFragment(new WebFragment { Url = url }, addtoStack: true);
    }
}
