/*
 * Collects a first and last name, sends them with the stored ad id and email as a bank transfer
 * invoice request, and on success moves to the done screen with the returned invoice id. The ad id
 * and email come from the constructor and are written to and read back from the saved state bundle
 * when the fragment is recreated. The layout is inflated once and kept in _rootView, and
 * isFirstLoad makes BindView run only for a newly inflated view, so coming back to a cached view
 * does not attach a second click handler.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using quavelix.Data;
using quavelix.Data.Base;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Data.SharedModels;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;
using Java.IO;
using Xamarin.Auth;

namespace quavelix.Droid.Fragments
{
    public class BankTransferFragment : BaseFragment
    {
        private Android.Widget.EditText _txtFirst;
        /// <summary>
        /// The lookup result is cached, which stays valid because the root view itself is cached
        /// and reused.
        /// </summary>
        public Android.Widget.EditText TxtFirst => _txtFirst ?? (_txtFirst = this.FindViewById<Android.Widget.EditText>(quavelix.Droid.Resource.Id.txtFirst));
        private Android.Widget.EditText _txtLast;
        public Android.Widget.EditText TxtLast => _txtLast ?? (_txtLast = this.FindViewById<Android.Widget.EditText>(quavelix.Droid.Resource.Id.txtLast));
        private Android.Widget.Button _btnCreate;
        public Android.Widget.Button BtnCreate => _btnCreate ?? (_btnCreate = this.FindViewById<Android.Widget.Button>(quavelix.Droid.Resource.Id.btnCreate));

        public long AdId { get; set; }

        public string Email { get; set; }

        public BankTransferFragment() { }

        public BankTransferFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Used when navigating here; the parameterless and JNI constructors leave AdId at zero and
        /// Email null until OnCreate reads them back from the saved state.
        /// </summary>
        public BankTransferFragment(long adId, string email)
        {
            AdId = adId;
            Email = email;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // On a first creation the bundle is null, so the values set by the constructor are
            // kept.
            if (savedInstanceState != null)
            {
                AdId = savedInstanceState.GetLong("adId");
                Email = savedInstanceState.GetString("email");
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutLong("adId", AdId);
            outState.PutString("email", Email);
            base.OnSaveInstanceState(outState);
        }

        public override void OnResume()
        {
            base.OnResume();
            this.GetMain().SetToolbarTitle(Strings.Fragment_BankTransfer_Title);
        }

        Android.Views.View _rootView = null;
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // A second OnCreateView call returns the same view without setting isFirstLoad, so
            // OnViewCreated skips binding.
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.Fragment_BankTransfer, container, false);
                isFirstLoad = true;
            }
            return _rootView;
        }

        private bool isFirstLoad = false;
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (isFirstLoad)
            {
                isFirstLoad = false;
                BindView();
            }
        }

        private void BindView()
        {
            // Each text field is tied to the command property it fills.
            TxtFirst.SetValidation<CreateBankTransferInvoiceCommand>(r => r.FirstName);
            TxtLast.SetValidation<CreateBankTransferInvoiceCommand>(r => r.LastName);

            BtnCreate.Click += (sender, args) =>
            {
                // The click handler does not await the send; it hands it to TaskExt.RunSafe.
                TaskExt.RunSafe(CreateBankTransfer);
            };
        }

        private async System.Threading.Tasks.Task CreateBankTransfer()
        {
            // Progress is shown before the request and hidden after it whatever the result.
            this.GetMain().ShowProgressSubmitting();

            // The command is built from the field text at the moment of the click, with
            // IsNewAdvertiser always true here.
            var result = await new CreateBankTransferInvoiceCommand()
            {
                FirstName = TxtFirst.Text,
                LastName = TxtLast.Text,
                Email = Email,
                IsNewAdvertiser = true,
                AdId = AdId,
            }
            .Execute(error =>
            {
                // Errors from the request go to ProceedValidations.
                this.ProceedValidations(error);
            })
            .ConfigureAwait(false);

            // Because of ConfigureAwait(false), this and the following lines may run off the UI
            // thread.
            this.GetMain().HideProgress();

            // Navigation needs both a successful result and an invoice id; otherwise the form
            // stays open.
            if (result.Success && result.Data.HasValue)
                this.GetMain().GotoBankTransferDone(result.Data.Value);
        }
    }
}
