/*
 * Shows a store's details page: a header with call, SMS, mail, map, website, chat status and logo,
 * above a paged list of the store's ads. The login and store name travel in the fragment's
 * arguments, and OnCreate puts the login into the shared StoreDetails binding that BindDetailsView
 * later executes. BindView must run before BindDetailsView because it creates the header controls
 * and the adapter that BindDetailsView and Search fill. Search is called for page 0 on first load,
 * from the scroll handler near the list bottom, and from OnResume when the list is empty. The
 * _isLoading and isEmptyResult flags gate the scroll-triggered loads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.Content.Resources;
using Android.Views;
using Android.Widget;
using ImageViews.Photo;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Data.Models;
using quavelix.Data.SharedModels;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using quavelix.Data.Base;
using Bindings = quavelix.Data.Bindings;

namespace quavelix.Droid.Fragments
{
    /// <summary>
    /// Keeps its inflated root view between OnCreateView calls, so the header, adapter and event
    /// handlers are built only once per instance.
    /// </summary>
    public class StoreDetailFragment : BaseFragment
    {
        private ShareActionProvider _ShareActionProvider;
        /// <summary>
        /// Null until BindDetailsView succeeds; the handlers that read it (map, website, mail) are
        /// attached only after it is set.
        /// </summary>
        private GetStoreDetailsByLoginQuery.Response _store;
        /// <summary>
        /// Toolbar title: first the name passed in, then replaced by the loaded store's Name.
        /// </summary>
        private String _storeName;

        /// <summary>
        /// Android recreates fragments through this constructor, so OnCreate must read its values
        /// back from Arguments.
        /// </summary>
        public StoreDetailFragment()
        {
        }

        public StoreDetailFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The keys come from nameof, so they are exactly "storeName" and "login", the literals
        /// OnCreate reads; renaming a parameter breaks that match.
        /// </summary>
        public StoreDetailFragment(String login, String storeName)
        {
            var bundle = new Bundle();
            bundle.PutString(nameof(storeName), storeName);
            bundle.PutString(nameof(login), login);
            Arguments = bundle;
            _storeName = storeName;
            Bindings.StaticPersistance.Instance.StoreDetails.Login = login;
            // Keeps this instance across configuration changes, which lets the cached root view
            // and loaded list survive.
            RetainInstance = true;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Reads the values from Arguments again so a recreated instance, built without them,
            // still has the name and login.
            _storeName = Arguments.GetString("storeName");
            Bindings.StaticPersistance.Instance.StoreDetails.Login = Arguments.GetString("login");
            HasOptionsMenu = true;
        }

        public override void OnResume()
        {
            base.OnResume();
            this.GetMain().SetToolbarTitle(_storeName);

            // Reloads page 1 of the ads when the fragment comes back with an empty list, but only
            // after BindDetailsView has set StoreId; before that the search would have no advertiser.
            if (_AdListViewAdapter.Count == 0 && StoreId != 0)
                TaskExt.RunSafe(() => Search(0));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflates only once; later calls return the same view, and _isFirstLoading is raised
            // only on that first inflate.
            if (_rootView == null)
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                _rootView = inflater.Inflate(Resource.Layout.fragment_store_detail, container, false);
                _isFirstLoading = true;
            }
            return _rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Binding runs only after the first inflate; repeating it would add a second header
            // and attach every handler twice.
            if (_isFirstLoading)
            {
                _isFirstLoading = false;
                BindView();
                // BindView runs synchronously first because BindDetailsView and Search need its
                // controls and adapter.
                TaskExt.RunSafe(BindDetailsView);
            }
        }

        private bool _isFirstLoading;
        private AdListViewAdapter _AdListViewAdapter;
        /// <summary>
        /// Set by the scroll handler before a load starts and cleared at the end of Search.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// True after a page comes back with no items, which stops further scroll-triggered loads.
        /// </summary>
        private bool isEmptyResult;
        /// <summary>
        /// The 1-based page last requested; passing it to Search asks for the following page.
        /// </summary>
        private Int32 _Page = 0;
        private ImageView BtnMap;
        private LinearLayout BtnCall;
        private LinearLayout BtnSms;
        private LinearLayout BtnMail;
        private ImageView StoreLogo;
        private TextView TxtStoreWebsite;
        private TextView TxtStoreLocation;
        private RelativeLayout WebsiteRow;
        private RelativeLayout LocationRow;

        ListView _adsListView;
        private RelativeLayout OnlineLayout;
        private TextView TxtStatus;
        private ImageView ChatImage;

        /// <summary>
        /// Looked up once on first use and cached.
        /// </summary>
        public ListView AdsListView => _adsListView ?? (_adsListView = this.FindViewById<ListView>(Resource.Id.AdsGrid));
        /// <summary>
        /// Zero until BindDetailsView has loaded the store; OnResume uses that to skip reloading.
        /// </summary>
        private long StoreId;
        private View _rootView;

        private void BindView()
        {
            // The header becomes list position 0, so ad rows start at position 1.
            View headerView = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_store_detail_header, null, false);

            BtnMap = headerView.FindViewById<ImageView>(Resource.Id.BtnMap);
            BtnCall = headerView.FindViewById<LinearLayout>(Resource.Id.BtnCall);
            BtnSms = headerView.FindViewById<LinearLayout>(Resource.Id.BtnSms);
            BtnMail = headerView.FindViewById<LinearLayout>(Resource.Id.BtnMail);
            StoreLogo = headerView.FindViewById<ImageView>(Resource.Id.StoreLogo);
            TxtStoreWebsite = headerView.FindViewById<TextView>(Resource.Id.TxtStoreWebsite);
            TxtStoreLocation = headerView.FindViewById<TextView>(Resource.Id.TxtStoreLocation);
            WebsiteRow = headerView.FindViewById<RelativeLayout>(Resource.Id.WebsiteRow);
            LocationRow = headerView.FindViewById<RelativeLayout>(Resource.Id.LocationRow);
            OnlineLayout = headerView.FindViewById<RelativeLayout>(Resource.Id.OnlineLayout);
            TxtStatus = headerView.FindViewById<TextView>(Resource.Id.txtStatus);
            ChatImage = headerView.FindViewById<ImageView>(Resource.Id.chat_image);

            AdsListView.AddHeaderView(headerView);

            _AdListViewAdapter = new AdListViewAdapter(Activity);
            AdsListView.Adapter = _AdListViewAdapter;

            AdsListView.Scroll += (sender, args) =>
            {
                // TotalItemCount includes the header. Example: first visible 15, visible 6, total
                // 21 gives 21 >= 21 and 21 > 10, so the next page loads; a list of ten rows or
                // fewer never pages by scrolling.
                var isBottom = args.FirstVisibleItem + args.VisibleItemCount >= args.TotalItemCount && args.TotalItemCount > 10;
                if (isBottom && !_isLoading && !isEmptyResult)
                {
                    // Raised before the background task starts so scroll events during the load do
                    // not start another one.
                    _isLoading = true;
                    TaskExt.RunSafe(() => Search(_Page));
                }
            };

            AdsListView.ItemClick += (sender, args) =>
            {
                // Position 0 is the header and positions above Count are ignored; the rest shift
                // down by one, so with 5 ads positions 1 to 5 map to items 0 to 4.
                if (args.Position > _AdListViewAdapter.Count)
                { }
                else if (args.Position > 0)
                {
                    var model = _AdListViewAdapter[args.Position - 1];
                    this.GetMain().GoToAdDetails(model.Id, model.Title);
                }
            };

        }


        async Task BindDetailsView()
        {
            // Runs off the UI thread; on error it shows the validations and navigates home.
            // ConfigureAwait(false) means the view changes below must go through RunOnUi.
            var result = await Bindings.StaticPersistance.Instance.StoreDetails.Execute(error =>
            {
                this.ProceedValidations(error);
                this.GetMain().GotoHome();
            }, null
            ).ConfigureAwait(false);
            if (!result.Success) return;

            _store = result.Data;
            _storeName = _store.Name;
            StoreId = _store.Id;
            // The first page of ads is requested before the header is filled.
            await Search(0).ConfigureAwait(false);

            this.RunOnUi(() =>
            {
                #region Chat
                // The chat row is shown only when the store is online and has a status text;
                // otherwise the layout's own visibility stands.
                var hasChatInfo = _store.IsChatOnline && _store.ChatStatus != null;
                if (hasChatInfo)
                {
                    OnlineLayout.Visibility = ViewStates.Visible;
                    TxtStatus.Text = _store.ChatStatus;
                    // Only the exact value "online" gets the online drawable; anything else shows
                    // offline.
                    var drawableResource = (_store.ChatStatusClass == "online" ? Resource.Drawable.online_big : Resource.Drawable.offline_big);
                    ChatImage.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, drawableResource, null));
                }
                #endregion

                if (!string.IsNullOrWhiteSpace(_store.SiteLink))
                {
                    TxtStoreWebsite.Text = _store.SiteLink;
                    TxtStoreWebsite.Click += (o, args) => _GotoWebsite();
                }
                else
                {
                    WebsiteRow.Visibility = ViewStates.Gone;
                }

                if (!string.IsNullOrWhiteSpace(_store.Location))
                {
                    TxtStoreLocation.Text = _store.Location;

                    if (_store.HasMap)
                    {
                        // Without a map the button stays visible but gets no handler.
                        BtnMap.Click += (o, args) => _GotoMap();
                    }
                }
                else
                {
                    LocationRow.Visibility = ViewStates.Gone;
                }

                // The phone field is comma-separated: "0501,0502," gives two entries, each trimmed
                // and formatted; a null or empty field gives none.
                var phones = (_store.Phone ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r =>
                {
                    var command = new FormatFullPhoneNumberCommand { Phone = r.Trim() };
                    return command.Execute();
                }).ToList();

                // Zero numbers keep the button's space (Invisible), one number calls directly, and
                // more open a chooser dialog.
                BtnCall.Visibility = ViewStates.Visible;
                if (phones.Count == 0)
                {
                    BtnCall.Visibility = ViewStates.Invisible;
                }
                else if (phones.Count == 1)
                {
                    BtnCall.Click += (sender, args) =>
                    {
                        TaskExt.RunSafe(() => CallPhone(phones[0]));
                    };
                }
                else
                {
                    var lists = phones.Select(r => new DropDownExSelectListItem { Id = r, Value = r, Name = r }).ToList();
                    var adapter = new ArrayAdapter<string>(Context, Resource.Layout.simple_dropdown);
                    // With several numbers the button is not clickable; the touch listener opens a
                    // list titled for calling, and the chosen formatted number is dialled.
                    BtnCall.Clickable = false;
                    BtnCall.SetOnTouchListener(new SimpleTouchAdapter<DropDownExSelectListItem, string>(Activity, adapter, lists, settings =>
                    {
                        settings.DialogTitle = Strings.Fragment_AdDetail_Button_Call;
                        settings.IsSelectedNull = true;
                        settings.OnSelect = selected => { TaskExt.RunSafe(() => CallPhone(selected.Value)); };
                    }));
                }


                // Same three cases as the call button, but SendSms runs directly on the UI thread.
                BtnSms.Visibility = ViewStates.Visible;
                if (phones.Count == 0)
                {
                    BtnSms.Visibility = ViewStates.Invisible;
                }
                else if (phones.Count == 1)
                {
                    BtnSms.Click += (sender, args) =>
                    {
                        SendSms(phones[0]);
                    };
                }
                else
                {
                    var lists = phones.Select(r => new DropDownExSelectListItem { Id = r, Value = r, Name = r }).ToList();
                    var adapter = new ArrayAdapter<string>(Context, Resource.Layout.simple_dropdown);
                    BtnSms.Clickable = false;
                    BtnSms.SetOnTouchListener(new SimpleTouchAdapter<DropDownExSelectListItem, string>(Activity, adapter, lists, settings =>
                    {
                        settings.DialogTitle = Strings.Fragment_AdDetail_Button_Sms;
                        settings.IsSelectedNull = true;
                        settings.OnSelect = selected => { SendSms(selected.Value); };
                    }));
                }


                if (!string.IsNullOrWhiteSpace(_store.Email))
                {
                    // The email value only decides whether the button shows; GoToMessage does not
                    // use it.
                    BtnMail.Click += (o, args) => TaskExt.RunSafe(GoToMessage);
                }
                else
                {
                    BtnMail.Visibility = ViewStates.Gone;
                }

                if (_store.HasImageLogo)
                {
                    // The logo is a square half the real screen width, rounded up: 1080 gives 540,
                    // and 1081 gives 541.
                    var size = ActivityExtensions.GetRealScreenSize(this.GetMain());
                    var width = (int)Math.Ceiling(size.X * 0.5);

                    StoreLogo.LayoutParameters = new LinearLayout.LayoutParams(width, width)
                    {
                        Gravity = GravityFlags.Center,
                        LeftMargin = 15,
                        BottomMargin = 15
                    };
                    var imageUrl = new GetImageUrlQuery
                    {
                        Title = _store.ImageLogoTitle,
                        Guid = _store.ImageLogoTitle,
                        Date = _store.ImageLogoDate,
                        Height = width,
                        Width = width,
                        NoLogo = true
                    }.Execute();

                    try
                    {
                        // Cancels any earlier request on this view first; load failures show
                        // not_found3, while a thrown exception hides the logo and keeps its space.
                        Picasso3Http.With(Activity)
                            .CancelRequest(StoreLogo);
                        Picasso3Http.With(Activity)
                            .Load(imageUrl).Error(Resource.Drawable.not_found3)
                            .Into(StoreLogo);
                    }
                    catch (Exception)
                    {
                        StoreLogo.Visibility = ViewStates.Invisible;
                    }
                }
                else
                {
                    StoreLogo.Visibility = ViewStates.Gone;
                }
            });
        }

        /// <summary>
        /// A logged-in user with an advertiser id opens an existing conversation with the store;
        /// not logged in, no conversation or a failed query all fall through to the send-mail
        /// screen.
        /// </summary>
        async Task GoToMessage()
        {
            if (PazarSettings.IsLoggedIn && PazarSettings.AdvertiserId > 0)
            {
                ResultData<Int64?> conversationId = await new FindConversationIdQuery
                {
                    WhomSendId = StoreId,
                    WhoSendId = PazarSettings.AdvertiserId
                }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

                if (conversationId.Success && conversationId.Data != null)
                {
                    this.GetMain().GotoChatMessage(conversationId.Data.Value, _storeName);
                    return;
                }
            }

            this.GetMain().GotoStoreSendMail(_store.Id, _store.Name);
        }

        private void SendSms(String phone)
        {
            // Checks that some activity handles the sms URI before starting it, and shows a toast
            // when none does.
            var uri = Android.Net.Uri.FromParts("sms", phone, null);
            var intent = new Intent(Intent.ActionView);
            intent.SetData(uri);
            var resolveActivity = intent.ResolveActivity(Activity.PackageManager);
            if (resolveActivity != null)
            {
                try
                {
                    StartActivityForResult(intent, 0);
                }
                catch (ActivityNotFoundException e)
                {
                    Activity.ShowToast($"{Strings.Error_Sms_Sending}: {e.Message}");
                }
            }
            else
            {
                Activity.ShowToast($"{Strings.Error_Sms_Sending}: {phone}");
            }
        }

        private async Task CallPhone(String phone)
        {
            // Asks for the phone permission only if not already granted; on denial it shows a
            // toast and opens the app settings unless the activity is finishing.
            PermissionStatus callPhoneStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone).ConfigureAwait(false);

            if (callPhoneStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Phone).ConfigureAwait(false);
                callPhoneStatus = results[Permission.Phone];

                if (callPhoneStatus != PermissionStatus.Granted)
                {
                    if (Activity.IsFinishing) return;
                    Activity.ShowToast($"{Strings.Error_Call}");
                    CrossPermissions.Current.OpenAppSettings();
                    return;
                }
            }

            // ActionCall dials at once, unlike ActionDial, which is why the permission check comes
            // first.
            Intent callIntent = new Intent(Intent.ActionCall);
            Android.Net.Uri uri = Android.Net.Uri.Parse($"tel:{phone}");
            callIntent.SetData(uri);

            var resolveActivity = callIntent.ResolveActivity(Activity.PackageManager);
            if (resolveActivity != null)
            {
                // The awaits above use ConfigureAwait(false), so the activity is started back on
                // the UI thread.
                this.RunOnUi(() =>
                {
                    try
                    {
                        StartActivityForResult(callIntent, 0);
                    }
                    catch (ActivityNotFoundException e)
                    {
                        Activity.ShowToast($"{Strings.Error_Call}: {e.Message}");
                    }
                });
            }
            else
            {
                Activity.ShowToast($"{Strings.Error_Call}: {phone}");
            }
        }

        async Task Search(int page)
        {
            // The argument is the page already loaded, 0 for the first; Search(2) requests page 3,
            // and on failure _Page goes back to 2 so the next scroll asks for page 3 again.
            _Page = page + 1;
            this.GetMain().ShowProgressLoading();

            ResultData<GetAppListingSearchQuery.Response> result = await new GetAppListingSearchQuery
            {
                AdvertiserId = StoreId,
                Page = _Page,
            }
            .Execute(error => this.ProceedValidations(error)
            ).ConfigureAwait(false);

            if (result.Success)
            {
                this.RunOnUi(() =>
                {
                    isEmptyResult = result.Data.Items.Count == 0;
                    // The flag passed to SetItems is true only for page 1.
                    _AdListViewAdapter.SetItems(result.Data.Items, _Page == 1);
                    var hasItems = _AdListViewAdapter.Count > 0;
                    // Hiding the list also hides the header, since the header is a row of this
                    // list.
                    AdsListView.Visibility = hasItems ? ViewStates.Visible : ViewStates.Gone;
                    if (_Page == 1)
                        AdsListView.SetSelection(0);
                });
            }
            else
                _Page = page;

            this.GetMain().HideProgress();
            // Cleared even when the query fails, and the failed page is asked again, so scrolling
            // can retry.
            _isLoading = false;
        }

        private void _GotoMap()
        {
            this.GetMain().GotoMap(_store.MapAltitude, _store.MapLongitude, title: _store.Name);
        }

        private void _GotoWebsite()
        {
            // SiteLink is parsed as-is; this handler is only attached when it is not blank.
            var uri = Android.Net.Uri.Parse(_store.SiteLink);
            var intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }
    }
}
