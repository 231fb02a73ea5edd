/*
 * Loads an ad for renewal and shows it as a form: text, price and contact fields can be edited,
 * while category, type, location and currency are shown read-only. It also lays out a grid of
 * photo cells that the user can fill, replace, remove or mark as primary. BindRenewAd fetches the
 * ad once per fragment instance and stores it in StaticPersistance.Instance.RenewAd; the Bind
 * methods read from that shared command, and _RenewReview later writes the form back into the same
 * object. Each photo cell's ImageView keeps its state in its Tag as an UploadImage, and the
 * enumerators, SetFirstPrimary and _GetListingImages rebuild the photo set from those tags in grid
 * order. Work starts on background tasks with ConfigureAwait(false), so the bind and photo code
 * posts its view changes back through RunOnUi. Submitting first uploads new photo bytes, then
 * executes the renewal, and then either opens the review screen or marks the failing fields.
 */
namespace quavelix.Droid.Fragments
{
    using Android.Content;
    using Android.Graphics;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using AndroidX.Core.Content;
    using AndroidX.Fragment.App;
	using AndroidX.RecyclerView.Widget;
    using UrlImageViewHelper;
    using Extensions;
    using Helpers;
    using Data.Base;
    using Data.Bindings;
    using Data.Commands;
    using Data.Enums;
    using Data.Extensions;
    using Data.Queries;
    using Data.SharedModels;
    using Data.Tables;
    using System.IO;
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Android.Runtime;
    using global::Android.App;
    using global::Android.Content.PM;
    using global::Android.OS;
    using Data.Res;
    using ImageExtensions = Extensions.ImageExtensions;

    /// <summary>
    /// Fragment for renewing one ad. Its view is inflated once and kept across recreation, and its
    /// data binding runs once per instance.
    /// </summary>
    public class RenewAdFragment : BaseFragment
    {
        /// <summary>
        /// Key of the ad to renew and the key for GetAdForRenewQuery, so it must be set before
        /// BindRenewAd runs. It is overwritten with the Id that query returns, then read by
        /// GetAdWithMediasQuery and passed to GotoReviewAd.
        /// </summary>
        public long AdId;
        /// <summary>
        /// True from the first inflation until OnViewCreated consumes it, so the fetch and bind
        /// work starts once even if the same view is attached again.
        /// </summary>
        private bool isFirstLoad;
        
        public RenewAdFragment()
        {
            // Keeps the fragment instance, and with it the cached _rootView and view fields,
            // across activity configuration changes instead of recreating it.
            RetainInstance = true;
        }

        /// <summary>
        /// Constructor the Android runtime uses to wrap an existing Java object; it sets no fields
        /// of its own.
        /// </summary>
        public RenewAdFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            
        }

		public override void OnResume()
		{
            base.OnResume();
            // The title is set on every resume, so it is restored whenever this fragment comes
            // back to the front.
            this.GetMain().SetToolbarTitle(Strings.Fragment_RenewAd_Title);
		}

