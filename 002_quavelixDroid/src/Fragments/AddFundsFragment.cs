/*
 * Lets the advertiser top up their balance by creating an invoice, and set up automatic reloads
 * from a saved card. OnCreateView inflates one root view and keeps it. OnViewCreated then awaits
 * GetUserData, which stores query results in fields, before BindView and ItemsConfig read those
 * fields to label the controls, show the balance and build the payment radio buttons. Submitting
 * turns the amount and the checked option into a CreateStoreInvoiceQuery, and on success
 * GoToPaymentPage routes by the payment method in the response. The save button sends the reload
 * settings as an UpdateRecurentAddFundsInfoCommand. UI changes go through RunOnUi because work
 * after ConfigureAwait(false) may resume off the UI thread.
 */
namespace quavelix.Droid.Fragments
{
    using Adapters;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AndroidX.Fragment.App;
    using Data.Base;
    using Data.Commands;
    using Data.Enums;
    using Data.Extensions;
    using Data.Models;
    using Data.Queries;
    using Data.Res;
    using Data.Services;
    using SaveCardService = Data.Services.SaveCardService;
    using Data.Shared;
    using Extensions;
    using Newtonsoft.Json;
    using Square.Picasso;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class AddFundsFragment : BaseFragment
    {
        /// <summary>
        /// Passed as OptionsName to GetPaymentOptionsQuery in GetUserData; the returned list
        /// decides which payment radio buttons exist.
        /// </summary>
        private const string GetInvoiceOptionKey = "InvoicePaymentOptions";

        /// <summary>
        /// Payment type sent with CreateStoreInvoiceQuery; it is written only in AddFundsAsync,
        /// from the checked radio button id.
        /// </summary>
        private AdPaymentType _selectedPaymentMethod;

        /// <summary>
        /// Inflated once in OnCreateView and returned again on later calls, so the same view
        /// object, with the handlers already attached, is reused.
        /// </summary>
        private View _rootView;
        private TextView _userAmount;
        private TextView _userCurrency;
        private TextView _userAmountLabel;
        private RadioGroup _radioGroup;
        private Button _submitBtn;
        private EditText _enterAmountText;
        private Button _gopaymentsbtn;

        private LinearLayout _recurrentLinearLayout;
        private Button _saveReccurentPaymentConfig;
        private CheckBox _switchOnAutoPayCheckBoxValue;
        private Spinner _selectReccurentCardDropDown;
        private TextView _balanceFallsBelowCurrencyLabel;
        private TextView _autoroloadCurrecnyEdit;
        private EditText _balanceFallsBelowEdit;
        private EditText _autoroloadEdit;
        private TextView _autoreloadLabel;

        /// <summary>
        /// Results of the GetUserData queries are kept whole, so ItemsConfig and
        /// AddRadioButtonsToGroup can check Success before touching Data.
        /// </summary>
        private ResultData<GetAdvertiserTransactionPageQuery.Response> getAdvertiserTransaction;
        private ResultData<List<AdPaymentType>> resultPayments;
        /// <summary>
        /// Stays null when GetDefaultCardByAdvertiserIdQuery fails; AddRadioButtonsToGroup then
        /// falls back to the plain label for the saved-card option.
        /// </summary>
        private CardViewModel _defaultCard;
        private string _defaultCurrency = string.Empty;
        private CardSpinnerAdaper adapter;

        #region More Settings

        /// <summary>
        /// Stays null when GetCardsByAdvertiserIdQuery fails, and is handed as is to the card
        /// spinner adapter.
        /// </summary>
        private List<CardViewModel> _cardsList;
        private TextView _cardinfoLabel;
        private TextView _balanceFallsBelowLabel;
        private TextView _reccurentText;

        private GetRecurentAddFundsInfoQuery.Response _recurentAddFundsInfo;
        /// <summary>
        /// True only when the IsEnabledAutoRepayVip system setting parses as true; BindView uses it
        /// to show the auto-reload section.
        /// </summary>
        private bool _isEnabledAutoRepayVip;

        #endregion More Settings

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var main = this.GetMain();
            // The loader covers all of GetUserData and the binding that follows.
            main.ShowProgressLoading();

            // Must finish before BindView. BindView and ItemsConfig read the fields it fills, and
            // ItemsConfig reads getAdvertiserTransaction.Success, which is null until this query
            // has run.
            await GetUserData().ConfigureAwait(false);
            BindView();
            // Cleared only after BindView and ItemsConfig have checked it. A later OnViewCreated
            // on the same kept view then skips the handler wiring.
            isFirstLoad = false;

            main.HideProgress();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (_rootView == null)
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                _rootView = inflater.Inflate(Resource.Layout.AddFunds, container, false);
                // Only a fresh inflate sets it, so the click handlers are attached once per view.
                isFirstLoad = true;
            }
            return _rootView;
        }

        private bool isFirstLoad = false;
        private void BindView()
        {
            _radioGroup = new RadioGroup(Context);
            _userAmount = _rootView.FindViewById<TextView>(Resource.Id.user_amount);
            _userCurrency = _rootView.FindViewById<TextView>(Resource.Id.usercurrency);
            _userAmountLabel = _rootView.FindViewById<TextView>(Resource.Id.user_amount_label);
            _radioGroup = _rootView.FindViewById<RadioGroup>(Resource.Id.radioGroup);
            _submitBtn = _rootView.FindViewById<Button>(Resource.Id.btnSubmit);
            _enterAmountText = _rootView.FindViewById<EditText>(Resource.Id.editText2);
            _gopaymentsbtn = _rootView.FindViewById<Button>(Resource.Id.gotopayment);

            _recurrentLinearLayout = _rootView.FindViewById<LinearLayout>(Resource.Id.recurrentLinearLayout);
            _saveReccurentPaymentConfig = _rootView.FindViewById<Button>(Resource.Id.save_reccurent_payment_config);
            _switchOnAutoPayCheckBoxValue = _rootView.FindViewById<CheckBox>(Resource.Id.switch_On_Auto_Pay__check_box);
            _selectReccurentCardDropDown = _rootView.FindViewById<Spinner>(Resource.Id.select_reccurent_card_drop_down);
            _balanceFallsBelowCurrencyLabel = _rootView.FindViewById<TextView>(Resource.Id.balance_falls_below__currency_label);
            _autoroloadCurrecnyEdit = _rootView.FindViewById<TextView>(Resource.Id.autoroload_currecny_edit);
            _balanceFallsBelowEdit = _rootView.FindViewById<EditText>(Resource.Id.balance_falls_below__edit);
            _autoroloadEdit = _rootView.FindViewById<EditText>(Resource.Id.autoroload_edit);
            _autoreloadLabel = _rootView.FindViewById<TextView>(Resource.Id.autoreload_label);
            _cardinfoLabel = _rootView.FindViewById<TextView>(Resource.Id.cardinfo_label);
            _balanceFallsBelowLabel = _rootView.FindViewById<TextView>(Resource.Id.balance_falls_below_label);
            _reccurentText = _rootView.FindViewById<TextView>(Resource.Id.reccurent_text);
            // Labels, currency texts, the card spinner and the auto-reload section visibility are
            // all set in one post to the UI thread.
            this.RunOnUi(() =>
            {
                _balanceFallsBelowEdit.Visibility = ViewStates.Visible;
                _balanceFallsBelowCurrencyLabel.Text = _defaultCurrency;
                _autoroloadCurrecnyEdit.Text = _defaultCurrency;
                _selectReccurentCardDropDown.Prompt = Strings.SelectCardLabel;
                _autoreloadLabel.Text = Strings.Reccurect_AutoReloadAccount;
                _balanceFallsBelowLabel.Text = Strings.Reccuring_BalanceFallsBelow;
                _cardinfoLabel.Text = Strings.SavedCardToPay;
                // _cardsList is still null here if the cards query failed.
                SetCardSpinnerAdapter(_selectReccurentCardDropDown, _cardsList);
                _gopaymentsbtn.Text = Strings.FundsAccount_PaymentsList;
                _userAmountLabel.Text = Strings.FragmentUserAmount;
                _enterAmountText.Hint = Strings.FundsPage_InvoiceAmount;
                _switchOnAutoPayCheckBoxValue.Text = Strings.Reccuring_SwitchToAutoAdd;
                _saveReccurentPaymentConfig.Text = Strings.Recurrent_Save;
                // When the setting is off, the section keeps whatever visibility the layout gives
                // it.
                if (_isEnabledAutoRepayVip)
                {
                    _recurrentLinearLayout.Visibility = ViewStates.Visible;
                }

            });

            string currency = string.Empty;
            // The currency is queried again here. Reading Result blocks this thread until the
            // query ends, and a failed query leaves the label blank.
            var task = Task.Run(async () => { return await new GetDefaultCurrency().Execute().ConfigureAwait(false); });
            currency = task.Result.Success ? task.Result.Data : string.Empty;

            this.RunOnUi(() =>
            {
                _userCurrency.Text = currency;
                // When GetRecurentAddFundsInfoQuery failed in GetUserData, the field stays empty
                // and the box unchecked.
                _balanceFallsBelowEdit.Text = _recurentAddFundsInfo?.AutoAddFundsMinimalBalance.ToString();
                _switchOnAutoPayCheckBoxValue.Checked = _recurentAddFundsInfo?.IsSwitchOnAutoAddFundsEnabled ?? false;
            });


            if (isFirstLoad)
                _saveReccurentPaymentConfig.Click += async (s, e) => { await ReccurentPayAsync().ConfigureAwait(false); };
            // Each input is tied to the property of CreateStoreInvoiceQuery or
            // UpdateRecurentAddFundsInfoCommand that it fills. The Execute calls in AddFundsAsync
            // and ReccurentPayAsync pass their errors to ProceedValidations.
            _enterAmountText.SetValidation<CreateStoreInvoiceQuery>(r => r.Sum);
            _radioGroup.SetValidation<CreateStoreInvoiceQuery>(r => r.PaymentMethod);
            _autoroloadEdit.SetValidation<UpdateRecurentAddFundsInfoCommand>(r => r.AutoAddFundsAmount);
            _balanceFallsBelowEdit.SetValidation<UpdateRecurentAddFundsInfoCommand>(r => r.AutoAddFundsMinimalBalance);

            // Runs after the view lookups above, because it uses _userAmount, _submitBtn,
            // _gopaymentsbtn and _radioGroup.
            ItemsConfig();
        }

        /// <summary>
        /// Saves the auto-reload settings. The card id is the spinner's selected row id, taken from
        /// the adapter set in SetCardSpinnerAdapter. The switch state is sent as is, so saving with
        /// the box unchecked still stores the amounts.
        /// </summary>
        private async Task ReccurentPayAsync()
        {
            if (string.IsNullOrEmpty(_autoroloadEdit.Text)
                || string.IsNullOrEmpty(_balanceFallsBelowEdit.Text))
            {
                this.GetMain()
                    .ShowToast(Strings.Reccurent_Fail);
                return;
            }

            // TryParse yields 0 for text it cannot read, so "abc" is sent as 0 instead of stopping
            // the save.
            float.TryParse(_autoroloadEdit.Text, out var autoReloadAmount);
            float.TryParse(_balanceFallsBelowEdit.Text, out var minimalBalance);

            UpdateRecurentAddFundsInfoCommand updateRecurentAddFundsInfoCommand =
                new UpdateRecurentAddFundsInfoCommand()
                {
                    AdvertiserId = Convert.ToInt32(PazarSettings.AdvertiserId),
                    IsSwitchOnAutoAddFundsEnabled = _switchOnAutoPayCheckBoxValue.Checked,
                    AutoAddFundsAmount = autoReloadAmount,
                    AutoAddFundsMinimalBalance = minimalBalance,
                    AutoAddFundsCardId = _selectReccurentCardDropDown.SelectedItemId
                };

            // The loader is hidden whatever the outcome; a failed save reports only through
            // ProceedValidations, with no toast.
            this.GetMain().ShowProgressLoading();
            var res = await updateRecurentAddFundsInfoCommand.Execute(error => { this.ProceedValidations(error); }).ConfigureAwait(false);
            this.GetMain().HideProgress();

            if (res.Success)
            {
                this.GetMain()
                    .ShowToast(Strings.ReccurectUpdatedSuccess);
            }
        }

        /// <summary>
        /// Builds a new adapter over the given list each time BindView runs, and keeps it in the
        /// adapter field.
        /// </summary>
        private void SetCardSpinnerAdapter(Spinner spinner, List<CardViewModel> data)
        {
            adapter = new CardSpinnerAdaper(Activity, data);
            spinner.Adapter = adapter;
        }

        /// <summary>
        /// Shows the balance and sets the submit label. It wires the submit and payments-list
        /// buttons once per inflated view, and adds payment options only while the group has no
        /// children.
        /// </summary>
        private void ItemsConfig()
        {
            // If the transaction query failed, the balance text keeps whatever it already showed.
            if (getAdvertiserTransaction.Success)
            {
                this.RunOnUi(() =>
                {
                    _userAmount.Text = getAdvertiserTransaction.Data.Balance;
                });
            }

            this.RunOnUi(() =>
            {
                _submitBtn.SetText(Strings.OK, TextView.BufferType.Normal);
            });

            if (isFirstLoad)
            {
                _submitBtn.Click += async (s, e) => { await AddFundsAsync().ConfigureAwait(false); };

                _gopaymentsbtn.Click += (s, e) => { this.GetMain().GotoUserPaymentsListFragment(); };
            }
            // Checking ChildCount keeps a reused root view from getting a second set of radio
            // buttons.
            var total = _radioGroup.ChildCount;

            if (total == 0)
            {
                AddRadioButtonsToGroup();
            }
        }

        /// <summary>
        /// Runs the queries one after another. A failed query leaves its field as it was, so after
        /// an earlier load the old values can remain. getAdvertiserTransaction and resultPayments
        /// are stored whether or not they succeeded.
        /// </summary>
        private async Task GetUserData()
        {
            getAdvertiserTransaction = await new GetAdvertiserTransactionPageQuery().Execute().ConfigureAwait(false);

            resultPayments = await new GetPaymentOptionsQuery
            {
                OptionsName = GetInvoiceOptionKey
            }.Execute().ConfigureAwait(false);

            var userCard = await new GetDefaultCardByAdvertiserIdQuery { CurrentAdvertiserId = PazarSettings.AdvertiserId }.Execute().ConfigureAwait(false);
            if (userCard.Success)
                _defaultCard = userCard.Data;

            var userCards = await new GetCardsByAdvertiserIdQuery { CurrentAdvertiserId = PazarSettings.AdvertiserId }.Execute().ConfigureAwait(false);
            if (userCards.Success)
                _cardsList = userCards.Data;

            var defaultCurrencyResponse = await new GetDefaultCurrency().Execute();
            if (defaultCurrencyResponse.Success)
                _defaultCurrency = defaultCurrencyResponse.Data;

            var recurentAddFundsInfoResult = await new GetRecurentAddFundsInfoQuery { AdvertiserId = PazarSettings.AdvertiserId }.Execute();
            if (recurentAddFundsInfoResult.Success)
                _recurentAddFundsInfo = recurentAddFundsInfoResult.Data;

            var isEnabledAutoRepayVipResult = await new GetSystemSettingQuery { Name = GetSystemSettingQuery.IsEnabledAutoRepayVip }.Execute();
            if (isEnabledAutoRepayVipResult.Success)
            {
                // Only text that bool.TryParse accepts, such as "true" or "False", sets the flag;
                // anything else ends as false. If the query fails, the earlier value stays.
                var isParsed = bool.TryParse(isEnabledAutoRepayVipResult.Data, out _isEnabledAutoRepayVip);
                if (!isParsed)
                {
                    _isEnabledAutoRepayVip = false;
                }
            }
        }

        /// <summary>
        /// Adds nothing when the options query failed or returned an empty list.
        /// </summary>
        private void AddRadioButtonsToGroup()
        {
            if (resultPayments.Success && resultPayments.Data.Count > 0)
            {
                foreach (var paymentOption in resultPayments.Data)
                {
                    var radioButton = new RadioButton(Context);
                    // The enum's numeric value becomes the view id, which AddFundsAsync turns back
                    // into AdPaymentType with Enum.TryParse.
                    radioButton.Id = (int)paymentOption;

                    // Remove(0, 14) keeps what comes after the first 14 characters. For a 16-digit
                    // number such as 1234567812345678 this leaves "78". A number of 14 characters or
                    // fewer leaves nothing.
                    string last4NumberOfDefaultCard = _defaultCard?.Number?.Remove(0, Math.Min(14, _defaultCard.Number.Length)) ?? string.Empty;

                    // The card-digit label is used only for the saved-card option, when the user
                    // is logged in and the default card yields non-empty digits. Every other case
                    // uses the enum's resource string.
                    if (paymentOption == AdPaymentType.SavedCard && PazarSettings.IsLoggedIn && !string.IsNullOrEmpty(last4NumberOfDefaultCard))
                    {
                        radioButton.Text = Strings.SavedCardToPay + " " + last4NumberOfDefaultCard;
                    }
                    else
                    {
                        radioButton.Text = paymentOption.ToResourceString();
                    }

                    // The button is created here, but the add is posted to the UI thread.
                    this.RunOnUi(() =>
                    {
                        _radioGroup.AddView(radioButton);
                    });
                }
            }
        }

        /// <summary>
        /// Creates the invoice from the typed amount and the chosen method. The amount is sent as
        /// the raw typed text, not a parsed number.
        /// </summary>
        private async Task AddFundsAsync()
        {
            if (string.IsNullOrEmpty(_enterAmountText.Text))
            {
                this.GetMain().ShowToast(Strings.FundsAddedError);
                return;
            }
            // Converts the checked button id back into AdPaymentType. With nothing checked the id
            // is -1, and the previous _selectedPaymentMethod value is kept.
            var checkedId = _radioGroup.CheckedRadioButtonId.ToString();
            if (_radioGroup.CheckedRadioButtonId != -1)
                System.Enum.TryParse(checkedId, out _selectedPaymentMethod);

            var query = new CreateStoreInvoiceQuery
            {
                PaymentMethod = _selectedPaymentMethod,
                Sum = _enterAmountText.Text,
                StoreId = Convert.ToInt32(PazarSettings.AdvertiserId)
            };

            // Validation errors go to ProceedValidations; the null check covers Execute returning
            // no result.
            var result = await query.Execute(error => { this.ProceedValidations(error); }).ConfigureAwait(false);
            if (result != null && result.Success)
            {
                await GoToPaymentPage(result.Data).ConfigureAwait(false);
            }
        }

        private async Task GoToPaymentPage(CreateStoreInvoiceQuery.Response data)
        {
            // Routes by the payment method in the response, not by _selectedPaymentMethod.
            switch (data.PaymentMethod)
            {
                case AdPaymentType.Card:
                    // Card payment opens with 0 as its first argument, plus the new invoice id.
                    this.GetMain().GoToCardPayment(0, data.InvoiceId);
                    break;

                case AdPaymentType.BankTransfer:
                    this.GetMain().GotoBankTransferDone(data.InvoiceId);
                    break;

                case AdPaymentType.SavedCard:
                    var savedCardService = new SaveCardService.SavedCardService();
                    // Charges the saved card for the invoice right away; the outcome is shown only
                    // as a toast, and the screen stays where it is.
                    var res = await savedCardService.AddFundsBySavedCard(data.InvoiceId);
                    if (!res.IsError)
                    {
                        this.GetMain().ShowToast(Strings.FundsAddedSuccessfully);
                    }
                    else
                    {
                        this.GetMain().ShowToast(Strings.FundsAddedError);
                    }
                    break;

                // These listed methods leave the screen unchanged and show no message.
                case AdPaymentType.None:
                case AdPaymentType.WebMoney:
                case AdPaymentType.PayPal:
                case AdPaymentType.IqPay:
                case AdPaymentType.Cash:
                case AdPaymentType.Invoice:
                case AdPaymentType.Bonus:
                    break;

                // Only values outside the named cases reach the not-implemented toast.
                default:
                    this.GetMain().ShowToast(Strings.Error_FunctionNotImplemented);
                    break;
            }
        }
    }
}
