/*
 * Android sign-up screen that collects a name, email, telephone and password and submits them as a
 * SignUpAdvertiserCommand. The layout is inflated once and its root view reused, and validation
 * and the click handler are bound only on the first view creation. A tap shows a progress
 * indicator, builds and executes the command, and sends any errors to ProceedValidations. It then
 * hides progress and, on success, goes either to a confirmation page or home, depending on
 * PazarSettings.IsMobileRegisterAvailable.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Extensions;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
    public class CreateAccountFragment : BaseFragment
    {
        private EditText _txtName;
        private EditText _txtEmail;
        private EditText _txtTelephone;
        private EditText _txtPassword;
        private Button _btnCreateAccount;

        private View _rootView;
        private bool isFirstLoad;

        /// <summary>
        /// Each control is looked up on first access and cached in its backing field, so later
        /// reads skip the lookup.
        /// </summary>
        public EditText TxtName => _txtName ?? (_txtName = this.FindViewById<EditText>(Resource.Id.name));
        public EditText TxtEmail => _txtEmail ?? (_txtEmail = this.FindViewById<EditText>(Resource.Id.email));
        public EditText TxtTelephone => _txtTelephone ?? (_txtTelephone = this.FindViewById<EditText>(Resource.Id.phone));
        public EditText TxtPassword => _txtPassword ?? (_txtPassword = this.FindViewById<EditText>(Resource.Id.password));
        public Button BtnCreateAccount => _btnCreateAccount ?? (_btnCreateAccount = this.FindViewById<Button>(Resource.Id.btnCreateAccount));

        public CreateAccountFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public CreateAccountFragment()
        {
        }

        public override void OnResume()
        {
            base.OnResume();
            this.GetMain().SetToolbarTitle(Strings.Fragment_CreateAccount_Title);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The inflated root view is kept and returned again when the view is recreated, so
            // field contents survive; isFirstLoad marks that binding is still pending.
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.createaccountlayout, container, false);
                isFirstLoad = true;
            }
            return _rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Binding runs only once because the same view is reused; binding again would add a
            // second Click handler and submit twice per tap.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                BindView();
            }
        }

        void BindView()
        {
            // Each field is validated against the matching property of the command it will fill.
            TxtPassword.SetValidation<SignUpAdvertiserCommand>(r => r.Password);
            TxtEmail.SetValidation<SignUpAdvertiserCommand>(r => r.Email);
            TxtName.SetValidation<SignUpAdvertiserCommand>(r => r.Name);
            TxtTelephone.SetValidation<SignUpAdvertiserCommand>(r => r.Telephone);

            // The click starts the async submit without awaiting it, so the handler returns
            // immediately.
            BtnCreateAccount.Click += (sender, args) => _BtnCreateAccountClick().RunSafe();
            // When mobile registration is on, the email field also accepts a phone number, and its
            // hint says so.
            if (PazarSettings.IsMobileRegisterAvailable)
                TxtEmail.Hint = Strings.Fragment_CreateAccount_Input_EmailPhone_Hint;
        }

        private async Task _BtnCreateAccountClick()
        {
            this.GetMain().ShowProgressSubmitting();

            var req = new SignUpAdvertiserCommand();
            req.Name = TxtName.Text;

            // The form has one password field and one email field, so each value also fills its
            // confirmation property.
            req.Password = TxtPassword.Text;
            req.RePassword = TxtPassword.Text;

            req.Email = TxtEmail.Text;
            req.ReEmail = TxtEmail.Text;

            req.Telephone = TxtTelephone.Text;
            ResultData<string> result = await req.Execute
            (
                error =>
                {
                    // Validation errors from the command are passed back to the form fields.
                    this.ProceedValidations(error);
                }
            ).ConfigureAwait(false);

            this.GetMain().HideProgress();
            if (result.Success)
            {
                Activity.HideSoftInput();
                Activity.ShowToast(Strings.Fragment_CreateAccount_Success);
                // After ConfigureAwait(false) the code may not be on the UI thread, so navigation
                // is wrapped in RunOnUi.
                if (PazarSettings.IsMobileRegisterAvailable)
                {
                    this.RunOnUi(() =>
                    {
                        // The entered email or phone text is passed to the confirmation page.
                        this.GetMain().GotoConfirmPage(TxtEmail.Text);
                    }
                    );
                }
                else
                {
                    this.RunOnUi(() => {
                        this.GetMain().GotoHome();
                    }
                    );
                }
            }
        }
    }
}