        /// <summary>
        /// Inflated root view. Later OnCreateView calls reuse it, so the form keeps its bound
        /// content and typed text.
        /// </summary>
        private View _rootView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflates only when no root is cached. Later calls return the same view, so the child
            // lookups cached in the properties below stay valid.
            if (_rootView == null)
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                // With a null parent the layout is inflated without being attached; the fragment
                // manager attaches the returned view itself.
                _rootView = inflater.Inflate(Resource.Layout.fragment_renew_ad, null);
                // Set only on real inflation, so a reused root does not trigger a second fetch.
                isFirstLoad = true;
            }
            
            return _rootView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Detaches the recycler's adapter when the view is torn down. The recycler itself
            // stays cached in _categoryPropertiesRecyclerView, together with _rootView.
            CategoryPropertiesRecyclerView.SetAdapter(null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Binding runs once; because _rootView is reused, a later OnViewCreated finds the
            // controls already filled.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                // Starts BindRenewAd as a task without awaiting it, so OnViewCreated returns at
                // once while the query runs.
                TaskExt.RunSafe(BindRenewAd);
            }
        }

		/// <summary>
		/// Fetches the ad, publishes it as the shared RenewAd command and binds the screen from it.
		/// The order is: loading progress shown, form fields and read-only selectors posted to the
		/// UI, photo grid awaited because it needs two more queries, currency button posted, and
		/// progress hidden last.
		/// </summary>
		private async Task BindRenewAd()
		{
            this.GetMain().ShowProgressLoading();

            var result = await new GetAdForRenewQuery
                {
                    AdId = AdId
                }
                .Execute(error =>
                {
                    // On a query error, validations are reported and the user is sent home.
                    this.ProceedValidations(error);
                    this.GetMain().GotoHome();
                }).ConfigureAwait(false);

            // A failed query stops here; the error callback above has already handled navigation.
            if (!result.Success) return;

            // The returned Id replaces the one passed in, and the photo query and GotoReviewAd use
            // it.
            AdId = result.Data.Id;
            // BindForm, BindView, BindCurrencies, BindPhotos and _RenewReview all read this shared
            // object rather than a local copy, so it must be set before any of them run.
            StaticPersistance.Instance.RenewAd = result.Data;

            this.RunOnUi(BindForm);
            this.RunOnUi(BindView);
            // Awaited so the photo queries finish before BindCurrencies is queued and the progress
            // is hidden.
            await BindPhotos().ConfigureAwait(false);
            this.RunOnUi(BindCurrencies);

            this.GetMain().HideProgress();
        }

        /// <summary>
        /// Copies the loaded command's description, title, price value and contact fields into the
        /// editable controls. _RenewReview copies the same controls back the other way, so a field
        /// added here needs its counterpart there.
        /// </summary>
        private void BindForm()
        {
            TxtAdDescription.Text = StaticPersistance.Instance.RenewAd.ChangeAdDescriptionCmd.Description;
            TxtAdTitle.Text = StaticPersistance.Instance.RenewAd.ChangeAdDescriptionCmd.Title;
            TxtPriceValue.Text = StaticPersistance.Instance.RenewAd.ChangeAdPriceCmd.Value;
            TxtUserEmail.Text = StaticPersistance.Instance.RenewAd.ChangeAdContactInfoCmd.Email;
            TxtUserName.Text = StaticPersistance.Instance.RenewAd.ChangeAdContactInfoCmd.Name;
            TxtUserPhone.Text = StaticPersistance.Instance.RenewAd.ChangeAdContactInfoCmd.Phone;
            TxtUserSkype.Text = StaticPersistance.Instance.RenewAd.ChangeAdContactInfoCmd.Skype;
            TxtUserViber.Text = StaticPersistance.Instance.RenewAd.ChangeAdContactInfoCmd.Viber;
            TxtUserWhatsApp.Text = StaticPersistance.Instance.RenewAd.ChangeAdContactInfoCmd.WhatsApp;
            SwitchHidePhone.Checked = StaticPersistance.Instance.RenewAd.ChangeAdContactInfoCmd.IsPhoneHidden;
        }

        /// <summary>
        /// Adds a button for the ad's current currency to currencyLayout. Currencies from the local
        /// Repository that differ from the command's Currency are skipped, so the user sees the
        /// currency but cannot change it. If no stored currency matches, the layout stays empty.
        /// </summary>
        private void BindCurrencies()
        {
            var activity = Activity;

            var list = new Repository<Currencies>().GetAll();
            var i = 0;

            foreach (var currency in list)
            {
                if (currency.Currency != StaticPersistance.Instance.RenewAd.ChangeAdPriceCmd.Currency) continue;

                var button = new Button(activity);
                var isLast = i == list.Count - 1;

                button.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.Center,
                    Height = ViewGroup.LayoutParams.WrapContent,
                    Width = ViewGroup.LayoutParams.WrapContent,
                    RightMargin = isLast ? 0 : (int)Resources.GetDimension(Resource.Dimension.spacing_small)
                };

                button.SetText(currency.Display, TextView.BufferType.Normal);
                button.SetTextSize(ComplexUnitType.Sp, 14);

                var color = ContextCompat.GetColor(activity, StaticPersistance.Instance.RenewAd.ChangeAdPriceCmd.Currency == currency.Currency ? Resource.Color.pazarBannerFloatingBackground : Resource.Color.pazarBannerBackground);

                button.SetBackgroundColor(new Color(color));

                var textColor = ContextCompat.GetColor(activity, Resource.Color.pazarBlack);
                
                button.SetTextColor(new Color(textColor));

                // The id follows the count of buttons added: the first button gets 1001, and a
                // second would get 2002.
                button.Id = (i + 1) * 1001;

                // OnCreateError finds this button by this tag when it shows a currency validation
                // error.
                button.Tag = "currency";
                
                // For display only: the button takes no clicks and ends with the floating
                // background color.
                button.Clickable = false;
                color = ContextCompat.GetColor(activity, Resource.Color.pazarBannerFloatingBackground);
                button.SetBackgroundColor(new Color(color));

                currencyLayout.AddView(button);

                i++;
            }
        }

        /// <summary>
        /// Fills the category, type and location spinners with one entry each from the shared
        /// command and gives them a NoTouchListener, so these values are shown but not edited
        /// during renewal. The category properties list and vehicle controls are hidden, and the
        /// review button is wired to _RenewReview. Binding runs once per instance, so that click
        /// handler is attached once.
        /// </summary>
        private void BindView()
        {
            //category
            var options = new List<string>();
            // The breadcrumb title for the ad's CategoryId becomes the spinner's only entry;
            // EmptyTitle is given the category-select placeholder string.
            var title = new GetCategoryBreadCrumbsQuery(StaticPersistance.Instance.RenewAd.CategoryId)
            {
                EmptyTitle = Strings.Fragment_InsertAd_CategorySelect_Placeholder
            }.Execute();
            options.Add(title);

            SpnCategory.Clickable = false;

            var adapter = new ArrayAdapter<string>(Activity, Resource.Layout.layout_single_line_no_background, options);

            SpnCategory.Adapter = adapter;
            SpnCategory.Clickable = false;

            SpnCategory.SetOnTouchListener(new NoTouchListener(Activity));

            //type

            SpnTypeContainer.Visibility = ViewStates.Visible;

            // The ad type is shown as the command gives it, without the lookup the category uses.
            var typeOptions = new List<string>()
            {
				StaticPersistance.Instance.RenewAd.AdType
            };

            var typeAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.layout_single_line_no_background, typeOptions);

            SpnType.Adapter = typeAdapter;
            SpnType.Clickable = false;

            SpnType.SetOnTouchListener(new NoTouchListener(Activity));

            //location
            var locationOptions = new List<string>()
            {
                StaticPersistance.Instance.RenewAd.Location
            };

            var locationAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.layout_single_line_no_background, locationOptions);

            SpnLocation.Adapter = locationAdapter;
            SpnLocation.Clickable = false;

            SpnLocation.SetOnTouchListener(new NoTouchListener(Activity));

            // Category properties and the vehicle fields below are hidden; renewal edits only the
            // text, contact and photo parts of the ad.
            CategoryPropertiesRecyclerView.Visibility = ViewStates.Gone;

            //review
            BtnReview.Click += (o, args) => TaskExt.RunSafe(_RenewReview);

            VehicleAttributesContainer.Visibility = ViewStates.Gone;
            VehicleModelText.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Builds the photo grid. The allowed photo count for the category sets the number of
        /// cells, and existing non-video media fill the first cells in the order returned. Cells
        /// are placed three per TableRow. Filled cells get the image action menu, and empty ones
        /// get the take/pick menu through BindTakeOrPick. All view work happens in one RunOnUi
        /// block after both queries finish.
        /// </summary>
        private async Task BindPhotos()
        {
            var countResult = await new GetImageCountByCategoryQuery
            {
                CategoryId = StaticPersistance.Instance.RenewAd.CategoryId
            }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

            // When the count query fails, 12 cells are built, which gives four rows of three.
            var count = countResult.Success ? countResult.Data : 12;

            var existingMediasResult = await new GetAdWithMediasQuery
            {
                Id = AdId,
                IsVideo = false
            }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

            // A null result or null Data gives an empty list, so every cell is bound as empty.
            var medias = existingMediasResult?.Data ?? new List<MediaInput>();

            this.RunOnUi(() =>
            {
                // Clears earlier cells so that a rebuild does not add a second grid.
                tablePhotos.RemoveAllViews();
                TableRow tableRow = null;

                // Example with count 7: cells 0 to 2 go in row one, 3 to 5 in row two, and cell 6
                // alone in row three.
                for (var index = 0; index < count; index++)
                {
                    if (tableRow == null)
                    {
                        tableRow = new TableRow(Activity);
                        tableRow.LayoutParameters = new TableRow.LayoutParams(LinearLayout.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.CenterHorizontal };
                        tablePhotos.AddView(tableRow);
                    }

                    var frame = new LinearLayout(Activity);
                    // A width of 0 with weight 1 shares each row's width equally among its cells.
                    var frameParams = new TableRow.LayoutParams(0, LinearLayout.LayoutParams.MatchParent)
                    {
                        Weight = 1f,
                        LeftMargin = (int)Resources.GetDimension(Resource.Dimension.spacing_small),
                        RightMargin = (int)Resources.GetDimension(Resource.Dimension.spacing_small),
                        TopMargin = (int)Resources.GetDimension(Resource.Dimension.spacing_small),
                        BottomMargin = (int)Resources.GetDimension(Resource.Dimension.spacing_small)
                    };

                    frame.LayoutParameters = frameParams;
                
                    tableRow.AddView(frame);

                    var image = new ImageView(Activity);

                    image.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                    {
                        Gravity = GravityFlags.Center,
                    };

                    image.EnablePaddings(false);
                    image.SetScaleType(ImageView.ScaleType.CenterCrop);
                    // View id used to find this cell again with FindViewById; index 0 gets 1005
                    // and index 11 gets 12060. TakeShot also builds its photo file name from this
                    // id.
                    var imageId = image.Id = 1005 * (index + 1);
                    frame.AddView(image);

                    // After the third cell of a row the reference is dropped, so the next cell
                    // starts a new row.
                    if ((index + 1) % 3 == 0) tableRow = null;
                
                    // The first medias.Count cells show existing photos. The remaining cells take
                    // the else branch and get the take/pick menu, and media beyond count are not
                    // shown.
                    if (medias.Count > index)
					{
                        var exist = medias[index];

                        // Requests a 400 by 400 URL for the stored media, which SetUrlDrawable
                        // then loads into the cell.
                        var url = new GetImageUrlQuery(exist)
                        {
                            Width = 400,
                            Height = 400
                        }.Execute();

                        image.SetUrlDrawable(url);

                        // A null IsPrimary counts as not primary.
                        var isPrimary = exist.IsPrimary ?? false;

                        // Existing photos keep their server name in Guid and carry no Data, so
                        // _GetListingImages submits them again by name without uploading.
                        image.Tag = new UploadImage
                        {
                            Guid = exist.Title,
                            IsPrimary = isPrimary
                        };

                        if (isPrimary) image.EnablePaddings();
                        image.SetAdjustViewBounds(true);

                        // The menu lists every ImageAction value with its name and icon.
                        // SetPrimary is handled on its own branch, and every other value clears
                        // the cell.
                        var actions = new GetEnumValuesQuery().Execute<ImageAction>().Select(r => new EnumValueModel<ImageAction, IconText>
                        {
                            Id = r.Id,
                            Value = new IconText
                            {
                                Text = r.Name,
                                Icon = r.Id.GetIconFromEnum()
                            }
                        }).ToList();

                        var adapter = new ArrayAdapter<IconText>(Activity, Resource.Layout.layout_single_line_no_background);

                        // Click is turned off so that the touch listener alone opens the action
                        // dialog.
                        image.Clickable = false;
                        image.SetOnTouchListener(new SimpleEnumValueTouchAdapter<ImageAction>(Activity, adapter, actions, settings =>
                        {
                            settings.DialogTitle = Strings.ImageAction_Title;
                            settings.OnSelect = action =>
                            {
                                // Only one photo is primary: every tagged image loses the marker
                                // and padding first, then this one gets both.
                                if (action.Id == ImageAction.SetPrimary)
                                {
                                    foreach (var item in EnumerateImageViews())
                                    {
                                        item.EnablePaddings(false);
                                        item.SetPrimary(false);
                                    }

                                    image.EnablePaddings();
                                    image.SetPrimary();
                                }
                                else
                                {
                                    // The flag is read before the Tag is cleared, because a
                                    // cleared cell no longer counts in EnumerateImageViews.
                                    var toReset = image.IsPrimary();
                                    image.Tag = null;

                                    // Removing the primary photo passes the marker to the first
                                    // remaining tagged cell in grid order.
                                    if (toReset) SetFirstPrimary();
                                    // The cell is rebound as empty. This replaces the action
                                    // listener with the take/pick one and swaps the picture for
                                    // the placeholder.
                                    BindTakeOrPick(imageId);

                                    if (action.Id == ImageAction.Change)
                                    {
                                        // Change sends a synthetic touch-up event. The take/pick
                                        // listener was installed by the line above, so the event
                                        // opens the take/pick chooser right away. Swapping these
                                        // two steps would reopen the action dialog instead.
                                        image.DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.Up,
                                            image.GetX() + 1f,
                                            image.GetY() + 1f,
                                            MetaKeyStates.None));
                                    }
                                }


                            };
                        }));
                    }
                    else BindTakeOrPick(image.Id);
                }
            });
        }

        /// <summary>
        /// Turns the cell with imageId into an empty slot. It shows the placeholder drawable and
        /// installs a touch listener whose dialog offers TakeShot or PickFromGallery for that same
        /// id. It does not change the Tag, so callers clear it first when needed.
        /// </summary>
        private void BindTakeOrPick(int imageId)
        {
            // Looks the cell up through the fragment's root view, so the id must already be in the
            // attached grid.
            var image = View.FindViewById<ImageView>(imageId);
            var options = new GetEnumValuesQuery().Execute<ImageTakeOrPickAction>().Select(r => new EnumValueModel<ImageTakeOrPickAction, IconText>
            {
                Id = r.Id,
                Value = new IconText
                {
                    Text = r.Name,
                    Icon = r.Id.GetIconFromEnum()
                }
            }).ToList();

            var adapter = new ArrayAdapter<IconText>(Activity, Resource.Layout.layout_single_line_no_background);

            image.SetImageResource(Resource.Drawable.ic_landscape_peyzaj);
            image.Clickable = false;
            image.SetOnTouchListener(new SimpleEnumValueTouchAdapter<ImageTakeOrPickAction>(Activity, adapter, options, settings =>
            {
                settings.DialogTitle = Strings.ImageAction_Title;
                settings.OnSelect = action =>
                {
                    // Each choice runs on its own task with the cell id captured, so the result is
                    // written back to the cell that opened the dialog.
                    switch (action.Id)
                    {
                        case ImageTakeOrPickAction.TakeShot:
                            TaskExt.RunSafe(() =>  TakeShot(imageId));
                            break;
                        case ImageTakeOrPickAction.PickFromGallery:
                            TaskExt.RunSafe(() =>  PickFromGallery(imageId));
                            break;
                    }
                };
            }));
        }

        /// <summary>
        /// Lets the user pick one gallery photo for cell imageId and reads it fully into memory. On
        /// the UI thread it shows a down-sampled preview, tags the cell with the bytes and installs
        /// the same action menu that existing photos get. The photo becomes primary when no other
        /// cell holds one.
        /// </summary>
        private async Task PickFromGallery(int imageId)
        {
            await CrossMedia.Current.Initialize().ConfigureAwait(false);

            // Without gallery support an alert is shown, and its OK button hides the whole photo
            // table.
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                this.RunOnUi(() =>
                {
                    // No dialog is built for an activity that is finishing.
                    if (Activity.IsFinishing) return;

                    var alert = new AlertDialog.Builder(Activity);

                    alert.SetTitle(Strings.Error_NoCamera_Title);
                    alert.SetMessage(Strings.Error_NoCamera);

                    alert.SetNegativeButton("OK", (o, args) =>
                    {
                        tablePhotos.Visibility = ViewStates.Gone;
                    });

                    alert.Show();
                });
                return;
            }

            using (var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions())
                .ConfigureAwait(false))
            {
                // A null file ends the method and leaves the cell unchanged.
                if (file == null) return;

                byte[] bytes;

                using (var stream = file.GetStream())
                {
                    using (var sr = new BinaryReader(stream))
                    {
                        // Reads the whole stream in one call; the length is cast to int, so the
                        // photo must fit in a single byte array.
                        bytes = sr.ReadBytes((int)stream.Length);
                    }
                }

                this.RunOnUi(() =>
                {
                    // Computed before this cell is tagged, so it is true only when no other cell
                    // holds a photo; for example, the first photo added to an empty grid becomes
                    // primary.
                    var isPrimary = !EnumerateImages().Any();

                    var image = View.FindViewById<ImageView>(imageId);
                    var rect = new Rect();
                    image.GetDrawingRect(rect);
                    // The preview is decoded at the cell's current drawing size, while the Tag
                    // keeps the full bytes for upload.
                    image.SetImageBitmap(ImageExtensions.DecodeSampledBitmap(bytes, rect.Width(), rect.Height()));

                    // Data set and Guid left null marks a new photo that _GetListingImages must
                    // upload.
                    image.Tag = new UploadImage
                    {
                        Data = bytes,
                        IsPrimary = isPrimary
                    };

                    if (isPrimary) image.EnablePaddings();
                    image.SetAdjustViewBounds(true);

                    var actions = new GetEnumValuesQuery().Execute<ImageAction>().Select(r => new EnumValueModel<ImageAction, IconText>
                    {
                        Id = r.Id,
                        Value = new IconText
                        {
                            Text = r.Name,
                            Icon = r.Id.GetIconFromEnum()
                        }
                    }).ToList();

                    var adapter = new ArrayAdapter<IconText>(Activity, Resource.Layout.layout_single_line_no_background);

                    image.Clickable = false;
                    image.SetOnTouchListener(new SimpleEnumValueTouchAdapter<ImageAction>(Activity, adapter, actions, settings =>
                    {
                        settings.DialogTitle = Strings.ImageAction_Title;
                        settings.OnSelect = action =>
                        {
                            if (action.Id == ImageAction.SetPrimary)
                            {
                                foreach (var item in EnumerateImageViews())
                                {
                                    item.EnablePaddings(false);
                                    item.SetPrimary(false);
                                }

                                image.EnablePaddings();
                                image.SetPrimary();
                            }
                            else
                            {
                                // Unlike the existing-photo menu, this branch also resets the
                                // drawable and padding before BindTakeOrPick runs.
                                image.SetImageResource(Resource.Drawable.ic_landscape_peyzaj);
                                var toReset = image.IsPrimary();
                                image.Tag = null;
                                image.EnablePaddings(false);

                                if (toReset) SetFirstPrimary();
                                BindTakeOrPick(imageId);

                                if (action.Id == ImageAction.Change)
                                {
                                    image.DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.Up,
                                        image.GetX() + 1f,
                                        image.GetY() + 1f,
                                        MetaKeyStates.None));
                                }
                            }
                        };
                    }));
                });
            }
        }

        /// <summary>
        /// Makes the first tagged cell in grid order primary and gives it padding. If no tagged
        /// cell remains, no photo is primary.
        /// </summary>
        private void SetFirstPrimary()
        {
            var first = EnumerateImageViews().FirstOrDefault();
            if (first == null) return;
            first.EnablePaddings();
            first.SetPrimary();
        }

        /// <summary>
        /// Follows the same flow as PickFromGallery but uses the camera. It needs both camera
        /// availability and photo support, and it decodes the preview at full size from the bytes.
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

                    alert.SetNegativeButton("OK", (o, args) =>
                    {
                        tablePhotos.Visibility = ViewStates.Gone;
                    });

                    alert.Show();
                });
                return;
            }

            // The capture opens on the front camera by default and is saved under an Ads directory
            // as imageId.jpg, for example 3015.jpg for the third cell.
            using (var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                DefaultCamera = CameraDevice.Front,
                Directory = "Ads",
                Name = $"{imageId}.jpg"
            }).ConfigureAwait(false))
            {
                if (file == null) return;

                byte[] bytes;

                using (var stream = file.GetStream())
                {
                    using (var sr = new BinaryReader(stream))
                    {
                        bytes = sr.ReadBytes((int)stream.Length);
                    }
                }

                this.RunOnUi(() =>
                {
                    // Same rule as in PickFromGallery: primary only when no other cell is tagged.
                    var isPrimary = !EnumerateImages().Any();

                    var image = View.FindViewById<ImageView>(imageId);

                    image.SetImageBitmap(BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length));

                    image.Tag = new UploadImage
                    {
                        Data = bytes,
                        IsPrimary = isPrimary
                    };

                    if (isPrimary) image.EnablePaddings();
                    image.SetAdjustViewBounds(true);

                    var actions = new GetEnumValuesQuery().Execute<ImageAction>().Select(r => new EnumValueModel<ImageAction, IconText>
                    {
                        Id = r.Id,
                        Value = new IconText
                        {
                            Text = r.Name,
                            Icon = r.Id.GetIconFromEnum()
                        }
                    }).ToList();

                    var adapter = new ArrayAdapter<IconText>(Activity, Resource.Layout.layout_single_line_no_background);

                    image.Clickable = false;
                    image.SetOnTouchListener(new SimpleEnumValueTouchAdapter<ImageAction>(Activity, adapter, actions, settings =>
                    {
                        settings.DialogTitle = Strings.ImageAction_Title;
                        settings.OnSelect = action =>
                        {
                            if (action.Id == ImageAction.SetPrimary)
                            {
                                foreach (var item in EnumerateImageViews())
                                {
                                    item.EnablePaddings(false);
                                    item.SetPrimary(false);
                                }

                                image.EnablePaddings();
                                image.SetPrimary();
                            }
                            else
                            {
                                var toReset = image.IsPrimary();
                                image.Tag = null;

                                if (toReset) SetFirstPrimary();
                                BindTakeOrPick(imageId);

                                if (action.Id == ImageAction.Change)
                                {
                                    image.DispatchTouchEvent(MotionEvent.Obtain(1, 1, MotionEventActions.Up,
                                        image.GetX() + 1f,
                                        image.GetY() + 1f,
                                        MetaKeyStates.None));
                                }
                            }
                        };
                    }));
                });
            }
        }

        /// <summary>
        /// Yields the ImageView of every cell whose Tag is an UploadImage, walking rows top to
        /// bottom and cells left to right, and skips empty cells. It relies on the grid shape
        /// BindPhotos builds, where each row child is a LinearLayout holding the ImageView first.
        /// </summary>
        private IEnumerable<ImageView> EnumerateImageViews()
        {
            for (var i = 0; i < tablePhotos.ChildCount; i++)
            {
                // Children of the table that are not rows are skipped.
                if (!(tablePhotos.GetChildAt(i) is TableRow row)) continue;

                for (var j = 0; j < row.ChildCount; j++)
                {
                    var child = row.GetChildAt(j) as LinearLayout;
                    var img = child.GetChildAt(0) as ImageView;
                    var uploadImage = img.Tag as UploadImage;
                    if (uploadImage != null) yield return img;
                }
            }
        }

        /// <summary>
        /// Same walk as EnumerateImageViews but yields the UploadImage tags; this grid order
        /// becomes the order of the submitted media.
        /// </summary>
        private IEnumerable<UploadImage> EnumerateImages()
        {
            for (var i = 0; i < tablePhotos.ChildCount; i++)
            {
                if (!(tablePhotos.GetChildAt(i) is TableRow row)) continue;

                for (var j = 0; j < row.ChildCount; j++)
                {
                    var child = row.GetChildAt(j) as LinearLayout;
                    var img = child.GetChildAt(0) as ImageView;
                    var uploadImage = img.Tag as UploadImage;
                    if (uploadImage != null) yield return uploadImage;
                }
            }
        }

        /// <summary>
        /// Turns the tagged cells into the media list for the renew command, in grid order. New
        /// photos with Data are uploaded one at a time and referenced by the returned file name;
        /// existing photos reuse Guid. Each entry keeps its IsPrimary flag.
        /// </summary>
        private async Task<List<MediaInput>> _GetListingImages()
        {
            var result = new List<MediaInput>();

            foreach (var image in EnumerateImages())
            {
                // A tag with neither bytes nor a name adds nothing to the list.
                if (image == null || image.Data == null && image.Guid == null) continue;
                string fileName;

                if (image.Data != null)
                {
                    var errorMsg = "";

                    // Uploads run one after another. A failure throws out of this method and out
                    // of _RenewReview before the command executes, so a partial set is never
                    // submitted.
                    var response = await new UploadFileCommand
                    {
                        Blob = image.Data
                    }.Execute(error =>
                    {
                        // The callback only records the message, for the exception text below.
                        errorMsg = error.Message;
                    }).ConfigureAwait(false);

                    // A null response or an empty files list counts as a failed upload.
                    if (response == null || response.files.Count == 0)
                    {
                        var errorMsgFull = $"{Strings.Error_UploadImage}, Msg: {errorMsg}, code: {response?.error}";
                        Activity.ShowToast(Strings.Error_UploadImage);
                        // The throw skips the end of _RenewReview, so the submitting progress is
                        // hidden here.
                        this.GetMain().HideProgress();
                        throw new Exception(errorMsgFull);
                    }

                    // Only the first returned file name is used for this photo.
                    fileName = response.files[0].name;
                }
                else
                {
                    fileName = image.Guid;
                }



                result.Add(new MediaInput
                {
                    IsPrimary = image.IsPrimary,
                    Title = fileName
                });
            }

            return result;
        }

        /// <summary>
        /// Copies the form back into the shared command, uploads the photos, then executes the
        /// renewal. On success it goes to review with the Renew payment reason.
        /// </summary>
        private async Task _RenewReview()
        {
            // Both the normal end of this method and the upload failure path in _GetListingImages
            // hide this progress.
            this.GetMain().ShowProgressSubmitting();

            // The shared command is edited in place, so typed values stay in
            // StaticPersistance.Instance.RenewAd even if submission fails, and a Retry starts from
            // them again.
            var renewAdCommand = StaticPersistance.Instance.RenewAd;
            renewAdCommand.ChangeAdContactInfoCmd.Name = TxtUserName.Text;
			renewAdCommand.ChangeAdContactInfoCmd.Email = TxtUserEmail.Text;
			renewAdCommand.ChangeAdContactInfoCmd.IsPhoneHidden = SwitchHidePhone.Checked;
			renewAdCommand.ChangeAdContactInfoCmd.Phone = TxtUserPhone.Text;
			renewAdCommand.ChangeAdContactInfoCmd.Viber = TxtUserViber.Text;
			renewAdCommand.ChangeAdContactInfoCmd.Skype = TxtUserSkype.Text;
			renewAdCommand.ChangeAdContactInfoCmd.WhatsApp = TxtUserWhatsApp.Text;
			renewAdCommand.ChangeAdDescriptionCmd.Title = TxtAdTitle.Text;
			renewAdCommand.ChangeAdDescriptionCmd.Description = TxtAdDescription.Text;
			renewAdCommand.ChangeAdPriceCmd.Value = TxtPriceValue.Text;

			// Awaited before Execute so that the command carries uploaded file names. Tags still
			// hold Data after upload, so new photos are uploaded again on each retry.
			renewAdCommand.ChangeAdMediaCmd.Images = await _GetListingImages().ConfigureAwait(false);
			// Errors that are not validation errors get a Retry dialog, validation errors mark the
			// matching fields through OnCreateError, and ProceedValidations runs in both cases.
			var result = await renewAdCommand.Execute(error =>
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

            // Progress is hidden before the result is checked, whatever the outcome.
            this.GetMain().HideProgress();

            if (!result.Success) return;

            // Opens review for this AdId with PaymentReason.Renew.
            this.GetMain().GotoReviewAd(AdId, PaymentReason.Renew);
		}

        /// <summary>
        /// Shows message as the alert title with a Retry button. Retry runs _RenewReview again from
        /// the start, which reads the form and photos anew.
        /// </summary>
        private void DisplayError(RenewAdFragment fragment, string message)
        {
            this.RunOnUi(() =>
            {
                if (Activity.IsFinishing) return;

                var alert = new AlertDialog.Builder(fragment.Activity);

                alert.SetTitle(message);
                // The retry is started through the fragment argument, which callers here always
                // pass as this.
                alert.SetNegativeButton("Retry", (o, args) => TaskExt.RunSafe(fragment._RenewReview));
                alert.Show();
            });
        }

		/// <summary>
		/// Marks the form fields named in a validation error, and sends errors that are not
		/// validation errors to DisplayError instead. Each ModelStates entry is matched by its
		/// property path, and fields are checked in a fixed order; the first field found with an
		/// error becomes the scroll target. Spinner errors are set on the TextView of the selected
		/// item and are skipped, with no focus, when that view is absent.
		/// </summary>
		private void OnCreateError(object sender, HttpMessageBase.ResponseError e)
		{
			if (!e.IsValidation)
			{
                DisplayError(this, e.Message);
                return;
			}

			// Captured by the UI closure below; the null checks let the first assignment win.
			View elementToPutFocusOn = null;

			this.RunOnUi(() =>
			{
				// Example: with errors on ChangeAdContactInfoCmd.Email and
				// ChangeAdDescriptionCmd.Title, both fields are marked and the view scrolls to
				// TxtUserEmail, because email is checked before title.
				var categoryError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdCategoryCmd.CategoryId");

				if (categoryError != null)
				{
					var errorText = SpnCategory.SelectedView as TextView;

					if (errorText != null)
					{
						errorText.Error = categoryError.ErrorMessage;
						elementToPutFocusOn = SpnCategory;
					}
				}

				var nameError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdContactInfoCmd.Name");

				if (nameError != null)
				{
					TxtUserName.Error = nameError.ErrorMessage;
					if (elementToPutFocusOn == null) elementToPutFocusOn = TxtUserName;
				}

				var emailError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdContactInfoCmd.Email");

				if (emailError != null)
				{
					TxtUserEmail.Error = emailError.ErrorMessage;
					if (elementToPutFocusOn == null) elementToPutFocusOn = TxtUserEmail;
				}

				var phoneError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdContactInfoCmd.Phone");

				if (phoneError != null)
				{
					TxtUserPhone.Error = phoneError.ErrorMessage;
					if (elementToPutFocusOn == null) elementToPutFocusOn = TxtUserPhone;
				}

				var locationError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdLocationCmd.LocationId");

				if (locationError != null)
				{
					var errorText = SpnLocation.SelectedView as TextView;

					if (errorText != null)
					{
						errorText.Error = locationError.ErrorMessage;
						if (elementToPutFocusOn == null) elementToPutFocusOn = SpnLocation;
					}
				}

				var titleError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdDescriptionCmd.Title");

				if (titleError != null)
				{
					TxtAdTitle.Error = titleError.ErrorMessage;
					if (elementToPutFocusOn == null) elementToPutFocusOn = TxtAdTitle;
				}

				var descriptionError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdDescriptionCmd.Description");

				if (descriptionError != null)
				{
					TxtAdDescription.Error = descriptionError.ErrorMessage;
					if (elementToPutFocusOn == null) elementToPutFocusOn = TxtAdDescription;
				}

				var valueError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdPriceCmd.Value");

				if (valueError != null)
				{
					TxtPriceValue.Error = valueError.ErrorMessage;
					if (elementToPutFocusOn == null) elementToPutFocusOn = TxtPriceValue;
				}

				var makeError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdCarCmd.CarMakeId");

				if (makeError != null)
				{
					var errorText = VehicleMakeSpinner.SelectedView as TextView;

					if (errorText != null)
					{
						errorText.Error = makeError.ErrorMessage;
						if (elementToPutFocusOn == null) elementToPutFocusOn = VehicleMakeSpinner;
					}
				}

				var modelError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdCarCmd.CarModelId");

				if (modelError != null)
				{
					var errorText = VehicleModelSpinner.SelectedView as TextView;

					if (errorText != null)
					{
						errorText.Error = modelError.ErrorMessage;
						if (elementToPutFocusOn == null) elementToPutFocusOn = VehicleModelSpinner;
					}
				}

				var bodyError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdCarCmd.CarBody");

				if (bodyError != null)
				{
					var errorText = VehicleBodySpinner.SelectedView as TextView;

					if (errorText != null)
					{
						errorText.Error = bodyError.ErrorMessage;
						if (elementToPutFocusOn == null) elementToPutFocusOn = VehicleBodySpinner;
					}
				}

				var colorError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdCarCmd.CarColor");

				if (colorError != null)
				{
					var errorText = VehicleColorSpinner.SelectedView as TextView;

					if (errorText != null)
					{
						errorText.Error = colorError.ErrorMessage;
						if (elementToPutFocusOn == null) elementToPutFocusOn = VehicleColorSpinner;
					}
				}

				var currencyError = e.ModelStates.FirstOrDefault(attribute => attribute.Name == "ChangeAdPriceCmd.Currency");

				if (currencyError != null)
				{
                    // Finds the button by the tag set in BindCurrencies; the error text is set
                    // only when a Button is found.
                    var currencyView = currencyLayout.FindViewWithTag("currency");

                    if (currencyView is Button currencyButton) currencyButton.Error = currencyError.ErrorMessage;

					if (elementToPutFocusOn == null) elementToPutFocusOn = currencyView;
				}

				// Scrolls to the target's Bottom coordinate, which is measured within the target's
				// own parent.
				if (elementToPutFocusOn != null)
				{
					ScrollView.ScrollTo(0, elementToPutFocusOn.Bottom);
				}
			});
		}

        /// <summary>
        /// Backing fields for the controls looked up below. Each is filled on first access and then
        /// reused, which stays valid because _rootView is never replaced.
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
        /// Each property looks up its view once by resource id and caches it, so first access must
        /// come after OnCreateView has produced _rootView.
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

        public LinearLayout colorBodyContainer => _colorBodyContainer ?? (_colorBodyContainer = this.FindViewById<LinearLayout>(Resource.Id.colorBodyContainer));

        public Spinner VehicleColorSpinner => _vehicleColorSpinner ?? (_vehicleColorSpinner = this.FindViewById<Spinner>(Resource.Id.VehicleColorSpinner));

        public Spinner VehicleBodySpinner => _vehicleBodySpinner ?? (_vehicleBodySpinner = this.FindViewById<Spinner>(Resource.Id.VehicleBodySpinner));

        public RecyclerView CategoryPropertiesRecyclerView => _categoryPropertiesRecyclerView ?? (_categoryPropertiesRecyclerView = this.FindViewById<RecyclerView>(Resource.Id.CategoryPropertiesRecyclerView));

        public EditText TxtAdTitle => _txtAdTitle ?? (_txtAdTitle = this.FindViewById<EditText>(Resource.Id.TxtAdTitle));

        public EditText TxtAdDescription => _txtAdDescription ?? (_txtAdDescription = this.FindViewById<EditText>(Resource.Id.TxtAdDescription));

        public TableLayout priceContainer => _priceContainer ?? (_priceContainer = this.FindViewById<TableLayout>(Resource.Id.priceContainer));

        public EditText TxtPriceValue => _txtPriceValue ?? (_txtPriceValue = this.FindViewById<EditText>(Resource.Id.TxtPriceValue));

        public LinearLayout currencyLayout => _currencyLayout ?? (_currencyLayout = this.FindViewById<LinearLayout>(Resource.Id.currencyLayout));

        public TableLayout tablePhotos => _tablePhotos ?? (_tablePhotos = this.FindViewById<TableLayout>(Resource.Id.tablePhotos));

        public Button BtnReview => _btnReview ?? (_btnReview = this.FindViewById<Button>(Resource.Id.BtnReview));
	}
}
