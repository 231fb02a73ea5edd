/*
 * Lets the user choose what to do with an existing ad: change and renew it, renew it quickly, or
 * delete it. The choice is then carried through to payment when one is needed. OnViewCreated binds
 * the controls once and then runs CheckAccount. CheckAccount loads the ad's modify command and
 * decides whether the user must log in first or may pick an action (and, for ads not tied to an
 * account, enter the listing password). _Continue writes the chosen action and the encrypted
 * password into that command, then either opens a PaymentDialog or calls DialogOnOnComplete
 * directly. DialogOnOnComplete executes the command and routes to the next screen by action and
 * payment type. _command is the state shared by these steps, so nothing proceeds until
 * CheckAccount has set it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Helpers.CryptoHelper;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Droid.Dialogs;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
	public class EditAdFragment : BaseFragment
	{

		#region [ Local Private Fields ]

		private RadioGroup _selectedAction;
		private RadioButton _radioRemove;
		private RadioButton _radioChangeRenew;
		private RadioButton _radioQuickRenewal;
		private LinearLayout _passwordContainer;
		private EditText _listingPassword;
		private LinearLayout _loginText;
		private Button _btnNext;
		private Button _btnForgotPassword;
		private Button _btnLogin;
		private TextView _alertText;
		private Android.Views.View _rootView;
		/// <summary>
		/// Set true only when OnCreateView inflates a new root view, and cleared in OnViewCreated.
		/// This way BindView attaches its event handlers once, even when the cached view is shown
		/// again.
		/// </summary>
		private bool isFirstLoad;

		#endregion

		
		#region [ Ctor ]
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="adId">ilan Id</param>
		public EditAdFragment(long adId)
		{
			// AdId is the only input. It must be set before the view is created, because
			// CheckAccount queries with it.
			this.AdId = adId;
			// Keeps this instance, and with it AdId, _command and the cached root view, across
			// configuration changes.
			RetainInstance = true;
		}

		/// <summary>
		/// Used by the Android runtime when it wraps an existing Java object; AdId stays zero on
		/// this path.
		/// </summary>
		public EditAdFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public EditAdFragment()
		{

		}
		
		#endregion	
		
		
		#region [ Injected Views ]
		
		/// <summary>
		/// Gets RadioGroup instance
		/// </summary>
		public RadioGroup SelectedAction => _selectedAction ?? (_selectedAction = this.FindViewById<RadioGroup>(Resource.Id.selectedAction));

		/// <summary>
		/// Gets RadioButton instance
		/// </summary>
		public RadioButton RadioRemove => _radioRemove ?? (_radioRemove = this.FindViewById<RadioButton>(Resource.Id.radio_remove));

		/// <summary>
		/// Gets RadioButton instance
		/// </summary>
		public RadioButton RadioChangeRenew => _radioChangeRenew ?? (_radioChangeRenew = this.FindViewById<RadioButton>(Resource.Id.radio_change_renew));

		/// <summary>
		/// Gets RadioButton instance
		/// </summary>
		public RadioButton RadioQuickRenewal => _radioQuickRenewal ?? (_radioQuickRenewal = this.FindViewById<RadioButton>(Resource.Id.radio_quickrenewal));

		/// <summary>
		/// Gets LinearLayout instance
		/// </summary>
		public LinearLayout PasswordContainer => _passwordContainer ?? (_passwordContainer = this.FindViewById<LinearLayout>(Resource.Id.passwordContainer));

		/// <summary>
		/// Gets EditText instance
		/// </summary>
		public EditText ListingPassword => _listingPassword ?? (_listingPassword = this.FindViewById<EditText>(Resource.Id.listingPassword));

		/// <summary>
		/// Gets LinearLayout instance
		/// </summary>
		public LinearLayout LoginText => _loginText ?? (_loginText = this.FindViewById<LinearLayout>(Resource.Id.login_text));

		/// <summary>
		/// Gets Button instance
		/// </summary>
		public Button BtnNext => _btnNext ?? (_btnNext = this.FindViewById<Button>(Resource.Id.btnNext));

		/// <summary>
		/// Gets Button instance
		/// </summary>
		public Button BtnForgotPassword => _btnForgotPassword ?? (_btnForgotPassword = this.FindViewById<Button>(Resource.Id.btnForgotPassword));

		/// <summary>
		/// Gets Button instance
		/// </summary>
		public Button BtnLogin => _btnLogin ?? (_btnLogin = this.FindViewById<Button>(Resource.Id.btnLogin));

		/// <summary>
		/// Gets TextView instance
		/// </summary>
		public TextView AlertText => _alertText ?? (_alertText = this.FindViewById<TextView>(Resource.Id.alertText));
		
		#endregion
	
		// Define a password
		private readonly string Password = "<encryption-password>";

		// Define salt
		private readonly byte[] Salt = new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

		/// <summary>
		/// Ad id
		/// </summary>
		public long AdId;

		/// <summary>
		/// Ad Information
		/// </summary>
		private AdModifyCommand _command;

		/// <summary>
		/// Crypto helper
		/// </summary>
		private ICryptoHelper _cryptoHelper;

		#region [ Base Override Methods ]

		/// <summary>
		/// Runs when the fragment is resumed
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();
			// Runs on every resume, so the title is set again whenever the user comes back to this
			// fragment.
			this.GetMain().SetToolbarTitle(Strings.Fragment_EditAd_Title);
		}

		/// <summary>
		/// To initialize UI of the fragment
		/// Runs before "OnViewCreated" and after "OnCreate"
		/// </summary>
		/// <param name="inflater"></param>
		/// <param name="container"></param>
		/// <param name="savedInstanceState"></param>
		/// <returns>root view</returns>
		public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Returning the cached view reuses the same widgets and the lazily found references
			// above. isFirstLoad stays false, so handlers are not bound twice.
			if (_rootView != null)
				return _rootView;

			// İlk Defa Oluşturduysa
			_rootView = inflater.Inflate(Resource.Layout.fragment_edit_ad, container, false);
			isFirstLoad = true;

			return _rootView;
		}

		/// <summary>
		/// Runs after OnCreateView
		/// </summary>
		/// <param name="view">root view</param>
		/// <param name="savedInstanceState">A mapping from String keys to various Parcelable values</param>
		public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
		{
			// When the user returns after BtnLogin sent them to log in, the flag is cleared and
			// the fragment pops itself instead of showing the form. This return happens before
			// base.OnViewCreated is called.
			if (PazarSettings.IsRedirectedToAuthorize)
			{
				PazarSettings.IsRedirectedToAuthorize = false;
				this.GetMain().OnBackPressed();
				return;
			}

			base.OnViewCreated(view, savedInstanceState);

			#region [ bind ]
			
			// İlk defa yükleniyorsa şu alanları tetikle
			if (isFirstLoad)
			{
				this.isFirstLoad = false;

				BindView();
			}
			
			#endregion

			// Runs on every view creation, not only the first. The ad is reloaded and control
			// visibility is refreshed each time the view is shown.
			TaskExt.RunSafe(() => CheckAccount());
		}

		#endregion

		#region [ Custom Methods ]
		
		/// <summary>
		/// Binds extends to the fragment
		/// </summary>
		private void BindView()
		{
			// Ties the password field to the validation rules of AdModifyCommand.Password.
			ListingPassword.SetValidation<AdModifyCommand>(r => r.Password);

			BtnForgotPassword.Click += (sender, args) => { this.GetMain().GotoForgotPassword(); };

			// Each radio button's Tag holds its DoEditSelectAction as an int. _Continue casts the
			// Tag straight back to that enum, so it must stay an int.
			RadioChangeRenew.Tag = (int) DoEditSelectAction.Renew;
			RadioQuickRenewal.Tag = (int) DoEditSelectAction.Renewal;
			RadioRemove.Tag = (int) DoEditSelectAction.Delete;

			RadioChangeRenew.Click += RadioChangeRenewOnClick;
			RadioQuickRenewal.Click += RadioChangeRenewOnClick;
			RadioRemove.Click += RadioChangeRenewOnClick;

			// The actions and the Next button stay hidden until CheckAccount decides which
			// controls this user may use.
			RadioChangeRenew.Visibility = ViewStates.Invisible;
			RadioQuickRenewal.Visibility = ViewStates.Invisible;
			RadioRemove.Visibility = ViewStates.Invisible;
			BtnNext.Visibility = ViewStates.Invisible;

			// _Continue runs on a worker thread, which is why the view changes inside it go
			// through RunOnUi.
			BtnNext.Click += (o, args) => Task.Run(_Continue);

			BtnLogin.Click += (o, args) =>
			{
				// This flag makes OnViewCreated pop this fragment when the user comes back from
				// the login screen.
				PazarSettings.IsRedirectedToAuthorize = true;
				this.GetMain().GotoLogin();
			};
		}

		/// <summary>
		/// On a failed query, the error callback shows the validation messages and navigates home.
		/// Progress is still hidden, and the method stops before any visibility change. Because of
		/// ConfigureAwait(false), the rest may run off the UI thread, so view changes are wrapped
		/// in RunOnUi.
		/// </summary>
		private async Task CheckAccount()
		{
			this.GetMain().ShowProgressLoading();

			var result = await new GetAdForModifyQuery
			{
				Id = AdId
			}.Execute(error =>
			{
				this.ProceedValidations(error);
				this.GetMain().GotoHome();
			}).ConfigureAwait(false);

			this.GetMain().HideProgress();

			if (!result.Success)
				return;

			_command = result.Data;

			// An account ad that belongs to another advertiser gets only the login prompt. The
			// toast and alert appear only when someone is already logged in, meaning they are
			// logged in as a different advertiser. CheckUserAd and UserAdId are recorded in
			// PazarSettings for later use.
			if (_command.AdvertiserId != PazarSettings.AdvertiserId && _command.IsAccount)
			{
				this.RunOnUi(() =>
				{
					if (PazarSettings.IsLoggedIn)
						Activity.ShowToast(Strings.Fragment_AdEdit_Alert_Login);

					SelectedAction.Visibility = ViewStates.Gone;
					PasswordContainer.Visibility = ViewStates.Gone;
					BtnNext.Visibility = ViewStates.Gone;
					LoginText.Visibility = ViewStates.Visible;
					BtnLogin.Visibility = ViewStates.Visible;
					AlertText.Visibility = PazarSettings.IsLoggedIn ? ViewStates.Visible : ViewStates.Gone;
					PazarSettings.CheckUserAd = true;
					PazarSettings.UserAdId = _command.AdvertiserId;
				});
			} 
			else
			{
				this.RunOnUi(() =>
				{
					// The password field and the forgot-password link appear only for ads without
					// an account, because account ads never read the typed password in _Continue.
					PasswordContainer.Visibility = _command.IsAccount ? ViewStates.Gone : ViewStates.Visible;
					BtnForgotPassword.Visibility = _command.IsAccount ? ViewStates.Gone : ViewStates.Visible;
					SelectedAction.Visibility = ViewStates.Visible;
					RadioChangeRenew.Visibility = ViewStates.Visible;
					RadioQuickRenewal.Visibility = ViewStates.Visible;
					RadioRemove.Visibility = ViewStates.Visible;
					BtnNext.Visibility = ViewStates.Visible;
					LoginText.Visibility = ViewStates.Gone;
					BtnLogin.Visibility = ViewStates.Gone;
					AlertText.Visibility = ViewStates.Gone;
				});
			}
		}

		private void RadioChangeRenewOnClick(object sender, EventArgs eventArgs)
		{
		}

		private async Task _Continue()
		{
			// CheckedRadioButtonId is negative when no button is selected, so checkedRadio is null
			// in that case.
			var checkedRadio = SelectedAction.CheckedRadioButtonId >= 0 ? SelectedAction.FindViewById<RadioButton>(SelectedAction.CheckedRadioButtonId) : null;

			if (checkedRadio == null)
			{
				Activity.ShowToast(Strings.Validation_SelectAction);
				return;
			}

			// _command is null until CheckAccount succeeds, so a tap before then does nothing.
			if (_command == null)
				return;

			// Example: a selected RadioRemove carries the Tag (int)DoEditSelectAction.Delete, so
			// DoAction becomes Delete.
			_command.DoAction = (DoEditSelectAction)(int)checkedRadio.Tag;
			
			// Account ads take a fixed string here, and only ads without an account use the text
			// typed into ListingPassword.
			_command.Password = _command.IsAccount ? "mobqweqwe" : ListingPassword.Text;

            _cryptoHelper = new CryptoHelper();

			// An empty or whitespace password marks the field with an error and shows a toast, and
			// no request is sent.
			if (string.IsNullOrWhiteSpace(_command.Password))
			{
				this.RunOnUi(() =>
				{
					ListingPassword.Error = Strings.Validation_Password_Required;
					Activity.ShowToast(Strings.Error_ValidationOccurs);
				});
				return;
			}

			// Encryption happens only after the empty check. It uses this fragment's Password and
			// Salt fields and replaces the plain value on the command.
			_command.Password = _cryptoHelper.EncryptAes(_command.Password, Password, Salt);

			// The default card is fetched before the branch, but only the paid Renewal dialog uses
			// it. If the query fails, the dialog gets an empty string.
			var defaultCardNumber = await new GetDefaultCardByAdvertiserIdQuery
			{
				CurrentAdvertiserId = PazarSettings.AdvertiserId
			}.Execute();

			switch (_command.DoAction)
			{
				case DoEditSelectAction.Renewal:

					// The price is parsed with the en-US culture, so "12.50" reads as 12.50
					// whatever the device locale is. Text that cannot be parsed counts as 0.
					if (!decimal.TryParse(_command.ModifyPriceValue, NumberStyles.Any, new CultureInfo("en-US"), out var price))
						price = 0;

					// Payment is needed when the price is above zero or any extra is chosen.
					// Example: a price of "0" with no extras skips the dialog. In the dialog,
					// OnComplete passes the chosen payment type on to DialogOnOnComplete.
					if (price > 0 || _command.IsAnyExtra())
					{
						this.RunOnUi(() =>
						{
							var dialog = new PaymentDialog
							{
                                ShowPassword = false,
                                Balance = _command.Balance.ToDisplayPrice(),
                                Payable = true,
								NotPhone = false,
								DefaultCardNumber = defaultCardNumber.Success ? defaultCardNumber.Data?.Number : string.Empty
                            };

							dialog.OnError += (sender, error) => Activity.ShowToast(error.Message);
							dialog.OnComplete += (password, type) => TaskExt.RunSafe<bool>(() => DialogOnOnComplete(type));

							// Skips showing the dialog if the activity is already finishing.
							if (Activity.IsFinishing)
								return;

							dialog.Show(FragmentManager, nameof(PaymentDialog));
						});
						return;
					}

					// A renewal with nothing to pay is executed at once as FreeModify.
					await TaskExt.RunSafe<bool>(() => DialogOnOnComplete(AdPaymentType.FreeModify)).ConfigureAwait(false);
					return;



				// Renew and Delete never take payment, so they execute with AdPaymentType.None.
				case DoEditSelectAction.Renew:

					await TaskExt.RunSafe<bool>(() => DialogOnOnComplete(AdPaymentType.None)).ConfigureAwait(false);
					return;



				case DoEditSelectAction.Delete:
					await TaskExt.RunSafe<bool>(() => DialogOnOnComplete(AdPaymentType.None)).ConfigureAwait(false);
					break;
			}
		}


		/// <summary>
		/// Fired when modification is completed
		/// </summary>
		/// <param name="paymentType"></param>
		/// <returns></returns>
		private async Task<bool> DialogOnOnComplete(AdPaymentType paymentType)
		{
			// The payment type must be on the command before Execute, because the same command
			// object is what gets sent.
			_command.PaymentType = paymentType;

			// On failure, the callback has already shown the validation messages; the method
			// returns false and does not navigate.
			var result = await _command.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

			if (!result.Success)
			{
				return false;
			}

			// Delete and Renew end here. Only a Renewal reaches the payment switch below.
			switch (_command.DoAction)
			{
				case DoEditSelectAction.Delete:
					Activity.ShowToast(Strings.Fragment_AdEdit_DeleteSuccess);
					this.GetMain().GotoHome();
					return true;
				case DoEditSelectAction.Renew:
					this.GetMain().GotoRenewAd(AdId);
					return true;
			}

			// Normal ad modify.
			switch (paymentType)
			{
				case AdPaymentType.KapidaOdeme:

					var smsType = await new GetSMSPaymentType().Execute().ConfigureAwait(false);
					// result.Data is the payment id returned by the command; GetValueOrDefault
					// gives 0 when it is null.
					this.GetMain().GoToCardPayment(AdId, result.Data.GetValueOrDefault(), smsType.Data.ToString());
					break;

				case AdPaymentType.Card:
					
					this.GetMain().GoToCustomCardPayment(AdId, result.Data.GetValueOrDefault(), null, null);
					break;

				case AdPaymentType.Phone:
				case AdPaymentType.PhonePayNow:
				case AdPaymentType.PhonePayNowForegin:
					// For the phone payment types, the confirmation data for this ad and payment
					// id is loaded. A PaymentInfoFragment is then built from it. Its Price comes
					// from a further query that formats the amount with tax. If the confirmation
					// fails, nothing is shown beyond the validations.
					var phoneResponse = await new GetAdForConfirmQuery()
					{
						AdId = AdId,
						PaymentId = result.Data,
						PaymentType = paymentType
					}.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

					if (phoneResponse.Success)
					{
						var fragment = new PaymentInfoFragment
						{
							Phone = phoneResponse.Data.Payment.Phone,
							Email = phoneResponse.Data.Email,
							AmountWithTax = phoneResponse.Data.Payment.AmountWithTax,
							TaxAmount = phoneResponse.Data.Payment.TaxAmount,
							CallGeneratedId = phoneResponse.Data.Payment.CallGeneratedId,
							Price = (await new GetDisplayPriceWithTaxQuery()
							{
								Price = phoneResponse.Data.Payment.Amount.ToString()
							}.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false)).Data,
							Reason = phoneResponse.Data.Payment.Reason,
							PaymentType = paymentType
						};
						this.GetMain().LoadMainFragment(fragment);
					}
					break;

				// A free modification needs no payment screen: it shows success and steps back.
				case AdPaymentType.FreeModify:
					Activity.ShowToast(Strings.Payment_Success);
					Activity.OnBackPressed();
					break;
				case AdPaymentType.PayPal:
					
					var paypalUrl = await new AppCreatePayPalPaymentCommand
					{
						Reason = PaymentReason.AdaVakift,
						PaymentId = result.Data.GetValueOrDefault()
					}.Execute().ConfigureAwait(false);

					this.GetMain().GoToPaypal(paypalUrl.Data);

					break;

				case AdPaymentType.BankTransfer:

					// An account ad that has a payment id goes straight to the transfer-done
					// screen. Every other case opens the bank transfer page.
					if (_command.IsAccount && result.Data.HasValue)// Transfer Done
						this.GetMain().GotoBankTransferDone(result.Data.Value);
					else
						this.GetMain().GotoBankTransfer(AdId, "");

					break;

				case AdPaymentType.SavedCard:
					await PayBySavedCard(result).ConfigureAwait(false);
					break;
			}

			return true;
		}

		/// <summary>
		/// When the card query fails or returns no cards, the user is sent to the saved-card page
		/// with PayAd and this ad's id. Otherwise the payment is made with the SMS type and the
		/// ad's payment id. The success toast and the move to My Ads happen only when
		/// PayByCardAsync returns true. A false result just hides the progress.
		/// </summary>
		private async Task PayBySavedCard(ResultData<long?> result)
		{
			bool _isUserHasCards = false;

			var userCards = await new GetCardsByAdvertiserIdQuery
			{
				CurrentAdvertiserId = PazarSettings.AdvertiserId
			}.Execute();

			if (userCards.Success)
			{
				_isUserHasCards = userCards.Data.Count > 0;
			}

			if (!_isUserHasCards)
			{
				//redirect to card add page
				this.GetMain().GotoSavedCardPage(role: RedirectPage.PayAd, adId: AdId);
			}
			else
			{
				var smsTypeValue = await new GetSMSPaymentType().Execute().ConfigureAwait(false);

				quavelix.Data.Services.SaveCardService.SavedCardService savedCardService = new Data.Services.SaveCardService.SavedCardService();
				this.GetMain().ShowProgressLoading();

				bool isResultPayed = await savedCardService.PayByCardAsync(new Data.Models.CardPayment
				{
					AdId = AdId,
					PaymentId = result.Data.GetValueOrDefault(),
					TypeSms = smsTypeValue.Data.ToString()
				}, AdPaymentType.SavedCard);

				this.GetMain().HideProgress();

				if (isResultPayed)
				{
					this.RunOnUi(() => { this.GetMain().ShowToast(Strings.PayBySavedCard); });
					this.GetMain().GotoMyAds();
				}
			}
		}
		#endregion

	}
}
