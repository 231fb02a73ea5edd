/*
 * Lets a user ask for a password reset by email address. The view is inflated once and cached, and
 * BindView attaches the email validation and the send handler only the first time. Pressing send
 * shows progress, executes ForgetPasswordAccountCommand with the typed email, and hides progress
 * again. Only on success does it close the keyboard, show a toast and go home; otherwise the
 * validation messages are shown and the user stays on the form.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using quavelix.Data.Commands;
using quavelix.Data.Extensions;
using quavelix.Data.Res;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
	public class ForgotPasswordFragment : BaseFragment
	{

		#region [ Local Private Fields ]

		private EditText _txtEmail;
		private Button _btnSend;
		private Android.Views.View _rootView;
		private bool isFirstLoad;

		#endregion

		#region [ Injected Views ]

		/// <summary>
		/// Gets EditText instance
		/// </summary>
		public EditText TxtEmail => _txtEmail ?? (_txtEmail = this.FindViewById<EditText>(Resource.Id.txtEmail));

		/// <summary>
		/// Gets Button instance
		/// </summary>
		public Button BtnSend => _btnSend ?? (_btnSend = this.FindViewById<Button>(Resource.Id.btnSend));

		#endregion
		#region [ Ctor ]

		/// <summary>
		/// Used by the Android runtime when it wraps an existing Java object.
		/// </summary>
		public ForgotPasswordFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ForgotPasswordFragment()
		{

		}

		#endregion

		#region [ Base Override Methods ]

		/// <summary>
		/// Runs when the fragment is resumed
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();
			// Runs on every resume, so the title is restored when the user comes back to this
			// screen.
			this.GetMain().SetToolbarTitle(Strings.Fragment_ForgotPassword_Title);
		}

		/// <summary>
		/// To initialize UI of the fragment
		/// Runs before "OnViewCreated" and after "OnCreate"
		/// </summary>
		/// <param name="inflater"></param>
		/// <param name="container"></param>
		/// <param name="savedInstanceState"></param>
		/// <returns>root view</returns>
		public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			// Reusing the cached view keeps the same widgets and leaves isFirstLoad false, so
			// handlers are not attached twice.
			if (_rootView != null)
				return _rootView;

			// İlk Defa Oluşturduysa
			_rootView = inflater.Inflate(Resource.Layout.fragment_forgot_password, container, false);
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
			base.OnViewCreated(view, savedInstanceState);

			#region [ bind ]

			// Eğer ilk defa yüklenmiyorsa
			if (!isFirstLoad)
				return;

			// İlk defa yükleniyorsa şu alanları tetikle
			this.isFirstLoad = false;

			// Runs only on the first load, after isFirstLoad is cleared, so each handler is added
			// once.
			BindView();

			#endregion
		}

		#endregion

		#region [ Custom Methods ]

		/// <summary>
		/// Binds extends to the fragment
		/// </summary>
		private void BindView()
		{

			// Validates the field against the rules of ForgetPasswordAccountCommand.Email.
			TxtEmail.SetValidation<ForgetPasswordAccountCommand>(r => r.Email);
			BtnSend.Click += (sender, args) => TaskExt.RunSafe(_BtnSendClick);

		}

		/// <summary>
		/// Fired when send button is clicked
		/// </summary>
		private async Task _BtnSendClick()
		{
			this.GetMain().ShowProgressSubmitting();

			var result = await new ForgetPasswordAccountCommand
			{
				Email = TxtEmail.Text
			}.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

			// Progress is hidden whether or not the request succeeded. After a failure, the
			// validation callback has already shown the errors.
			this.GetMain().HideProgress();

			if (result.Success)
			{
				Activity.HideSoftInput();

				Activity.ShowToast(Strings.Fragment_ForgotPassword_Success);

				this.GetMain().GotoHome();
			}
		}
		
		#endregion
	}
}
