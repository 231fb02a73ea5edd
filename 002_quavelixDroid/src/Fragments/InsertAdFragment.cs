/*
 * Runs a form for creating or editing a classified ad. It loads the create command for AdId and
 * keeps it in the shared StaticPersistance.Instance.CreateAd. Text fields, category, location and
 * type pickers, vehicle pickers, currency buttons and a photo grid are all bound to that one
 * object, and every picker callback writes straight into it. Choosing a category or type resets
 * the dependent state through _TriggerVehicleOptions and _LoadNewCategoryProperties. Photos live
 * only in the ImageView tags of the grid until _Review reads them, uploads the new ones, copies
 * the field texts into the command and executes it. Validation errors come back through
 * OnCreateError, which marks the fields; other errors show a dialog with a retry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Content;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using quavelix.Data.Extensions;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.SharedModels;
using quavelix.Data.Shared;
using quavelix.Data.Tables;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;
using Droid.Helper;
using UrlImageViewHelper;
using AndroidX.Fragment.App;
using AndroidX.Core.App;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using AlertDialog = Android.App.AlertDialog;

namespace quavelix.Droid.Fragments
{
    /// <summary>
    /// Fragment that keeps its instance and its inflated root view across view recreation. The form
    /// is therefore bound only once per instance. Later view cycles only reattach the properties
    /// adapter.
    /// </summary>
    public class InsertAdFragment : BaseFragment
    {
        /// <summary>
        /// Adapter for the category property rows. It is created in BindView, detached in
        /// OnDestroyView and reattached in OnViewCreated. _Review reads its properties and its
        /// price frequency.
        /// </summary>
        private CategoryPropertiesAdapter _CategoryPropertiesAdapter;
        /// <summary>
        /// Models loaded by LoadModels for the current make. VehicleModelText matches typed text
        /// against their names, and _Review uses the same list to decide whether a typed model
        /// counts as manual. It stays null until a load succeeds.
        /// </summary>
        private List<Data.Queries.GetAppCarModelsByMakeQuery.Response> _VehicleModelSpinnerModels;
        /// <summary>
        /// Types returned by LoadTypes for the current category, wrapped with localized names for
        /// the type picker. The first entry is preselected.
        /// </summary>
        private List<EnumNameModel<AdCategoryType>> _AdCategoryTypes;
        /// <summary>
        /// Layout manager of the properties RecyclerView. UpdateCategoryProperties resizes it each
        /// time the property list changes.
        /// </summary>
        private WrapLayoutManager _layoutManager;
        /// <summary>
        /// Set when the root view is first inflated. It tells OnViewCreated to run the full load
        /// rather than only reattach the adapter.
        /// </summary>
        private bool isFirstLoad;
        /// <summary>
        /// Root view inflated once and returned by every later OnCreateView call, so the bound
        /// widgets and their state survive view recreation.
        /// </summary>
        private View _rootView;
        /// <summary>
        /// This and the fields below back the lazy properties in the UI region. Each is filled on
        /// first access and stays valid as long as _rootView is reused.
        /// </summary>
        private ScrollView _scrollView;
        private Spinner _spnCategory;
        private EditText _txtUserName;
        private EditText _txtUserEmail;
        private EditText _txtUserPhone;
        private EditText _txtUserViber;
        private EditText _txtUserSkype;
        private EditText _txtUserWhatsApp;
        private CheckBox _switchHidePhone;
        private Spinner _spnLocation;
        private LinearLayout _spnTypeContainer;
        private Spinner _spnType;
        private LinearLayout _vehicleAttributesContainer;
        private Spinner _vehicleMakeSpinner;
        private LinearLayout _vehicleModelSelectContainer;
        private Spinner _vehicleModelSpinner;
        private AutoCompleteTextView _vehicleModelText;
        private LinearLayout _colorBodyContainer;
        private Spinner _vehicleColorSpinner;
        private Spinner _vehicleBodySpinner;
        private RecyclerView _categoryPropertiesRecyclerView;
        private EditText _txtAdTitle;
        private EditText _txtAdDescription;
        private TableLayout _priceContainer;
        private EditText _txtPriceValue;
        private LinearLayout _currencyLayout;
        private TableLayout _tablePhotos;
        private Button _btnReview;

        /// <summary>
        /// Id of the ad to load. It is sent to the load, type, photo and property queries. After a
        /// submit it holds the id returned by the command, and _Review stops when that id is 0.
        /// </summary>
        public long AdId { get; set; }

        /// <summary>
        /// Constructor used when the app creates the fragment itself.
        /// </summary>
        public InsertAdFragment()
        {
            // Keeping the instance across activity recreation is what lets _rootView, the adapters
            // and AdId persist.
            RetainInstance = true;
        }

        /// <summary>
        /// Constructor used by the Xamarin runtime when it wraps an existing Java object; it only
        /// passes the handle on.
        /// </summary>
        public InsertAdFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Sets the toolbar title on every resume, because other screens can change the shared
        /// toolbar.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            this.GetMain().SetToolbarTitle(Strings.Fragment_InsertAd_Title);
        }

        /// <summary>
        /// Inflates the layout only on the first call. Later calls return the same view with all
        /// bindings intact, so BindCreateAd is not repeated.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {            
            if (_rootView == null)
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                _rootView = inflater.Inflate(Resource.Layout.frag_addAd, null);
                // Marks the fresh inflation so that the OnViewCreated call that follows starts the
                // load.
                isFirstLoad = true;
            }
            return _rootView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // The adapter is detached so the RecyclerView no longer holds on to it after the view
            // is destroyed; OnViewCreated attaches it again to the kept view.
            CategoryPropertiesRecyclerView.SetAdapter(null);
        }

        /// <summary>
        /// On the first view creation, starts BindCreateAd through TaskExt.RunSafe. On any later
        /// one, reattaches the adapter that OnDestroyView detached.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (isFirstLoad)
            {
                // Cleared before the load starts, so every later view cycle takes the reattach
                // branch, even while the load is still running.
                isFirstLoad = false;

                TaskExt.RunSafe(BindCreateAd);
            }
            else
            {
                CategoryPropertiesRecyclerView.SetAdapter(_CategoryPropertiesAdapter);
            }
        }

        /// <summary>
        /// Loads the command for AdId and then binds the form in a fixed order: text fields,
        /// pickers, photos, currencies. Because of ConfigureAwait(false) the code after each await
        /// may run off the UI thread, which is why every view step goes through RunOnUi.
        /// </summary>
        private async Task BindCreateAd(){

            // Shows the loading progress. The success path hides it at the end.
            this.GetMain().ShowProgressLoading();

            var result = await new GetCreateAdCommandQuery
            {
                Id = AdId
            }.Execute((error) =>
            {
                // A failed load reports its validations and leaves the form for the home screen.
                this.ProceedValidations(error);
                this.GetMain().GotoHome();
            }).ConfigureAwait(false);

            // A failed load stops here, so nothing is stored and no binding runs.
            if (!result.Success) return;

            // Stores the loaded command in the shared instance. Every bind method, picker callback
            // and _Review reads from or writes to this object, so it must be set before any of
            // them run.
            StaticPersistance.Instance.CreateAd = result.Data;

            this.RunOnUi(BindForm);

            this.RunOnUi(BindView);

            // Awaited, so the currency buttons are built and the progress is hidden only after
            // both photo queries have finished.
            await BindPhotos().ConfigureAwait(false);

            this.RunOnUi(BindCurrencies);

            this.GetMain().HideProgress();
        }

        /// <summary>
        /// Copies the saved description, price and contact values from the command into the text
        /// fields. It does this only for a logged-in user; otherwise the fields keep their inflated
        /// contents.
        /// </summary>
        private void BindForm()
        {
            if (PazarSettings.IsLoggedIn)
            {
                TxtAdDescription.Text = StaticPersistance.Instance.CreateAd.ChangeAdDescriptionCmd.Description;
                TxtAdTitle.Text = StaticPersistance.Instance.CreateAd.ChangeAdDescriptionCmd.Title;
                TxtPriceValue.Text = StaticPersistance.Instance.CreateAd.ChangeAdPriceCmd.Value;
                TxtUserEmail.Text = StaticPersistance.Instance.CreateAd.ChangeAdContactInfoCmd.Email;
                TxtUserName.Text = StaticPersistance.Instance.CreateAd.ChangeAdContactInfoCmd.Name;
                TxtUserPhone.Text = StaticPersistance.Instance.CreateAd.ChangeAdContactInfoCmd.Phone;
                TxtUserSkype.Text = StaticPersistance.Instance.CreateAd.ChangeAdContactInfoCmd.Skype;
                TxtUserViber.Text = StaticPersistance.Instance.CreateAd.ChangeAdContactInfoCmd.Viber;
                TxtUserWhatsApp.Text = StaticPersistance.Instance.CreateAd.ChangeAdContactInfoCmd.WhatsApp;
                SwitchHidePhone.Checked = StaticPersistance.Instance.CreateAd.ChangeAdContactInfoCmd.IsPhoneHidden;
            }
        }

        /// <summary>
        /// Builds one button per currency from the local repository into currencyLayout. The button
        /// matching the command's currency is shown in light green and the rest in grey. A tap
        /// stores that currency and recolors all the buttons.
        /// </summary>
        private void BindCurrencies()
        {
            var context = Activity;

            var currencyRepo = new Repository<Currencies>();
            var currencies = currencyRepo.GetAll();

            // A currency that is not among the buttons is cleared, so the highlight test below and
            // the check at the end of the loop match the ad's saved currency, or the only one. A
            // new ad has none, so with several currencies none is selected until the user taps one.
            if (currencies.All(c => c.Currency != StaticPersistance.Instance.CreateAd.ChangeAdPriceCmd.Currency))
                StaticPersistance.Instance.CreateAd.ChangeAdPriceCmd.Currency = default(string);
            // Holds the generated button ids, so that each click handler can find every sibling
            // button through View.FindViewById.
            var index = 0;
            int[] currencyButtons = new int[currencies.Count];
            foreach (var currency in currencies)
            {
                var btnCurrency = new Button(context);
                // The last button gets no right margin, so the spacing falls only between buttons.
                var isLast = index == (currencies.Count - 1);
                // The MatchParent values given to the constructor are replaced by the WrapContent
                // width and height set in the initializer.
                btnCurrency.LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.Center,
                    Height = ViewGroup.LayoutParams.WrapContent,
                    Width = ViewGroup.LayoutParams.WrapContent,
                    RightMargin = isLast ? 0 : (int)Resources.GetDimension(Resource.Dimension.medium_padding),
                };
                btnCurrency.SetText(currency.Display, TextView.BufferType.Normal);
                btnCurrency.SetTextSize(ComplexUnitType.Sp, 14);
                var backColor = ContextCompat.GetColor(context, 
                    StaticPersistance.Instance.CreateAd.ChangeAdPriceCmd.Currency == currency.Currency 
                    ? Resource.Color.light_green 
                    : Resource.Color.grey);
                btnCurrency.SetBackgroundColor(new Color(backColor));
                var textColor = ContextCompat.GetColor(context, Resource.Color.light_grey);
                btnCurrency.SetTextColor(new Color(textColor));
                // Gives each button a distinct, non-zero id that can be looked up later. For
                // example, the third currency (index 2) gets 3 × 1001 = 3003.
                btnCurrency.Id = (index + 1) * 1001;
                currencyButtons[index] = btnCurrency.Id;
                // Copied into a local so that each click handler keeps its own currency code, not
                // the loop variable.
                var currencyCode = currency.Currency;
                btnCurrency.Tag = "currency";
                // Stores the tapped currency, then recolors every button by id: light green for
                // the tapped one and grey for the others.
                btnCurrency.Click += (s, e) => 
                {
                    StaticPersistance.Instance.CreateAd.ChangeAdPriceCmd.Currency = currencyCode;
                    foreach (var btnId in currencyButtons)
                    {
                        var btn = View.FindViewById<Button>(btnId);
                        backColor = ContextCompat.GetColor(context,
                            btn.Id == btnCurrency.Id
                            ? Resource.Color.light_green 
                            : Resource.Color.grey);
                        btn.SetBackgroundColor(new Color(backColor));
                    }
                };

                // A single currency is always selected and written into the command. Otherwise
                // only the button matching the saved currency gets light green; it was already
                // colored that way above, and its code is written back unchanged.
                if (currencies.Count == 1 || StaticPersistance.Instance.CreateAd.ChangeAdPriceCmd.Currency == currencyCode)
                {
                    backColor = ContextCompat.GetColor(context, Resource.Color.light_green);
                    btnCurrency.SetBackgroundColor(new Color(backColor));
                    StaticPersistance.Instance.CreateAd.ChangeAdPriceCmd.Currency = currencyCode;
                }

                // Appends the button to the layout. Nothing removes earlier buttons, so each call
                // adds a full set.
                currencyLayout.AddView(btnCurrency);
                index++;
            }
        }

        /// <summary>
        /// Sets up the category and location pickers, the properties list, the review button and
        /// the handler for the model text. Each spinner gets a one-item placeholder adapter and is
        /// made non-clickable, and its touch listener, built from the settings, does the actual
        /// choosing.
        /// </summary>
        private void BindView()
        {
            var emptyCategoryItems = new List<string>();
            emptyCategoryItems.Add(Strings.Fragment_InsertAd_CategorySelect_Placeholder);

            // A single placeholder entry. The touch adapter receives this adapter together with
            // the settings below.
            var categoryPlaceSpinnerAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item, emptyCategoryItems);
            SpnCategory.Adapter = categoryPlaceSpinnerAdapter;
            SpnCategory.Clickable = false;
            SpnCategory.SetOnTouchListener(new MultiLevelTouchAdapter<Categories>(
               Activity,
               categoryPlaceSpinnerAdapter,
               settings => {
                   settings.DialogTitle = Strings.Fragment_InsertAd_CategorySelect_Label;
                   // Reads all categories from the local repository each time the picker needs
                   // them.
                   settings.GetAllItems = () => new Repository<Categories>().GetAll();
                   // Builds a breadcrumb title for a category id. The placeholder text is used as
                   // the empty title.
                   settings.GetTitle = (id) => new GetCategoryBreadCrumbsQuery(id)
                   {
                       EmptyTitle = Strings.Fragment_InsertAd_CategorySelect_Placeholder
                   }.Execute();
                   settings.SelectedId = StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId;
                   settings.OnSelect = item =>
                   {                       
                       // Writes the new category at once, before the type reset and the type load
                       // below read it.
                       StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId = item.Id;
                       // A new category resets the type to All (no type). Until LoadTypes picks a type,
                       // _LoadNewCategoryProperties does nothing.
                       StaticPersistance.Instance.CreateAd.ChangeAdPropertiesCmd.TypeEnum = AdCategoryType.All;

                       // A choice of category 3026 is stored as 3025. The item.Id test further
                       // down still uses the id that was chosen.
                       if (StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId == 3026)
                       {
                           StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId = 3025;
                       }

                       // Id 0 is the top-level choice. It hides the type picker and clears the
                       // vehicle fields. The properties are then emptied, because the type is
                       // All.
                       if (item.Id != 0)
                       {
                           SpnTypeContainer.Visibility = ViewStates.Visible;
                           TaskExt.RunSafe(LoadTypes);
                       }
                       else
                       {
                           SpnTypeContainer.Visibility = ViewStates.Gone;
                           _TriggerVehicleOptions();
                           _LoadNewCategoryProperties();
                       }
                   };
               })
            );

            // For a loaded command that already has a category, the type picker is shown and its
            // types are loaded right away.
            if (StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId.GetValueOrDefault() != 0)
            {
                SpnTypeContainer.Visibility = ViewStates.Visible;
                TaskExt.RunSafe(LoadTypes);
            }

            var emptyPlaceItems = new List<string>();
            emptyPlaceItems.Add(Strings.Fragment_InsertAd_LocationSelect_Placeholder);
            var locationPlaceSpinnerAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item, emptyPlaceItems);
            SpnLocation.Adapter = locationPlaceSpinnerAdapter;
            SpnLocation.Clickable = false;
            // Location picker, built like the category picker. Its selection only stores
            // LocationId and resets nothing else.
            SpnLocation.SetOnTouchListener(new MultiLevelTouchAdapter<Locations>(
               Activity,
               locationPlaceSpinnerAdapter,
               settings => {
                   settings.DialogTitle = Strings.Fragment_InsertAd_LocationSelect_Label;
                   settings.GetAllItems = () => new Repository<Locations>().GetAll();
                   settings.SelectedId = StaticPersistance.Instance.CreateAd.ChangeAdLocationCmd.LocationId;
                   settings.GetTitle = (id) => new GetLocationBreadCrumbsQuery(id)
                   {
                       EmptyTitle = Strings.Fragment_InsertAd_LocationSelect_Placeholder
                   }.Execute();
                   settings.OnSelect = item =>
                   {
                       StaticPersistance.Instance.CreateAd.ChangeAdLocationCmd.LocationId = item.Id;
                   };
               })
            );

            // The adapter is created here, so the later reattach in OnViewCreated and the reads in
            // _Review depend on BindView having run once.
            _CategoryPropertiesAdapter = new CategoryPropertiesAdapter(Activity);
            CategoryPropertiesRecyclerView.SetAdapter(_CategoryPropertiesAdapter);
            // Nested scrolling is turned off so that the property list moves with the outer
            // ScrollView.
            CategoryPropertiesRecyclerView.CallNestedScrollingEnabled(false);
            _layoutManager = new WrapLayoutManager(base.Activity);
            CategoryPropertiesRecyclerView.SetLayoutManager(_layoutManager);

            // Each tap starts a new _Review through TaskExt.RunSafe, which handles any exception
            // thrown by the upload step.
            BtnReview.Click += (o, args) => TaskExt.RunSafe(this._Review);

            // Hidden until _TriggerVehicleOptions finds a vehicle category with a Car or
            // Motorbike_Scooter type.
            VehicleAttributesContainer.Visibility = ViewStates.Gone;
            // Stores the typed model text on every change. CarModelId is set only when the text
            // exactly equals the name of a loaded model and is cleared otherwise. For example,
            // typing one more letter after a matching name sets it back to null.
            VehicleModelText.AfterTextChanged += (sender, args) =>
            {
                StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarModelValue = VehicleModelText.Text;
                var modelResult = _VehicleModelSpinnerModels?.FirstOrDefault(r => r.Name == VehicleModelText.Text);
                if (modelResult != null)
                {
                    StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarModelId = modelResult.Id;
                }
                else
                {
                    StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarModelId = null;
                }
            };
        }

        /// <summary>
        /// Fetches the ad types allowed for the current category and AdId. It preselects the first
        /// type, rebuilds the vehicle fields and properties for it, and installs the type picker. A
        /// failed query only reports its validations and leaves the type state unchanged.
        /// </summary>
        private async Task LoadTypes()
        {
            var response = await new GetAppRegistrationAdTypesByCategoryQuery
            {
                CategoryId = StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId.GetValueOrDefault(),
                AdId = AdId
            }.Execute((error) => this.ProceedValidations(error)).ConfigureAwait(false);

            if (response.Success)
            {            
                // Each returned type becomes a model with its localized resource string as the
                // name.
                _AdCategoryTypes = response.Data.Types
                        .Select(r => new EnumNameModel<AdCategoryType>() { Id = r, Name = r.ToResourceString() })
                        .ToList();
                // The first type returned is preselected. An empty list gives All.
                StaticPersistance.Instance.CreateAd.ChangeAdPropertiesCmd.TypeEnum = (_AdCategoryTypes.FirstOrDefault()?.Id).GetValueOrDefault(AdCategoryType.All);
                this.RunOnUi(() =>
                {
                    // TypeEnum is already set at this point, which matters because both calls read
                    // it to decide what to show.
                    _TriggerVehicleOptions();
                    _LoadNewCategoryProperties();

                    // The adapter starts empty; SimpleEnumNameTouchAdapter receives the type list
                    // separately.
                    var typeSpinnerAdapter = new ArrayAdapter<string>(base.Activity, Resource.Layout.support_simple_spinner_dropdown_item);
                    this.SpnType.Adapter = typeSpinnerAdapter;
                    this.SpnType.Clickable = false;
                    this.SpnType.SetOnTouchListener(
                       new SimpleEnumNameTouchAdapter<AdCategoryType>(
                           Activity,
                           typeSpinnerAdapter,
                          _AdCategoryTypes,
                          settings =>
                          {
                              settings.DialogTitle = Strings.Fragment_InsertAd_TypeSelect_Label;
                              settings.EmptyTitle = Strings.Fragment_InsertAd_TypeSelect_Placeholder;
                              settings.Selected = StaticPersistance.Instance.CreateAd.ChangeAdPropertiesCmd.TypeEnum;
                              settings.OnSelect = (adType) =>
                              {
                                  // Clearing the selection sets the type back to All, which hides
                                  // the vehicle fields and empties the properties.
                                  StaticPersistance.Instance.CreateAd.ChangeAdPropertiesCmd.TypeEnum = adType?.Id ?? AdCategoryType.All;

                                  _TriggerVehicleOptions();
                                  _LoadNewCategoryProperties();
                              };
                          }));
                });
            }
        }
        /// <summary>
        /// Builds the photo grid. The number of slots comes from the category, and existing media
        /// fill the first slots. A filled slot gets the image action menu; an empty one gets the
        /// take-or-pick menu.
        /// </summary>
        private async Task BindPhotos()
        {
            var countResult = await new GetImageCountByCategoryQuery {
                CategoryId = StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId.GetValueOrDefault()
            }.Execute((error) => this.ProceedValidations(error)).ConfigureAwait(false);
            
            // When the count query fails, the grid falls back to 12 slots.
            var count = countResult.Success ? countResult.Data : 12;
            var existingMediasResult = await new GetAdWithMediasQuery
            {
                Id = AdId,
                IsVideo = false
            }.Execute((error) => this.ProceedValidations(error)).ConfigureAwait(false);

            // A null result or null data gives an empty list, so every slot starts empty.
            var medias = existingMediasResult?.Data ?? new List<MediaInput>();
            this.RunOnUi(() =>
            {
                // Clears any earlier grid before building it again.
                tablePhotos.RemoveAllViews();

                TableRow row = null;

                // Rows hold three slots each. For example, a count of 12 gives 4 full rows, and a
                // count of 7 gives rows of 3, 3 and 1.
                for (int i = 0; i < count; i++)
                {
                    // A new row is created at the start and after every third slot, when row has
                    // been reset to null.
                    if (row == null)
                    {
                        row = new TableRow(base.Activity);
                        row.LayoutParameters = new TableRow.LayoutParams(
                           ViewGroup.LayoutParams.MatchParent,
                           ViewGroup.LayoutParams.WrapContent)
                        { Gravity = GravityFlags.CenterHorizontal };
                        tablePhotos.AddView(row);
                    }
                    var frame = new LinearLayout(base.Activity);
                    // Zero width with weight 1 makes the frames in a row share its width equally.
                    frame.LayoutParameters = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 1f)
                        {
                            LeftMargin = (int)Resources.GetDimension(Resource.Dimension.ultra_small_padding),
                            RightMargin = (int)Resources.GetDimension(Resource.Dimension.ultra_small_padding),
                            TopMargin = (int)Resources.GetDimension(Resource.Dimension.ultra_small_padding),
                            BottomMargin = (int)Resources.GetDimension(Resource.Dimension.ultra_small_padding)
                        };

                    row.AddView(frame);

                    var image = new ImageView(base.Activity);
                    image.LayoutParameters = new LinearLayout.LayoutParams(
                          ViewGroup.LayoutParams.WrapContent,
                          ViewGroup.LayoutParams.WrapContent)
                    {
                        Gravity = GravityFlags.Center
                    };
                    // EnablePaddings(true) is applied in this file only to the primary photo, so
                    // each slot starts with it off.
                    image.EnablePaddings(false);
                    image.SetScaleType(ImageView.ScaleType.CenterCrop);
                    // The slot id is used to find the view again from the handlers. For example,
                    // slot 0 gets 1005 and slot 11 gets 12 × 1005 = 12060.
                    var imageId = image.Id = 1005 * (i + 1);
                    frame.AddView(image);
                    // After slots 2, 5, 8 and so on, the row is reset, so the next slot opens a
                    // new row.
                    if ((i + 1) % 3 == 0) row = null;

                    // Existing media fill the slots in list order. When there are more media than
                    // slots, the extra ones get no slot.
                    if (medias.Count > i) 
                    {
                        var media = medias[i];
                        // Builds a 400 × 400 image URL for the stored media, which SetUrlDrawable
                        // then loads.
                        var path = new GetImageUrlQuery(media)
                        {
                            Width = 400,
                            Height = 400
                        }.Execute();

                        image.SetUrlDrawable(path);

                        var isMediaPrimary = media.IsPrimary.GetValueOrDefault();
                        // The tag holds the media Title as Guid and no Data, so _GetListingImages
                        // sends this photo back by name without uploading it again.
                        image.Tag = new UploadImage
                        {
                            Guid = media.Title,
                            IsPrimary = isMediaPrimary
                        };
                        
                        if (isMediaPrimary) image.EnablePaddings(true);
                        image.SetAdjustViewBounds(true);

                        // The menu entries come from the ImageAction enum values, each with its
                        // name as the text and an icon.
                        var items = new GetEnumValuesQuery().Execute<ImageAction>()
                                .Select(r => new EnumValueModel<ImageAction, IconText>
                                    {
                                        Id = r.Id,
                                        Value = new IconText
                                        {
                                            Text = r.Name,
                                            Icon = r.Id.GetIconFromEnum()
                                        }
                                    })
                                .ToList();

                        var adapter = new ArrayAdapter<IconText>(base.Activity,
                            Resource.Layout.support_simple_spinner_dropdown_item);

                            // The touch listener below opens the action menu, so the view is made
                            // non-clickable.
                            image.Clickable = false;
                            image.SetOnTouchListener(new SimpleEnumValueTouchAdapter<ImageAction>(
                                Activity,
                                adapter,
                                items,
                                settings =>
                                {
                                    settings.DialogTitle = Strings.ImageAction_Title;
                                    settings.OnSelect = (action) =>
                                    {

                                        // Sets padding off and SetPrimary(false) on every tagged
                                        // view, then sets both on this view, so that this path
                                        // leaves this photo as the one primary.
                                        if (action.Id == ImageAction.SetPrimary)
                                        {
                                            var imageViews = EnumerateImageViews();
                                            foreach (var item in imageViews)
                                            {
                                                item.EnablePaddings(false);
                                                item.SetPrimary(false);
                                            }

                                            image.EnablePaddings(true);
                                            image.SetPrimary(true);
                                        }
                                        else
                                        {
                                            // Any other action empties the slot. The view is then
                                            // no longer listed by EnumerateImages, and the slot
                                            // gets the take-or-pick menu again.
                                            var wasPrimary = image.IsPrimary();
                                            // The tag is cleared before SetFirstPrimary runs, so
                                            // the removed slot cannot be chosen as the new
                                            // primary.
                                            image.Tag = null;
                                            if (wasPrimary)
                                            {                                 
                                                SetFirstPrimary();
                                            }

                                            BindTakeOrPick(imageId);

                                            if (action.Id == ImageAction.Change)
                                            {
                                                // Change sends a synthetic touch Up to the slot just
                                                // rebound, so the take-or-pick dialog opens at once
                                                // to replace the photo.
                                                image.DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.Up, image.GetX() + 1, image.GetY() + 1, MetaKeyStates.NumLockOn));
                                            }
                                        }
                                    };
                                }));
                    }
                    else
                    {
                        // An empty slot goes straight to the take-or-pick menu.
                        BindTakeOrPick(image.Id);
                    }
                }
            });
        }

        /// <summary>
        /// Resets a slot to the placeholder image and installs a menu built from the
        /// ImageTakeOrPickAction values. The camera and gallery actions start TakeShot or
        /// PickFromGallery for this slot id in the background; any other value does nothing.
        /// </summary>
        private void BindTakeOrPick(int imageId)
        {
            // The slot is looked up by id, so its view must already be attached under the
            // fragment's root view.
            var image = View.FindViewById<ImageView>(imageId);
            var items = new GetEnumValuesQuery().Execute<ImageTakeOrPickAction>()
                    .Select(r => new EnumValueModel<ImageTakeOrPickAction, IconText>
                        {
                            Id = r.Id,
                            Value = new IconText
                            {
                                Text = r.Name,
                                Icon = r.Id.GetIconFromEnum()
                            }
                        })
                    .ToList();

            var adapter = new ArrayAdapter<IconText>(base.Activity,
                Resource.Layout.support_simple_spinner_dropdown_item);
            image.SetImageResource(Resource.Drawable.no_photo);
            image.Clickable = false;
            image.SetOnTouchListener(new SimpleEnumValueTouchAdapter<ImageTakeOrPickAction>(
                Activity,
                adapter,
                items,
                settings =>
                {
                    settings.DialogTitle = Strings.ImageAction_Title;
                    settings.OnSelect = (action) =>
                    {
                        switch (action.Id)
                        {
                            case ImageTakeOrPickAction.TakeShot:
                                TaskExt.RunSafe(() => TakeShot(imageId));
                                break;
                            case ImageTakeOrPickAction.PickFromGallery:
                                TaskExt.RunSafe(() => PickFromGallery(imageId));
                                break;
                        }
                    };
                }));
        }

        /// <summary>
        /// Lets the user pick a photo from the gallery into one slot. The bytes are read off the UI
        /// thread; the bitmap, the UploadImage tag and the action menu are then set on the UI
        /// thread.
        /// </summary>
        private async Task PickFromGallery(int imageId)
        {
            // The media plugin must be initialized before its capabilities are checked.
            await CrossMedia.Current.Initialize().ConfigureAwait(false);

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                this.RunOnUi(() =>
                {
                    // No dialog is built once the activity is finishing.
                    if (Activity.IsFinishing) return;

                    var alert = new AlertDialog.Builder(Activity);
                    alert.SetTitle(Strings.Error_NoCamera_Title);
                    alert.SetMessage(Strings.Error_NoCamera);
                    alert.SetNegativeButton("OK", (o, args) =>
                    {
                        // Confirming the dialog hides the whole photo grid.
                        tablePhotos.Visibility = ViewStates.Gone;
                    });
                    alert.Show();
                });
                return;
            }

            using (var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()).ConfigureAwait(false))
            {
                // A null file means no photo came back, for example when the picker was cancelled;
                // the slot stays as it was.
                if (file == null) return;

                byte[] bytes;

                using (var stream = file.GetStream())
                {
                    using (BinaryReader sr = new BinaryReader(stream))
                    {
                        // Reads the whole stream into memory. The length is cast to int, so the
                        // file must fit in an int-sized buffer.
                        bytes = sr.ReadBytes((int)stream.Length);
                    }
                }

                this.RunOnUi(() =>
                {
                    // Computed before this slot is tagged. The photo becomes primary only when no
                    // other slot holds a photo, so the first photo added is the primary one.
                    var isPrimary = !EnumerateImages().Any();

                    var image = View.FindViewById<ImageView>(imageId);
                    // The view's current drawing size is used as the target when decoding the
                    // bitmap.
                    var size = new Rect();
                    image.GetDrawingRect(size);
                    image.SetImageBitmap(bytes.DecodeSampledBitmap(size.Width(), size.Height()));
                    // Data holds the raw bytes, which _GetListingImages uploads on submit.
                    image.Tag = new UploadImage { Data = bytes, IsPrimary = isPrimary };
                    if (isPrimary) image.EnablePaddings(true);
                    image.SetAdjustViewBounds(true);

                    var items = new GetEnumValuesQuery().Execute<ImageAction>()
                            .Select(r => new EnumValueModel<ImageAction, IconText>
                            {
                                Id = r.Id,
                                Value = new IconText
                                {
                                    Text = r.Name,
                                    Icon = r.Id.GetIconFromEnum()
                                }
                            })
                            .ToList();

                    var adapter = new ArrayAdapter<IconText>(base.Activity,
                        Resource.Layout.support_simple_spinner_dropdown_item);

                    // The action menu for the new photo works like the one in BindPhotos.
                    image.Clickable = false;
                    image.SetOnTouchListener(new SimpleEnumValueTouchAdapter<ImageAction>(
                        Activity,
                        adapter,
                        items,
                        settings =>
                        {
                            settings.DialogTitle = Strings.ImageAction_Title;
                            settings.OnSelect = (action) =>
                            {

                                if (action.Id == ImageAction.SetPrimary)
                                {
                                    var imageViews = EnumerateImageViews();
                                    foreach (var item in imageViews)
                                    {
                                        item.EnablePaddings(false);
                                        item.SetPrimary(false);
                                    }

                                    image.EnablePaddings(true);
                                    image.SetPrimary(true);
                                }
                                else
                                {
                                    // Unlike the handler in BindPhotos, this one sets the
                                    // placeholder and turns the padding off before the tag is
                                    // cleared.
                                    image.SetImageResource(Resource.Drawable.no_photo);
                                    var wasPrimary = image.IsPrimary();
                                    image.Tag = null;
                                    image.EnablePaddings(false);
                                    if (wasPrimary)
                                    {                                 
                                        SetFirstPrimary();
                                    }

                                    BindTakeOrPick(imageId);

                                    if (action.Id == ImageAction.Change)
                                    {
                                        image.DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.Up, image.GetX() + 1, image.GetY() + 1, MetaKeyStates.NumLockOn));
                                    }

                                }
                            };
                        }));
                });
            }
        }

        /// <summary>
        /// Makes the first photo still in the grid primary, going row by row and left to right.
        /// When no slot holds a photo, nothing changes.
        /// </summary>
        private void SetFirstPrimary()
        {
            var firstImage = EnumerateImageViews().FirstOrDefault();  
            if (firstImage != null)
            {
                firstImage.EnablePaddings(true);
                firstImage.SetPrimary(true);
            }
        }

        /// <summary>
        /// Takes a photo with the rear camera for one slot and then binds it like PickFromGallery.
        /// It needs both a camera and photo-taking support.
        /// </summary>
        private async Task TakeShot(int imageId)
        {
            await CrossMedia.Current.Initialize().ConfigureAwait(false);
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                this.RunOnUi(() =>
                {
                    if (Activity.IsFinishing) return;

                    var alert = new AlertDialog.Builder(Activity);
                    alert.SetTitle(Strings.Error_NoCamera_Title);
                    alert.SetMessage(Strings.Error_NoCamera);
                    alert.SetNegativeButton("OK", (o, args) => { 
                        tablePhotos.Visibility = ViewStates.Gone;
                    });
                    alert.Show();
                });
                return;
            }

            // The file goes into the "Ads" directory and is named after the slot id; for example,
            // slot 0 gives "1005.jpg".
            using (var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                DefaultCamera = CameraDevice.Rear,
                Directory = "Ads",
                Name = imageId + ".jpg"
            }).ConfigureAwait(false))
            {
                // A null file means no photo was taken, and the slot is left unchanged.
                if (file == null) return;
 
                byte[] bytes;

                using (var stream = file.GetStream())
                {
                    using (BinaryReader sr = new BinaryReader(stream))
                    {
                        bytes = sr.ReadBytes((int)stream.Length);
                    }
                }

                this.RunOnUi(() =>
                {
                    // As in the gallery path, the photo is primary only when no other slot holds a
                    // photo.
                    var isPrimary = !EnumerateImages().Any();

                    var image = View.FindViewById<ImageView>(imageId);
                    // The full byte array is decoded here, with no sampling to the view size.
                    image.SetImageBitmap(Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length));          
                    image.Tag = new UploadImage { Data = bytes, IsPrimary = isPrimary };
                    if (isPrimary) image.EnablePaddings(true);
                    image.SetAdjustViewBounds(true);

                    var items = new GetEnumValuesQuery().Execute<ImageAction>()
                            .Select(r => new EnumValueModel<ImageAction, IconText>
                            {
                                Id = r.Id,
                                Value = new IconText
                                {
                                    Text = r.Name,
                                    Icon = r.Id.GetIconFromEnum()
                                }
                            })
                            .ToList();

                    var adapter = new ArrayAdapter<IconText>(base.Activity,
                        Resource.Layout.support_simple_spinner_dropdown_item);

                    // The action menu for the new photo works like the one in BindPhotos.
                    image.Clickable = false;
                    image.SetOnTouchListener(new SimpleEnumValueTouchAdapter<ImageAction>(
                        Activity,
                        adapter,
                        items,
                        settings =>
                        {
                            settings.DialogTitle = Strings.ImageAction_Title;
                            settings.OnSelect = action =>
                            {
                                if(action.Id == ImageAction.SetPrimary)
                                {
                                    var imageViews = EnumerateImageViews();
                                    foreach (var item in imageViews)
                                    {
                                        item.EnablePaddings(false);
                                        item.SetPrimary(false);
                                    }

                                    image.EnablePaddings(true);
                                    image.SetPrimary(true);
                                }
                                else
                                {
                                    var wasPrimary = image.IsPrimary();
                                    image.Tag = null;
                                    if (wasPrimary)
                                    {                                 
                                        SetFirstPrimary();
                                    }

                                    BindTakeOrPick(imageId);

                                    if (action.Id == ImageAction.Change)
                                    {
                                        image.DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.Up, image.GetX() + 1, image.GetY() + 1, MetaKeyStates.NumLockOn));
                                    }
                                }
                            };
                        }));
                });
            }
        }

        /// <summary>
        /// Lazily walks the grid row by row and yields each slot's ImageView whose tag is an
        /// UploadImage. Children that are not TableRows are skipped. Each cell must be a
        /// LinearLayout holding the image at index 0, as BindPhotos builds it.
        /// </summary>
        IEnumerable<ImageView> EnumerateImageViews()
        {
            var i = 0;
            // Child counts are read on every pass, so the walk reflects the grid as it is at that
            // moment.
            while(i < tablePhotos.ChildCount)
            {
                var row = tablePhotos.GetChildAt(i) as TableRow;
                if (row != null)
                {
                    for (int j = 0; j < row.ChildCount; j++)
                    {
                        var child = row.GetChildAt(j) as LinearLayout;
                        var img = child.GetChildAt(0) as ImageView;
                        var uploadImage = img.Tag as UploadImage;
                        if (uploadImage != null)
                            yield return img;
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Same walk as EnumerateImageViews, but it yields the UploadImage tags instead of the
        /// views.
        /// </summary>
        IEnumerable<UploadImage> EnumerateImages()
        {
            var i = 0;
            while (i < tablePhotos.ChildCount)
            {
                var row = tablePhotos.GetChildAt(i) as TableRow;
                if (row != null)
                {
                    for (int j = 0; j < row.ChildCount; j++)
                    {
                        var child = row.GetChildAt(j) as LinearLayout;
                        var img = child.GetChildAt(0) as ImageView;
                        var uploadImage = img.Tag as UploadImage;
                        if (uploadImage != null)
                            yield return uploadImage;
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Turns the photo tags into media inputs in grid order. Each photo with Data is uploaded
        /// and takes the returned file name as its Title; an existing photo keeps its Guid; a tag
        /// with neither is skipped. The uploads are awaited one after another.
        /// </summary>
        async Task<List<MediaInput>> _GetListingImages()
        {
            var imagesToUpload = new List<MediaInput>();

            foreach (var image in EnumerateImages())
            {                
                // The primary flag is taken from the tag as it stands when the submit runs.
                var result = new MediaInput { IsPrimary = image.IsPrimary };
                if (image.Data != null)
                {
                    // Filled by the error callback so that the exception message can include the
                    // server's message.
                    var errorMsg = "";
                    var uploadResult = await new UploadFileCommand { Blob = image.Data }.Execute(error =>
                    {
                        errorMsg = error.Message;
                    }).ConfigureAwait(false);

                    // A null result or an empty file list counts as a failed upload. The toast is
                    // shown, and the exception ends _Review before the command is executed.
                    if (uploadResult == null || uploadResult.files.Count == 0)
                    {
                        var message = $"{Strings.Error_UploadImage}, Msg: {errorMsg}, code: {uploadResult?.error}";
                        Activity.ShowToast(Strings.Error_UploadImage);
                        // The throw skips the end of _Review, so the submitting progress is hidden here.
                        this.GetMain().HideProgress();
                        throw new Exception(message);
                    }

                    // The name of the first returned file becomes the media Title.
                    result.Title = uploadResult.files[0].name;
                }
                else if (image.Guid != null)
                {
                    result.Title = image.Guid;
                }
                else continue;

                imagesToUpload.Add(result);
            }

            return imagesToUpload;
        }

        /// <summary>
        /// Runs after a make is chosen. It clears the model id and text, empties the model spinner
        /// and hides both model inputs, then either treats the make as none or loads its models.
        /// </summary>
        private void VehicleMakeSpinner_ItemSelected()
        {
            StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarModelId = null;
            StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarModelValue = null;
            this.VehicleModelSpinner.Adapter = null;
            this.VehicleModelSpinner.Visibility = ViewStates.Gone;
            this.VehicleModelText.Visibility = ViewStates.Gone;
            // A make id of null or 0 is stored as null, and the model section stays hidden.
            if(StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarMakeId.GetValueOrDefault() == 0)
            {
                StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarMakeId = null;
                VehicleModelSelectContainer.Visibility = ViewStates.Gone;
                return; 
            }
            VehicleModelSelectContainer.Visibility = ViewStates.Visible;
            TaskExt.RunSafe(LoadModels);
        }

        /// <summary>
        /// Loads the models for the current category and make, then shows either a model spinner
        /// for the car-make category or an autocomplete field for the make-model categories. The
        /// category flags are computed before the await. When neither flag is set, the list is
        /// stored but no model input is shown.
        /// </summary>
        private async Task LoadModels()
        {
            // True only when the stored category equals the local car-make category id.
            var isCarMake = new GetLocalCarMakeCategoryId().Execute() == StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId;
            var isMakeModel = new GetLocalMakeModelCategories().Execute().Contains(StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId.GetValueOrDefault());

            var result = await new GetAppCarModelsByMakeQuery
            {
                Category = StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId.GetValueOrDefault(),
                CarMakeId = StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarMakeId.GetValueOrDefault()
            }.Execute((error) => this.ProceedValidations(error)).ConfigureAwait(false);

            // On failure the earlier model list is kept and no input is shown.
            if (!result.Success) return;

            _VehicleModelSpinnerModels = result.Data;
            this.RunOnUi(() =>
            {
                if (isCarMake)
                {
                    this.VehicleModelSpinner.Visibility = ViewStates.Visible;
                    var modelSpinnerAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item);
                    _vehicleModelSpinner.Adapter = modelSpinnerAdapter;
                    _vehicleModelSpinner.Clickable = false; _vehicleModelSpinner.SetOnTouchListener(
                       new SimpleTouchAdapter<Data.Queries.GetAppCarModelsByMakeQuery.Response, long>(
                          Activity,
                          modelSpinnerAdapter,
                          _VehicleModelSpinnerModels,
                          settings =>
                          {
                              settings.DialogTitle = Strings.Fragment_AdsList_Search_Input_VehicleModel_Label;
                              settings.EmptyTitle = Strings.Fragment_AdsList_Search_VehicleModelSelect_Placeholder;
                              // -1 is passed when no model id is stored.
                              settings.Selected = StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarModelId.GetValueOrDefault(-1);
                              settings.OnSelect = (model) =>
                              {
                                  // Clearing the choice gives a null model, which clears
                                  // CarModelId.
                                  StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarModelId = model?.Id;
                              };
                          }));
                }else if(isMakeModel)
                {
                    this.VehicleModelText.Visibility = ViewStates.Visible;
                    // The model names become the autocomplete suggestions; the AfterTextChanged
                    // handler in BindView turns an exact match into an id.
                    var source = _VehicleModelSpinnerModels.Select(p => p.Name).ToList();

                    var stringArrayAdapter = new ArrayAdapter(base.Activity, Android.Resource.Layout.SimpleDropDownItem1Line, source);

                    VehicleModelText.Adapter = stringArrayAdapter;
                }
            });
        }

        /// <summary>
        /// Copies every text field, the photos, the category, the properties and the price
        /// frequency into the shared command, then executes it. On success it opens the review
        /// screen for the returned id. An upload failure throws out of this method before the
        /// command is sent.
        /// </summary>
        private async Task _Review()
        {
            this.GetMain().ShowProgressSubmitting();
            var createAdCommand = StaticPersistance.Instance.CreateAd;

            // The text fields are read before the first await, while the code is still on the
            // calling thread.
            createAdCommand.ChangeAdContactInfoCmd.Name = TxtUserName.Text;
            createAdCommand.ChangeAdContactInfoCmd.Email = TxtUserEmail.Text;
            createAdCommand.ChangeAdContactInfoCmd.IsPhoneHidden = SwitchHidePhone.Checked;
            createAdCommand.ChangeAdContactInfoCmd.Phone = TxtUserPhone.Text;
            createAdCommand.ChangeAdContactInfoCmd.Viber = TxtUserViber.Text;
            createAdCommand.ChangeAdContactInfoCmd.Skype = TxtUserSkype.Text;
            createAdCommand.ChangeAdContactInfoCmd.WhatsApp = TxtUserWhatsApp.Text;
            createAdCommand.ChangeAdDescriptionCmd.Title = TxtAdTitle.Text;
            createAdCommand.ChangeAdDescriptionCmd.Description = TxtAdDescription.Text;
            createAdCommand.ChangeAdPriceCmd.Value = TxtPriceValue.Text;
            // New photos are uploaded at this point. Code after this await may run off the UI
            // thread.
            createAdCommand.ChangeAdMediaCmd.Images = await _GetListingImages().ConfigureAwait(false);
            // The car command and the properties command both receive the chosen category; the
            // properties command gets 0 when none is set.
            createAdCommand.ChangeAdCarCmd.CategoryId = createAdCommand.ChangeAdCategoryCmd.CategoryId;
            createAdCommand.ChangeAdPropertiesCmd.CategoryId = createAdCommand.ChangeAdCategoryCmd.CategoryId.GetValueOrDefault();
            // Property values and the price frequency are taken from the adapter as the user left
            // them.
            createAdCommand.ChangeAdPropertiesCmd.AdProperties = _CategoryPropertiesAdapter.GetProps();
            createAdCommand.ChangeAdPriceCmd.PriceFrequency = _CategoryPropertiesAdapter.PriceFrequency;

            var isCarMake = new GetLocalCarMakeCategoryId().Execute() == StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId;
            var isMakeModel = new GetLocalMakeModelCategories().Execute().Contains(StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId.GetValueOrDefault());

            //set car model to null if model is manual
            if(isMakeModel && !isCarMake && (_VehicleModelSpinnerModels == null || !_VehicleModelSpinnerModels.Any(r => r.Name == VehicleModelText.Text)))
            {
                StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarModelId = null;
            }
            
            // Non-validation errors open a dialog with a retry; validation errors mark the fields.
            // Both cases are then passed to ProceedValidations.
            var result = await createAdCommand.Execute(error =>
            {
                if (!error.IsValidation)
                {
                    DisplayError(this, error.Message);
                }
                else
                {
                    OnCreateError(null, error);
                }
                this.ProceedValidations(error);
            }).ConfigureAwait(false);

            // The progress is hidden on both success and failure of the command.
            this.GetMain().HideProgress();

            // The command's data is the ad id. An id of 0 means no ad was created, so the method
            // stops and the screen stays on the form.
            AdId = result.Data;

            if (AdId == 0) return;

            // Moves on to the review screen for the saved ad.
            this.GetMain().GotoReviewAd(AdId);
        }

        /// <summary>
        /// Shows a dialog titled with the error message on the UI thread. Retry runs _Review again
        /// from the start, so photos whose tags still hold Data are uploaded again. An exception
        /// while building the dialog is logged to Crashlytics under a fixed key.
        /// </summary>
        private void DisplayError(InsertAdFragment fragment, string message)
        {
            this.RunOnUi(() => {

                // No dialog is shown once the activity is finishing.
                if (Activity.IsFinishing) return;

                try
                {
                    var alert = new AlertDialog.Builder(fragment.Activity);

                    alert.SetTitle(message);

                    alert.SetNegativeButton("Retry", (sender, args) => {
                        TaskExt.RunSafe(fragment._Review);
                    });

                    alert.Show();
                }
                catch (Exception exc)
                {
                    Crashlytics.Crashlytics.SetString("InsertAdFragment-DisplayError issue", exc.Message.ToString());
                }

            });
        }

        /// <summary>
        /// Maps the server's model-state names to the form widgets and sets their error text. The
        /// first widget marked, in the order checked below, is the one scrolled to. From _Review
        /// this is only reached with validation errors.
        /// </summary>
        private void OnCreateError(object sender, Data.Base.HttpMessageBase.ResponseError e)
        {
            if (!e.IsValidation)
            {
                DisplayError(this, e.Message);
                return;
            }
            
            var props = e.ModelStates.Where(attribute => attribute.Name.StartsWith("ChangeAdPropertiesCmd.AdProperties"));

            // Captured by the UI lambda, which assigns the first marked widget to it.
            View elementToPutFocusOn = default(View);
            
            this.RunOnUi(() =>
            {
                // Category is checked first, so its error always wins the scroll target when
                // present.
                var categoryError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdCategoryCmd.CategoryId");
                if (categoryError != null)
                {
                    // For spinners the error goes on the selected item view, and only when that
                    // view is a TextView; otherwise neither the error nor the scroll target is
                    // set.
                    var textView = SpnCategory.SelectedView as TextView;
                    if (textView != null)
                    {
                        textView.Error = categoryError.ErrorMessage;
                        elementToPutFocusOn = SpnCategory;
                    }
                }

                var name = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdContactInfoCmd.Name");
                if (name != null)
                {
                    TxtUserName.Error = name.ErrorMessage;
                    if (elementToPutFocusOn == null) elementToPutFocusOn = TxtUserName;
                }

                var email = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdContactInfoCmd.Email");
                if (email != null)
                {
                    TxtUserEmail.Error = email.ErrorMessage;
                    if (elementToPutFocusOn == null) elementToPutFocusOn = TxtUserEmail;
                }

                var phone = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdContactInfoCmd.Phone");
                if (phone != null)
                {
                    TxtUserPhone.Error = phone.ErrorMessage;
                    if (elementToPutFocusOn == null) elementToPutFocusOn = TxtUserPhone;
                }

                var city = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdLocationCmd.LocationId");
                if (city != null)
                {
                    var textView = SpnLocation.SelectedView as TextView;
                    if (textView != null)
                    {
                        textView.Error = city.ErrorMessage;
                        if (elementToPutFocusOn == null) elementToPutFocusOn = SpnLocation;
                    }
                }

                var title = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdDescriptionCmd.Title");
                if (title != null)
                {
                    TxtAdTitle.Error = title.ErrorMessage;
                    if (elementToPutFocusOn == null) elementToPutFocusOn = TxtAdTitle;
                }

                var des = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdDescriptionCmd.Description");
                if (des != null)
                {
                    TxtAdDescription.Error = des.ErrorMessage;
                    if (elementToPutFocusOn == null) elementToPutFocusOn = TxtAdDescription;
                }

                var value = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdPriceCmd.Value");
                if (value != null)
                {
                    TxtPriceValue.Error = value.ErrorMessage;
                    if (elementToPutFocusOn == null) elementToPutFocusOn = TxtPriceValue;
                }

                var carMakeId = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdCarCmd.CarMakeId");
                if (carMakeId != null)
                {
                    var textView = VehicleMakeSpinner.SelectedView as TextView;
                    if (textView != null)
                    {
                        textView.Error = carMakeId.ErrorMessage;
                        if (elementToPutFocusOn == null) elementToPutFocusOn = VehicleMakeSpinner;
                    }
                }

                var carModelId = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdCarCmd.CarModelId");
                if (carModelId != null)
                {
                    var textView = VehicleModelSpinner.SelectedView as TextView;
                    if (textView != null)
                    {
                        textView.Error = carModelId.ErrorMessage;
                        if (elementToPutFocusOn == null) elementToPutFocusOn = VehicleModelSpinner;
                    }
                }

                var carBody = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdCarCmd.CarBody");
                if (carBody != null)
                {
                    (VehicleBodySpinner.SelectedView as TextView).Error = carBody.ErrorMessage;
                    if (elementToPutFocusOn == null) elementToPutFocusOn = VehicleBodySpinner;
                }

                var carColor = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdCarCmd.CarColor");
                if (carColor != null)
                {
                    (VehicleColorSpinner.SelectedView as TextView).Error = carColor.ErrorMessage;
                    if (elementToPutFocusOn == null) elementToPutFocusOn = VehicleColorSpinner;
                    
                }

                var currency = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdPriceCmd.Currency");
                if (currency != null)
                {
                    // The currency error is shown on the first button in currencyLayout tagged
                    // "currency".
                    var btn = currencyLayout.FindViewWithTag("currency");
                    (btn as Button).Error = currency.ErrorMessage;
                    if (elementToPutFocusOn == null) elementToPutFocusOn = btn;
                }

                // When nothing matched, the scroll position is left unchanged.
                if(elementToPutFocusOn != null)
                {
                    // Scrolls vertically to the Bottom coordinate of the chosen widget.
                    ScrollView.ScrollTo(0,elementToPutFocusOn.Bottom);
                }
            });
        }

        /// <summary>
        /// Rebuilds the vehicle section for the current category and type. It clears all four
        /// vehicle spinners and the make and model values, then shows the make picker when the
        /// category is a vehicle category and the type is Car or Motorbike_Scooter. The color and
        /// body pickers are added only for the car-make category.
        /// </summary>
        private void _TriggerVehicleOptions()
        {
            VehicleMakeSpinner.Adapter = null;
            VehicleModelSpinner.Adapter = null;
            VehicleColorSpinner.Adapter = null;
            VehicleBodySpinner.Adapter = null;

            // CarColor and CarBody are not cleared here, so the color and body pickers reopen with
            // any earlier values.
            StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarModelId = null;
            StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarModelValue = null;
            StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarMakeId = null;
            VehicleModelSelectContainer.Visibility = ViewStates.Gone;

            var isCarMake = new GetLocalCarMakeCategoryId().Execute() == StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId;
            var isMakeModel = new GetLocalMakeModelCategories().Execute().Contains(StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId.GetValueOrDefault());

            // Only these two types show vehicle fields. With All or any other type, the section is
            // hidden.
            var isMotorbikeOrCar = StaticPersistance.Instance.CreateAd.ChangeAdPropertiesCmd.TypeEnum == AdCategoryType.Motorbike_Scooter
                                || StaticPersistance.Instance.CreateAd.ChangeAdPropertiesCmd.TypeEnum == AdCategoryType.Car;

            // For example, the car-make category with type Car shows make, color and body; a
            // make-model category with Motorbike_Scooter shows only the make; any category with
            // type All hides the whole section.
            if ((isCarMake || isMakeModel) && isMotorbikeOrCar)
            {
                VehicleAttributesContainer.Visibility = ViewStates.Visible;
                // Makes are read from the local repository and filtered by the current category.
                // The placeholder is inserted as entry 0 of the spinner list.
                var makeData = new Repository<CarMakes>().Query(r => r.CategoryId == StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId).ToArray();
                var makeSource = makeData.Select(p => p.Name).ToList();
                makeSource.Insert(0, Strings.Fragment_InsertAd_VehicleMakeSelect_Placeholder);

                var vehicleMakeSpinnerAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item, makeSource);
                VehicleMakeSpinner.Adapter = vehicleMakeSpinnerAdapter;
                VehicleMakeSpinner.Clickable = false;
                VehicleMakeSpinner.SetOnTouchListener(new MultiLevelTouchAdapter<CarMakes>(
                   Activity,
                   vehicleMakeSpinnerAdapter,
                   settings =>
                   {
                       // Allows a top-level choice in the make picker. A chosen make id of 0 is
                       // then treated as no make by VehicleMakeSpinner_ItemSelected.
                       settings.AllowTopSelection = true;
                       settings.DialogTitle = Strings.Fragment_InsertAd_VehicleMakeSelect_Label;
                       // Re-queries the makes for the category stored at the time the picker asks
                       // for them.
                       settings.GetAllItems = () => new Repository<CarMakes>().Query(cat => cat.CategoryId == StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId);
                       settings.GetTitle = (id) => new GetCarMakeBreadCrumbsQuery(id, Strings.Fragment_InsertAd_VehicleMakeSelect_Placeholder).Execute();
                       settings.OnSelect = item =>
                       {
                           // The make id is stored before VehicleMakeSpinner_ItemSelected reads
                           // it.
                           StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarMakeId = item.Id;

                           VehicleMakeSpinner_ItemSelected();
                       };
                   })
                );
                if (isCarMake)
                {
                    colorBodyContainer.Visibility = ViewStates.Visible;
                    var allColors = new GetEnumValuesQuery().Execute<CarColor>();

                    var vehicleColorSpinnerAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item);
                    VehicleColorSpinner.Adapter = vehicleColorSpinnerAdapter;
                    VehicleColorSpinner.Clickable = false;
                    VehicleColorSpinner.SetOnTouchListener(
                       new SimpleEnumNameTouchAdapter<CarColor>(
                           Activity,
                           vehicleColorSpinnerAdapter,
                          allColors,
                          settings =>
                          {
                              settings.DialogTitle = Strings.Fragment_InsertAd_VehicleColorSelect_Label;
                              settings.EmptyTitle = Strings.Fragment_InsertAd_VehicleColorSelect_Placeholder;
                              // IsSelectedNull marks the case with no stored color. Selected then
                              // falls back to the enum default.
                              settings.IsSelectedNull = !StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarColor.HasValue;
                              settings.Selected = StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarColor.GetValueOrDefault();
                              settings.OnSelect = (color) =>
                              {
                                  StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarColor = color?.Id;
                              };
                          }));

                    var allBodyTypes = new GetEnumValuesQuery().Execute<CarBodyType>();

                    var vehicleBodySpinnerAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.support_simple_spinner_dropdown_item);
                    VehicleBodySpinner.Adapter = vehicleBodySpinnerAdapter;
                    VehicleBodySpinner.Clickable = false;

                    VehicleBodySpinner.SetOnTouchListener(
                       new SimpleEnumNameTouchAdapter<CarBodyType>(Activity, 
                            vehicleBodySpinnerAdapter,
                          allBodyTypes,
                          settings =>
                          {
                              settings.DialogTitle = Strings.Fragment_InsertAd_VehicleBodySelect_Label;
                              settings.EmptyTitle = Strings.Fragment_InsertAd_VehicleBodySelect_Placeholder;
                              // Same pattern as the color picker: IsSelectedNull covers the case
                              // with no stored body type.
                              settings.IsSelectedNull = !StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarBody.HasValue;
                              settings.Selected = StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarBody.GetValueOrDefault();
                              settings.OnSelect = (body) =>
                              {
                                  StaticPersistance.Instance.CreateAd.ChangeAdCarCmd.CarBody = body?.Id;
                              };
                          }));
                }
                else
                {
                    colorBodyContainer.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                VehicleAttributesContainer.Visibility = ViewStates.Gone;
            }
        }

        private void _LoadNewCategoryProperties()
        {
            var categoryType = StaticPersistance.Instance.CreateAd.ChangeAdPropertiesCmd.TypeEnum;
            // When the type is All, the properties list is emptied, so no properties of an
            // earlier category stay on the form.
            if (categoryType == AdCategoryType.All)
            {
                UpdateCategoryProperties(new List<GetRegistrationPropertiesByCategoryQuery.Response.Property>());
                return;
            }
            // Properties are fetched from the server only for Car or Motorbike_Scooter, or for
            // RoomMate when the category is the local room-mate category. For example, RoomMate in
            // any other category gives an empty list.
            var isCarOrMotorbike = categoryType == AdCategoryType.Motorbike_Scooter || categoryType == AdCategoryType.Car;
            var isRoomMate = categoryType == AdCategoryType.RoomMate;
            var isRoomRent = new GetLocalRoomMateCategoryId().Execute() == StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId;

            if (isCarOrMotorbike || (isRoomMate && isRoomRent))
            {
                TaskExt.RunSafe(GetCategoryProperties);
            }
            else
            {
                var list = new List<GetRegistrationPropertiesByCategoryQuery.Response.Property>();
                UpdateCategoryProperties(list);
            }
        }

        /// <summary>
        /// Fetches the property definitions for the current category and AdId and shows them on the
        /// UI thread. On failure the current list stays on screen.
        /// </summary>
        private async Task GetCategoryProperties()
        {
            var properties = await new GetRegistrationPropertiesByCategoryQuery
            {
                CategoryId = StaticPersistance.Instance.CreateAd.ChangeAdCategoryCmd.CategoryId.GetValueOrDefault().ToString(),
                AdId = AdId
            }.Execute((error) => this.ProceedValidations(error)).ConfigureAwait(false);
            
            if (properties.Success)
            {
                // The pricereplace property is kept only for Car. For the other types it is
                // removed, so the price block stays visible.
                var list = StaticPersistance.Instance.CreateAd.ChangeAdPropertiesCmd.TypeEnum == AdCategoryType.Car ? properties.Data.Properties.ToList() : properties.Data.Properties.Where(r => r.DisplayType != DisplayTypeEnum.pricereplace).ToList();
                this.RunOnUi(() => UpdateCategoryProperties(list));
            }
        }

        /// <summary>
        /// Replaces the adapter's properties, resizes the layout manager and toggles the price
        /// block. Callers run this on the UI thread.
        /// </summary>
        private void UpdateCategoryProperties(List<GetRegistrationPropertiesByCategoryQuery.Response.Property> list)
        {
            _CategoryPropertiesAdapter.SetProperties(list);
            // The child size grows with the list. For example, 5 properties give 5 × 40 = 200, and
            // an empty list gives 0.
            _layoutManager.SetChildSize(list.Count * 40);
            var showPrice = list.Any(r => r.DisplayType == DisplayTypeEnum.pricereplace);
            // When a pricereplace property is present, the price block is hidden.
            priceContainer.Visibility = showPrice ? ViewStates.Gone : ViewStates.Visible;
        }

        #region UI

        /// <summary>
        /// Each property looks its widget up once in the fragment's view and caches it in the
        /// backing field. Because the root view is reused, the cached widgets stay valid across
        /// view cycles.
        /// </summary>
        public ScrollView ScrollView => _scrollView ?? (_scrollView = this.FindViewById<ScrollView>(Resource.Id.ScrollView));

        public Spinner SpnCategory => _spnCategory ?? (_spnCategory = this.FindViewById<Spinner>(Resource.Id.SpnCategory));

        public EditText TxtUserName => _txtUserName ?? (_txtUserName = this.FindViewById<EditText>(Resource.Id.TxtUserName));

        public EditText TxtUserEmail => _txtUserEmail ?? (_txtUserEmail = this.FindViewById<EditText>(Resource.Id.TxtUserEmail));

        public EditText TxtUserPhone => _txtUserPhone ?? (_txtUserPhone = this.FindViewById<EditText>(Resource.Id.TxtUserPhone));

        public EditText TxtUserViber => _txtUserViber ?? (_txtUserViber = this.FindViewById<EditText>(Resource.Id.TxtUserViber));

        public EditText TxtUserSkype => _txtUserSkype ?? (_txtUserSkype = this.FindViewById<EditText>(Resource.Id.TxtUserSkype));

        public EditText TxtUserWhatsApp => _txtUserWhatsApp ?? (_txtUserWhatsApp = this.FindViewById<EditText>(Resource.Id.TxtUserWhatsApp));

        public CheckBox SwitchHidePhone => _switchHidePhone ?? (_switchHidePhone = this.FindViewById<CheckBox>(Resource.Id.SwitchHidePhone));

        public Spinner SpnLocation => _spnLocation ?? (_spnLocation = this.FindViewById<Spinner>(Resource.Id.SpnLocation));

        public LinearLayout SpnTypeContainer => _spnTypeContainer ?? (_spnTypeContainer = this.FindViewById<LinearLayout>(Resource.Id.SpnTypeContainer));

        public Spinner SpnType => _spnType ?? (_spnType = this.FindViewById<Spinner>(Resource.Id.SpnType));

        public LinearLayout VehicleAttributesContainer => _vehicleAttributesContainer ?? (_vehicleAttributesContainer = this.FindViewById<LinearLayout>(Resource.Id.VehicleAttributesContainer));

        public Spinner VehicleMakeSpinner => _vehicleMakeSpinner ?? (_vehicleMakeSpinner = this.FindViewById<Spinner>(Resource.Id.VehicleMakeSpinner));

        public LinearLayout VehicleModelSelectContainer => _vehicleModelSelectContainer ?? (_vehicleModelSelectContainer = this.FindViewById<LinearLayout>(Resource.Id.VehicleModelSelectContainer));

        public Spinner VehicleModelSpinner => _vehicleModelSpinner ?? (_vehicleModelSpinner = this.FindViewById<Spinner>(Resource.Id.VehicleModelSpinner));

        public AutoCompleteTextView VehicleModelText => _vehicleModelText ?? (_vehicleModelText = this.FindViewById<AutoCompleteTextView>(Resource.Id.VehicleModelText));

        /// <summary>
        /// Holds the color and body pickers; _TriggerVehicleOptions shows it only for the car-make
        /// category.
        /// </summary>
        public LinearLayout colorBodyContainer => _colorBodyContainer ?? (_colorBodyContainer = this.FindViewById<LinearLayout>(Resource.Id.colorBodyContainer));

        public Spinner VehicleColorSpinner => _vehicleColorSpinner ?? (_vehicleColorSpinner = this.FindViewById<Spinner>(Resource.Id.VehicleColorSpinner));

        public Spinner VehicleBodySpinner => _vehicleBodySpinner ?? (_vehicleBodySpinner = this.FindViewById<Spinner>(Resource.Id.VehicleBodySpinner));

        public RecyclerView CategoryPropertiesRecyclerView => _categoryPropertiesRecyclerView ?? (_categoryPropertiesRecyclerView = this.FindViewById<RecyclerView>(Resource.Id.CategoryPropertiesRecyclerView));

        public EditText TxtAdTitle => _txtAdTitle ?? (_txtAdTitle = this.FindViewById<EditText>(Resource.Id.TxtAdTitle));

        public EditText TxtAdDescription => _txtAdDescription ?? (_txtAdDescription = this.FindViewById<EditText>(Resource.Id.TxtAdDescription));

        /// <summary>
        /// Price block that UpdateCategoryProperties hides when a pricereplace property is shown.
        /// </summary>
        public TableLayout priceContainer => _priceContainer ?? (_priceContainer = this.FindViewById<TableLayout>(Resource.Id.priceContainer));

        public EditText TxtPriceValue => _txtPriceValue ?? (_txtPriceValue = this.FindViewById<EditText>(Resource.Id.TxtPriceValue));

        /// <summary>
        /// Container that receives the currency buttons built in BindCurrencies.
        /// </summary>
        public LinearLayout currencyLayout => _currencyLayout ?? (_currencyLayout = this.FindViewById<LinearLayout>(Resource.Id.currencyLayout));

        /// <summary>
        /// Photo grid rebuilt by BindPhotos. EnumerateImageViews and EnumerateImages walk its rows.
        /// </summary>
        public TableLayout tablePhotos => _tablePhotos ?? (_tablePhotos = this.FindViewById<TableLayout>(Resource.Id.tablePhotos));

        public Button BtnReview => _btnReview ?? (_btnReview = this.FindViewById<Button>(Resource.Id.BtnReview));

        #endregion
    }
}
