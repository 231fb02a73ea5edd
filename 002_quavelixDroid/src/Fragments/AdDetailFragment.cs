/*
 * Shows the full details of one ad. It loads the ad by AdId through GetAdIndexQuery once per
 * inflated layout, then fills the title, price, image gallery, store block, property list and
 * contact buttons on the UI thread. View lookups are cached lazily in fields, and OnDestroyView
 * clears them together with _rootView and resets _isFirstLoading, so a recreated layout gets bound
 * again in OnViewCreated. When SetMenuVisibility reports the fragment as visible,
 * UpdateUpperDetails pushes its title, url and id into static fields of AdDetailHolderFragment,
 * refreshes the toolbar and records a visit. For ads of one category, system settings decide
 * whether the mogo quote button and the carFax block appear, and the quote dialog checks the name
 * and phone before posting.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using Crashlytics;
using Droid.Helper;
using Newtonsoft.Json;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Extensions;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Services;
using quavelix.Data.Shared;
using quavelix.Data.SharedModels;
using quavelix.Droid.Components;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Square.Picasso;
using System.Globalization;


namespace quavelix.Droid.Fragments
{
    /// <summary>
    /// Built either from an AdData or empty. Only AdId goes into the saved state, so after
    /// recreation through the empty constructor Title and AdUrl start as null until BindAdView sets
    /// AdUrl.
    /// </summary>
    public class AdDetailFragment : BaseFragment
    {
        #region Variables

        /// <summary>
        /// Key of the ad shown here. Every query, navigation call and button handler below reads
        /// it, and OnCreate restores it from the "adId" entry.
        /// </summary>
        public long AdId;
        /// <summary>
        /// Copied from AdData and pushed to AdDetailHolderFragment.AdTitle, which becomes the
        /// toolbar title. Nothing in this class overwrites it with the loaded ad's title.
        /// </summary>
        public string Title;

        /// <summary>
        /// Starts as AdData.Url and is replaced by the loaded container's Url in BindAdView, so the
        /// holder receives the server value the next time UpdateUpperDetails runs.
        /// </summary>
        private string AdUrl;

        /// <summary>
        /// True right after a fresh inflation or OnDestroyView. OnViewCreated clears it before
        /// starting BindAdView, so each layout is bound exactly once.
        /// </summary>
        private bool _isFirstLoading;

        /// <summary>
        /// Kept in a field so the gallery's PageSelected handler can forward the selected position
        /// to the same adapter that holds the images.
        /// </summary>
        private ImagesPagerAdapter _imageAdapter;
        /// <summary>
        /// Dialog opened by OpenMogoPopUpView. SendMogoRequest dismisses the instance stored here,
        /// which is always the one opened most recently.
        /// </summary>
        private Dialog popupDialog;

        /// <summary>
        /// Inflated layout. OnCreateView returns it unchanged while it is non-null, so the tree is
        /// only rebuilt after OnDestroyView clears it.
        /// </summary>
        private View _rootView;

        #endregion

        #region Binders

        private PazarViewPager _gallery;
        private TableLayout _galleryIndicatorTable;
        private TableRow _galleryTableRow;
        private TextView _txtTitle;
        private TextView _txtPriceNew;
        private TextView _txtPriceOld;
        private TextView _txtPrice;
        private RelativeLayout _onlineLayout;
        private ImageView _chatImage;
        private TextView _txtStatus;
        private Button _goMogoBtn;
        private RecyclerView _propertiesRecyclerView;
        private TextView _txtDescription;
        private LinearLayout _companyInfo;
        private TextView _txtCompanyDescription;
        private ImageView _imgCompanyLogo;
        private View _separator;
        private TextView _txtAdvertisementBy;
        private TextView _txtAdvertiserName;
        private RelativeLayout _onlineLayout2;
        private ImageView _chatImage2;
        private TextView _txtStatus2;
        private LinearLayout _adsListViewItems;
        private TableLayout _tableLayout2;
        private TableRow _tableRow2;
        private LinearLayout _btnEdit;
        private ImageView _imageView4;
        private TextView _textView9;
        private LinearLayout _btnSecurityNotes;
        private ImageView _imageView6;
        private TextView _textView11;
        private LinearLayout _btnCall;
        private LinearLayout _btnSMS;
        private LinearLayout _btnEmail;

        /// <summary>
        /// Each binder property looks up its view on first read and caches it in the backing field.
        /// The cache belongs to one layout, which is why OnDestroyView nulls every backing field
        /// along with _rootView.
        /// </summary>
        public PazarViewPager Gallery => _gallery ?? (_gallery = this.FindViewById<PazarViewPager>(Resource.Id.galleryPager));

        public TableLayout GalleryIndicatorTable =>
            _galleryIndicatorTable ?? (_galleryIndicatorTable = this.FindViewById<TableLayout>(Resource.Id.galleryIndicatorTable));

        public TableRow GalleryTableRow => _galleryTableRow ?? (_galleryTableRow = this.FindViewById<TableRow>(Resource.Id.galleryTableRow));

        public TextView TxtTitle => _txtTitle ?? (_txtTitle = this.FindViewById<TextView>(Resource.Id.selectedAd_title));

        public TextView TxtPriceNew => _txtPriceNew ?? (_txtPriceNew = this.FindViewById<TextView>(Resource.Id.selectedAd_price_new));

        public TextView TxtPriceOld => _txtPriceOld ?? (_txtPriceOld = this.FindViewById<TextView>(Resource.Id.selectedAd_price_old));

        public TextView TxtPrice => _txtPrice ?? (_txtPrice = this.FindViewById<TextView>(Resource.Id.selectedAd_price));

        public RelativeLayout OnlineLayout =>
            _onlineLayout ?? (_onlineLayout = this.FindViewById<RelativeLayout>(Resource.Id.ad_detail_onlineStatus_top));

        public ImageView ChatImage => _chatImage ?? (_chatImage = this.FindViewById<ImageView>(Resource.Id.onlineStatusImage));

        public TextView TxtStatus => _txtStatus ?? (_txtStatus = this.FindViewById<TextView>(Resource.Id.onlineStatus));

        /// <summary>
        /// MogoConfig looks up the same goMogoBtn id on its own and stores the result in mogoBtn,
        /// so this cached property and that field refer to the same view.
        /// </summary>
        public Button goMogoBtn => _goMogoBtn ?? (_goMogoBtn = this.FindViewById<Button>(Resource.Id.goMogoBtn));

        public RecyclerView PropertiesRecyclerView =>
            _propertiesRecyclerView ?? (_propertiesRecyclerView = this.FindViewById<RecyclerView>(Resource.Id.propertiesRecyclerView));

        public TextView TxtDescription => _txtDescription ?? (_txtDescription = this.FindViewById<TextView>(Resource.Id.selectedAd_description));

        public LinearLayout companyInfo => _companyInfo ?? (_companyInfo = this.FindViewById<LinearLayout>(Resource.Id.companyInfo));

        public TextView TxtCompanyDescription =>
            _txtCompanyDescription ?? (_txtCompanyDescription = this.FindViewById<TextView>(Resource.Id.comp_desc));

        public ImageView imgCompanyLogo => _imgCompanyLogo ?? (_imgCompanyLogo = this.FindViewById<ImageView>(Resource.Id.imgCompanyLogo));


        public View separator => _separator ?? (_separator = this.FindViewById<View>(Resource.Id.separator));

        public TextView TxtAdvertisementBy => _txtAdvertisementBy ?? (_txtAdvertisementBy = this.FindViewById<TextView>(Resource.Id.advertisementFrom));

        public TextView TxtAdvertiserName => _txtAdvertiserName ?? (_txtAdvertiserName = this.FindViewById<TextView>(Resource.Id.advertisementName));

        public RelativeLayout OnlineLayout2 => _onlineLayout2 ?? (_onlineLayout2 = this.FindViewById<RelativeLayout>(Resource.Id.ad_detail_onlineStatus_bottom));

        public ImageView ChatImage2 => _chatImage2 ?? (_chatImage2 = this.FindViewById<ImageView>(Resource.Id.onlineStatusImage2));

        public TextView TxtStatus2 => _txtStatus2 ?? (_txtStatus2 = this.FindViewById<TextView>(Resource.Id.onlineStatus2));

        public LinearLayout AdsListViewItems => _adsListViewItems ?? (_adsListViewItems = this.FindViewById<LinearLayout>(Resource.Id.AdsListViewItems));

        public TableLayout tableLayout2 => _tableLayout2 ?? (_tableLayout2 = this.FindViewById<TableLayout>(Resource.Id.tableLayout2));

        public TableRow tableRow2 => _tableRow2 ?? (_tableRow2 = this.FindViewById<TableRow>(Resource.Id.tableRow2));

        public LinearLayout BtnEdit => _btnEdit ?? (_btnEdit = this.FindViewById<LinearLayout>(Resource.Id.btn_ad_edit));

        public ImageView imageView4 => _imageView4 ?? (_imageView4 = this.FindViewById<ImageView>(Resource.Id.imageView4));

        public TextView textView9 => _textView9 ?? (_textView9 = this.FindViewById<TextView>(Resource.Id.textView9));

        public LinearLayout BtnSecurityNotes => _btnSecurityNotes ?? (_btnSecurityNotes = this.FindViewById<LinearLayout>(Resource.Id.btn_ad_security_alert));

        public ImageView imageView6 => _imageView6 ?? (_imageView6 = this.FindViewById<ImageView>(Resource.Id.imageView6));

        public TextView textView11 => _textView11 ?? (_textView11 = this.FindViewById<TextView>(Resource.Id.textView11));

        public LinearLayout BtnCall => _btnCall ?? (_btnCall = this.FindViewById<LinearLayout>(Resource.Id.btn_call));

        public LinearLayout BtnSMS => _btnSMS ?? (_btnSMS = this.FindViewById<LinearLayout>(Resource.Id.btn_sms));

        public LinearLayout BtnEmail => _btnEmail ?? (_btnEmail = this.FindViewById<LinearLayout>(Resource.Id.btn_sendMessage));

        #endregion

        #region Constructors

        /// <summary>
        /// Needed when the system recreates the fragment. In that case AdId comes back through
        /// OnCreate from the saved bundle.
        /// </summary>
        public AdDetailFragment()
        {
        }


        /// <summary>
        /// Detaching the properties adapter and dropping _rootView lets the next OnCreateView
        /// inflate a fresh layout. The views cached from the old layout are dropped with it, so the
        /// properties look them up in the new one. Resetting _isFirstLoading makes OnViewCreated
        /// bind the ad again for that new layout.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // This runs before the backing fields are cleared, so the property returns the old
            // layout's cached list instead of looking one up again.
            this.PropertiesRecyclerView.SetAdapter(null);

            _rootView = null;
            _gallery = null; _galleryIndicatorTable = null; _galleryTableRow = null; _txtTitle = null; _txtPriceNew = null;
            _txtPriceOld = null; _txtPrice = null; _onlineLayout = null; _chatImage = null; _txtStatus = null; _goMogoBtn = null;
            _propertiesRecyclerView = null; _txtDescription = null; _companyInfo = null; _txtCompanyDescription = null;
            _imgCompanyLogo = null; _separator = null; _txtAdvertisementBy = null; _txtAdvertiserName = null; _onlineLayout2 = null;
            _chatImage2 = null; _txtStatus2 = null; _adsListViewItems = null; _tableLayout2 = null; _tableRow2 = null; _btnEdit = null;
            _imageView4 = null; _textView9 = null; _btnSecurityNotes = null; _imageView6 = null; _textView11 = null; _btnCall = null;
            _btnSMS = null; _btnEmail = null;

            _isFirstLoading = true;
        }

        /// <summary>
        /// Copies only the id, title and url. The full ad is fetched later by BindAdView.
        /// </summary>
        public AdDetailFragment(AdData adData)
        {
            AdId = adData.Id;
            Title = adData.Title;
            AdUrl = adData.Url;
        }

        #endregion

        #region Methods

        public override void OnCreate(Bundle savedInstanceState)
        {
            // The "WhereLast" key is overwritten at each lifecycle step, so a crash report shows
            // the last step this fragment reached.
            Crashlytics.Crashlytics.SetString("WhereLast", "Create AdDetail");
            base.OnCreate(savedInstanceState);

            // A null bundle means a first start, and AdId keeps the value set by the constructor.
            if (savedInstanceState != null)
            {
                AdId = savedInstanceState.GetLong("adId");
            }
        }

        public override void OnPause()
        {
            Crashlytics.Crashlytics.SetString("WhereLast", "Pause AdDetail");
            base.OnPause();
        }

        /// <summary>
        /// Holds the last value passed to SetMenuVisibility.
        /// </summary>
        private bool _visible;

        /// <summary>
        /// When menuVisible is true, the shared gallery position is reset and this ad's details are
        /// pushed to the holder and the toolbar. When it is false, only the flag is updated.
        /// </summary>
        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            _visible = menuVisible;

            if (menuVisible)
            {
                // GalleryActivity.CurrentItem is static and shared. The gallery's PageSelected
                // handler writes it too, so resetting it here makes the newly shown ad start at
                // its first image.
                GalleryActivity.CurrentItem = 0;
                UpdateUpperDetails();
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Only the ad id is saved. Everything else is reloaded from the server after
            // recreation.
            outState.PutLong("adId", AdId);

            // Writing the bundle into a Parcel gives its serialized size in bytes. Above 400000
            // bytes that size is recorded as the "AdDetailParcel" crash key before the base class
            // adds its own state.
            Parcel parcel = Parcel.Obtain();
            parcel.WriteBundle(outState);
            int dataSize = parcel.DataSize();
            if (dataSize > 400000)
            {
                Crashlytics.Crashlytics.SetString("AdDetailParcel", dataSize.ToString());
            }

            base.OnSaveInstanceState(outState);
        }

        public override void OnResume()
        {
            Crashlytics.Crashlytics.SetString("WhereLast", "Resume AdDetail");
            base.OnResume();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A retained layout is returned as it is, and _isFirstLoading stays false, so
            // OnViewCreated does not load the ad a second time.
            if (_rootView == null)
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                // attachToRoot is false because the fragment manager adds the returned view to the
                // container itself.
                _rootView = inflater.Inflate(Resource.Layout.fragment_ad_detail, container, false);
                _isFirstLoading = true;
            }
            return _rootView;
        }



        /// <summary>
        /// Only forwards to the base class. No caches are released here.
        /// </summary>
        public override void OnLowMemory()
        {
            base.OnLowMemory();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The flag is cleared before the load starts, so a second OnViewCreated on the same
            // layout does not bind twice.
            if (_isFirstLoading)
            {
                _isFirstLoading = false;

                // BindAdView runs through TaskExt.RunSafe without being awaited, so OnViewCreated
                // returns at once and the views fill in once the query finishes.
                TaskExt.RunSafe(BindAdView);
            }
        }

        /// <summary>
        /// Publishes this ad as the current one. It writes the holder's static fields, invalidates
        /// the options menu, sets the toolbar title on the UI thread and records a visit.
        /// </summary>
        public void UpdateUpperDetails()
        {
            AdDetailHolderFragment.AdTitle = Title;
            AdDetailHolderFragment.AdUrl = AdUrl;
            AdDetailHolderFragment.AdId = AdId;

            // While detached, Activity is null, so the menu of whichever activity
            // CrossCurrentActivity reports is invalidated instead.
            if (Activity != null)
                Activity.InvalidateOptionsMenu();
            else if (CrossCurrentActivity.Current.Activity != null)
                CrossCurrentActivity.Current.Activity.InvalidateOptionsMenu();

            this.RunOnUi(() =>
            {
                var main = this.GetMain();
                if (main != null)
                {
                    // A null title becomes an empty toolbar title rather than keeping the previous
                    // ad's text.
                    main.SetToolbarTitle(AdDetailHolderFragment.AdTitle ?? "");
                    main.InvalidateOptionsMenu();
                }
            });

            //log + instant Ad inc
            TaskExt.RunSafe(() => new AppSaveOrVisitAdCommand
            {
                AdId = AdId,
                IsVisited = true
            }.Execute());
        }

        /// <summary>
        /// Filled by BindAdView. Click handlers, MogoConfig, CarfaxConfig, OpenMogoPopUpView,
        /// SendMogoRequest and GoToMessage all dereference it, so they rely on a successful load.
        /// </summary>
        private GetAdIndexQuery.AdDetailContainer _ad;
        /// <summary>
        /// Holds up to three other ads from the same store. BindAdView renders these rows by hand
        /// into AdsListViewItems.
        /// </summary>
        private AdDetailsStoreAdsListViewAdapter _AdListViewAdapter;

        /// <summary>
        /// Loads the ad and then fills every view. Validation errors go through ProceedValidations,
        /// and a missing container, an error code or a missing Ad each stop the binding with a
        /// toast.
        /// </summary>
        private async Task BindAdView()
        {
            // ConfigureAwait(false) lets the code after this await run off the UI thread, which is
            // why all view work below is wrapped in RunOnUi.
            var result = await new GetAdIndexQuery
            {
                AdId = AdId
            }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

            // On a failed query nothing is shown here beyond what the ProceedValidations callback
            // already did.
            if (!result.Success) return;

            _ad = result.Data;

            // The load may finish after the fragment has left its activity, so binding stops if
            // there is no live activity to toast on or to build views for.
            if (Activity == null || Activity.IsFinishing) return;

            if (_ad == null)
            {
                Activity.ShowToast(Strings.Error_Unknown);
                return;
            }
            if(_ad.ErrorCode != null)
            {
                // The error code is appended to the generic message. For example, ErrorCode 5
                // produces the unknown-error text followed by " 5".
                Activity.ShowToast(Strings.Error_Unknown + " " + _ad.ErrorCode.Value.ToString());

                return;
            }

            if(_ad.Ad == null)
            {
                Activity.ShowToast(Strings.Error_Unknown);
                return;
            }

            // Stored for UpdateUpperDetails, which passes it to the holder the next time the
            // fragment becomes visible.
            AdUrl = _ad.Url;

            this.RunOnUi(() =>
            {
                Crashlytics.Crashlytics.SetLong("AdId", AdId);


                // The indicators need both the online flag and a status text. Any ChatStatusClass
                // other than "online" gets the red circle, and the top and bottom indicators
                // always show the same state.
                var hasChatStatus = _ad.Ad.IsChatOnline && _ad.Ad.ChatStatus != null;

                if (hasChatStatus)
                {
                    OnlineLayout.Visibility = ViewStates.Visible;
                    TxtStatus.Text = _ad.Ad.ChatStatus;

                    var chatImageId = _ad.Ad.ChatStatusClass == "online"
                        ? Resource.Drawable.ic_circle_green
                        : Resource.Drawable.ic_circle_red;
                    ChatImage.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, chatImageId, null));

                    OnlineLayout2.Visibility = ViewStates.Visible;
                    TxtStatus2.Text = _ad.Ad.ChatStatus;
                    ChatImage2.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, chatImageId, null));
                }

                // Both helpers run inside this UI callback and wait on their setting queries
                // through .Result before the title, price and other fields below are filled.
                MogoConfig();
                CarfaxConfig();

                TxtTitle.Text = _ad.Ad.Title;
                // Strings.View_AdDetail_Advertisement_By is a format string whose {0} receives the
                // advertiser type text.
                TxtAdvertisementBy.Text = string.Format(Strings.View_AdDetail_Advertisement_By, _ad.Ad.TypeString);
                TxtAdvertiserName.Text = _ad.Ad.AdvertiserName;

                // The old and new price views start hidden and are shown only for a sale price
                // marked as lower. Without HasPrice, TxtPrice keeps the text from the layout.
                TxtPriceOld.Visibility =
                    TxtPriceNew.Visibility = ViewStates.Gone;

                // Rent prices carry their frequency. For example, AdDisplayPrice "500" with
                // PriceFrequency "month" gives "500 / month", and a lower rent price does not
                // switch to the old/new pair.
                if (_ad.Ad.HasPrice)
                {
                    if (_ad.Ad.IsRent)
                    {
                        TxtPrice.Text = _ad.Ad.AdDisplayPrice +
                                        " / " + _ad.Ad.PriceFrequency;
                    }
                    else
                    {
                        TxtPrice.Text = _ad.Ad.AdDisplayPrice;

                        // For a discounted sale, the single price is hidden and the current price
                        // is shown next to the original one, which is struck through.
                        if (_ad.Ad.PriceIsLower)
                        {
                            TxtPrice.Visibility = ViewStates.Gone;

                            TxtPriceOld.Visibility =
                                TxtPriceNew.Visibility = ViewStates.Visible;

                            TxtPriceNew.Text = _ad.Ad.AdDisplayPrice;
                            // The |= adds the strike-through flag while keeping the paint flags
                            // already set on the view.
                            TxtPriceOld.PaintFlags |= PaintFlags.StrikeThruText;
                            TxtPriceOld.Text = _ad.Ad.AdDisplayOriginalPrice;
                        }
                    }
                }

                TxtDescription.Text = _ad.Ad.Description;

                // With no images, both the pager and its indicator row are removed from the layout
                // instead of showing an empty gallery.
                if (!_ad.Ad.HasAnyImage)
                {
                    Gallery.Visibility = ViewStates.Gone;
                    GalleryIndicatorTable.Visibility = ViewStates.Gone;
                }
                else
                {
                    // The adapter receives GalleryTableRow so it can draw the page indicators.
                    // Landscape fits the whole image, while portrait crops it to fill the pager.
                    _imageAdapter = new ImagesPagerAdapter(Activity, GalleryTableRow)
                    {
                        GalleryOnClick = true,
                        ScaleTypeVal = Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Landscape
                                       ? ImageView.ScaleType.FitCenter
                                       : ImageView.ScaleType.CenterCrop
                    };

                    _imageAdapter.SetImages(_ad.Ad.Images);
                    Gallery.Adapter = _imageAdapter;
                    // Updates the same static CurrentItem that SetMenuVisibility resets, then lets
                    // the adapter refresh its indicators for the new page.
                    Gallery.PageSelected += (sender, args) =>
                    {
                        GalleryActivity.CurrentItem = args.Position;
                        _imageAdapter.OnItemSelected(args.Position);
                    };
                }

                // Created even when there is no store, so the Count check further down sees 0 and
                // hides the list.
                _AdListViewAdapter = new AdDetailsStoreAdsListViewAdapter(Activity);
                // The store block only appears for ads that have a store. The advertiser name and
                // logo then open that store's details.
                if (_ad.Store != null)
                {
                    //company
                    TxtAdvertiserName.Click += (sender, args) => this.GetMain()
                        .LoadMainFragment(new StoreDetailFragment(_ad.Store.Login, _ad.Ad.AdvertiserName), false, Android.Resource.Transition.SlideLeft, true);

                    companyInfo.Visibility = ViewStates.Visible;

                    TxtCompanyDescription.Text = _ad.Store.Slogan;
                    if(_ad.Store.Logo != null)
                    {
                        // The image URL is requested at 200x100, the same size Picasso resizes to
                        // below.
                        var url = new GetImageUrlQuery(_ad.Store.Logo)
                        {
                            Width = 200,
                            Height = 100
                        }.Execute();
                        try
                        {
                            // Any load already pending for this view is cancelled before the new
                            // one starts. If starting the load throws, the logo is made invisible
                            // but keeps its space.
                            Picasso3Http.With(Activity).CancelRequest(imgCompanyLogo);
                            Picasso3Http.With(Activity).Load(url).Error(Resource.Drawable.error_message).Resize(200, 100).Into(imgCompanyLogo);
                        }
                        catch
                        {
                            imgCompanyLogo.Visibility = ViewStates.Invisible;
                        }

                        imgCompanyLogo.Click += (sender, args) => this.GetMain()
                            .LoadMainFragment(new StoreDetailFragment(_ad.Store.Login, _ad.Ad.AdvertiserName), false, Android.Resource.Transition.SlideLeft, true);
                    }
                    else
                    {
                        // Without a logo the image view is removed from the layout, and no click
                        // handler is attached to it.
                        imgCompanyLogo.Visibility = ViewStates.Gone;
                    }


                    if (_ad.Store.Ads != null && _ad.Store.Ads.Count > 0) 
                    {
                       
                        // Chooses up to three other ads from the store. The current ad is
                        // excluded, ordering by a fresh Guid shuffles the rest, and the first
                        // three are taken. A store with five ads including this one yields 3 of
                        // the remaining 4 at random.
                        _AdListViewAdapter.SetItems(_ad.Store.Ads
                            .Where(r => r.IdValue != AdId)
                            .OrderBy(r => Guid.NewGuid())
                            .Take(3)
                            .ToList(), true);
                    }

                    // Rows are built through the adapter's GetView and added directly, with a 1px
                    // divider between rows but none after the last. Three items give item,
                    // divider, item, divider, item.
                    for (var i = 0; i < _AdListViewAdapter.Count; i++)
                    {
                        // Each handler captures its own copy of the position; capturing i itself
                        // would give every handler the final value of the loop.
                        var position = i;
                        var item = _AdListViewAdapter.GetView(i, null, null);

                        item.Click += (sender, args) =>
                        {
                            var current = _AdListViewAdapter[position];
                            this.GetMain().GoToStoreAdDetails(current.IdValue,current.Title);
                        };

                        AdsListViewItems.AddView(item, new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent));

                        if (i != _AdListViewAdapter.Count - 1)
                            AdsListViewItems.AddView(this.Activity.LayoutInflater.Inflate(Resource.Layout.view_divider, null, false),
                                new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 1));
                    }
                }
                // The section is visible only when at least one other store ad was added. An ad
                // without a store always hides it.
                AdsListViewItems.Visibility = _AdListViewAdapter.Count > 0
                    ? ViewStates.Visible
                    : ViewStates.Gone;

                // The loaded list is changed in place. The posted date is inserted at index 0, and
                // car fields are appended after the server's properties only when they have a
                // value.
                var adProps = _ad.Ad.AdProperties;
                adProps.Insert(0, new GetAdIndexQuery.AdDetailContainer.AdDetailModel.AdPropertyVm
                {
                    Value = _ad.Ad.PostedDateTime,
                    PropertyName = Strings.Fragment_AdDetail_Label_Posted
                });

                if (!string.IsNullOrEmpty(_ad.Ad.AdCarMake))
                {
                    adProps.Add(new GetAdIndexQuery.AdDetailContainer.AdDetailModel.AdPropertyVm
                    {
                        Value = _ad.Ad.AdCarMake,
                        PropertyName = Strings.Fragment_AdDetail_Label_VehicleMake
                    });
                }

                if (!string.IsNullOrEmpty(_ad.Ad.AdCarModel))
                {
                    adProps.Add(new GetAdIndexQuery.AdDetailContainer.AdDetailModel.AdPropertyVm
                    {
                        Value = _ad.Ad.AdCarModel,
                        PropertyName = Strings.Fragment_AdDetail_Label_VehicleModel
                    });
                }

                // The raw car body value decides whether the row is shown, while its display
                // string is what the row shows. The car color check below follows the same
                // pattern.
                if (_ad.Ad.CarBody != null)
                {
                    adProps.Add(new GetAdIndexQuery.AdDetailContainer.AdDetailModel.AdPropertyVm // Car Body
                    {
                        Value = _ad.Ad.CarBodyString,
                        PropertyName = Strings.Fragment_AdDetail_Label_VehicleBody
                    });
                }

                if (_ad.Ad.CarColor != null)
                {
                    adProps.Add(new GetAdIndexQuery.AdDetailContainer.AdDetailModel.AdPropertyVm // Car Color
                    {
                        Value = _ad.Ad.CarColorString,
                        PropertyName = Strings.Fragment_AdDetail_Label_VehicleColor
                    });
                }
                var adapterDetails = new AdDetailsPropertiesAdapter(Activity);
                adapterDetails.SetProps(adProps);

                PropertiesRecyclerView.SetAdapter(adapterDetails);
                // With nested scrolling off, the list does not scroll on its own and moves with
                // the surrounding page.
                PropertiesRecyclerView.CallNestedScrollingEnabled(false);

                // WrapLayoutManager is given a child size of 50 for laying out the property rows.
                var propertiesRecyclerViewLM = new WrapLayoutManager(Activity);
                propertiesRecyclerViewLM.SetChildSize(50);
                PropertiesRecyclerView.SetLayoutManager(propertiesRecyclerViewLM);

                // The phone field may hold several numbers separated by commas. A null field gives
                // none. "111,,222" splits into "111" and "222", and each is trimmed and passed
                // through FormatFullPhoneNumberCommand.
                var phones = (_ad.Ad.Phone ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r => new FormatFullPhoneNumberCommand
                {
                    Phone = r.Trim()
                }.Execute()).ToList();

                // The call button has three cases. Zero numbers make it invisible but keep its
                // space, one number calls directly on click, and more than one opens a picker
                // through a touch listener.
                BtnCall.Visibility = ViewStates.Visible;
                if (phones.Count == 0)
                {
                    BtnCall.Visibility = ViewStates.Invisible;
                }
                else if (phones.Count == 1)
                {
                    BtnCall.Click += (sender, args) => TaskExt.RunSafe(() => CallPhone(phones[0]));
                }
                else
                {
                    var items = phones.Select(r => new DropDownExSelectListItem
                    {
                        Id = r,
                        Value = r,
                        Name = r
                    }).ToList();
                    var adapter = new ArrayAdapter<string>(Context, Resource.Layout.view_text_align_center);

                    // Click handling is turned off so only the touch listener reacts and opens the
                    // picker. Choosing an entry calls that number.
                    BtnCall.Clickable = false;
                    BtnCall.SetOnTouchListener(new SimpleTouchAdapter<DropDownExSelectListItem, string>(Activity, adapter, items, settings =>
                    {
                        settings.DialogTitle = Strings.Fragment_AdDetail_Button_Call;
                        settings.IsSelectedNull = true;
                        settings.OnSelect = selected => TaskExt.RunSafe(() => CallPhone(selected.Value));
                    }));
                }

                // The SMS button follows the same three cases as the call button. SendSms is
                // synchronous, so it is called directly rather than through RunSafe.
                BtnSMS.Visibility = ViewStates.Visible;
                if (phones.Count == 0)
                {
                    BtnSMS.Visibility = ViewStates.Invisible;
                }
                else if (phones.Count == 1)
                {
                    BtnSMS.Click += (sender, args) =>
                    {
                        SendSms(phones[0]);
                    };
                }
                else
                {
                    var items = phones.Select(r => new DropDownExSelectListItem
                    {
                        Id = r,
                        Value = r,
                        Name = r
                    }).ToList();
                    var adapter = new ArrayAdapter<string>(Context, Resource.Layout.view_text_align_center);

                    BtnSMS.Clickable = false;
                    BtnSMS.SetOnTouchListener(new SimpleTouchAdapter<DropDownExSelectListItem, string>(Activity, adapter, items, settings =>
                    {
                        settings.DialogTitle = Strings.Fragment_AdDetail_Button_Sms;
                        settings.IsSelectedNull = true;
                        settings.OnSelect = selected => SendSms(selected.Value);
                    }));
                }

                // The edit and report buttons are wired for every loaded ad. The report fragment
                // receives the id, the title and the loaded url.
                BtnEdit.Click += (sender, args) => this.GetMain().GotoEditAd(AdId);

                BtnSecurityNotes.Click += (sender, args) => this.GetMain()
                    .LoadMainFragment(new ReportAdFragment(AdId, _ad.Ad.Title, _ad.Url), false, Android.Resource.Transition.SlideLeft, true);

                // The button is visible only when the ad has a non-blank email, but the handler is
                // attached in every case. GoToMessage prefers an existing chat over the mail form.
                BtnEmail.Visibility = !string.IsNullOrWhiteSpace(_ad.Ad.Email) ? ViewStates.Visible : ViewStates.Invisible;
                BtnEmail.Click += (sender, args) => TaskExt.RunSafe(GoToMessage);
            });
        }

        /// <summary>
        /// Button found again by MogoConfig on each bind. It is hidden by default and shown only
        /// when the conditions in MogoConfig hold.
        /// </summary>
        private Button mogoBtn;

        /// <summary>
        /// Shows the quote button only for category 3016 when the "CreditOfferMogo" setting is
        /// true. Otherwise the button gets zero-size layout params, so it takes no space.
        /// </summary>
        private void MogoConfig()
        {
            this.mogoBtn = this.FindViewById<Button>(Resource.Id.goMogoBtn);
            this.mogoBtn.Text = Strings.MogoCalculatePrice;
            this.mogoBtn.Visibility = ViewStates.Invisible;

            // The query runs inside Task.Run so its continuations stay off the UI thread, which is
            // waiting on .Result. A failed query leaves the button disabled.
            var adMogoSetting = Task.Run(async () => await new GetSystemSettingQuery
            {
                Name = "CreditOfferMogo"
            }.Execute().ConfigureAwait(false)).Result;

            bool isMogoEnabled = false;
            if (adMogoSetting.Success)
            {
                // The setting's data is converted with Convert.ToBoolean, and anything other than
                // a successful query keeps the default of false.
                isMogoEnabled = Convert.ToBoolean(adMogoSetting.Data); 
            }
            if (_ad.Ad.CategoryId == 3016 & isMogoEnabled)
            {
                this.mogoBtn.Visibility = ViewStates.Visible;
                this.mogoBtn.Click += async (s, e) => await OpenMogoPopUpView().ConfigureAwait(false);
            }
            else
            {
                // Invisible alone would still reserve the button's space, and zero width and
                // height remove it from the layout.
                this.mogoBtn.LayoutParameters = new LinearLayout.LayoutParams(0, 0);
            }
        }

        private LinearLayout carFaxView;
        private Button carFaxBtn;
        private TextView carFaxTitle;
        private TextView carfaxtext;
        /// <summary>
        /// Sets the carFax texts and shows the block for category 3016 when the CarfaxEnabled
        /// setting is true. It also generates the link before binding continues.
        /// </summary>
        private void CarfaxConfig()
        {
            this.carFaxView = this.FindViewById<LinearLayout>(Resource.Id.carFaxView);
            // Starts invisible and becomes visible only after the setting check. When disabled, it
            // is collapsed the same way as the quote button.
            this.carFaxView.Visibility = ViewStates.Invisible;

            this.carFaxBtn = this.FindViewById<Button>(Resource.Id.carFaxBtn);
            this.carFaxTitle = this.FindViewById<TextView>(Resource.Id.carFaxTitile);
            this.carfaxtext = this.FindViewById<TextView>(Resource.Id.carFaxText);


            this.carFaxTitle.Text = Strings.CarfaxTitle;
            this.carFaxBtn.Text = Strings.CarfaxBtn;
            this.carfaxtext.Text = Strings.CarfaxDescription;

            var adCarFaxSetting = Task.Run(async () => await new GetSystemSettingQuery
            {
                Name = GetSystemSettingQuery.CarfaxEnabled
            }.Execute().ConfigureAwait(false)).Result;

            bool isCarfaxEnabled = false;
            if (adCarFaxSetting.Success)
            {
                isCarfaxEnabled = Convert.ToBoolean(adCarFaxSetting.Data);
            }

            if (_ad.Ad.CategoryId == 3016 & isCarfaxEnabled)
            {
                this.carFaxView.Visibility = ViewStates.Visible;

                // The URL is generated during binding and also waited on through .Result. If
                // generation fails, the block stays visible but its button has no click handler.
                var carfaxUrl = Task.Run(async () => await new GenerateAdCarfaxUrlQuery
                {
                    AdId = _ad.Ad.Id
                }.Execute().ConfigureAwait(false)).Result;

                if (carfaxUrl.Success)
                {
                    carFaxBtn.Click += (sender, args) =>
                    {
                        // ActionView hands the generated URL to whichever installed app handles
                        // it.
                        var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(carfaxUrl.Data));
                        StartActivity(intent);
                    };
                }
            }
            else
            {
                this.carFaxView.LayoutParameters = new LinearLayout.LayoutParams(0, 0);
            }

        }

        /// <summary>
        /// Fetches the monthly quote before opening the dialog. If the quote fails or holds no
        /// figures, the price text stays empty and the dialog still opens.
        /// </summary>
        private async Task OpenMogoPopUpView()
        {
            // Runs on the click handler's path. After this await the code continues off the UI
            // thread, so the dialog is built inside RunOnUiThread.
            var adCarPrice = await new GetMogoMonthlyPriceQuery { AdId = _ad.Ad.Id }.Execute().ConfigureAwait(false);

            string recommededPrice = string.Empty;
            // A null or empty quote list fails this check, because a lifted comparison with null
            // is false, and the price text stays empty.
            if (adCarPrice.Success && adCarPrice.Data?.Data?.Length > 0)
            {
                var currency = adCarPrice?.Data?.Data[0]?.Currency ?? string.Empty;
                // A missing Monthly value falls back to "1000".
                var monthlyPrice = adCarPrice?.Data?.Data[0]?.Monthly ?? "1000";

                // Parsed with a fixed culture so that a dot is not taken as a thousands separator
                var parseCulture = new CultureInfo("en");
                decimal priceActual = decimal.Parse(monthlyPrice, parseCulture);
                // "{0:n0}" adds group separators from the current culture and drops decimals with
                // rounding. For example, "1234.56" is parsed as 1234.56 and shown as "1,235" under
                // an English culture. Text that is not a number makes decimal.Parse throw, and
                // OpenMogoPopUpView then ends before the dialog opens.
                monthlyPrice = string.Format("{0:n0}", priceActual);

                // Gives text like "1,235 EUR", which fills the recommended-price format string.
                recommededPrice = $"{monthlyPrice} {currency}";
            }

            var displayInfo = DeviceDisplay.MainDisplayInfo;
            // The dialog is 80% of the display width in pixels. A 1080-pixel-wide screen gives
            // 864.
            var width = displayInfo.Width * 0.8;

            this.GetMain().RunOnUiThread(() =>
            {
                popupDialog = new Dialog(Context);
                popupDialog.SetContentView(Resource.Layout.mogo_popup_window);
                popupDialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
                popupDialog.Show();
                popupDialog.Window.SetLayout(Convert.ToInt32(width), ViewGroup.LayoutParams.WrapContent);
                popupDialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.White);

                var mogoUserName = popupDialog.FindViewById<EditText>(Resource.Id.mogoClientName);
                var mogoRecommededPrice = popupDialog.FindViewById<TextView>(Resource.Id.mogoRecomPrice);
                var mogoUserPhone = popupDialog.FindViewById<EditText>(Resource.Id.mogoClientNumber);
                var mogoSumbitBtn = popupDialog.FindViewById<Button>(Resource.Id.mogoSubmitBtn);

                mogoRecommededPrice.Text = string.Format(Strings.MogoRecommendedPrice, recommededPrice);

                mogoUserName.SetValidation<AddMogoDataCommand>(r => r.ClientName);
                mogoUserPhone.SetValidation<AddMogoDataCommand>(r => r.ClientPhone);

                // Each call builds a new dialog with its own submit handler, and the shared
                // popupDialog field points to the newest one.
                mogoSumbitBtn.Click += async (s, e) => await SendMogoRequest(mogoUserName, mogoUserPhone).ConfigureAwait(false);
            });
        }


        /// <summary>
        /// Validates the two fields locally first. When they pass, it posts to MogoService, records
        /// the outcome through AddMogoDataCommand whether the post succeeded or not, shows a
        /// success toast only when both succeed, and closes the dialog. Invalid input shows a toast
        /// and leaves the dialog open.
        /// </summary>
        private async Task SendMogoRequest(EditText mogoUserName, EditText mogoUserPhone)
        {
            this.GetMain().ShowProgressLoading();
            var mogoDataCommand = new AddMogoDataCommand
            {
                ClientName = mogoUserName.Text,
                ClientPhone = mogoUserPhone.Text,
                AdId = _ad.Ad.Id
            };

            // Only the length and phone pattern checks below are applied here. Errors from the
            // command's own validation come back through ProceedValidations.
            bool isModelValid = ValidateModel(mogoDataCommand);

            if (isModelValid)
            {
                var mogoModel = new MogoModel()
                {
                    ClientName = mogoDataCommand.ClientName,
                    ClientPhone = mogoDataCommand.ClientPhone,
                    VehicleSalesUrl = _ad.Url
                };

                var mogoService = new MogoService();

                bool mogoRes = false;
                try
                {
                    // Any exception from the post is caught and leaves mogoRes false, so the
                    // attempt is recorded with the Failed status.
                    mogoRes = await mogoService.PostMogoModelAsync(mogoModel).ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
                mogoDataCommand.RequestStatus = mogoRes ? MogoStatusRequest.Success : MogoStatusRequest.Failed;

                var result = await mogoDataCommand.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

                // Both results are evaluated. A failed post or a failed record suppresses the
                // toast, but the dialog still closes.
                if (result.Success &  mogoRes)
                {
                    this.GetMain().ShowToast(Strings.MogoSuccesMessage);
                }

                // The command resumed off the UI thread, so the dialog is dismissed there.
                this.RunOnUi(popupDialog.Dismiss);
            }
            else
            {
                this.GetMain().ShowToast(Strings.MogoValidationMessage);
            }

            this.GetMain().HideProgress();

        }


        private bool IsNameValid(string name)
        {
            // Minimum three characters
            return !(string.IsNullOrEmpty(name) || name.Length < 3);
        }

        private bool IsPhoneValid(string phone)
        {
            // Minimum six digits and must follow these patterns
            // Plus symbol, periods, commas, hyphens, slashes, parenthesis, backslashes
            string regexPattern = @"^([\d \.\\\,\-\+\/]{1,60})$";
            // The phone must be longer than five characters and made only of digits, spaces, dots,
            // backslashes, commas, hyphens, plus signs and slashes, up to 60 in total. "+381 60
            // 123" passes, "12345" fails on length, and "(060)123456" fails because parentheses
            // are not in the pattern.
            return !(string.IsNullOrEmpty(phone) || phone.Length <= 5 || !Regex.IsMatch(phone, regexPattern));
        }

        private bool ValidateModel(AddMogoDataCommand mogoModel)
        {
            bool isPhoneValid = IsPhoneValid(mogoModel.ClientPhone);
            bool isNameValid = IsNameValid(mogoModel.ClientName);

            // Both checks always run, and the command passes only when both return true.
            return isPhoneValid & isNameValid;
        }

        /// <summary>
        /// A logged-in user with a positive advertiser id is taken to an existing conversation for
        /// this ad, if one is found. In every other case the mail form opens with the advertiser's
        /// name and the ad title.
        /// </summary>
        private async Task GoToMessage()
        {
            if (PazarSettings.IsLoggedIn && PazarSettings.AdvertiserId > 0)
            {
                var conversationId = await new FindConversationIdQuery
                {
                    AdId = AdId,
                    WhoSendId = PazarSettings.AdvertiserId
                }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

                if (conversationId.Success && conversationId.Data.HasValue)
                {
                    this.GetMain().GotoChatMessageWithBack(conversationId.Data.Value, _ad.Ad.AdvertiserName, _ad.Ad.Title);
                    return;
                }
            }

            this.GetMain().GotoAdSendMail(AdId, _ad.Ad.AdvertiserName, _ad.Ad.Title);
        }

        private void SendSms(string phone)
        {
            // The "sms" scheme with the phone as its scheme-specific part opens a messaging app
            // addressed to that number.
            Android.Net.Uri uri = Android.Net.Uri.FromParts("sms", phone, null);
            Intent intent = new Intent(Intent.ActionView);
            intent.SetData(uri);

            // A null result means no installed app handles the intent, and the toast then includes
            // the number.
            var resolvedActivity = intent.ResolveActivity(Activity.PackageManager);
            if (resolvedActivity != null)
            {
                try
                {
                    StartActivityForResult(intent, 0);
                }
                catch (ActivityNotFoundException e)
                {
                    Activity.ShowToast(Strings.Error_Sms_Sending + ": " + e.Message);
                }
            }
            else
            {
                Activity.ShowToast(Strings.Error_Sms_Sending + ": " + phone);
            }
        }

        /// <summary>
        /// Makes sure the phone permission is granted, requesting it if needed, then places the
        /// call with ActionCall. If the user denies it, an error toast is shown and the app
        /// settings open, unless the activity is finishing.
        /// </summary>
        private async Task CallPhone(string phone)
        {
            var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone).ConfigureAwait(false);
            if (permissionStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Phone).ConfigureAwait(false);

                // The request result holds the new status for each requested permission, and only
                // the phone entry is read.
                permissionStatus = results[Permission.Phone];

                if (permissionStatus != PermissionStatus.Granted)
                {
                    if (Activity.IsFinishing)
                        return;

                    Activity.ShowToast(Strings.Error_Call);
                    CrossPermissions.Current.OpenAppSettings();
                    return;
                }
            }

            // ActionCall dials the number straight away, unlike ActionDial, which is why the
            // permission check above has to succeed first.
            var uri = global::Android.Net.Uri.Parse("tel:" + phone);
            Intent callIntent = new Intent(Intent.ActionCall);
            callIntent.SetData(uri);

            var resolvedActivity = callIntent.ResolveActivity(Activity.PackageManager);
            if (resolvedActivity != null)
            {
                // The permission awaits may leave the method off the UI thread, so the activity is
                // started from a RunOnUi callback.
                this.RunOnUi(() =>
                {
                    try
                    {
                        StartActivityForResult(callIntent, 0);
                    }
                    catch (ActivityNotFoundException e)
                    {
                        Activity.ShowToast(Strings.Error_Call + ": " + e.Message);
                    }
                });
            }
            else
            {
                Activity.ShowToast(Strings.Error_Call + ": " + phone);
            }
        }
        #endregion
    }
}
