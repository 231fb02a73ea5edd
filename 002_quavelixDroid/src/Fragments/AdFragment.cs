/*
 * Shows one ad in full: it loads the ad through a GetAdIndexQuery keyed by AdId, then fills in the
 * title, price, chat status, gallery, store block, up to three other store ads, a property list
 * and the contact buttons. The ad id and title come in through the constructor and outlive
 * recreation through the saved-state bundle, which OnCreate reads back into both the fields and
 * the query. The inflated root view is cached, so loading and event wiring happen only on the
 * first OnViewCreated. Loading resumes with ConfigureAwait(false), so view changes go through
 * RunOnUi. The options menu adds sharing and a saved toggle whose icon follows IsAdSaved.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Runtime;
using AndroidX.Core.View;
using AndroidX.RecyclerView.Widget;
using Square.Picasso;
using Android.OS;
using Android.Widget;
using Android.Views;
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Droid.Helpers;
using AndroidApp = Android.App;
using AndroidX.Fragment.App;

using Java.Lang;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.DrawerLayout.Widget;
using Droid.Helper;
using quavelix.Data.Commands;
using quavelix.Data.SharedModels;
using quavelix.Droid.Components;
using quavelix.Droid.Extensions;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace quavelix.Droid.Fragments
{
    /// <summary>
    /// Relies on the activity returned by GetMain for the drawer, toolbar title, progress indicator
    /// and all navigation to other screens.
    /// </summary>
    public class AdFragment : BaseFragment
    {
        /// <summary>
        /// Needed by the Android binding layer to wrap an existing Java-side instance; it sets no
        /// ad fields, so AdId stays at its default until OnCreate restores it from a bundle.
        /// </summary>
        public AdFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Used when the platform recreates the fragment; AdId and AdTitle then come only from the
        /// saved-state bundle read in OnCreate.
        /// </summary>
        public AdFragment()
        {
        }

        /// <summary>
        /// The normal entry point: the query's AdId must match the field before BindAdView executes
        /// it, so both are set here.
        /// </summary>
        public AdFragment(long adId, string title)
        {
            AdId = adId;
            AdTitle = title;
            AdIndex.AdId = adId;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Set before the base call so the fragment takes part in the options menu and
            // OnCreateOptionsMenu runs.
            HasOptionsMenu = true;

            base.OnCreate(savedInstanceState);
            // A null bundle means a fresh start, and the constructor values stay; otherwise the
            // saved values replace them, so a recreated fragment loads the same ad.
            if (savedInstanceState != null)
            {
                AdId = savedInstanceState.GetLong("adId");
                AdTitle = savedInstanceState.GetString("title");
            }
            // Repeated here because the parameterless constructor never sets the query's AdId, and
            // after recreation the bundle is the only source.
            AdIndex.AdId = AdId;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // These keys must match the ones read in OnCreate.
            outState.PutLong("adId", AdId);
            outState.PutString("title", AdTitle);

            base.OnSaveInstanceState(outState);
        }

        public override void OnResume()
        {
            base.OnResume();
            var main = this.GetMain();
            // Locks the navigation drawer closed while the ad is on screen; OnPause unlocks it, so
            // the two calls must stay paired.
            main?.DrawerLayout.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed, main.DrawerLayout.FindViewById(Resource.Id.RootView_FlDrawerMenu));
            // Shows the passed-in title at once, falling back to the ads-list title when none was
            // given; BindAdView overwrites it with the loaded title.
            this.GetMain().SetToolbarTitle(AdTitle ?? Strings.Fragment_AdsList_Title);
        }

        public override void OnPause()
        {
            base.OnPause();
            var main = this.GetMain();
            // Undoes the lock from OnResume, so the drawer works again on other screens.
            main?.DrawerLayout.SetDrawerLockMode(DrawerLayout.LockModeUnlocked, main.DrawerLayout.FindViewById(Resource.Id.RootView_FlDrawerMenu));
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The root view is inflated once and returned again on later calls, for example when
            // the fragment comes back from the back stack; the lazy view properties below keep
            // pointing at its children.
            if (_rootView == null)
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                _rootView = inflater.Inflate(Resource.Layout.fragment_ad, container, false);

                // Marks that the freshly inflated view still needs data and handlers;
                // OnViewCreated clears the flag after its single load.
                _isFirstLoading = true;
            }

            return _rootView;
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Only the first pass after inflation loads the ad and attaches click handlers; the
            // reused view keeps them, so running this again would attach every handler twice.
            if (_isFirstLoading)
            {
                _isFirstLoading = false;
                BindView();
                // Runs the load as a background task through TaskExt.RunSafe, so OnViewCreated
                // returns without waiting for the network.
                TaskExt.RunSafe(BindAdView);
            }
            else
            {
                // The kept view gets back the properties adapter that OnDestroyView detached.
                PropertiesRecyclerView.SetAdapter(_propAdapter);
            }
        }

        private void BindView()
        {
            // Created empty here so that the count check at the end of BindAdView works even when
            // the ad has no store and nothing fills it.
            _AdListViewAdapter = new AdDetailsStoreAdsListViewAdapter(Activity);
            // Resets the shared gallery position to the first image; the PageSelected handler in
            // BindAdView keeps it up to date afterwards.
            GalleryActivity.CurrentItem = 0;
          
        }

        /// <summary>
        /// Executes the ad query, checks the result step by step, then builds the whole screen in
        /// one RunOnUi block and finally records the visit.
        /// </summary>
        private async Task BindAdView()
        {
            // Validation errors are handed to ProceedValidations with this fragment; a failed
            // result stops here without a toast.
            var result = await AdIndex.Execute(error => { error.ProceedValidations(this); }).ConfigureAwait(false);
            if (!result.Success) return;
            _ad = result.Data;
            // The fragment may have been detached or its activity closed while the query ran; then
            // nothing is drawn.
            if (Activity == null || Activity.IsFinishing)
                return;

            if (_ad == null)
            {
                Activity.ShowToast(Strings.Error_Unknown);
                return;
            }

            // A server-side error code is shown next to the generic message, as in "<unknown
            // error> 42".
            if (_ad.ErrorCode.HasValue)
            {
                Activity.ShowToast(Strings.Error_Unknown + " " + _ad.ErrorCode.Value);
                return;
            }
            if (_ad.Ad == null)
            {
                Activity.ShowToast(Strings.Error_Unknown);
                return;
            }

            // Stored before the UI block so the toolbar and a later saved-state bundle carry the
            // loaded title.
            AdTitle = _ad.Ad.Title;
            this.RunOnUi(() =>
              {
                  // Attaches the ad id to crash reports so a crash on this screen can be traced to
                  // the ad.
                  Crashlytics.Crashlytics.SetLong(nameof(AdId), AdId);
                  this.GetMain().SetToolbarTitle(AdTitle ?? Strings.Fragment_AdsList_Title);
                  // The status row needs both the online flag and a status text; if either is
                  // missing, both status layouts keep their layout-defined visibility.
                  var hasChatStatus = _ad.Ad.IsChatOnline &&
                                      _ad.Ad.ChatStatus != null;
                  if (hasChatStatus)
                  {
                      OnlineLayout.Visibility = ViewStates.Visible;
                      TxtStatus.Text = _ad.Ad.ChatStatus;
                      // Only the exact class "online" picks the online icon; any other value,
                      // including null, shows the away icon.
                      var chatImageId = _ad.Ad.ChatStatusClass == "online"
                          ? Resource.Drawable.ChatUserStatusOnline
                          : Resource.Drawable.ChatUserStatusAway;
                      ChatImage.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, chatImageId, null));


                      OnlineLayout2.Visibility = ViewStates.Visible;
                      TxtStatus2.Text = _ad.Ad.ChatStatus;
                      ChatImage2.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, chatImageId, null));
                      // Only the first status layout is switched to right-to-left; the second
                      // keeps its own direction.
                      OnlineLayout.LayoutDirection = LayoutDirection.Rtl;
                  }
                  TxtTitle.Text = _ad.Ad.Title;
                  TxtAdvertisementBy.Text =
                      string.Format(Strings.View_AdDetail_Advertisement_By, _ad.Ad.TypeString);
                  TxtAdvertiserName.Text = _ad.Ad.AdvertiserName;
                  // Both parts of the discount display start hidden, so only the not-rent,
                  // lower-price case below shows them.
                  TxtPriceOld.Visibility = ViewStates.Gone;
                  TxtPriceNew.Visibility = ViewStates.Gone;
                  // When the ad has no price, TxtPrice keeps whatever the layout gives it.
                  if (_ad.Ad.HasPrice)
                  {
                      if (_ad.Ad.IsRent)
                      {  // price frequency
                          // For example a display price "500" with frequency "month" gives "500 /
                          // month".
                          TxtPrice.Text = _ad.Ad.AdDisplayPrice + " / " + _ad.Ad.PriceFrequency;
                      }
                      else
                      {
                          TxtPrice.Text = _ad.Ad.AdDisplayPrice;
                          if (_ad.Ad.PriceIsLower)
                          {
                              // A reduced price replaces the single price text with a pair: the
                              // new price and the original price struck through.
                              TxtPrice.Visibility = ViewStates.Gone;
                              TxtPriceOld.Visibility = ViewStates.Visible;
                              TxtPriceNew.Visibility = ViewStates.Visible;

                              TxtPriceNew.Text = _ad.Ad.AdDisplayPrice;
                              // ORs the strike-through flag into the existing paint flags so the
                              // other flags on the text view are kept.
                              TxtPriceOld.PaintFlags |= PaintFlags.StrikeThruText;
                              TxtPriceOld.Text = _ad.Ad.AdDisplayOriginalPrice;
                          }
                      }
                  }

                  TxtDescription.Text = _ad.Ad.Description;

                  // With no images the pager and its indicator table are removed from the layout
                  // entirely.
                  if (!_ad.Ad.HasAnyImage)
                  {
                      Gallery.Visibility = ViewStates.Gone;
                      GalleryIndicatorTable.Visibility = ViewStates.Gone;
                  }
                  else
                  {
                      // GalleryTableRow is passed along with the activity, and tapping an image is
                      // enabled through GalleryOnClick.
                      _imageAdapter = new ImagesPagerAdapter(Activity, GalleryTableRow)
                      {
                          GalleryOnClick = true,
                          ScaleTypeVal = ImageView.ScaleType.CenterCrop
                      };
                      _imageAdapter.SetImages(_ad.Ad.Images);
                      Gallery.Adapter = _imageAdapter;

                      // Each page change is written to GalleryActivity.CurrentItem and passed on
                      // to the adapter's OnItemSelected.
                      Gallery.PageSelected += (sender, args) =>
                      {
                          GalleryActivity.CurrentItem = args.Position;
                          _imageAdapter.OnItemSelected(args.Position);
                      };
                  }

                  // The store block, the tappable advertiser name and the list of other store ads
                  // appear only for ads that belong to a store.
                  if (_ad.Store != null)
                  {
                      // Opens the store's detail screen keyed by the store login and adds it to
                      // the back stack.
                      TxtAdvertiserName.Click += (sender, args) =>
                          this.GetMain().LoadMainFragment(new StoreDetailFragment(_ad.Store.Login, _ad.Ad.AdvertiserName), false, addtoStack: true);

                      companyInfo.Visibility = ViewStates.Visible;
                      TxtCompanyDescription.Text = _ad.Store.Slogan;
                      if (_ad.Store.Logo != null)
                      {
                          // Asks for a 200 by 100 logo URL; Picasso then resizes to the same size.
                          var logoUrl = new GetImageUrlQuery(_ad.Store.Logo)
                          {
                              Width = 200,
                              Height = 100
                          }.Execute();
                          try
                          {
                              // Any earlier pending Picasso load into this image view is cancelled
                              // before the new one starts.
                              Picasso3Http.With(Activity).CancelRequest(imgCompanyLogo);
                              Picasso3Http.With(Activity).Load(logoUrl).Error(Resource.Drawable.Button_Next).Resize(200, 100).Into(imgCompanyLogo);
                          }
                          catch (Exception)
                          {
                              // If Picasso throws while the request is set up, the logo space is
                              // hidden but still reserved.
                              imgCompanyLogo.Visibility = ViewStates.Invisible;
                          }

                          // The logo opens the same store screen as the advertiser name.
                          imgCompanyLogo.Click += (sender, args) =>
                              this.GetMain()
                                  .LoadMainFragment(new StoreDetailFragment(_ad.Store.Login, _ad.Ad.AdvertiserName), false, addtoStack: true);
                      }
                      else
                      {
                          imgCompanyLogo.Visibility = ViewStates.Gone;
                      }

                      // Shows up to three other ads of the same store in random order: the current
                      // ad is filtered out, a fresh Guid per item shuffles them, and Take keeps
                      // the first three. A store with five ads including this one leaves four, of
                      // which three are picked.
                      if (_ad.Store.Ads != null && _ad.Store.Ads.Count > 0 )
                      {
                          _AdListViewAdapter
                              .SetItems(_ad.Store.Ads.Where(r => r.IdValue != AdId)
                                  .OrderBy(r => Guid.NewGuid())
                                  .Take(3).ToList(), true);
                      }

                      // The rows go into a plain LinearLayout, built by calling the adapter's
                      // GetView for each position.
                      for (var i = 0; i < _AdListViewAdapter.Count; i++)
                      {
                          // Copies the loop counter because a for loop's variable is shared by all
                          // iterations; capturing i directly would make every click see its final
                          // value, which is Count.
                          var index = i;
                          var view = _AdListViewAdapter.GetView(i, null, null);
                          view.Click += (sender, args) =>
                          {
                              var vm = _AdListViewAdapter[index];
                              this.GetMain().GoToAdDetails(vm.IdValue, vm.Title);
                          };
                          AdsListViewItems.AddView(view, new LinearLayout.LayoutParams(
                                     global::Android.Views.ViewGroup.LayoutParams.MatchParent,
                                     global::Android.Views.ViewGroup.LayoutParams.WrapContent));
                          // Dividers of height 1 go only between rows: three ads produce two
                          // dividers.
                          if (i != _AdListViewAdapter.Count - 1)
                              AdsListViewItems.AddView(Activity.LayoutInflater.Inflate(Resource.Layout.SimpleDividerItem, null), new LinearLayout.LayoutParams(
                                      global::Android.Views.ViewGroup.LayoutParams.MatchParent,
                                      1));
                      }
                  } // _ad.Store



                  // Without a store the adapter stays empty from BindView, so the list is hidden.
                  AdsListViewItems.Visibility = _AdListViewAdapter.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
                  // The posted date is put first and any vehicle fields are added at the end, each
                  // only when it has a value; an ad with make and color but no model or body gains
                  // two rows after its own properties.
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
                  if (_ad.Ad.CarBody != null)
                  {
                      adProps.Add(new GetAdIndexQuery.AdDetailContainer.AdDetailModel.AdPropertyVm
                      {
                          Value = _ad.Ad.CarBodyString,
                          PropertyName = Strings.Fragment_AdDetail_Label_VehicleBody
                      });
                  }
                  if (_ad.Ad.CarColor != null)
                  {
                      adProps.Add(new GetAdIndexQuery.AdDetailContainer.AdDetailModel.AdPropertyVm
                      {
                          Value = _ad.Ad.CarColorString,
                          PropertyName = Strings.Fragment_AdDetail_Label_VehicleColor
                      });
                  }
                  // A new adapter is stored in _propAdapter so that OnViewCreated can attach the
                  // same one again after OnDestroyView removed it.
                  _propAdapter = new AdDetailsPropertiesAdapter(Activity);
                  _propAdapter.SetProps(adProps);
                  PropertiesRecyclerView.SetAdapter(_propAdapter);
                  PropertiesRecyclerView.CallNestedScrollingEnabled(false);
                  var wrapLayoutManager = new WrapLayoutManager(Activity);
                  // The layout manager is given a child size of 50 before it is attached to the
                  // list.
                  wrapLayoutManager.SetChildSize(50);

                  PropertiesRecyclerView.SetLayoutManager(wrapLayoutManager);

                  // phone


                  var phones = (_ad.Ad.Phone ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r =>
                      {
                          // Each comma-separated entry is trimmed and formatted; "a, b," splits
                          // into "a" and " b" because empty entries are dropped, giving two
                          // numbers.
                          return new FormatFullPhoneNumberCommand()
                          {
                              Phone = r.Trim()
                          }.Execute();
                      }
                  ).ToList();


                  // The call button follows the phone count: none hides it but keeps its space,
                  // one calls that number on click, and more open a picker dialog.
                  BtnCall.Visibility = ViewStates.Visible;
                  if (phones.Count == 0)
                  {
                      BtnCall.Visibility = ViewStates.Invisible;
                  }else if (phones.Count == 1)
                  {
                      BtnCall.Click += (sender, args) =>
                      {
                          // CallPhone awaits a permission check, so it runs as a background task.
                          TaskExt.RunSafe(() => CallPhone(phones[0]));
                      };
                  }
                  else
                  {
                      // Each number serves as id, value and display name of its picker item.
                      var all = phones.Select(r => new DropDownExSelectListItem()
                      {
                          Id = r,
                          Value = r,
                          Name = r
                      }).ToList();
                      var adapter = new ArrayAdapter<string>(Context, Resource.Layout.SimpleSpinnerItem);
                      // With several numbers the plain click is turned off and the touch listener
                      // opens the dialog instead.
                      BtnCall.Clickable = false;
                      BtnCall.SetOnTouchListener(new SimpleTouchAdapter<DropDownExSelectListItem, string>(Activity, adapter, all,
                          settings =>
                          {
                              settings.DialogTitle = Strings.Fragment_AdDetail_Button_Call;
                              settings.IsSelectedNull = true;
                              settings.OnSelect = selected =>
                              {
                                  // The selected item's Value is the formatted number itself.
                                  TaskExt.RunSafe(() => CallPhone(selected.Value));
                              };
                          }));
                  }

                  // SMS
                  BtnSMS.Visibility = ViewStates.Visible;
                  if (phones.Count == 0)
                  {
                      // The SMS button follows the same three cases as the call button, with the
                      // same phone list.
                      BtnSMS.Visibility = ViewStates.Invisible;
                  } else if (phones.Count == 1)
                  {
                      BtnSMS.Click += (sender, args) =>
                      {
                          // SendSms is synchronous and runs on the click thread, so it needs no
                          // RunSafe.
                          SendSms(phones[0]);
                      };
                  }
                  else
                  {
                      var all = phones.Select(r => new DropDownExSelectListItem()
                      {
                          Id = r,
                          Value = r,
                          Name = r
                      }).ToList();
                      var adapter = new ArrayAdapter<string>(Context, Resource.Layout.SimpleSpinnerItem);
                      BtnSMS.Clickable = false;
                      BtnSMS.SetOnTouchListener(new SimpleTouchAdapter<DropDownExSelectListItem, string>(Activity, adapter, all,
                          settings =>
                          {
                              settings.DialogTitle = Strings.Fragment_AdDetail_Button_Sms;
                              settings.IsSelectedNull = true;
                              settings.OnSelect = selected =>
                              {
                                  SendSms(selected.Value);
                              };
                          }));
                  }



                  // The edit and report buttons are wired for every ad; the report screen also
                  // receives the title and the ad's Url.
                  BtnEdit.Click += (sender, args) => this.GetMain().GotoEditAd(AdId);
                  BtnSecurityNotes.Click += (sender, args) => this.GetMain().LoadMainFragment(new ReportAdFragment(AdId, _ad.Ad.Title, _ad.Url), false, addtoStack: true);
                  // Email is offered only when the ad has a non-blank address; otherwise the
                  // button is hidden but keeps its space.
                  BtnEmail.Visibility = !string.IsNullOrWhiteSpace(_ad.Ad.Email) ? ViewStates.Visible : ViewStates.Invisible;
                  BtnEmail.Click += (sender, args) => TaskExt.RunSafe(GoToMessage);
                  // The menu built before the ad loaded shares nothing; it is built again now.
                  Activity.InvalidateOptionsMenu();
              }
            );


            // Called after the UI block is posted, whether or not it has run yet.
            this.GetMain().HideProgress();

            // Records the view of this ad through the same command the save menu uses, here with
            // IsVisited set to true.
            await new AppSaveOrVisitAdCommand()
            {
                AdId = AdId,
                IsVisited = true
            }.Execute().ConfigureAwait(false);
          
        }

          

        /// <summary>
        /// Opens the chat for this ad when the signed-in user already has a conversation about it;
        /// in every other case, including a failed lookup, it opens the mail form instead.
        /// </summary>
        private async Task GoToMessage()
        {
            // Both a login and a positive advertiser id are required before a conversation is
            // looked up; the advertiser id is passed as the sender.
            if (PazarSettings.IsLoggedIn &&
                PazarSettings.AdvertiserId > 0)
            {
                var conversationId =
                    await new FindConversationIdQuery
                        {
                            AdId = AdId,
                            WhoSendId = PazarSettings.AdvertiserId
                        }
                        .Execute(error => { error.ProceedValidations(this); }).ConfigureAwait(false);
                if (conversationId.Success && conversationId.Data.HasValue)
                {
                    this.GetMain()
                        .GotoChatMessageWithBack(conversationId.Data.Value, _ad.Ad.AdvertiserName, _ad.Ad.Title);
                    return;
                }

            }

            // Reads _ad, so it relies on BindAdView having loaded the ad before the email button
            // can be tapped.
            this.GetMain().GotoAdSendMail(AdId, _ad.Ad.AdvertiserName, _ad.Ad.Title);
        }

        /// <summary>
        /// Opens the default messaging app with an "sms" URI built from the number, so the user
        /// still has to send the message.
        /// </summary>
        private void SendSms(string phone)
        {
            Android.Net.Uri uri = Android.Net.Uri.FromParts("sms", phone, null);
            Intent intent = new Intent(Intent.ActionView);
            intent.SetData(uri);
            // ResolveActivity returns null when no installed app handles the intent; a toast with
            // the number is shown then instead of starting anything.
            var componentName = intent.ResolveActivity(Activity.PackageManager);
            if (componentName != null)
            {
                try
                {
                    // StartActivityForResult can still throw if the resolved activity is gone by
                    // the time it is started, so that case gets its own toast with the exception
                    // text.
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
        /// Makes sure the phone permission is granted, asking once if needed, then starts a direct
        /// call intent for the number on the UI thread.
        /// </summary>
        private async Task CallPhone(string phone)
        {
            var permissionStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Phone).ConfigureAwait(false);
            if (permissionStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                // Asks the user and reads the outcome for the phone permission from the returned
                // dictionary.
                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Phone).ConfigureAwait(false);
                permissionStatus = results[Plugin.Permissions.Abstractions.Permission.Phone];
                if (permissionStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // If the activity closes while the permission prompt is open, nothing is
                    // shown.
                    if (Activity.IsFinishing)
                    {
                        return;
                    }
                    Activity.ShowToast(Strings.Error_Call);
                    // After a refusal the user is sent to the app's settings page, where the
                    // permission can be turned on by hand.
                    Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                    return;
                }
            }

            // ActionCall dials straight away without a dialer step, which is why the phone
            // permission is checked first.
            Android.Content.Intent callIntent = new Android.Content.Intent(Android.Content.Intent.ActionCall);

            Android.Net.Uri uri = Android.Net.Uri.Parse("tel:" + phone);
            callIntent.SetData(uri);
            var componentName = callIntent.ResolveActivity(Activity.PackageManager);
            if (componentName != null)
            {
                // The awaits above resume with ConfigureAwait(false), so starting the activity is
                // sent back to the UI thread.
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


        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Without an inflater nothing is built, and the saved item and the share provider stay
            // unset.
            if (inflater == null)
                return;
            inflater.Inflate(Resource.Menu.menu_main, menu);
            _addToFavoritesMenuItem = menu.FindItem(Resource.Id.menu_save);
            var shareItem = menu.FindItem(Resource.Id.menu_share);
            // The share action provider comes from the menu_share item; it may be null, which the
            // SetShareIntent call below allows for.
            _shareActionProvider = (AndroidX.AppCompat.Widget.ShareActionProvider)MenuItemCompat.GetActionProvider(shareItem);

            // The menu may be built before the ad has loaded; then the title and URL are null and
            // the share intent carries no text until BindAdView has the menu built again.
            var adTitle = AdIndex.Result?.Ad?.Title;
            var adUrl = AdIndex.Result?.Url;
            var shareIntent = ShareCompat.IntentBuilder.From(Activity)
                .SetType("text/plain")
                .SetSubject(adTitle)
                .SetText(adUrl)
                .Intent;
            // Subject and text are set both through the builder and again as extras on the intent,
            // with the same values.
            shareIntent.PutExtra(Intent.ExtraSubject, adTitle);
            shareIntent.PutExtra(Intent.ExtraText, adUrl);

            _shareActionProvider?.SetShareIntent(shareIntent);

            // Each time the menu is built, the saved state is read again so that the new menu item
            // gets the right icon.
            TaskExt.RunSafe(GetSaveAdState);
            base.OnCreateOptionsMenu(menu, inflater);
        }



        /// <summary>
        /// Asks whether this ad is stored as saved and switches the icon on only for a successful
        /// true result; false or a failure leaves IsAdSaved as it is.
        /// </summary>
        private async Task GetSaveAdState()
        {
            var visitedSaved = await new AppIsSavedVisitedAdQuery()
            {
                AdId = AdIndex.AdId,
                IsSaved = true
            }.Execute(error => { error.ProceedValidations(this); }).ConfigureAwait(false);
            if (visitedSaved.Success)
            {
                if (visitedSaved.Data)
                {
                    IsAdSaved = true;
                    UpdateSavedIcon();
                }
            }
        }

        /// <summary>
        /// _addToFavoritesMenuItem comes from OnCreateOptionsMenu, so this is called only from
        /// paths that run after the menu exists.
        /// </summary>
        private void UpdateSavedIcon()
        {
            this.RunOnUi(() =>
            {
                _addToFavoritesMenuItem.SetIcon(IsAdSaved ? Resource.Drawable.ic_login_remember_checked : Resource.Drawable.ic_login_remember_normal);
            });
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_save:
                    // Saving needs a signed-in user; otherwise a notice is shown and the tap is
                    // still reported as handled.
                    if (!PazarSettings.IsLoggedIn)
                    {
                        Activity.ShowToast(Strings.Menu_AdDetails_SaveWatch_NotRegistered);
                        return true;
                    }

                    // Returning true marks the item as handled, so the base class does not process
                    // it again.
                    TaskExt.RunSafe(_AddToFavorites);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The icon changes first, and then the old state decides which command to send: an ad that
        /// was saved is cleared, and an unsaved one is saved. Two quick taps send save then clear.
        /// </summary>
        private async Task _AddToFavorites()
        {
            // Keeps the state from before the toggle, because the command must match the old
            // state, not the new one.
            var isSaved = IsAdSaved;
            IsAdSaved = !IsAdSaved;
            UpdateSavedIcon();

            if (isSaved)
            {
                await new AppClearVisitedSavedCommand()
                {
                    AdId = AdId,
                    IsVisited = false
                }.Execute(error => { error.ProceedValidations(this); }).ConfigureAwait(false);
            }
            else
            {
                await new AppSaveOrVisitAdCommand()
                {
                    AdId = AdId,
                    IsVisited = false
                }.Execute(error => { error.ProceedValidations(this); }).ConfigureAwait(false);
            }

        }
       
        /// <summary>
        /// Runs when the view is torn down while _rootView stays cached for the next OnCreateView.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Detaching the adapter lets the RecyclerView drop its rows while the root view itself
            // is kept for reuse; OnViewCreated attaches it again.
            PropertiesRecyclerView.SetAdapter(null);
        }

        #region AndroidXmlDesignerControls
        /// <summary>
        /// Each control is found once in the root view and then cached in its backing field; this
        /// works because the cached root view keeps the same children for the fragment's whole
        /// life.
        /// </summary>
        public ScrollView rootAdView => _rootAdView ?? (_rootAdView = this.FindViewById<ScrollView>(Resource.Id.rootAdView));
        /// <summary>
        /// The gallery and indicator ids come from GalleryActivity, not from Resource.Id.
        /// </summary>
        public PazarViewPager Gallery => _gallery ?? (_gallery = this.FindViewById<PazarViewPager>(GalleryActivity.GalleryViewPagerId));
        public TableLayout GalleryIndicatorTable => _galleryIndicatorTable ?? (_galleryIndicatorTable = this.FindViewById<TableLayout>(GalleryActivity.GalleryIndicatorTableId));
        public TableRow GalleryTableRow => _galleryTableRow ?? (_galleryTableRow = this.FindViewById<TableRow>(Resource.Id.GalleryTableRow));
        public TextView TxtTitle => _txtTitle ?? (_txtTitle = this.FindViewById<TextView>(Resource.Id.TxtTitle));
        public TextView TxtPriceNew => _txtPriceNew ?? (_txtPriceNew = this.FindViewById<TextView>(Resource.Id.TxtPriceNew));
        public TextView TxtPriceOld => _txtPriceOld ?? (_txtPriceOld = this.FindViewById<TextView>(Resource.Id.TxtPriceOld));
        public TextView TxtPrice => _txtPrice ?? (_txtPrice = this.FindViewById<TextView>(Resource.Id.TxtPrice));
        public RelativeLayout OnlineLayout => _onlineLayout ?? (_onlineLayout = this.FindViewById<RelativeLayout>(Resource.Id.OnlineLayout));
        public ImageView ChatImage => _chatImage ?? (_chatImage = this.FindViewById<ImageView>(Resource.Id.ChatImage));
        public TextView TxtStatus => _txtStatus ?? (_txtStatus = this.FindViewById<TextView>(Resource.Id.TxtStatus));
        public RecyclerView PropertiesRecyclerView => _propertiesRecyclerView ?? (_propertiesRecyclerView = this.FindViewById<RecyclerView>(Resource.Id.PropertiesRecyclerView));
        public TextView TxtDescription => _txtDescription ?? (_txtDescription = this.FindViewById<TextView>(Resource.Id.TxtDescription));
        public LinearLayout companyInfo => _companyInfo ?? (_companyInfo = this.FindViewById<LinearLayout>(Resource.Id.companyInfo));
        public TextView TxtCompanyDescription => _txtCompanyDescription ?? (_txtCompanyDescription = this.FindViewById<TextView>(Resource.Id.TxtCompanyDescription));
        public ImageView imgCompanyLogo => _imgCompanyLogo ?? (_imgCompanyLogo = this.FindViewById<ImageView>(Resource.Id.imgCompanyLogo));
        public View separator => _separator ?? (_separator = this.FindViewById<View>(Resource.Id.separator));
        public TextView TxtAdvertisementBy => _txtAdvertisementBy ?? (_txtAdvertisementBy = this.FindViewById<TextView>(Resource.Id.TxtAdvertisementBy));
        public TextView TxtAdvertiserName => _txtAdvertiserName ?? (_txtAdvertiserName = this.FindViewById<TextView>(Resource.Id.TxtAdvertiserName));
        public RelativeLayout OnlineLayout2 => _onlineLayout2 ?? (_onlineLayout2 = this.FindViewById<RelativeLayout>(Resource.Id.OnlineLayout2));
        public ImageView ChatImage2 => _chatImage2 ?? (_chatImage2 = this.FindViewById<ImageView>(Resource.Id.ChatImage2));
        public TextView TxtStatus2 => _txtStatus2 ?? (_txtStatus2 = this.FindViewById<TextView>(Resource.Id.TxtStatus2));
        public LinearLayout AdsListViewItems => _adsListViewItems ?? (_adsListViewItems = this.FindViewById<LinearLayout>(Resource.Id.AdsListViewItems));
        public TableLayout tableLayout2 => _tableLayout2 ?? (_tableLayout2 = this.FindViewById<TableLayout>(Resource.Id.tableLayout2));
        public TableRow tableRow2 => _tableRow2 ?? (_tableRow2 = this.FindViewById<TableRow>(Resource.Id.tableRow2));
        public LinearLayout BtnEdit => _btnEdit ?? (_btnEdit = this.FindViewById<LinearLayout>(Resource.Id.BtnEdit));
        public ImageView imageView4 => _imageView4 ?? (_imageView4 = this.FindViewById<ImageView>(Resource.Id.imageView4));
        public TextView textView9 => _textView9 ?? (_textView9 = this.FindViewById<TextView>(Resource.Id.textView9));
        public LinearLayout BtnSecurityNotes => _btnSecurityNotes ?? (_btnSecurityNotes = this.FindViewById<LinearLayout>(Resource.Id.BtnSecurityNotes));
        public ImageView imageView6 => _imageView6 ?? (_imageView6 = this.FindViewById<ImageView>(Resource.Id.imageView6));
        public TextView textView11 => _textView11 ?? (_textView11 = this.FindViewById<TextView>(Resource.Id.textView11));
        public LinearLayout BtnCall => _btnCall ?? (_btnCall = this.FindViewById<LinearLayout>(Resource.Id.BtnCall));
        public LinearLayout BtnSMS => _btnSMS ?? (_btnSMS = this.FindViewById<LinearLayout>(Resource.Id.BtnSMS));
        public LinearLayout BtnEmail => _btnEmail ?? (_btnEmail = this.FindViewById<LinearLayout>(Resource.Id.BtnEmail));

        #endregion

        #region BackingFields
        private ScrollView _rootAdView;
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
        #endregion

        /// <summary>
        /// Holds both the input AdId and, after Execute, the loaded Result that OnCreateOptionsMenu
        /// reads for sharing.
        /// </summary>
        private readonly GetAdIndexQuery AdIndex = new GetAdIndexQuery();
        /// <summary>
        /// Set by the constructor or the saved-state bundle, and used as the key for loading,
        /// saving, editing, reporting and messaging.
        /// </summary>
        public long AdId;
       
        /// <summary>
        /// May be null until the ad loads; readers then fall back to the ads-list title.
        /// </summary>
        public string AdTitle;
        private ImagesPagerAdapter _imageAdapter;
        private AndroidX.AppCompat.Widget.ShareActionProvider _shareActionProvider;
        private IMenuItem _addToFavoritesMenuItem;

        /// <summary>
        /// The cached inflated layout; while it is non-null, OnCreateView returns it instead of
        /// inflating again.
        /// </summary>
        private View _rootView;
        /// <summary>
        /// True only between a fresh inflation and the first OnViewCreated.
        /// </summary>
        private bool _isFirstLoading;
        
        /// <summary>
        /// The last loaded ad, read by the click handlers after BindAdView has filled it.
        /// </summary>
        private GetAdIndexQuery.AdDetailContainer _ad;
        /// <summary>
        /// The state shown by the saved icon, set by GetSaveAdState and flipped by _AddToFavorites.
        /// </summary>
        private bool IsAdSaved;
        private AdDetailsStoreAdsListViewAdapter _AdListViewAdapter;
        /// <summary>
        /// Kept so that the same adapter can be detached in OnDestroyView and attached again in
        /// OnViewCreated.
        /// </summary>
        private AdDetailsPropertiesAdapter _propAdapter;
    }
}
