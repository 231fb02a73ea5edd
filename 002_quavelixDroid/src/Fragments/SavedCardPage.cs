/*
 * Shows a form for entering a payment card and saves it either for the logged-in advertiser or as
 * encrypted data attached to the ad under review. OnViewCreated first loads the advertiser's cards
 * and then runs BindView, which fetches the payment provider and shapes the screen. For Askerbank,
 * the screen shows only an add-card button that opens a web view. For other providers, it wires up
 * the number, date and CVV fields. Text watchers format the number as groups of four digits joined
 * by '-' and the date as MM/YY. The save button then checks the input and submits it, and on
 * success goes to the page passed in the constructor.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.CardView.Widget;
using Newtonsoft.Json;
using quavelix.Data.Base;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Helpers;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Security;
using quavelix.Data.Services.SaveCardService;
using quavelix.Data.Shared;
using quavelix.Droid.Extensions;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace quavelix.Droid.Fragments
{
    public sealed class SavedCardPage : BaseFragment
    {
        #region Props

        /// <summary>
        /// FormatStringForCard inserts a separator only before a character found in this set.
        /// </summary>
        private const string Numbers = "0123456789";
        private long _adId;
        /// <summary>
        /// Separator for the card number; SaveCardBtn strips it before the number is checked.
        /// </summary>
        private static readonly char space = '-';
        /// <summary>
        /// Separator for the expiry date; ParseDate splits on it to get the month and the year.
        /// </summary>
        private static readonly char spaceDate = '/';
        private View _rootView;
        private LinearLayout _mainLayout;
        private CardView _cardView;
        private LinearLayout _savedCardLayout;
        private EditText _cardNumber;
        private EditText _cardCVVCode;
        private EditText _carddate;
        private Switch _setcardasdefault;
        private TextView _cardnumberlabel;
        private Button _addcard;
        private Button _saveCardBtn;
        private List<CardViewModel> _cards;
        private PaymentProvider _paymentProvider;
        /// <summary>
        /// Matches 13 or 16 digits starting with 4, or 16 digits starting with 51 to 55, with
        /// nothing else around them.
        /// </summary>
        private readonly string CardNumberRegexPattern = "^(?:4[0-9]{12}(?:[0-9]{3})?|5[1-5][0-9]{14})$";
        private RedirectPage _redirectPage;
        private VipItemModel _vipItemModel;
        /// <summary>
        /// Encrypts the card JSON when the user is not logged in.
        /// </summary>
        RsaCrypto _rsaCrypto;
        /// <summary>
        /// Set only by LoadPageData; it stays false when the card query fails.
        /// </summary>
        bool _isUserHasCards = false;

        #endregion


        #region Lifecycle
        /// <summary>
        /// The redirect target and the plan or ad it needs are kept for GoRedirect after a card is
        /// saved.
        /// </summary>
        public SavedCardPage(RedirectPage redirectPage = RedirectPage.None, VipItemModel vipItemModel = null, long adId = 0)
        {
            _redirectPage = redirectPage;
            _vipItemModel = vipItemModel;
            _adId = adId;
            _rsaCrypto = new RsaCrypto();
        }

        /// <summary>
        /// Used when the system recreates the page; OnCreate reads the redirect, plan and ad back.
        /// </summary>
        public SavedCardPage() : this(RedirectPage.None) { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The keys match OnSaveInstanceState. A null plan was stored as JSON "null" and reads
            // back as null.
            if (savedInstanceState != null)
            {
                _redirectPage = (RedirectPage)savedInstanceState.GetInt("redirectPage");
                _vipItemModel = JsonConvert.DeserializeObject<VipItemModel>(savedInstanceState.GetString("vipItemModel"));
                _adId = savedInstanceState.GetLong("adId");
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutInt("redirectPage", (int)_redirectPage);
            outState.PutString("vipItemModel", JsonConvert.SerializeObject(_vipItemModel));
            outState.PutLong("adId", _adId);
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// A cached view is returned as it is, so the toolbar title is set only on the first
        /// inflate.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.fragment_savedcard_layout, container, false);
                this.GetMain().SetToolbarTitle(Strings.SavedCard_HeaderText);
                // Only a fresh inflate sets it, so the form handlers are attached once per view.
                isFirstLoad = true;
            }

            return _rootView;
        }

        private bool isFirstLoad = false;
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Cards are loaded here, without blocking the screen, so the view binds against the
            // current list.
            await LoadPageData();
            // The options menu, which links to the saved cards list, is enabled only when the
            // advertiser already has at least one card and is logged in.
            if (_isUserHasCards)
            {
                HasOptionsMenu = PazarSettings.IsLoggedIn;
            }
            // isFirstLoad is reset only after binding finishes, so BindView attaches the handlers
            // once.
            await BindView().ConfigureAwait(false);
            isFirstLoad = false;
        }


        /// <summary>
        /// Item 0 is made visible each time the menu is prepared.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            menu.GetItem(0).SetVisible(true);
            base.OnPrepareOptionsMenu(menu);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.savedCardsMenu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Every item is reported as handled, but only items in group 0 open the saved cards list.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.GroupId)
            {
                case 0:
                    this.GetMain().GotoUserSavedCards();
                    break;
            }
            return true;
        }

        /// <summary>
        /// On a failed query, _cards and _isUserHasCards keep their earlier values.
        /// </summary>
        private async Task LoadPageData()
        {
            var userCards = await new GetCardsByAdvertiserIdQuery
            {
                CurrentAdvertiserId = PazarSettings.AdvertiserId
            }.Execute().ConfigureAwait(false);

            if (userCards.Success)
            {
                _cards = userCards.Data;
                _isUserHasCards = _cards.Count > 0;
            }

           
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Views are looked up again on each call, but the event handlers below are attached only
        /// while isFirstLoad is set.
        /// </summary>
        private async Task BindView()
        {
            _mainLayout = _rootView.FindViewById<LinearLayout>(Resource.Id.saveCardMainLayout);
            _cardView = _rootView.FindViewById<CardView>(Resource.Id.cardView1);
            _savedCardLayout = _rootView.FindViewById<LinearLayout>(Resource.Id.savedCardLayout);
            _cardNumber = _rootView.FindViewById<EditText>(Resource.Id.cardnumber);
            _cardCVVCode = _rootView.FindViewById<EditText>(Resource.Id.cvv);
            _carddate = _rootView.FindViewById<EditText>(Resource.Id.carddate);
            _setcardasdefault = _rootView.FindViewById<Switch>(Resource.Id.setcardasdefault);
            _cardnumberlabel = _rootView.FindViewById<TextView>(Resource.Id.cardnumberlabel);
            _saveCardBtn = _rootView.FindViewById<Button>(Resource.Id.saveCardBtn);

            // If the query fails, _paymentProvider keeps its earlier value, which decides which
            // layout stays.
            var paymentProvider = await new GetPaymentProviderQuery().Execute();
            if (paymentProvider.Success) { _paymentProvider = paymentProvider.Data; }

            this.GetMain().RunOnUi(() =>
            {
                _setcardasdefault.Visibility = _isUserHasCards ? ViewStates.Visible : ViewStates.Invisible;
                _cardnumberlabel.Text = Strings.Cardlabel;
            });
            _addcard = _rootView.FindViewById<Button>(Resource.Id.addcardbtn);
            this.GetMain().RunOnUi(() =>
            {
                _cardView.CardBackgroundColor = Android.Content.Res.ColorStateList.ValueOf(new Android.Graphics.Color(127, 151, 153));
                _cardView.Radius = 15.0f;
                _addcard.Text = Strings.AddCard;
                _setcardasdefault.Text = Strings.SavedCard_SetAsDefaultLabel;
                _savedCardLayout.Visibility = ViewStates.Visible;
                // For other providers, the add button is removed from the layout here and the card
                // form stays.
                if (_paymentProvider != PaymentProvider.Askerbank)
                    _mainLayout.RemoveView(_addcard);
                _cardNumber.Hint = Strings.CardNumberHint;
                _saveCardBtn.Text = Strings.SaveCardBtnLabel;
            });

            // For Askerbank, cards are added through the web view, so the inline form layout is
            // removed and no form handlers are attached.
            if (_paymentProvider == PaymentProvider.Askerbank)
            {
                _addcard.Visibility = ViewStates.Visible;
                if (isFirstLoad)
                    _addcard.Click += (s, e) =>
                    {
                        this.GetMain().GoToAddCardWebViewFragment();
                    };
                _mainLayout.RemoveView(_savedCardLayout);
                return;
            }

            // A view bound before keeps its handlers.
            if (!isFirstLoad)
                return;
            // Entering a field clears the red tint that SetCardColorRed or a failed check left on
            // it.
            _cardNumber.FocusChange += (s, e) =>
             {
                 this.GetMain().RunOnUi(() =>
                 {
                     _cardNumber.Background.ClearColorFilter();
                 });
             };
            _cardCVVCode.FocusChange += (s, e) =>
            {
                this.GetMain().RunOnUi(() =>
                {
                    _cardCVVCode.Background.ClearColorFilter();
                });
            };
            // These handlers rewrite the text as the user types. See FormatStringForCard.
            _cardNumber.AfterTextChanged += CardTextChanged;
            _carddate.AfterTextChanged += CardDateTextChanged;
            _saveCardBtn.Click += async (s, e) =>
             {
                 await SaveCardBtn().ConfigureAwait(false);
             };
        }

        private async Task SaveCardBtn()
        {
            var cardModel = new CardModel();
            cardModel.AdvertiserId = PazarSettings.AdvertiserId;
            // The '-' separators are removed so that the regex sees only digits, for example
            // "4111-1111-1111-1111" becomes 16 digits.
            var cardNumber = _cardNumber.Text.Replace("-", "");

            cardModel.Number = cardNumber;
            ProceedPaymentValidation();
            _cardNumber.SetValidation<CardModel>(p => p.Number);
            _cardCVVCode.SetValidation<CardModel>(p => p.CvvCode);
            _carddate.SetValidation<CardModel>(p => p.ExpirationDateYear);
            _carddate.SetValidation<CardModel>(p => p.ExpirationDateMonth);


            // Only the card number check stops the save and tints the field red. The earlier calls
            // just mark empty fields.
            var result = ValidateCardNumber(cardModel);
            if (!result)
            {
                this.GetMain().ShowToast(Strings.CardNumberInvalid);
                SetCardColorRed();
                return;
            }

            var cardModelVM = new CardModelVM();
            // FormatStringForCard turns the digits "1225" into "12/25", which is 5 characters.
            // Anything shorter cannot yet hold both a month and a year.
            if (_carddate.Text.Length < 5)
            {
                this.GetMain().ShowToast("Card expiration date is in wrong format, please check it");
                return;
            }
            cardModel.CvvCode = _cardCVVCode.Text;
            // ParseDate fills the month and the year only when the text contains a '/'.
            ParseDate(cardModel);
            // Without a CVV (its field already shows the error) or a month and year the card is
            // not sent.
            if (string.IsNullOrEmpty(cardModel.CvvCode))
                return;
            if (string.IsNullOrEmpty(cardModel.ExpirationDateMonth) || string.IsNullOrEmpty(cardModel.ExpirationDateYear))
            {
                this.GetMain().ShowToast("Card expiration date is in wrong format, please check it");
                return;
            }
            cardModel.IsDefault = _setcardasdefault.Checked;
            cardModelVM.Model = cardModel;
            var _addCardCommand = new AddCardCommand();
            _addCardCommand.Card = cardModel;

            // A logged-in user's card is stored through the card service and then the page
            // redirects. Otherwise the card goes with the ad review request.
            if (PazarSettings.IsLoggedIn)
            {
                var savedCardService = new SavedCardService();
                var AddResult = await savedCardService.AddCardSecureAsync(new CardModelVM()
                {
                    Model = _addCardCommand.Card
                });

                if (AddResult)
                {
                    this.GetMain().ShowToast(Strings.CardSuccessfullyAdded);
                    ClearFields();
                    GoRedirect(_redirectPage);
                    return;
                }
                this.GetMain().ShowToast(Strings.SavedCardSaveMessageError);
            }
            else
            {
                // The card JSON is RSA-encrypted as bytes from Encoding.Default and attached to
                // the shared ad review request before that request runs.
                string jsonCard = JsonConvert.SerializeObject(_addCardCommand.Card);
                byte[] encodedData = _rsaCrypto.Encrypt(Encoding.Default.GetBytes(jsonCard));

                StaticPersistance.Instance.ReviewAd.SafeCardData = encodedData;
                // Errors from the request are passed to ProceedValidations so the fields can show
                // them.
                var result2 = await StaticPersistance.Instance.ReviewAd.Execute((error) =>
                {
                    this.ProceedValidations(error);
                }).ConfigureAwait(false);

                if (result2.Success)
                {
                    this.GetMain().ShowToast(Strings.Payment_Success);
                    this.GetMain().GotoHome();
                    return;
                }

                this.GetMain().ShowToast(Strings.SavedCardSaveMessageError);
                return;
            }
        }

        private void GoRedirect(RedirectPage redirectPage)
        {
            switch (redirectPage)
            {
                case RedirectPage.PayForVip:
                    this.GetMain().GoToSelectpaymentPage(_vipItemModel);
                    break;
                case RedirectPage.PayAd:
                    this.GetMain().GotoEditAd(_adId);
                    break;
                // With no redirect target, the user stays on the page with an empty form.
                default:
                    ClearFields();
                    break;
            }
        }

        private void ClearFields()
        {
            _cardNumber.Text = string.Empty;
            _cardCVVCode.Text = string.Empty;
            _carddate.Text = string.Empty;
        }

        private void ParseDate(CardModel cardModel)
        {
            var expirationDates = _carddate.Text.Split(spaceDate);

            // Text with no '/' leaves the month and year unset, and SaveCardBtn then stops with a
            // toast. For "12/25" the month is "12" and the year is "25".
            if (expirationDates.Length > 1)
            {
                cardModel.ExpirationDateMonth = expirationDates[0];
                cardModel.ExpirationDateYear = expirationDates[1];
            }
        }

        private void ProceedPaymentValidation()
        {
            // These checks only mark the fields with errors; saving is stopped by the card number,
            // date and CVV checks in SaveCardBtn.
            if (string.IsNullOrEmpty(_cardNumber.Text))
            {
                this.GetMain().RunOnUi(() =>
                {
                    _cardNumber.Error = Strings.Validation_CardNumber_Required;
                });
            }

            if (string.IsNullOrEmpty(_cardCVVCode.Text))
            {
                this.GetMain().RunOnUi(() =>
                {
                    _cardCVVCode.Error = Strings.Validation_CardCvvNumber_Required;
                });
            }
        }

        /// <summary>
        /// The red tint stays until the field gets or loses focus, which clears it.
        /// </summary>
        private void SetCardColorRed()
        {
            this.GetMain().RunOnUi(() =>
            {
                _cardNumber.Background.SetColorFilter(Color.ParseColor("#ff0000"), PorterDuff.Mode.SrcIn);
            });
        }

        private bool ValidateCardNumber(CardModel cardModel)
        {
            var regex = new Regex(CardNumberRegexPattern, RegexOptions.CultureInvariant);
            // A null model or number is matched as an empty string, which the pattern rejects.
            var match = regex.IsMatch(cardModel?.Number ?? string.Empty);
            return match;
        }

        /// <summary>
        /// Groups of four digits: a separator belongs at indexes 4, 9, 14 and so on.
        /// </summary>
        private void CardTextChanged(object sender, AfterTextChangedEventArgs args)
        {
            var formattedText = args.Editable;
            if (formattedText is null) return;
            
            FormatStringForCard(formattedText, 5, space);
        }

        /// <summary>
        /// Month and year: a separator belongs at index 2, giving "MM/YY".
        /// </summary>
        private void CardDateTextChanged(object sender, AfterTextChangedEventArgs args)
        {
            var formattedText = args.Editable;
            if (formattedText is null) return;

            FormatStringForCard(formattedText, 3, spaceDate);
        }

        /// <summary>
        /// Edits the text in place. For position 5, typing "12345" leaves step one with nothing to
        /// remove. Step two finds the digit '5' at index 4 and inserts '-' there, giving "1234-5".
        /// Changing the editable raises AfterTextChanged again, and that pass finds the separators
        /// already in place.
        /// </summary>
        private static void FormatStringForCard(IEditable s, int position, char separator)
        {
            // Step one removes separators that are out of place or at the end.
            for (int i = 0; i < s.Length();)
            {
                // A separator is kept only at indexes 4, 9, 14, ... (for position 5) and never as
                // the last character, so deleting a digit also removes the separator before it.
                if (separator == s.CharAt(i) && ((i + 1) % position != 0 || i + 1 == s.Length()))
                    s.Delete(i, i + 1);
                else
                    i++;
            }

            // Step two visits each index where a separator belongs. A digit found there means the
            // separator is missing, so one is inserted before it, shifting the digit right.
            for (int i = position - 1; i < s.Length(); i += position)
            {
                char c = s.CharAt(i);
                if (Numbers.IndexOf(c) >= 0)
                    s.Insert(i, separator + string.Empty);
            }
        }
        #endregion
    }
}
