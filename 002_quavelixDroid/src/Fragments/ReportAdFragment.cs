/*
 * Shows a form for reporting an ad: the ad's title and id are displayed, the user types a name,
 * email and message, and these are sent with the ad's URL as a SubmitPotentialFraudCommand. The
 * root view is inflated once and reused, and BindView runs only on the first OnViewCreated after
 * that inflation, so the click handler and validations are attached once. Execute passes
 * validation errors to ProceedValidations and, on success, goes back through the main activity.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Res;
using quavelix.Droid.Extensions;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;

namespace quavelix.Droid.Fragments
{
    public class ReportAdFragment : BaseFragment
    {
        public string Url;
        public long AdId;
        public string Title;

        private View _rootView;
        private bool isFirstLoad;

        public ReportAdFragment()
        {
        }

        public ReportAdFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        /// <summary>
        /// Use this constructor when opening the report screen, because only here are Url, AdId and
        /// Title set. RetainInstance keeps these values through configuration changes.
        /// </summary>
        public ReportAdFragment(long adId, string title,string url)
        {
            Url = url;
            AdId = adId;
            Title = title;
            this.RetainInstance = true;
        }

        #region Stateful

        public override void OnResume()
        {
            base.OnResume();
            this.GetMain().SetToolbarTitle(Strings.Fragment_ReportAd_Title);
        }

        #endregion

        #region Lifecycle

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The cached view is returned on later calls, so the fields keep what the user typed
            // when the fragment comes back.
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.ReportAd, null);
                isFirstLoad = true;
            }

            return _rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);


            if (isFirstLoad)
            {
                BindView();
                isFirstLoad = false;
            }
        }

        #endregion

        #region View

        private void BindView()
        {
            TxtAdTitle.Text = Title;
            TxtAdId.Text = AdId.ToString();
            // Each edit field is tied to the command property whose validation errors it should
            // show.
            TxtName.SetValidation<SubmitPotentialFraudCommand>(r => r.Name);
            TxtEmail.SetValidation<SubmitPotentialFraudCommand>(r => r.Email);
            TxtMessage.SetValidation<SubmitPotentialFraudCommand>(r => r.Description);
            // RunSafe runs the async send from the synchronous Click event.
            btnSendReport.Click += (sender, args) => new Func<Task>(SendReport).RunSafe();
        }


        private async Task SendReport()
        {
            // Of the three values passed in, only Url goes into the command. AdId and Title are
            // only displayed.
            await new SubmitPotentialFraudCommand()
            {
                Name = TxtName.Text,
                Email = TxtEmail.Text,
                Description = TxtMessage.Text,
                AdUrl = Url,
            }.Execute(error => this.ProceedValidations(error),
                s =>
                {
                    // Runs only after a successful submit and closes the form by going back.
                    this.GetMain().OnBackPressed();
                }).ConfigureAwait(false);
        }

        #endregion

        #region Views

        /// <summary>
        /// Each view property looks up its widget on first access and caches it in the backing
        /// field below it.
        /// </summary>
        public TextView TxtAdTitle => _txtAdTitle ?? (_txtAdTitle = this.FindViewById<TextView>(Resource.Id.txtAdTitle));
        private TextView _txtAdTitle;
        public TextView TxtAdId => _txtAdId ?? (_txtAdId = this.FindViewById<TextView>(Resource.Id.txtAdId));
        private TextView _txtAdId;
        public EditText TxtName => _txtName ?? (_txtName = this.FindViewById<EditText>(Resource.Id.txtName));
        private EditText _txtName;
        public EditText TxtEmail => _txtEmail ?? (_txtEmail = this.FindViewById<EditText>(Resource.Id.txtEmail));
        private EditText _txtEmail;
        public EditText TxtMessage => _txtMessage ?? (_txtMessage = this.FindViewById<EditText>(Resource.Id.txtMessage));
        private EditText _txtMessage;
        public Button btnSendReport => _btnSendReport ?? (_btnSendReport = this.FindViewById<Button>(Resource.Id.btnSendReport));
        private Button _btnSendReport;
        #endregion
    }
}
