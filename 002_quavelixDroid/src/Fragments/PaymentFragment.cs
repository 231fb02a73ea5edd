/*
 * Loads one saved card, shows it for editing, and sends the edited card to a save service.
 * OnViewCreated awaits LoadData, which queries by the card's id, decrypts the returned data with
 * RsaCrypto and deserializes the JSON into a view model; BindView then finds the views, fills the
 * number and date, and wires live formatting and the save button. UpdateCardBtn builds a CardModel
 * from the fields, checks number, date, CVV and parsed month and year in turn, and reports the
 * service's result in a toast. Order matters: _rsaCrypto is created in OnCreateView before
 * LoadData uses it.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AndroidX.CardView.Widget;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using quavelix.Data.Models;
using quavelix.Data.Res;
using quavelix.Data.Security;
using quavelix.Data.Services.SaveCardService;
using quavelix.Data.Shared;
using quavelix.Droid.Extensions;
using quavelix.Droid.Services.CardFormatService;
using quavelix.Data.Queries;
using quavelix.Data.Base;

namespace quavelix.Droid.Fragments
{
    public class PaymentFragment : BaseFragment
    {
        private readonly ICardFormatService _cardFormatService;
        private RsaCrypto _rsaCrypto;

        private View _view;
        private CardView _cardView;
        private EditText _cardNumber;
        private EditText _cardCVVCode;
        private EditText _carddate;
        private Button _saveCardBtn;

        /// <summary>
        /// Only this model's Id is used, to pick the card to load, and only the Id survives
        /// recreation.
        /// </summary>
        private CardViewModel _cardViewModel;
        /// <summary>
        /// The decrypted card; stays null if the query does not succeed.
        /// </summary>
        private CardViewModel _userCardViewModel;
        

        /// <summary>
        /// Matches 13 or 16 digits starting with 4, or 16 digits starting with 51 to 55; for
        /// example "4111111111111111" is 4 plus 12 plus 3 digits and matches, while
        /// "5011111111111111" fails.
        /// </summary>
        private readonly string CardNumberRegexPattern = "^(?:4[0-9]{12}(?:[0-9]{3})?|5[1-5][0-9]{14})$";

        /// <summary>
        /// Chains to the parameterless constructor so the format service exists on both paths.
        /// </summary>
        public PaymentFragment(CardViewModel cardViewModel) : this()
        {
            _cardViewModel = cardViewModel;
        }

        /// <summary>
        /// Used when the system recreates the fragment; OnCreate reads the card's id back.
        /// </summary>
        public PaymentFragment()
        {
            _cardFormatService = new CardFormatService();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The bundle is non-null only when the fragment is recreated; then just the id is
            // restored and LoadData fetches the rest.
            if (savedInstanceState != null)
                _cardViewModel = new CardViewModel { Id = savedInstanceState.GetLong("cardId") };
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Lets OnCreate rebuild the card id after the system recreates the fragment.
            outState.PutLong("cardId", _cardViewModel.Id);
            base.OnSaveInstanceState(outState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _view = inflater.Inflate(Resource.Layout.add_new_card, null);

            this.GetMain().SetToolbarTitle("Update card");

            _rsaCrypto = new RsaCrypto();

            return _view;
        }

        /// <summary>
        /// BindView runs only after LoadData finishes, so the fields are filled from loaded data;
        /// the framework does not await this method.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            await LoadData();
            BindView();
        }

        private async Task LoadData()
        {
            var query = new GetPrivateCardByIdSafeQuery()
            {
                CardId = _cardViewModel.Id
            };

            var result = await query.Execute();

            if (result.Success)
            {
                var encodedCard = result.Data;
                // The decrypted bytes become text, which must be JSON for a CardViewModel.
                var decodedCard = System.Text.Encoding.Default.GetString(_rsaCrypto.Decrypt(encodedCard));
                _userCardViewModel = JsonConvert.DeserializeObject<CardViewModel>(decodedCard);
            }
        }

        public void BindView()
        {
            _cardView = _view.FindViewById<CardView>(Resource.Id.cardViewTop);
            _cardNumber = _view.FindViewById<EditText>(Resource.Id.cardNumberTextBox);
            _cardCVVCode = _view.FindViewById<EditText>(Resource.Id.cardCVVCodeTextBox);
            _carddate = _view.FindViewById<EditText>(Resource.Id.carddateTextBox);
            _saveCardBtn = _view.FindViewById<Button>(Resource.Id.saveCardBtn);

            this.RunOnUi(() =>
            {
                _cardNumber.Hint = Strings.CardNumberHint;
                _cardView.CardBackgroundColor = ColorStateList.ValueOf(new Color(127, 151, 153));
                _cardView.Radius = 15;

                _cardNumber.Text = _userCardViewModel?.Number;
                // Null parts interpolate as empty, so with no loaded card the date shows "/";
                // month "07" and year "27" give "07/27".
                _carddate.Text = $"{_userCardViewModel?.ExpirationDateMonth}/{_userCardViewModel?.ExpirationDateYear}";
            });

            _cardNumber.AfterTextChanged += CardTextChanged;
            _carddate.AfterTextChanged += CardDateTextChanged;
            _saveCardBtn.Click += async (s, e) => { await UpdateCardBtn().ConfigureAwait(false); };
        }

        private async Task UpdateCardBtn()
        {
            CardModel _cardModel = new CardModel();

            _cardModel.AdvertiserId = CymerioSettings.AdvertiserId;

            // Dashes are removed before the regex check; a space separator, if that is what the
            // formatter inserts, stays and makes the check fail.
            var cardNumber = _cardNumber.Text.Replace("-", "");

            _cardModel.Number = cardNumber;

            _cardNumber.SetValidation<CardModel>(p => p.Number);
            _cardCVVCode.SetValidation<CardModel>(p => p.CvvCode);
            _carddate.SetValidation<CardModel>(p => p.ExpirationDateYear);

            // Checks run in this order and the first failure shows a toast and returns without
            // calling the service.
            if (!ValidateCardNumber(_cardModel))
            {
                this.GetMain().ShowToast(Strings.CardNumberInvalid);
                return;
            }
            else if (_carddate.Text.Length < 5)
            {
                this.GetMain().ShowToast("Card expiration date is in wrong format, please check it");
                return;
            }

            _cardModel.AdvertiserId = CymerioSettings.AdvertiserId;
            // The number goes to the service as validated, without the formatter's separators.
            _cardModel.Number = cardNumber;
            _cardModel.CvvCode = _cardCVVCode.Text;

            // If the date has no separator, the expiry month and year are left unset, and without
            // them or a CVV the card is not sent.
            ParseDate(_cardModel);
            if (string.IsNullOrEmpty(_cardModel.CvvCode))
            {
                this.GetMain().ShowToast(Strings.Validation_CardCvvNumber_Required);
                return;
            }
            if (string.IsNullOrEmpty(_cardModel.ExpirationDateMonth) || string.IsNullOrEmpty(_cardModel.ExpirationDateYear))
            {
                this.GetMain().ShowToast("Card expiration date is in wrong format, please check it");
                return;
            }
            
            // A new service is created for each click.
            SavedCardService _savedCardService = new SavedCardService();

            var result = await _savedCardService.UpdateCardAsync(_cardModel);

            if (result)
            {
                this.GetMain().ShowToast(Strings.CardSuccessfullyAdded);
            }
            else
            {
                this.GetMain().ShowToast(Strings.SavedCardSaveMessageError);
            }
        }

        /// <summary>
        /// Each edit reformats the number field in place through the format service with its Space
        /// separator; the date field below does the same with SpaceDate.
        /// </summary>
        private void CardTextChanged(object sender, AfterTextChangedEventArgs args)
        {
            if (args.Editable != null)
                _cardFormatService.FormatStringForCard(args.Editable, 5, _cardFormatService.Space);
        }

        private void CardDateTextChanged(object sender, AfterTextChangedEventArgs args)
        {
            if (args.Editable != null)
                _cardFormatService.FormatStringForCard(args.Editable, 3, _cardFormatService.SpaceDate);
        }

        private bool ValidateCardNumber(CardModel cardModel)
        {
            var regex = new Regex(CardNumberRegexPattern, RegexOptions.ECMAScript);

            // A null model or number is checked as the empty string, which never matches, so the
            // result is false.
            var result = regex.IsMatch(cardModel?.Number ?? string.Empty);

            return result;
        }

        private void ParseDate(CardModel cardModel)
        {
            // Text with month, separator and year, such as "07", SpaceDate, "27", splits into
            // month "07" and year "27"; parts past the second are ignored.
            var date = _carddate.Text.Split(_cardFormatService.SpaceDate);
            if (date.Length > 1)
            {
                cardModel.ExpirationDateMonth = date[0];
                cardModel.ExpirationDateYear = date[1];
            }
        }
    }
}
