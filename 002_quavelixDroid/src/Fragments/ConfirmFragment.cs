/*
 * Sends an SMS confirmation code for a phone number and, when the command succeeds, reports that
 * the account was created and returns home. OnCreateView inflates the layout once and flags it as
 * fresh. OnViewCreated binds the button only for that fresh view, so the handler is not doubled
 * when the fragment is shown again.
 */
namespace quavelix.Droid.Fragments
{
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using Data.Commands;
    using Data.Enums;
    using Data.Res;
    using Data.Shared;
    using Extensions;
    using System;
    using System.Threading.Tasks;

    public class ConfirmFragment : BaseFragment
    {
        private View _rootView;
        private Button _submitBtn;
        private EditText _confirmationCode;
        private bool isFirstLoad;

        /// <summary>
        /// Must be set before the user submits; it is sent as MobileNumber together with the typed
        /// code.
        /// </summary>
        public string PhoneNumber { get; set; }

        public override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The root view is kept when the fragment comes back from the back stack, so its click
            // handler is attached once per inflated view.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                BindView();
            }
        }

        private void BindView()
        {
            _submitBtn = _rootView.FindViewById<Button>(Resource.Id.confirm);
            _confirmationCode = _rootView.FindViewById<EditText>(Resource.Id.confirmationCode);

            _submitBtn.Click += async (s, e) => { await SendConfirmationCode().ConfigureAwait(false); };
        }

        /// <summary>
        /// A failed confirmation shows nothing, leaving the user on this screen to try again.
        /// </summary>
        private async Task SendConfirmationCode()
        {
            var code = _confirmationCode.Text;
            var result = await new ConfirmSmsAccountCommand
            {
                Code = code,
                MobileNumber = PhoneNumber,
            }.Execute().ConfigureAwait(false);

            if (result.Success)
            {
                // After ConfigureAwait(false) the continuation may run off the UI thread, so the
                // toast and navigation are posted through RunOnUi.
                this.RunOnUi(() =>
                {
                    Activity.ShowToast(Strings.Fragment_CreateAccount_Success);
                    this.GetMain().GotoHome();
                });
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.AccountConfirm, container, false);
                isFirstLoad = true;
            }
            return _rootView;
        }
    }
}
