/*
 * Shows a review screen where the user picks paid extras for an ad and then pays for or publishes
 * it. On first view creation, a query loads the ad's review data into the shared
 * StaticPersistance.Instance.ReviewAd. The result then hides unavailable option checkboxes,
 * pre-checks available ones, and appends a price to each label. When the payment button is tapped,
 * the checkbox states are copied back into that same shared object. The ad is then either
 * completed directly as a free ad, or a PaymentDialog is shown whose completion executes the
 * command and routes by the returned payment type. All payment flows read and write that one
 * shared ReviewAd instance, so it must be loaded before the button is used.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Fragment = AndroidX.Fragment.App.Fragment;
using quavelix.Data;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Services.SaveCardService;
using quavelix.Data.Shared;
using quavelix.Droid.Dialogs;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
    public class ReviewAdFragment : BaseFragment
    {
        /// <summary>
        /// The inflated layout, kept across OnCreateView calls so the same view tree, with its
        /// bound state and handlers, is returned again instead of being re-inflated.
        /// </summary>
        private View _rootView;
        /// <summary>
        /// Set only when the layout is freshly inflated, so data binding and handler wiring in
        /// OnViewCreated run once per inflated view rather than on every view re-creation.
        /// </summary>
        private bool isFirstLoad;

        /// <summary>
        /// Read by BindReviewAd when loading and written into ReviewAd before submitting; it should
        /// be assigned before the view is first created, because later changes do not reload the
        /// review.
        /// </summary>
        public PaymentReason Reason;

        private ScrollView _scrollView;
        private TextView _adOptionGalleryTitle;
        private CheckBox _adOptionGallery;
        private TextView _adOptionHighlightTitle;
        private CheckBox _adOptionHighlight;
        private TextView _adOptionTopPositionTitle;
        private CheckBox _adOptionTopPosition;
        private TextView _adOptionReceiveSmsTitle;
        private CheckBox _adOptionReceiveSms;
        private TextView _adOptionAutoRenewTitle;
        private CheckBox _adOptionAutoRenew;
        private TextView _adOptionLogoTitle;
        private CheckBox _adOptionLogo;
        private TextView _adOptionExclusiveTitle;
        private CheckBox _adOptionExclusive;
        private Spinner _balanceSpinner;
        private Button _btnPaymentSelect;
        
        /// <summary>
        /// Constructor the Xamarin.Android runtime uses when it wraps an existing Java-side
        /// instance of this fragment.
        /// </summary>
        public ReviewAdFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ReviewAdFragment()
        {
            // Keeps the fragment instance across configuration changes, which is what lets the
            // cached _rootView and the first-load flag survive a rotation.
            RetainInstance = true;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Set on every resume, so the title is restored when returning to this fragment from
            // another screen.
            this.GetMain().SetToolbarTitle(Strings.Fragment_InsertAd_Review_Title);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A non-null _rootView means the fragment was already inflated; it is returned as is,
            // keeping checkbox states and the loaded prices.
            if (_rootView == null)
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                // Inflated with a null parent, so the layout is not attached here and the fragment
                // machinery attaches it to the container.
                _rootView = inflater.Inflate(Resource.Layout.Fragment_ReviewAd, null);
                isFirstLoad = true;
            }

            return _rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // After the flag is cleared, later OnViewCreated calls on the reused view do nothing,
            // so a second query and duplicate event handlers are avoided.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                // The review load starts without being awaited, and BindView wires handlers right
                // away; the options become visible only once BindReviewAd finishes on the UI
                // thread.
                TaskExt.RunSafe(BindReviewAd);
                BindView();
            }
        }

        private void BindView()
        {
            // The exclusive option acts as a master switch: checking it checks every other option
            // that is visible, and unchecking it clears them all. Options hidden as unavailable
            // are always forced to false. For example, with Logo hidden, checking Exclusive sets
            // Logo.Checked to false and Gallery.Checked to true if Gallery is shown.
            this.AdOptionExclusive.CheckedChange += (sender, args) =>
            {
                this.AdOptionAutoRenew.Checked = this.AdOptionAutoRenew.Visibility == ViewStates.Visible && args.IsChecked;
                this.AdOptionHighlight.Checked = this.AdOptionHighlight.Visibility == ViewStates.Visible && args.IsChecked;
                this.AdOptionLogo.Checked = this.AdOptionLogo.Visibility == ViewStates.Visible && args.IsChecked;
                this.AdOptionReceiveSms.Checked = this.AdOptionReceiveSms.Visibility == ViewStates.Visible && args.IsChecked;
                this.AdOptionTopPosition.Checked = this.AdOptionTopPosition.Visibility == ViewStates.Visible && args.IsChecked;
                this.AdOptionGallery.Checked = this.AdOptionGallery.Visibility == ViewStates.Visible && args.IsChecked;
            };

            // The actual payment logic lives in _SelectPayment, which depends on ReviewAd already
            // being loaded by BindReviewAd.
            this.BtnPaymentSelect.Click += (o, args) => this._SelectPayment();                        
        }

        /// <summary>
        /// Id of the ad under review; used by the review query, the confirm query, the saved-card
        /// payment and the navigation calls that follow payment.
        /// </summary>
        public long AdId { get; set; }
        
        /// <summary>
        /// Fetches the ad's review data, stores it as the shared ReviewAd, then on the UI thread
        /// shows the screen and sets each option row's visibility, checked state and priced label.
        /// </summary>
        private async Task BindReviewAd()
        {
            var result = await new GetAdForReviewQuery
                {
                    AdId = AdId,
                    Reason = Reason
                }.Execute(error =>
                {
                    // On a query error, validation messages are shown and the app navigates home,
                    // so the screen never shows without data.
                    this.ProceedValidations(error);
                    this.GetMain().GotoHome();
                })
                .ConfigureAwait(false);

            // On failure the scroll view stays hidden and ReviewAd keeps whatever value it had
            // before.
            if (!result.Success)
                return;
            
            // Stored globally because _SelectPayment, PayBySavedCard and CompleteFreeRegistration
            // all read and modify this same instance later.
            StaticPersistance.Instance.ReviewAd = result.Data;
            var reviewCommand = StaticPersistance.Instance.ReviewAd;

            // ConfigureAwait(false) above may leave execution off the UI thread, so all view
            // updates are marshalled back with RunOnUi.
            this.RunOnUi(() =>
            {
                // The content stays invisible until data arrives, so the user cannot tap the
                // payment button while ReviewAd is still unset.
                ScrollView.Visibility = ViewStates.Visible;

                // Each option follows the same pattern: if it is unavailable, both the checkbox
                // and its title are hidden; otherwise the checkbox starts from the saved
                // selection. The price is appended to the label either way.
                if (!reviewCommand.ExtGalleryAvailable)
                {
                    this.AdOptionGallery.Visibility = ViewStates.Gone;
                    this.AdOptionGalleryTitle.Visibility = ViewStates.Gone;
                }
                else
                {
                    this.AdOptionGallery.Checked = reviewCommand.IsGallery;
                }
                // The label is built from the checkbox's current text plus the price and rendered
                // as HTML; since it reads its own text, running this again would append a second
                // price, and the first-load guard prevents that.
                AdOptionGallery.TextFormatted = GetMessageText(AdOptionGallery.Text + " " + Strings.Price + " " + reviewCommand.ExtPriceGallery);
                
                if (!reviewCommand.ExtAutoUpdateAvailable)
                {
                    this.AdOptionAutoRenew.Visibility = ViewStates.Gone;
                    this.AdOptionAutoRenewTitle.Visibility = ViewStates.Gone;
                }
                else
                {
                    this.AdOptionAutoRenew.Checked = reviewCommand.IsExtAutoUpdate;
                }
                AdOptionAutoRenew.TextFormatted = GetMessageText(AdOptionAutoRenew.Text + " " + Strings.Price + " " + reviewCommand.ExtPriceAutoUpdate);
                
                // The logo option is the only one shown under two conditions: the ad must be a
                // store ad and the logo extra must be available; if either is missing, it is
                // hidden.
                if (reviewCommand.IsStore && reviewCommand.ExtLogoAvailable)
                {
                    this.AdOptionLogo.Checked = reviewCommand.IsExtLogoAppereal;
                }
                else
                {
                    this.AdOptionLogo.Visibility = ViewStates.Gone;
                    this.AdOptionLogoTitle.Visibility = ViewStates.Gone;
                }
                AdOptionLogo.TextFormatted = GetMessageText(AdOptionLogo.Text + " " + Strings.Price + " " + reviewCommand.ExtPriceLogoAppereal);
                
                if (!reviewCommand.ExtSpecialMarkingAvailable)
                {
                    this.AdOptionHighlight.Visibility = ViewStates.Gone;
                    this.AdOptionHighlightTitle.Visibility = ViewStates.Gone;
                }
                else
                {
                    this.AdOptionHighlight.Checked = reviewCommand.IsExtSpecialMarking;
                }
                AdOptionHighlight.TextFormatted = GetMessageText(AdOptionHighlight.Text + " " + Strings.Price + " " + reviewCommand.ExtPriceSpecialMarking);
                
                if (!reviewCommand.ExtSmsReceivingAvailable)
                {
                    this.AdOptionReceiveSms.Visibility = ViewStates.Gone;
                    this.AdOptionReceiveSmsTitle.Visibility = ViewStates.Gone;
                }
                else
                {
                    this.AdOptionReceiveSms.Checked = reviewCommand.IsExtSmsReceiving;
                }
                AdOptionReceiveSms.TextFormatted = GetMessageText(AdOptionReceiveSms.Text + " " + Strings.Price + " " + reviewCommand.ExtPriceSmsReceiving);
                
                if (!reviewCommand.ExtFirstPositioningAvailable)
                {
                    this.AdOptionTopPosition.Visibility = ViewStates.Gone;
                    this.AdOptionTopPositionTitle.Visibility = ViewStates.Gone;
                }
                else
                {
                    this.AdOptionTopPosition.Checked = reviewCommand.IsExtFirstPositioning;
                }
                AdOptionTopPosition.TextFormatted = GetMessageText(AdOptionTopPosition.Text + " " + Strings.Price + " " + reviewCommand.ExtPriceFirstPositioning);
                
                // Exclusive is handled last, so if setting it fires the master-switch handler, the
                // other options' visibility is already final and hidden ones stay unchecked.
                if (!reviewCommand.ExtExclusiveAdvertisementAvailable)
                {
                    this.AdOptionExclusive.Visibility = ViewStates.Gone;
                    this.AdOptionExclusiveTitle.Visibility = ViewStates.Gone;
                }
                else
                {
                    this.AdOptionExclusive.Checked = reviewCommand.IsExtExclusiveAdvertisement;
                }
                AdOptionExclusive.TextFormatted = GetMessageText(AdOptionExclusive.Text + " " + Strings.Price + " " + reviewCommand.ExtPriceExclusiveAdvertisement);
            });
        }

        /// <summary>
        /// Converts the label string into styled text with Html.FromHtml, picking the overload by
        /// the device's API level.
        /// </summary>
        private ISpanned GetMessageText(string text)
        {
            var msg = string.Format(text);

            ISpanned spanned;
            // API 24 added the overload that takes FromHtmlOptions; ModeLegacy keeps the same
            // rendering as the older single-argument overload used below.
            if ((int)Build.VERSION.SdkInt >= 24)
            {
                spanned = Html.FromHtml(msg, FromHtmlOptions.ModeLegacy);
            }
            else
            {
                spanned = Html.FromHtml(msg);
            }

            return spanned;
        }

        /// <summary>
        /// Copies the user's choices into ReviewAd, then either completes a free ad silently or
        /// opens the payment dialog and handles the chosen payment method.
        /// </summary>
        private void _SelectPayment()
        {
            // Hidden options were forced to unchecked by the exclusive handler or never checked,
            // so unavailable extras are sent as false unless their saved value pre-checked them.
            StaticPersistance.Instance.ReviewAd.IsExtAutoUpdate = this.AdOptionAutoRenew.Checked;
            StaticPersistance.Instance.ReviewAd.IsExtFirstPositioning = this.AdOptionTopPosition.Checked;
            StaticPersistance.Instance.ReviewAd.IsExtExclusiveAdvertisement = this.AdOptionExclusive.Checked;
            StaticPersistance.Instance.ReviewAd.IsExtLogoAppereal = this.AdOptionLogo.Checked;
            StaticPersistance.Instance.ReviewAd.IsExtSmsReceiving = this.AdOptionReceiveSms.Checked;
            StaticPersistance.Instance.ReviewAd.IsExtSpecialMarking = this.AdOptionHighlight.Checked;
            StaticPersistance.Instance.ReviewAd.IsGallery = this.AdOptionGallery.Checked;
            StaticPersistance.Instance.ReviewAd.Reason = this.Reason;

            // The free path needs all three: price of zero or less, no extras selected, and a
            // logged-in user. For example, AdPrice 0 with no extras but not logged in still opens
            // the dialog, with ShowPassword true and Payable false.
            if (StaticPersistance.Instance.ReviewAd.AdPrice <= 0 && !StaticPersistance.Instance.ReviewAd.IsAnyExtra() && PazarSettings.IsLoggedIn)
            {
                // Runs on the thread pool so the network call does not block the click handler;
                // CompleteFreeRegistration does its own UI marshalling.
                System.Threading.Tasks.Task.Run(() => CompleteFreeRegistration());
            }
            else
            {
                // The dialog asks for a password only for users who are not logged in. It marks
                // the order payable when there is a price or any extra, and passes the
                // IsNotPhoneExtra result as NotPhone.
                var paymentDialog = new PaymentDialog
                {
                    ShowPassword = !PazarSettings.IsLoggedIn,
                    Balance = StaticPersistance.Instance.ReviewAd.Balance.ToDisplayPrice(),
                    Payable = StaticPersistance.Instance.ReviewAd.AdPrice > 0 || StaticPersistance.Instance.ReviewAd.IsAnyExtra(),
                    NotPhone = StaticPersistance.Instance.ReviewAd.IsNotPhoneExtra()
                };

                paymentDialog.OnError += (sender, error) => this.ProceedValidations(error);
                // Runs when the user confirms in the dialog. It returns false if the review
                // command fails and true otherwise, including when an ApplicationException was
                // caught.
                paymentDialog.OnComplete += async (password, type) =>
                {
                    // The main activity is captured up front so the finally block can hide the
                    // progress indicator with the same reference.
                    var main = this.GetMain();
                    this.RunOnUi(() => { this.GetMain().HideSoftInput(); });

                    this.GetMain().ShowProgressSubmitting();

                    // The same password goes into both fields because the dialog collects it only
                    // once.
                    try
                    {
                        StaticPersistance.Instance.ReviewAd.PaymentType = type;
                        StaticPersistance.Instance.ReviewAd.Password = password;
                        StaticPersistance.Instance.ReviewAd.Repassword = password;

                        // Executing ReviewAd submits the ad with the chosen extras and payment
                        // type; validation errors are shown through ProceedValidations.
                        var result = await StaticPersistance.Instance.ReviewAd
                            .Execute(error => this.ProceedValidations(error))
                            .ConfigureAwait(false);

                        // The finally block still runs on this early return, so the progress
                        // indicator is hidden.
                        if (!result.Success)
                        {
                            return false;
                        }
                        // A null Data falls through to SavedCard, and PayBySavedCard then shows an
                        // unknown-error toast because its argument is null.
                        switch (result.Data?.PaymentType ?? AdPaymentType.SavedCard)
                        {
                            case AdPaymentType.Phone:
                                // The SMS payment type value is fetched and passed as a string to
                                // the custom card payment page, together with the payment id.
                                var smsType = await new GetSMSPaymentType().Execute().ConfigureAwait(false);
                                this.GetMain().GoToCustomCardPayment(AdId, result.Data.PaymentId, smsType.Data.ToString());
                                break;

                            case AdPaymentType.Card:
                                this.GetMain().GoToCustomCardPayment(AdId, result.Data.PaymentId);
                                break;

                            case AdPaymentType.MobileDeviceOperator:
                            case AdPaymentType.PaycoDebitCard:
                            case AdPaymentType.BankTransfer:
                                // These three methods share one flow: load the confirmation data
                                // for the created payment, then open PaymentInfoFragment with the
                                // phone, email, tax amounts and call id. If the confirm query
                                // fails, nothing is navigated and only the validation errors are
                                // shown.
                                var phoneResponse = await new GetAdForConfirmQuery
                                    {
                                        AdId = AdId,
                                        PaymentId = result.Data.PaymentId
                                    }.Execute(error => this.ProceedValidations(error))
                                    .ConfigureAwait(false);
                                if (phoneResponse.Success)
                                {
                                    // Price is filled from a separate query that converts the raw
                                    // amount into a display price including tax.
                                    var paymentInfoFragment = new PaymentInfoFragment()
                                    {
                                        Phone = phoneResponse.Data.Payment.Phone,
                                        Email = phoneResponse.Data.Email,
                                        AmountWithTax = phoneResponse.Data.Payment.AmountWithTax,
                                        TaxAmount = phoneResponse.Data.Payment.TaxAmount,
                                        CallGeneratedId = phoneResponse.Data.Payment.CallGeneratedId,
                                        Price = (await new GetDisplayPriceWithTaxQuery() { Price = phoneResponse.Data.Payment.Amount.ToString() }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false)).Data,
                                        Reason = phoneResponse.Data.Payment.Reason,
                                        PaymentType = result.Data.PaymentType
                                    };
                                    this.GetMain().LoadMainFragment(paymentInfoFragment);
                                }
                                break;

                            // Balance payment needs no further step, so success is reported and
                            // the user is sent home; the default branch below does the same.
                            case AdPaymentType.Balance:
                                this.Activity.HideSoftInput();
                                this.Activity.ShowToast(Strings.Fragment_Insert_AdCreatedSuccessfully);
                                this.GetMain().GotoHome();
                                break;

                            case AdPaymentType.PayPal:
                                // A PayPal payment is created for this payment id and reason, and
                                // the returned data is passed to the PayPal screen.
                                var paypalUrl = await new AppCreatePayPalPaymentCommand()
                                {
                                    Reason = result.Data.Reason,
                                    PaymentId = result.Data.PaymentId
                                }.Execute().ConfigureAwait(false);
                                this.GetMain().GoToPaypal(paypalUrl.Data);
                                break;

                            case AdPaymentType.BankTransferAccount:
                                // Account holders with an invoice go straight to the done page
                                // with the invoice number; everyone else gets the bank transfer
                                // page for this ad and the email on ReviewAd.
                                if (StaticPersistance.Instance.ReviewAd.IsAccount && result.Data.InvoiceResult != null)
                                    this.GetMain().GotoBankTransferDone(result.Data.InvoiceResult.InvoiceNumber);
                                else
                                    this.GetMain().GotoBankTransfer(AdId, StaticPersistance.Instance.ReviewAd.Email);

                                break;

                            case AdPaymentType.SavedCard:
                                await this.PayBySavedCard(result?.Data).ConfigureAwait(false);
                                break;

                            default:
                                this.Activity.HideSoftInput();
                                this.Activity.ShowToast(Strings.Fragment_Insert_AdCreatedSuccessfully);
                                this.GetMain().GotoHome();
                                break;
                        }
                    }
                    catch (ApplicationException exception)
                    {
                        this.Activity.ShowToast(Strings.Error_Unknown + ": " + exception.Message);
                    }
                    finally
                    {
                        main.HideProgress();
                    }

                    return true;
                };

                // The dialog is not shown if the activity is already finishing, because showing it
                // there could fail or leak.
                if (Activity.IsFinishing)
                    return;

                paymentDialog.Show(FragmentManager, nameof(PaymentDialog));
            }
        }

        /// <summary>
        /// Pays through a stored card. If the advertiser has no saved cards, it redirects to the
        /// saved-card page instead; on success it reports this and opens the user's ads.
        /// </summary>
        private async Task PayBySavedCard(ReviewAdCommand.Response result)
        {
            // Reached when the review command returned no data, which the switch above maps to
            // SavedCard.
            if (result == null)
            {
                this.Activity.ShowToast(Strings.Error_Unknown);
                return;
            }

            var _isUserHasCards = false;
            var userCards = await new GetCardsByAdvertiserIdQuery
            {
                CurrentAdvertiserId = PazarSettings.AdvertiserId

            }.Execute().ConfigureAwait(false);

            // A failed card query leaves the flag false, so the user is sent to add a card rather
            // than shown an error.
            if (userCards.Success)
            {
                _isUserHasCards = userCards.Data.Count > 0;
            }

            if (!_isUserHasCards)
            {
                // With no saved cards, the card page is opened with PayAd as the return target
                // and this ad's id.
                this.GetMain().GotoSavedCardPage(RedirectPage.PayAd,null, AdId);
            }
            else
            {
                // The SMS type is sent with the card payment in the same way as for the Phone
                // payment branch.
                var smsTypeValue = await new GetSMSPaymentType().Execute().ConfigureAwait(false);

                var savedCardService = new SavedCardService();
                // The loading indicator covers only the PayByCardAsync call and is hidden again
                // whatever the outcome.
                this.GetMain().ShowProgressLoading();
                bool isResultPayed = await savedCardService.PayByCardAsync(new CardPayment()
                {
                    AdId = AdId,
                    PaymentId = result.PaymentId,
                    TypeSms = smsTypeValue.Data.ToString()
                }, AdPaymentType.SavedCard).ConfigureAwait(false);
                this.GetMain().HideProgress();
                // When the payment is not confirmed, nothing else happens here and the user stays
                // on the current screen.
                if (isResultPayed)
                {
                    // The toast is marshalled to the UI thread, while the navigation call that
                    // follows is made directly.
                    this.RunOnUi(() => {
                        this.GetMain().ShowToast(Strings.PayBySavedCard);
                    });
                    this.GetMain().GotoMyAds();
                }
            }
           
        }

        /// <summary>
        /// Submits an ad that needs no payment, using Balance as the payment type; it runs on a
        /// background thread started by _SelectPayment.
        /// </summary>
        private async void CompleteFreeRegistration()
        {
            // The password fields are filled with a fixed value because the free path never shows
            // the dialog that would collect one.
            StaticPersistance.Instance.ReviewAd.PaymentType = AdPaymentType.Balance;
            StaticPersistance.Instance.ReviewAd.Password = "11111";
            StaticPersistance.Instance.ReviewAd.Repassword = "11111";

            // Errors go through ProceedValidations; on failure the method returns without any
            // other feedback.
            var result = await StaticPersistance.Instance.ReviewAd
                .Execute(error => this.ProceedValidations(error))
                .ConfigureAwait(false);

            if (!result.Success)
            {
                return;
            }
            else
            {
                // Success feedback and navigation home run on the UI thread because the await
                // above used ConfigureAwait(false).
                this.RunOnUi(() =>
                {
                    this.Activity.HideSoftInput();
                    this.Activity.ShowToast(Strings.Fragment_Insert_AdCreatedSuccessfully);
                    this.GetMain().GotoHome();
                });
            }
        }

        /// <summary>
        /// Each view property looks up its control on first use and caches it in the backing field;
        /// a null lookup is not cached, so it is retried on the next access.
        /// </summary>
        public ScrollView ScrollView => _scrollView ?? (_scrollView = this.FindViewById<ScrollView>(Resource.Id.ScrollView));

        public TextView AdOptionGalleryTitle => _adOptionGalleryTitle ?? (_adOptionGalleryTitle = this.FindViewById<TextView>(Resource.Id.AdOptionGalleryTitle));

        public CheckBox AdOptionGallery => _adOptionGallery ?? (_adOptionGallery = this.FindViewById<CheckBox>(Resource.Id.AdOptionGallery));

        public TextView AdOptionHighlightTitle => _adOptionHighlightTitle ?? (_adOptionHighlightTitle = this.FindViewById<TextView>(Resource.Id.AdOptionHighlightTitle));

        public CheckBox AdOptionHighlight => _adOptionHighlight ?? (_adOptionHighlight = this.FindViewById<CheckBox>(Resource.Id.AdOptionHighlight));

        public TextView AdOptionTopPositionTitle => _adOptionTopPositionTitle ?? (_adOptionTopPositionTitle = this.FindViewById<TextView>(Resource.Id.AdOptionTopPositionTitle));

        public CheckBox AdOptionTopPosition => _adOptionTopPosition ?? (_adOptionTopPosition = this.FindViewById<CheckBox>(Resource.Id.AdOptionTopPosition));

        public TextView AdOptionReceiveSmsTitle => _adOptionReceiveSmsTitle ?? (_adOptionReceiveSmsTitle = this.FindViewById<TextView>(Resource.Id.AdOptionReceiveSmsTitle));

        public CheckBox AdOptionReceiveSms => _adOptionReceiveSms ?? (_adOptionReceiveSms = this.FindViewById<CheckBox>(Resource.Id.AdOptionReceiveSms));

        public TextView AdOptionAutoRenewTitle => _adOptionAutoRenewTitle ?? (_adOptionAutoRenewTitle = this.FindViewById<TextView>(Resource.Id.AdOptionAutoRenewTitle));

        public CheckBox AdOptionAutoRenew => _adOptionAutoRenew ?? (_adOptionAutoRenew = this.FindViewById<CheckBox>(Resource.Id.AdOptionAutoRenew));

        public TextView AdOptionLogoTitle => _adOptionLogoTitle ?? (_adOptionLogoTitle = this.FindViewById<TextView>(Resource.Id.AdOptionLogoTitle));

        public CheckBox AdOptionLogo => _adOptionLogo ?? (_adOptionLogo = this.FindViewById<CheckBox>(Resource.Id.AdOptionLogo));

        public TextView AdOptionExclusiveTitle => _adOptionExclusiveTitle ?? (_adOptionExclusiveTitle = this.FindViewById<TextView>(Resource.Id.AdOptionExclusiveTitle));

        public CheckBox AdOptionExclusive => _adOptionExclusive ?? (_adOptionExclusive = this.FindViewById<CheckBox>(Resource.Id.AdOptionExclusive));

        public Spinner BalanceSpinner => _balanceSpinner ?? (_balanceSpinner = this.FindViewById<Spinner>(Resource.Id.BalanceSpinner));

        public Button BtnPaymentSelect => _btnPaymentSelect ?? (_btnPaymentSelect = this.FindViewById<Button>(Resource.Id.BtnPaymentSelect));
    }
}
