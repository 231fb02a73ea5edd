/*
 * Lets the user pick how to pay for a VIP plan, then starts that payment. OnViewCreated awaits
 * GetUserData (payment options, default currency, cards and default card) before BindView, because
 * BindView and AddRadioButtonsToGroup read those fields. Each payment option becomes a radio
 * button whose view id is its AdPaymentType value. The OK button turns the checked id back into
 * the enum, and GoToPaymentPage routes it to the card, PayPal, bank transfer or saved-card flow.
 * The plan passed to the constructor is written to the saved state as JSON and read back in
 * OnCreate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Services.SaveCardService;
using quavelix.Data.Shared;
using quavelix.Droid.Extensions;
using Android.Text;
using Newtonsoft.Json;

namespace quavelix.Droid.Fragments
{
    using Android.Graphics.Drawables;
    using Android.Views;

    using quavelix.Data.Res;

    using static Android.Graphics.Color;

    using Button = Android.Widget.Button;
    using Color = Android.Graphics.Color;

    public class SelectPaymentMethodFragment : BaseFragment
    {
        /// <summary>
        /// Names the set of payment options requested from GetPaymentOptionsQuery.
        /// </summary>
        private const string PaymentOptionsKey = "InvoicePaymentOptions";
        private const string GothamFont = "GothamPro.ttf";

        private VipItemModel _vipItemModel;

        private View _rootView;
        private RadioGroup _radioGroup;
        private Button _goToPay;
        private CheckBox _switchOnAutoPayCheckBoxValue;
        private TextView _pricetopaylabel;
        private TextView _pricetopay;
        /// <summary>
        /// True only when the cards query succeeds and returns at least one card; a failed query
        /// leaves it false.
        /// </summary>
        private bool _isUserHasCards = false;
        /// <summary>
        /// Appended to the displayed price; it stays empty when the currency query fails.
        /// </summary>
        private string _defaultCurrency = string.Empty;
        private ResultData<List<AdPaymentType>> resultPayments;
        private AdPaymentType _selectedPaymentMethod;
        private CardViewModel _defaultCard;
        private Typeface typeFace;


        public SelectPaymentMethodFragment()
        {
        }

        /// <summary>
        /// Used to open the page for a plan. After the system recreates the fragment with the
        /// parameterless constructor, OnCreate restores the plan instead.
        /// </summary>
        public SelectPaymentMethodFragment(VipItemModel vipItemModel)
        {
            _vipItemModel = vipItemModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _rootView = inflater.Inflate(Resource.Layout.fragment_selectpaymentmethod, null);

            return _rootView;
        }

        /// <summary>
        /// The data must be loaded before BindView, since the radio buttons depend on
        /// resultPayments and _defaultCard, and the price text depends on _defaultCurrency.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {

            base.OnViewCreated(view, savedInstanceState);

            this.GetMain().ShowProgressLoading();
            await GetUserData();

            BindView();

            this.GetMain().HideProgress();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // After the system recreates the fragment through the parameterless constructor, the
            // plan is read back from the saved state.
            if (savedInstanceState != null)
                _vipItemModel = JsonConvert.DeserializeObject<VipItemModel>(savedInstanceState.GetString("vipItemModel"));
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Written under the same key that OnCreate reads back.
            outState.PutString("vipItemModel", JsonConvert.SerializeObject(_vipItemModel));
            base.OnSaveInstanceState(outState);
        }

        void BindView()
        {
            _pricetopaylabel = _rootView.FindViewById<TextView>(Resource.Id.pricetopaylabel);
            _pricetopay = _rootView.FindViewById<TextView>(Resource.Id.pricetopay);
            _radioGroup = _rootView.FindViewById<RadioGroup>(Resource.Id.pay_method_radio_group);
            _goToPay = _rootView.FindViewById<Button>(Resource.Id.buttonGoToPay);
            _switchOnAutoPayCheckBoxValue = _rootView.FindViewById<CheckBox>(Resource.Id.switchOnAutoPayCheckBoxValue);
            _switchOnAutoPayCheckBoxValue.Text = Strings.Reccuring_SwitchToAutoAdd;

            _goToPay.Click += async (s, e) =>
            {
                // The checked view id equals the AdPaymentType value (see AddRadioButtonsToGroup),
                // so the id is parsed back into the enum. When nothing is checked the id is -1,
                // leaving the previous value.
                string checkedId = _radioGroup.CheckedRadioButtonId.ToString();
                if (_radioGroup.CheckedRadioButtonId != -1)
                    Enum.TryParse(checkedId, out _selectedPaymentMethod);
                await GoToPaymentPage(_selectedPaymentMethod);
            };

            this.RunOnUi(() =>
            {
                _goToPay.SetText(Strings.OK, TextView.BufferType.Normal);

                // Without a plan _vipItemModel is null and no price is shown.
                if(_vipItemModel != null)
                {
                    _pricetopay.SetTextColor(new Color(81, 181, 121));
                    _pricetopaylabel.Text = Strings.Price;
                    // Example: MonthPrice 9.99 and currency "EUR" show as "9.99 EUR".
                    _pricetopay.Text = _vipItemModel.MonthPrice + " " + _defaultCurrency;
                }
            });

            var childCount = _radioGroup.ChildCount;

            // Radio buttons are added only while the group has no children.
            if (childCount == 0)
            {
                AddRadioButtonsToGroup();
            }
        }

        /// <summary>
        /// Card, PayPal, bank transfer and saved card each start their own flow. The Balance cases
        /// do nothing, and any other value shows the not-implemented toast. For PayPal, the
        /// command's Data is passed to GoToPaypal.
        /// </summary>
        private async Task GoToPaymentPage(AdPaymentType adPaymentType)
        {
            switch (adPaymentType)
            {
                case AdPaymentType.Card:
                    this.GetMain().GoToCardPayment();
                    break;
                case AdPaymentType.PayPal:
                    var paypalUrl = await new AppCreatePayPalPaymentCommand
                    {
                        Reason = PaymentReason.Vip
                    }.Execute().ConfigureAwait(false);
                    this.GetMain().GoToPaypal(paypalUrl.Data);
                    break;
                case AdPaymentType.BankTransfer:
                    this.GetMain().GotoBankTransferDone();
                    break;
                case AdPaymentType.SavedCard:
                    await UpgrateToVip(AdPaymentType.SavedCard);
                    break;
                case AdPaymentType.BalanceByDeposit:
                    break;
                case AdPaymentType.BalanceByCampaign:
                    break;
                case AdPaymentType.BalanceByBonusCampaign:
                    break;
                case AdPaymentType.BalanceByFreeCampaign:
                    break;
                case AdPaymentType.BalanceByAdminIncrease:
                    break;
                case AdPaymentType.BalanceByReturnedAdsRunningTimeRemaining:
                    break;
                default:
                    this.GetMain().ShowToast(Strings.Error_FunctionNotImplemented);
                    break;
            }
        }

        /// <summary>
        /// Three outcomes. With no cards, it opens the saved-card page with the plan. With cards
        /// but no default card, it shows a toast and stops. Otherwise it upgrades with the default
        /// card, the auto-repay checkbox and the plan.
        /// </summary>
        private async Task UpgrateToVip(AdPaymentType paymentType)
        {
            if (!_isUserHasCards)
            {
                this.GetMain().GotoSavedCardPage(RedirectPage.PayForVip, _vipItemModel);
            }
            else if(_defaultCard == null)
            {
                this.GetMain().ShowToast("Please, check your default card");
                return;
            }
            else
            {
                var upgradeToVipModel = new UpgradeToVipModel
                {
                    AutoVipRepayCardId = _defaultCard.Id,
                    IsStore = false,
                    IsSwitchOnAutoVipRepayEnabled = _switchOnAutoPayCheckBoxValue.Checked,
                    PayType = paymentType,
                    Plan = _vipItemModel.VipPlan
                };


                this.GetMain().ShowProgressLoading();

                var savedCardService = new SavedCardService();
                var result = await savedCardService.UpgrateToVip(upgradeToVipModel).ConfigureAwait(false);

                this.GetMain().HideProgress();

                if (result)
                {
                    this.GetMain().ShowToast("Your account updated to VIP");

                    this.RunOnUi(() =>
                    {
                        // The VIP flag is set on the UI thread just before navigating home.
                        CymerioSettings.IsVip = true;

                        this.GetMain().GotoHome();
                    });
                }
                else
                {
                    this.GetMain().ShowToast(Strings.PaymentSelection_MessageError);
                }
            }
        }

        /// <summary>
        /// Runs four queries one after another. A failed currency, cards or default-card query
        /// leaves its field at its initial value. The payment options result is stored as returned,
        /// and AddRadioButtonsToGroup checks it.
        /// </summary>
        private async Task GetUserData()
        {
            resultPayments = await new GetPaymentOptionsQuery
            {
                OptionsName = PaymentOptionsKey
            }.Execute();

            var defaultCurrency = await new GetDefaultCurrency().Execute();
            if (defaultCurrency.Success)
            {
                _defaultCurrency = defaultCurrency.Data;
            }


            var userCards = await new GetCardsByAdvertiserIdQuery
            {
                CurrentAdvertiserId = CymerioSettings.AdvertiserId
            }.Execute();

            if (userCards.Success)
            {
                _isUserHasCards = userCards.Data.Count > 0;
            }

            var defaultCardResult = await new GetDefaultCardByAdvertiserIdQuery
            {
                CurrentAdvertiserId = CymerioSettings.AdvertiserId
            }.Execute();

            if (defaultCardResult.Success)
            {
                _defaultCard = defaultCardResult.Data;
            }
        }

        private void AddRadioButtonsToGroup()
        {
            // No buttons are added when the options query failed or returned an empty list.
            if (resultPayments.Success && resultPayments.Data.Count > 0)
            {
                foreach (var paymentType in resultPayments.Data)
                {
                    RadioButton radioButton = new RadioButton(Context);
                    radioButton.SetButtonDrawable(Resource.Drawable.radiobutton);
                    radioButton.SetTypeface(typeFace, TypefaceStyle.Normal);
                    // The view id carries the enum value that the OK button handler parses back.
                    radioButton.Id = (int)paymentType;
                    // Drops the first 14 characters of the stored card number to show only its
                    // tail; a number of 14 characters or fewer leaves nothing.
                    var cardNumber = _defaultCard?.Number?.Remove(0,Math.Min(14, _defaultCard.Number.Length)) ?? string.Empty;
                    // The saved-card label with the card's tail is used only for the saved-card
                    // option, when logged in and when a tail remains. Example: a 16-character
                    // number keeps its last 2 characters. Every other case uses the option's
                    // resource string.
                    if(paymentType == AdPaymentType.SavedCard && CymerioSettings.IsLoggedIn && !string.IsNullOrEmpty(cardNumber))
                    {
                        radioButton.Text = $"{Strings.SavedCardToPay} {cardNumber}";
                    }
                    else
                    {
                        radioButton.Text = paymentType.ToResourceString();
                    }

                    // Each button is added to the group on the UI thread.
                    this.RunOnUi(() =>
                    {
                        _radioGroup.AddView(radioButton);
                    });
                }
            }
        }
    }
}
