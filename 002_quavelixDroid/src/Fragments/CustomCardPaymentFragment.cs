/*
 * Collects a card number, CVV and expiry date and charges that card for a payment. Pay first asks
 * the server for the ad's confirmation data to learn the amount. It then sends a sale through
 * PaymentService, with the gateway credentials from SettingsHelper and the payment id as order id.
 * The progress overlay covers both calls, and the outcome is shown as a toast before navigating on
 * the UI thread.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using quavelix.Data.Extensions;
using quavelix.Data.Helpers;
using quavelix.Data.Helpers.PaymentService;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.SharedModels;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
    /// <summary>
    /// The card form of GoToCustomCardPayment: the card typed here (PaymentVM) is charged through
    /// the CC5 gateway (PaymentService.PaymentTransactionSale) for the amount of PaymentId. An
    /// approved sale goes home, a declined one goes back, as the card payment page does.
    /// </summary>
    public class CustomCardPaymentFragment : BaseFragment
    {
        /// <summary>
        /// Found in OnViewCreated and read by Pay when the button is tapped.
        /// </summary>
        private EditText _cardNumber;
        private EditText _cardCVVCode;
        private EditText _carddate;
        private Button _payBtn;

        /// <summary>
        /// Used by the Android runtime when it re-creates this managed object for an existing Java
        /// instance.
        /// </summary>
        public CustomCardPaymentFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Navigation creates the fragment with this constructor and then sets AdId, PaymentId and
        /// SmsType.
        /// </summary>
        public CustomCardPaymentFragment() { }

        /// <summary>
        /// Together with PaymentId, selects the confirmation data that supplies the amount to
        /// charge.
        /// </summary>
        public long AdId { get; set; }
        public long PaymentId { get; set; }
        /// <summary>
        /// Set by the phone payment, like CardPaymentFragment's, and not used for the sale.
        /// </summary>
        public string SmsType { get; set; }

        public override void OnResume()
        {
            base.OnResume();
            this.GetMain().SetToolbarTitle(Strings.Fragment_InsertAd_Payment_Card_Title);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated without a parent, so the layout's root parameters are not applied against
            // the container.
            return inflater.Inflate(Resource.Layout.add_new_card, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _cardNumber = view.FindViewById<EditText>(Resource.Id.cardNumberTextBox);
            _cardCVVCode = view.FindViewById<EditText>(Resource.Id.cardCVVCodeTextBox);
            _carddate = view.FindViewById<EditText>(Resource.Id.carddateTextBox);
            _payBtn = view.FindViewById<Button>(Resource.Id.saveCardBtn);

            _cardNumber.Hint = Strings.CardNumberHint;
            _cardCVVCode.Hint = Strings.CardCVVHint;
            _carddate.Hint = Strings.CardExpirationDateHint;
            _payBtn.Text = Strings.SavedCard_BuyByCard;
            // The button starts Pay without awaiting it, so the click returns at once while the
            // work goes on.
            _payBtn.Click += (sender, args) => TaskExt.RunSafe(Pay);
        }

        private async Task Pay()
        {
            // The date is typed as "MM/YY"; parts that do not parse stay 0.
            var date = _carddate.Text.Split('/');
            // "3/27" gives month 3 and year 27. Text with no slash, such as "0327", fails the
            // length check and gives 0 for both. Spaces are removed from the number, so "1234
            // 5678" is sent as "12345678".
            var card = new PaymentVM
            {
                CardNumber = _cardNumber.Text.Replace(" ", ""),
                CvvCode = _cardCVVCode.Text,
                ExpireMonth = date.Length > 1 && int.TryParse(date[0], out var month) ? month : 0,
                ExpireYear = date.Length > 1 && int.TryParse(date[1], out var year) ? year : 0
            };

            // Shown before the first network call and hidden on every path below.
            this.GetMain().ShowProgressSubmitting();

            // The amount to charge is the payment's, as the confirmation gives it.
            var confirm = await new GetAdForConfirmQuery
            {
                AdId = AdId,
                PaymentId = PaymentId
            }.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

            // The error was already passed to ProceedValidations, so the page stays open with the
            // entered card.
            if (!confirm.Success)
            {
                this.GetMain().HideProgress();
                return;
            }

            // PaymentTransactionSale reports approval as a bool. The expiry is rebuilt with
            // two-digit padding: month 3 and year 27 give "03/27", and a typed year of 2027 gives
            // "03/2027". The currency is null when no local default currency is found.
            var approved = await new PaymentService().PaymentTransactionSale(new CC5Request
            {
                Name = SettingsHelper.PaymentApiName,
                Password = SettingsHelper.PaymentApiPassword,
                ClientId = SettingsHelper.PaymentApiClientId,
                Type = SettingsHelper.PaymentApiType,
                OrderId = PaymentId.ToString(CultureInfo.InvariantCulture),
                Number = card.CardNumber,
                Expires = card.ExpireMonth.ToString("00") + "/" + card.ExpireYear.ToString("00"),
                Cvv2Val = card.CvvCode,
                Total = confirm.Data.Payment.Amount.ToString(CultureInfo.InvariantCulture),
                Currency = new GetLocalDefaultCurrencyQuery().Execute()?.Currency
            }).ConfigureAwait(false);

            // The overlay is hidden before the result is shown, approved or not.
            this.GetMain().HideProgress();

            // The awaits above continue off the UI thread, so the toast and navigation are posted
            // back to it.
            this.RunOnUi(() =>
            {
                if (approved)
                {
                    this.Activity.ShowToast(Strings.Payment_Success);
                    this.GetMain().GotoHome();
                }
                else
                {
                    this.Activity.ShowToast(Strings.Payment_Failed);
                    this.GetMain().OnBackPressed();
                }
            });
        }
    }
}
