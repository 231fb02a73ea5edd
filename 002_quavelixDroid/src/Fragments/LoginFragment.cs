/*
 * Runs the login screen: password sign-in, sign-in through several external providers, and
 * retrieval and saving of credentials through the Google Play services Credentials API. OnCreate
 * builds a GoogleApiClient that, once connected, requests a stored credential and prefills the
 * login and password fields. The root view is inflated once, and BindView wires its controls once.
 * The password, Facebook and Google paths each run AuthorizeLocallyCommand before reaching
 * AuthComplete, which reloads the main activity. StartAuth hands the other providers their own
 * callbacks. After a password login the typed credential is offered for saving, using the current
 * client or a newly built one.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.Credentials;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;
using quavelix.Data;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Extensions;
using quavelix.Data.Notifications;
using quavelix.Data.Queries;
using quavelix.Data.Shared;
using quavelix.Droid.Extensions;
using quavelix.Droid.Extensions.SocialMediaService;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using static AndroidX.AppCompat.Content.Res.AppCompatResources;
using OAuth2AuthenticatorCustomIgnoreError = Pazar.Business.OAuth.OAuth2AuthenticatorCustomIgnoreError;
using Authenticator = Pazar.Business.OAuth.Authenticator;
using Header = System.Net.Http.Headers;
using Persistance = Pazar.Business.OAuth.Persistance;
using AppCompatResources = AndroidX.AppCompat.Content.Res.AppCompatResources;
using AppcompatFragment = AndroidX.Fragment.App.Fragment;
using Res = quavelix.Data.Res;

namespace quavelix.Droid.Fragments
{
	public class LoginFragment : BaseFragment
	{
        /// <summary>
        /// Request codes for activity results; RC_RESOLUTION_ASK is the code passed to
        /// StartResolutionForResult when saving a credential needs user confirmation.
        /// </summary>
        public const int RC_SIGN_IN = 9001;
        public const int RC_RESOLUTION_ASK = 9002;

		/// <summary>
		/// Xamarin.Android needs this constructor to wrap an existing Java instance when the
		/// runtime creates the managed peer.
		/// </summary>
		public LoginFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public LoginFragment() { }

		/// <summary>
		/// Set only when the root view is freshly inflated and cleared in OnViewCreated, so
		/// BindView runs once per inflated view and Click handlers are never attached twice.
		/// </summary>
		private bool isFirstLoad;

		/// <summary>
		/// Cached across OnCreateView calls so returning to the fragment reuses the same view, with
		/// its field contents and handlers.
		/// </summary>
		private View _rootView;
		/// <summary>
		/// Created in OnCreate and replaced in AuthorizeUserLocally when not connected;
		/// TrySaveAccount always uses whichever instance the field holds at that moment.
		/// </summary>
		private GoogleApiClient mGoogleApiClient;

		private ImageView _imgLogo;
		private EditText _txtLogin;
		private EditText _txtPassword;
		private Button _btnLogin;
		private ImageView _btnFacebook;
		private ImageView _btnGoogle;
		private ImageView _btnMicrosoft;
		private ImageView _btnYahoo;
		private ImageView _btnTwitter;
		private ImageView _btnLinkedIn;
		private TableLayout _tableLayout1;
		private Button _btnForgotPassword;
		private Button _btnCreateAccount;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

            try
            {
                // Asks only for password-type credentials, which map directly onto the login and
                // password fields.
                var request = new CredentialRequest.Builder()
                    .SetPasswordLoginSupported(true)
                    .Build();

                // EnableAutoManage ties connecting and disconnecting to the activity; the listener
                // receives connection results and shows a toast when one is not successful.
                mGoogleApiClient = new GoogleApiClient
                      .Builder(Activity)
                      .EnableAutoManage(Activity, result =>
                    {
                        if (!result.IsSuccess)
                        {
                            Activity.ShowToast(Res.Strings.SocialNetwork_NotAuthenticated);
                        }
                    })
                      .SetAccountName("GallaDex Shqipëri")
                      .AddConnectionCallbacks(() =>
                      {
                          // Once connected, a successfully retrieved credential fills TxtLogin
                          // with its Id and TxtPassword with its Password; a failed request leaves
                          // the fields unchanged.
                          Auth.CredentialsApi.Request(mGoogleApiClient, request)
                          .SetResultCallback(new ResultCallback<ICredentialRequestResult>
                              (
                                  s =>
                              {
                                  if(s.Status.IsSuccess)
                                  {
                                      var cridential = s.Credential;

                                      TxtLogin.Text = cridential.Id;
                                      TxtPassword.Text = cridential.Password;

                                  }
                              }));
                      })
                      .AddApi(Auth.CREDENTIALS_API)
                      .Build();
            }
            catch (System.Exception ex)
            {
                // A failure here is only logged, which leaves mGoogleApiClient null; OnPause and
                // OnStop check for that before touching it.
                Crashlytics.Crashlytics.Log(3, "Google sdk login service issue", ex.Message.ToString());
                Crashlytics.Crashlytics.SetString("Google sdk login service issue", ex.Message.ToString());
            }
		}

        public override void OnResume()
        {
            base.OnResume();
            // Set on every resume because the shared toolbar may show another fragment's title.
            this.GetMain().SetToolbarTitle(Res.Strings.Fragment_Login_Title);
        }

        public override void OnPause()
        {
            base.OnPause();
            // Both OnPause and OnStop stop auto-management and disconnect; the IsConnected guard
            // makes the second call skip, because the first has already disconnected.
            if (mGoogleApiClient != null && mGoogleApiClient.IsConnected)
            {
                mGoogleApiClient.StopAutoManage(this.GetMain());
                mGoogleApiClient.Disconnect();
            }            
        }

        public override void OnStop()
        { 
            base.OnStop();
            if (mGoogleApiClient != null && mGoogleApiClient.IsConnected)
            {
                // Context is cast to a FragmentActivity here, so this requires the host to be one.
                mGoogleApiClient.StopAutoManage((AndroidX.Fragment.App.FragmentActivity)Context);
                mGoogleApiClient.Disconnect();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Only the first call inflates; later calls return the cached view and leave
			// isFirstLoad false.
			if (_rootView == null)
			{
				_rootView = inflater.Inflate(Resource.Layout.fragment_login, container, false);
				isFirstLoad = true;
			}

			return _rootView;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			if (isFirstLoad)
			{
				isFirstLoad = false;
				this.BindView();
			}
		}

		private void BindView()
		{
			imgLogo.SetImageDrawable(AppCompatResources.GetDrawable(Activity, Resource.Drawable.logo));

			// Validation is keyed to the Email and Password members of SignInAccountCommand, the
			// same command that Login sends.
			this.TxtLogin.SetValidation<SignInAccountCommand>(r => r.Email);
			this.TxtPassword.SetValidation<SignInAccountCommand>(r => r.Password);

			// Progress is shown before Login starts; Login hides it once the response arrives,
			// whether the sign-in succeeded or not.
			BtnLogin.Click += (sender, args) =>
			{
				this.GetMain().ShowProgressSubmitting();
				TaskExt.RunSafe(Login);
			};
			// The query runs on the thread pool and is waited on synchronously, so binding
			// continues only after the enabled provider list is known; on failure no social button
			// is made visible here.
			var activeExternalLogins = Task.Run(async () =>
				await new GetActiveExternalLoginsSettingQuery().Execute().ConfigureAwait(false))
				.ConfigureAwait(false)
				.GetAwaiter()
				.GetResult();

			if (activeExternalLogins.Success)
			{
				ConfigurateSocialMediaItemsVisibility(activeExternalLogins.Data);
			}

			BtnCreateAccount.Click += _BtnCreateAccountClick;
			BtnForgotPassword.Click += _BtnForgotPasswordClick;

			// Only the Logged state proceeds; a null result or Loggedout leaves the screen as it
			// is.
			BtnFacebook.Click += async (sender, args) =>
			{
				var loginResult =
					await AndroidFacebookService.Instance.Login();

				if (loginResult != null)
				{
					switch (loginResult.LoginState)
					{
						case Data.Helpers.SocialMediaHelper.LoginState.Logged:
							await FinishFacebookAuth(loginResult).ConfigureAwait(false);
							break;
						case Data.Helpers.SocialMediaHelper.LoginState.Loggedout:
							// Do nothing
							break;
					}
				}
			};

			BtnGoogle.Click += (sender, args) =>
			{
				// The authenticator is reset before it is read, and handlers are attached before
				// the presenter starts. Errors get no reaction, and only an authenticated
				// Completed event continues.
				Persistance.ResetAuth();

				OAuth2AuthenticatorCustomIgnoreError auth = Persistance.Authenticator;

				auth.Error += (o, eventArgs) =>
				{

				};

				auth.Completed += (o, eventArgs) =>
				{
					if (eventArgs.IsAuthenticated)
					{
						// The Account carries the OAuth access_token property that
						// FinishGoogleAuth reads.
						TaskExt.RunSafe(() => this.FinishGoogleAuth(eventArgs.Account));
					}
				};

				var presenter = new OAuthLoginPresenter();

				presenter.Login(auth);
			};

			// Yahoo, Microsoft, LinkedIn and Twitter share StartAuth; only the provider object
			// differs.
			BtnYahoo.Click += (sender, args) =>
			{
				this.StartAuth(new Authenticator.Yahoo());
			};

			BtnMicrosoft.Click += (sender, args) =>
			{
				this.StartAuth(new Authenticator.Microsoft());
			};

			BtnLinkedIn.Click += (sender, args) =>
			{

				this.StartAuth(new Authenticator.LinkedIn());
			};

			BtnTwitter.Click += (sender, args) =>
			{
				this.StartAuth(new Authenticator.Twitter());
			};

            // With mobile registration enabled, the hint tells the user that the login field
            // accepts either an email or a phone number.
            if (PazarSettings.IsMobileRegisterAvailable)
            {
                this.TxtLogin.Hint = Res.Strings.Fragment_CreateAccount_Input_EmailPhone_Hint;
            }
		}

		/// <summary>
		/// Sends the Facebook user as an external sign-up, with Name built as "First Last" (first
		/// name "Ana" and an empty last name give "Ana "). A blank FirstName stops after the
		/// sign-up without local authorization.
		/// </summary>
		private async Task FinishFacebookAuth(Data.Helpers.SocialMediaHelper.LoginResult loginResult)
		{
			var signUpResponse =
				await new ExternalSignUpAccountCommand
				{
					Provider = Data.Enums.ExternalLoginProviders.Facebook.ToString(),
					ProviderUserId = loginResult.UserId,
					Name = loginResult.FirstName + " " + loginResult.LastName,
					Email = loginResult.Email,
					IsExternal = true
				}
				.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

			if (signUpResponse.Success)
			{
				if (string.IsNullOrWhiteSpace(loginResult.FirstName)) return;
				if (await new AuthorizeLocallyCommand
				{
					Name = loginResult.FirstName,
					OnError = error => this.ProceedValidations(error)
				}.Execute().ConfigureAwait(false))
				{
					AuthComplete(loginResult.FirstName);
				}
			}
		}

		private async Task FinishGoogleAuth(Account account)
		{
			// Reads the Google user profile using the access token, sent both in the query and as
			// a Bearer header. A non-success status ends the method with no message. Keys missing
			// from the JSON cast to null, and a blank name stops after the sign-up.
			var client = new HttpClient();
			// Get user email using access token.
			var userInfoRequest = new HttpRequestMessage
			{
				RequestUri = new Uri($"https://www.googleapis.com/oauth2/v1/userinfo?alt=json&access_token={account.Properties["access_token"]}"),
				Method = HttpMethod.Get
			};

			userInfoRequest.Headers.Authorization = new Header.AuthenticationHeaderValue("Bearer", account.Properties["access_token"]);

			using (var response = await client.SendAsync(userInfoRequest).ConfigureAwait(false))
			{
				if (response.IsSuccessStatusCode)
				{
					var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					var userInfo = JObject.Parse(responseString);

					var name = (string) userInfo["name"];
					var email = (string) userInfo["email"];
					var userId = (string) userInfo["id"];

					var signUpResponse =
						await new ExternalSignUpAccountCommand
						{
							Provider = Data.Enums.ExternalLoginProviders.Google.ToString(),
							ProviderUserId = userId,
							Name = name,
							Email = email,
							IsExternal = true
						}
							.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

					if (signUpResponse.Success)
					{
						if (string.IsNullOrWhiteSpace(name)) return;
						if (await new AuthorizeLocallyCommand
						{
							Name = name,
							OnError = error => this.ProceedValidations(error)
						}.Execute().ConfigureAwait(false))
						{
							AuthComplete(name);
						}
					}
				}
			}
		}

		/// <summary>
		/// A null error shows a generic toast, while a non-null error goes to ProceedValidations.
		/// Native-UI providers launch with NewTask and SingleTop flags; the others launch the
		/// intent from GetUI.
		/// </summary>
		private void StartAuth(Authenticator.ProviderBase provider)
		{
			provider.OnError = error =>
			{
				if (error == null) Activity.ShowToast(Res.Strings.SocialNetwork_NotAuthenticated);
				else this.ProceedValidations(error);
			};

			provider.AuthComplete = AuthComplete;

			if (provider.IsNativeUI)
			{
				var intent = provider.Auth.AuthenticationUIPlatformSpecificNative(Activity);
				intent.AddFlags(Android.Content.ActivityFlags.NewTask | Android.Content.ActivityFlags.SingleTop);
				StartActivity(intent);
			}
			else
			{
				var intent = provider.Auth.GetUI(Activity);
				StartActivity(intent);
			}
		}

		/// <summary>
		/// Every successful path funnels here; reloading the main activity lets it rebuild for the
		/// signed-in state.
		/// </summary>
		private void AuthComplete(string name)
		{
			this.GetMain().Do(activity => activity.Reload());
        }
        
        /// <summary>
        /// Makes the matching button visible for each provider in the list and skips any
        /// unrecognised names; no button is hidden here.
        /// </summary>
        private void ConfigurateSocialMediaItemsVisibility(System.Collections.Generic.List<ExternalLoginsSettingsVm> data)
        {
            foreach (var socialMedia in data)
            {
                switch (socialMedia.ProviderName)
                {
                    case ProviderLoginServiceEnum.FacebookLogin:
                        BtnFacebook.Visibility = Android.Views.ViewStates.Visible;
                        break;
                    case ProviderLoginServiceEnum.GoogleLogin:
                        BtnGoogle.Visibility = Android.Views.ViewStates.Visible;
                        break;
                    case ProviderLoginServiceEnum.LinkedInLogin:
                        BtnLinkedIn.Visibility = Android.Views.ViewStates.Visible;
                        break;
                    case ProviderLoginServiceEnum.MicrosoftLogin:
                        BtnMicrosoft.Visibility = Android.Views.ViewStates.Visible;
                        break;
                    case ProviderLoginServiceEnum.TwitterLogin:
                        BtnTwitter.Visibility = Android.Views.ViewStates.Visible;
                        break;
                    case ProviderLoginServiceEnum.YahooLogin:
                        BtnYahoo.Visibility = Android.Views.ViewStates.Visible;
                        break;

                }
            }
        }

		/// <summary>
		/// RememberMe is always sent as true. On success the user is authorized locally first, and
		/// IsVip is stored only after that completes.
		/// </summary>
		private async Task Login()
		{
			var response = await new SignInAccountCommand
			{
				Email = this.TxtLogin.Text,
				Password = this.TxtPassword.Text,
				RememberMe = true
			}.Execute((error) => 
            {
                this.ProceedValidations(error);
            }).ConfigureAwait(false);

			if (response.Success)
			{
				await this.AuthorizeUserLocally(response).ConfigureAwait(false);

                PazarSettings.IsVip = response.Data.IsVip;
			}

			this.GetMain().HideProgress();
		}

		/// <summary>
		/// Runs only when AuthorizeLocallyCommand reports true. The credential uses the typed login
		/// as its id and password, with the server-returned name. CheckUserAd and
		/// ChatHubClient.AuthUser run right away, without waiting for the save callback.
		/// </summary>
		private async Task AuthorizeUserLocally(ResultData<SignInAccountCommand.Response> response)
		{
			if (await new AuthorizeLocallyCommand
			{
				Name = response.Data.Name,
				OnError = error => this.ProceedValidations(error)
			}.Execute().ConfigureAwait(false))
			{
				var builder =
					new Credential.Builder(this.TxtLogin.Text)
					.SetPassword(this.TxtPassword.Text)
					.SetName(response.Data.Name);
				try
				{
					var cridential = builder.Build();

					// When disconnected, a new client saves the credential from its connection
					// callback; when connected, it saves immediately.
					if (!mGoogleApiClient.IsConnected)
					{
						mGoogleApiClient = new GoogleApiClient.Builder(Activity)
							.AddApi(Auth.CREDENTIALS_API)
							.SetAccountName("GallaDex Shqipëri")
							.EnableAutoManage(Activity, result =>
                            {
                                if (!result.IsSuccess)
                                {
                                    Activity.ShowToast(Res.Strings.SocialNetwork_NotAuthenticated);
                                }
                            })
							.AddConnectionCallbacks(() => TrySaveAccount(cridential))
							.Build();
					}
					else TrySaveAccount(cridential);

                    CheckUserAd();

                    ChatHubClient.AuthUser();
				}
				catch (Java.Lang.Exception ex)
				{
					Android.Util.Log.Error("Pazar", ex, "got exception");

					this.GetMain().HideProgress();
				}
			}
		}

        /// <summary>
        /// With the CheckUserAd flag set, a warning toast appears when UserAdId differs from
        /// AdvertiserId or is 0 (UserAdId 0 warns even if AdvertiserId is also 0); otherwise the
        /// success toast is shown. RunOnUi is used because this can run from a continuation off the
        /// UI thread.
        /// </summary>
        private void CheckUserAd()
        {
            if (PazarSettings.CheckUserAd)
            {
                if (PazarSettings.UserAdId != PazarSettings.AdvertiserId || PazarSettings.UserAdId == 0)
                {
                    this.RunOnUi(() =>
                    {
                        Activity.ShowToast(Res.Strings.Fragment_AdEdit_Alert_Login);
                    });
                }
            }
            else
            {
                this.RunOnUi(() =>
                {
                    Activity.ShowToast(Res.Strings.Success_Login_Message);
                });
            }

            // Both values are cleared afterwards, so the ad check applies to a single login only.
            PazarSettings.CheckUserAd = false;
            PazarSettings.UserAdId = 0;
        }

        /// <summary>
        /// When the save result offers a resolution and the activity intent has extras, the
        /// credential is placed in the intent and the resolution is started, and AuthComplete is
        /// not called here. Otherwise AuthComplete runs directly.
        /// </summary>
        private void TrySaveAccount(Credential cridential)
        {
            Auth.CredentialsApi.Save(mGoogleApiClient, cridential)
                      .SetResultCallback(new ResultCallback<Statuses>
                        (
                          s =>
                            {
                                if (s.IsSuccess)
                                    Activity.ShowToast("Google Creidentials Api: Account saved successfully!");

                                try
                                {
                                    if (s.HasResolution && Activity.Intent.Extras != null)
                                    {
                                        Activity.Intent.PutExtra("pz.cridentials", cridential);
                                        s.StartResolutionForResult(Activity, RC_RESOLUTION_ASK);
                                    }
                                    else AuthComplete(cridential.Name);
                                }
                                catch (TransactionTooLargeException e)
                                {
                                    // If this is caught, neither the resolution nor AuthComplete
                                    // runs for this save.
                                    Android.Util.Log.Error("Pazar", e, "got exception");
                                }
                            }
                                ));
        }

		#region Controls declarations

		/// <summary>
		/// Each control is looked up on first access and cached in its backing field, so the
		/// lookups must happen after the view exists.
		/// </summary>
		public ImageView imgLogo => _imgLogo ?? (_imgLogo = this.FindViewById<ImageView>(Resource.Id.imgLogo));
		public EditText TxtLogin => _txtLogin ?? (_txtLogin = this.FindViewById<EditText>(Resource.Id.TxtLogin));
		public EditText TxtPassword => _txtPassword ?? (_txtPassword = this.FindViewById<EditText>(Resource.Id.TxtPassword));
		public Button BtnLogin => _btnLogin ?? (_btnLogin = this.FindViewById<Button>(Resource.Id.BtnLogin));
		public ImageView BtnFacebook => _btnFacebook ?? (_btnFacebook = this.FindViewById<ImageView>(Resource.Id.BtnFacebook));
		public ImageView BtnGoogle => _btnGoogle ?? (_btnGoogle = this.FindViewById<ImageView>(Resource.Id.BtnGoogle));
		public ImageView BtnMicrosoft => _btnMicrosoft ?? (_btnMicrosoft = this.FindViewById<ImageView>(Resource.Id.BtnMicrosoft));
		public ImageView BtnYahoo => _btnYahoo ?? (_btnYahoo = this.FindViewById<ImageView>(Resource.Id.BtnYahoo));
		public ImageView BtnTwitter => _btnTwitter ?? (_btnTwitter = this.FindViewById<ImageView>(Resource.Id.BtnTwitter));
		public ImageView BtnLinkedIn => _btnLinkedIn ?? (_btnLinkedIn = this.FindViewById<ImageView>(Resource.Id.BtnLinkedIn));
		public TableLayout tableLayout1 => _tableLayout1 ?? (_tableLayout1 = this.FindViewById<TableLayout>(Resource.Id.tableLayout1));
		public Button BtnForgotPassword => _btnForgotPassword ?? (_btnForgotPassword = this.FindViewById<Button>(Resource.Id.BtnForgotPassword));
		public Button BtnCreateAccount => _btnCreateAccount ?? (_btnCreateAccount = this.FindViewById<Button>(Resource.Id.BtnCreateAccount));

		#endregion

		/// <summary>
		/// Navigation is delegated to the main activity; the same applies to the forgot-password
		/// handler below.
		/// </summary>
		private void _BtnCreateAccountClick(object sender, EventArgs e)
		{
			this.GetMain().GotoCreateAccount();
		}

		private void _BtnForgotPasswordClick(object sender, EventArgs e)
		{
			this.GetMain().GotoForgotPassword();
		}
	}
}
