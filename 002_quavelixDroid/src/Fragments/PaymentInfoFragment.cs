/*
 * Shows the steps that finish an ad payment by phone call, PayNet or MPesa. The caller sets the
 * properties before the fragment is shown. They are written to and read back from the saved state
 * bundle, and RetainInstance keeps the instance across configuration changes. OnCreateView
 * inflates a layout and marks it unbound, OnViewCreated then calls BindView once for it, and
 * OnDestroyView drops the root and every cached child view. By PaymentType, BindView hides rows,
 * writes numbered steps and attaches the action button to a phone call or to an e-wallet page.
 */
using System;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using quavelix.Data.Enums;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
    using System.Threading.Tasks;

    public class PaymentInfoFragment : BaseFragment
    {
        /// <summary>
        /// Child views of the current layout. Each is filled lazily by its matching property at the
        /// end of the class, and all are cleared together in OnDestroyView.
        /// </summary>
        TextView _labelTitle;
        TextView _labelPaymentInfo;
        RelativeLayout _phoneRow;
        TextView _txtPhone;
        RelativeLayout _emailRow;
        TextView _txtEmail;
        RelativeLayout _codeRow;
        TextView _txtCode;
        RelativeLayout _taxRow;
        TextView _txtTax;
        RelativeLayout _priceRow;
        TextView _txtPrice;
        RelativeLayout _totalRow;
        TextView _txtTotal;
        Button _btnCall;
        TextView _txtStep1;
        TextView _txtStep2;
        TextView _txtStep3;
        TextView _txtStep4;
        TextView _txtStep5;
        TextView _txtStep6;

        /// <summary>
        /// Set by the caller before the fragment is shown. BindView writes the strings into the
        /// views unchanged, with no formatting or parsing.
        /// </summary>
        public string Phone { get; set; }
        public string CallGeneratedId { get; set; }
        public string Price { get; set; }
        public PaymentReason Reason { get; set; }
        public AdPaymentType PaymentType { get; set; }
        public string Email { get; set; }
        public string AmountWithTax { get; set; }
        public string TaxAmount { get; set; }

        /// <summary>
        ///     Create new instance of type <see cref="PaymentInfoFragment" />
        /// </summary>
        public PaymentInfoFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        ///     Create new instance of type <see cref="PaymentInfoFragment" />
        /// </summary>
        public PaymentInfoFragment() { }

        /// <inheritdoc />
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeps this instance and its fields alive across configuration changes, so the
            // payment values survive a rotation.
            RetainInstance = true;
            // After the process was ended, the system recreates the fragment through the
            // parameterless constructor, and the values are read back from the saved state.
            if (savedInstanceState != null)
            {
                // Keys must match, letter for letter, those written in OnSaveInstanceState.
                Phone = savedInstanceState.GetString("phone");
                CallGeneratedId = savedInstanceState.GetString("callGeneratedId");
                Price = savedInstanceState.GetString("price");
                // Enums are stored as their int values and cast back. A key missing from the
                // bundle reads as 0, which becomes the enum member with value 0.
                Reason = (PaymentReason)savedInstanceState.GetInt("reason");
                PaymentType = (AdPaymentType)savedInstanceState.GetInt("paymentType");
                Email = savedInstanceState.GetString("email");
                AmountWithTax = savedInstanceState.GetString("amountWithTax");
                TaxAmount = savedInstanceState.GetString("taxAmount");
            }
        }

        /// <inheritdoc />
        public override void OnSaveInstanceState(Bundle outState)
        {
            // Writes every input property under the keys OnCreate reads back. Enums go in as ints.
            outState.PutString("phone", Phone);
            outState.PutString("callGeneratedId", CallGeneratedId);
            outState.PutString("price", Price);
            outState.PutInt("reason", (int)Reason);
            outState.PutInt("paymentType", (int)PaymentType);
            outState.PutString("email", Email);
            outState.PutString("amountWithTax", AmountWithTax);
            outState.PutString("taxAmount", TaxAmount);
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Cached while the view lives; OnDestroyView drops it and the child views, which belong to
        /// the activity that inflated them, so a rotation inflates and binds a new layout.
        /// </summary>
        View _rootView;
        /// <summary>
        /// True from the inflation in OnCreateView until OnViewCreated binds that view, so each
        /// newly inflated layout is bound once.
        /// </summary>
        bool isFirstLoad;

        /// <inheritdoc />
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // With the root cleared, the next OnCreateView inflates a fresh layout instead of
            // returning this one.
            _rootView = null;
            // Clearing these makes the lazy properties look up views in the next layout instead of
            // returning views from the destroyed one.
            _labelTitle = _labelPaymentInfo = _txtPhone = _txtEmail = _txtCode = _txtTax = _txtPrice = _txtTotal = null;
            _txtStep1 = _txtStep2 = _txtStep3 = _txtStep4 = _txtStep5 = _txtStep6 = null;
            _phoneRow = _emailRow = _codeRow = _taxRow = _priceRow = _totalRow = null;
            _btnCall = null;
        }

        /// <inheritdoc />
        public override void OnResume()
        {
            base.OnResume();
            // Runs after the base resume, so the title is set again each time the fragment returns
            // to the front.
            this.GetMain().SetToolbarTitle(Data.Res.Strings.Fragment_InsertAd_Complete_Title);
        }

        /// <inheritdoc />
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Binding only on the first pass keeps click handlers from being added twice to the
            // same button.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                BindView();
            }
        }

        /// <inheritdoc />
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Returns the view still held instead of inflating again, so the already-bound state
            // is reused and BindView is not repeated.
            if (_rootView != null) return _rootView;

            // Passes the container for layout parameters but does not attach, since the fragment
            // manager adds the returned view itself.
            _rootView = inflater.Inflate(Resource.Layout.Fragment_PaymentInfo, container, false);
            // Tells OnViewCreated that this layout still needs BindView.
            isFirstLoad = true;

            return _rootView;
        }

        void BindView()
        {
            // These six fields are filled for every payment type. The switch below only decides
            // which rows stay visible, what the steps say and what the button does.
            txtPrice.Text = Price;
            txtCode.Text = CallGeneratedId;
            txtPhone.Text = Phone;
            txtEmail.Text = Email;
            txtTax.Text = TaxAmount;
            txtTotal.Text = AmountWithTax;

            // A PaymentType other than these three leaves rows, steps and button as the layout
            // defines them.
            switch (PaymentType)
            {
                // Call: the email, tax and total rows are hidden, five steps are shown, and the
                // button starts a phone call to Phone.
                case AdPaymentType.Call:
                    labelPaymentInfo.Text = Data.Res.Strings.View_Ad_Confirm_CallAndPayText;
                    emailRow.Visibility = ViewStates.Gone;
                    taxRow.Visibility = ViewStates.Gone;
                    totalRow.Visibility = ViewStates.Gone;
                    txtStep1.Visibility = ViewStates.Visible;
                    // The prefix is joined before formatting, so {0} in the template becomes the
                    // bold phone number. For example, template "Call {0}" with Phone "123" gives
                    // "1. Call <b>123</b>", which FromHtml renders with the number in bold.
                    txtStep1.SetText(
                        Android.Text.Html.FromHtml(string.Format("1. " + Data.Res.Strings.View_Ad_Confirm_Text1, "<b>" + Phone + "</b>")), TextView.BufferType.Spannable);
                    txtStep2.Visibility = ViewStates.Visible;
                    txtStep2.Text = "2. " + Data.Res.Strings.View_Ad_Confirm_Text2;
                    txtStep3.Visibility = ViewStates.Visible;
                    txtStep3.SetText(
                        Android.Text.Html.FromHtml("3. " + string.Format(Data.Res.Strings.View_Ad_Confirm_Text3, "<b>" + CallGeneratedId + "</b>")),
                        TextView.BufferType.Spannable);
                    txtStep4.Visibility = ViewStates.Visible;
                    txtStep4.Text = "4. " + Data.Res.Strings.View_Ad_Confirm_Text4;
                    txtStep5.Visibility = ViewStates.Visible;
                    txtStep5.Text = "5. " + Data.Res.Strings.View_Ad_Confirm_Text5;
                    btnCall.Visibility = ViewStates.Visible;
                    // Price fills the label's placeholder. For example, Price "100" in a template
                    // "Pay {0}" shows "Pay 100".
                    btnCall.Text = string.Format(Data.Res.Strings.View_Ad_Confirm_CallPayButtonText, Price);
                    // The async click work is handed to RunSafe instead of being awaited in the
                    // event handler.
                    btnCall.Click += (sender, args) => Data.Extensions.TaskExt.RunSafe(BtnCallOnClick);
                    break;
                // PayNet: exactly one of the email and phone rows is shown, the email row when
                // Email has non-blank text. For example, Email "  " counts as blank, so the phone
                // row shows and step 3 uses the text without an email.
                case AdPaymentType.PayNet:
                    emailRow.Visibility = string.IsNullOrWhiteSpace(Email) ? ViewStates.Gone : ViewStates.Visible;
                    phoneRow.Visibility = string.IsNullOrWhiteSpace(Email) ? ViewStates.Visible : ViewStates.Gone;
                    codeRow.Visibility = ViewStates.Gone;
                    priceRow.Visibility = ViewStates.Gone;
                    txtStep1.Visibility = ViewStates.Visible;
                    txtStep1.SetText(Html.FromHtml("1. " + Data.Res.Strings.View_Ad_Confirm_PayNet_Text1), TextView.BufferType.Spannable);
                    txtStep2.Visibility = ViewStates.Visible;
                    txtStep2.Text = "2. " + Data.Res.Strings.View_Ad_Confirm_PayNet_Text2;
                    txtStep3.Visibility = ViewStates.Visible;
                    if (!string.IsNullOrWhiteSpace(Email))
                        txtStep3.SetText(Html.FromHtml("3. " + string.Format(Data.Res.Strings.View_Ad_Confirm_PayNet_Email_Text3, "<b>" + Email + "</b>")),
                            TextView.BufferType.Spannable);
                    else
                        txtStep3.Text = "3. " + Data.Res.Strings.View_Ad_Confirm_PayNet_Text3;
                    txtStep4.Visibility = ViewStates.Visible;
                    txtStep4.Text = "4. " + Data.Res.Strings.View_Ad_Confirm_PayNet_Text4;
                    txtStep5.Visibility = ViewStates.Visible;
                    txtStep5.Text = "5. " + Data.Res.Strings.View_Ad_Confirm_PayNet_Text5;
                    btnCall.Visibility = ViewStates.Visible;
                    btnCall.Text = Data.Res.Strings.View_Ad_Confirm_PayNet_Button_Text;
                    // A named method is attached here, unlike the lambda in the Call case, and
                    // opens the e-wallet page.
                    btnCall.Click += BtnVisitEwallet;
                    break;
                // MPesa: the email, phone and price rows are hidden and six steps are shown. The
                // button is neither set nor attached here.
                case AdPaymentType.MPesa:
                    emailRow.Visibility = ViewStates.Gone;
                    phoneRow.Visibility = ViewStates.Gone;
                    priceRow.Visibility = ViewStates.Gone;
                    txtStep1.Visibility = ViewStates.Visible;
                    txtStep1.Text = "1. " + Data.Res.Strings.View_Ad_Confirm_MPesa_Text1;
                    txtStep2.Visibility = ViewStates.Visible;
                    txtStep2.Text = "2. " + Data.Res.Strings.View_Ad_Confirm_MPesa_Text2;
                    txtStep3.Visibility = ViewStates.Visible;
                    txtStep3.Text = "3. " + Data.Res.Strings.View_Ad_Confirm_MPesa_Text3;
                    txtStep4.Visibility = ViewStates.Visible;
                    txtStep4.Text = "4. " + Data.Res.Strings.View_Ad_Confirm_MPesa_Text4;
                    txtStep5.Visibility = ViewStates.Visible;
                    // {0} becomes the bold code and {1} the bold amount with tax. For example,
                    // CallGeneratedId "A1" and AmountWithTax "50" give "5. …<b>A1</b>…<b>50</b>…".
                    txtStep5.SetText(
                        Android.Text.Html.FromHtml(
                            "5. " + string.Format(Data.Res.Strings.View_Ad_Confirm_MPesa_Text5, "<b>" + CallGeneratedId + "</b>", "<b>" + AmountWithTax + "</b>")),
                        TextView.BufferType.Spannable);
                    txtStep6.Visibility = ViewStates.Visible;
                    txtStep6.Text = "6. " + Data.Res.Strings.View_Ad_Confirm_MPesa_Text6;
                    break;
            }
        }

        /// <summary>
        /// Handler for the PayNet button. It hands the configured e-wallet URL to GotoUrl on the
        /// object GetMain returns.
        /// </summary>
        void BtnVisitEwallet(object sender, System.EventArgs eventArgs)
        {
            this.GetMain().GotoUrl(Data.Helpers.SettingsHelper.EwalletUrl);
        }

        /// <summary>
        /// Makes sure the phone permission is granted, asking once if it is not. If the user still
        /// refuses, it shows an error and opens the app settings. With permission it starts a
        /// direct call to Phone when some activity handles it, and otherwise shows an error with
        /// the number.
        /// </summary>
        async Task BtnCallOnClick()
        {
            // ConfigureAwait(false) lets the code after each await run off the UI thread, which is
            // why starting the activity below goes through RunOnUi.
            var permissionStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Phone).ConfigureAwait(false);
            if (permissionStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Phone).ConfigureAwait(false);
                // Reads the outcome for the phone permission from the dictionary of requested
                // results.
                permissionStatus = results[Plugin.Permissions.Abstractions.Permission.Phone];

                if (permissionStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // A finishing activity gets no toast and no settings screen; the method simply
                    // returns.
                    if (Activity.IsFinishing) return;
                    Activity.ShowToast(Data.Res.Strings.Error_Call);
                    Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                    return;
                }
            }

            // ActionCall places the call without a dialer confirmation, which is why the
            // permission check above comes first.
            var callIntent = new Android.Content.Intent(Android.Content.Intent.ActionCall);
            var uri = Android.Net.Uri.Parse("tel:" + Phone);
            callIntent.SetData(uri);
            // ResolveActivity returns null when no installed activity handles a tel: call intent.
            var componentName = callIntent.ResolveActivity(Activity.PackageManager);

            if (componentName != null)
            {
                this.RunOnUi(() =>
                {
                    try
                    {
                        // Request code 0 identifies this call if a result is delivered back to the
                        // fragment.
                        StartActivityForResult(callIntent, 0);
                    }
                    catch (Android.Content.ActivityNotFoundException e)
                    {
                        Activity.ShowToast(Data.Res.Strings.Error_Call + ": " + e.Message);
                    }
                });
            }
            else
            {
                // Shows the number that could not be dialled, so the user can call it by hand.
                Activity.ShowToast(Data.Res.Strings.Error_Call + ": " + Phone);
            }
        }

        /// <summary>
        /// Each view is looked up once on first access and then cached until OnDestroyView drops
        /// it with the root view.
        /// </summary>
        public TextView labelTitle => _labelTitle ?? (_labelTitle = this.FindViewById<TextView>(Resource.Id.labelTitle));

        public TextView labelPaymentInfo => _labelPaymentInfo ?? (_labelPaymentInfo = this.FindViewById<TextView>(Resource.Id.labelPaymentInfo));

        public RelativeLayout phoneRow => _phoneRow ?? (_phoneRow = this.FindViewById<RelativeLayout>(Resource.Id.phoneRow));

        public TextView txtPhone => _txtPhone ?? (_txtPhone = this.FindViewById<TextView>(Resource.Id.txtPhone));

        public RelativeLayout emailRow => _emailRow ?? (_emailRow = this.FindViewById<RelativeLayout>(Resource.Id.emailRow));

        public TextView txtEmail => _txtEmail ?? (_txtEmail = this.FindViewById<TextView>(Resource.Id.txtEmail));

        public RelativeLayout codeRow => _codeRow ?? (_codeRow = this.FindViewById<RelativeLayout>(Resource.Id.codeRow));

        public TextView txtCode => _txtCode ?? (_txtCode = this.FindViewById<TextView>(Resource.Id.txtCode));

        public RelativeLayout taxRow => _taxRow ?? (_taxRow = this.FindViewById<RelativeLayout>(Resource.Id.taxRow));

        public TextView txtTax => _txtTax ?? (_txtTax = this.FindViewById<TextView>(Resource.Id.txtTax));

        public RelativeLayout priceRow => _priceRow ?? (_priceRow = this.FindViewById<RelativeLayout>(Resource.Id.priceRow));

        public TextView txtPrice => _txtPrice ?? (_txtPrice = this.FindViewById<TextView>(Resource.Id.txtPrice));

        public RelativeLayout totalRow => _totalRow ?? (_totalRow = this.FindViewById<RelativeLayout>(Resource.Id.totalRow));

        public TextView txtTotal => _txtTotal ?? (_txtTotal = this.FindViewById<TextView>(Resource.Id.txtTotal));

        /// <summary>
        /// One button serves two payment types: Call attaches BtnCallOnClick through RunSafe, and
        /// PayNet attaches BtnVisitEwallet.
        /// </summary>
        public Button btnCall => _btnCall ?? (_btnCall = this.FindViewById<Button>(Resource.Id.btnCall));

        /// <summary>
        /// The step views are shared by all payment types. Only MPesa uses the sixth.
        /// </summary>
        public TextView txtStep1 => _txtStep1 ?? (_txtStep1 = this.FindViewById<TextView>(Resource.Id.txtStep1));

        public TextView txtStep2 => _txtStep2 ?? (_txtStep2 = this.FindViewById<TextView>(Resource.Id.txtStep2));

        public TextView txtStep3 => _txtStep3 ?? (_txtStep3 = this.FindViewById<TextView>(Resource.Id.txtStep3));

        public TextView txtStep4 => _txtStep4 ?? (_txtStep4 = this.FindViewById<TextView>(Resource.Id.txtStep4));

        public TextView txtStep5 => _txtStep5 ?? (_txtStep5 = this.FindViewById<TextView>(Resource.Id.txtStep5));

        public TextView txtStep6 => _txtStep6 ?? (_txtStep6 = this.FindViewById<TextView>(Resource.Id.txtStep6));
    }
}
