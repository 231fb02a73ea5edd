/*
 * Shows a payment page in a web view with JavaScript enabled and reacts to how it ends. A
 * PaypalWebViewClient raises success or failure events. On success the fragment shows a toast and
 * goes home; on failure it shows a toast and goes back. PaypalUrl must be set before the view is
 * created, because BindView loads it from OnViewCreated.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Webkit;
using quavelix.Droid.Extensions;
using quavelix.Droid.Components;

namespace quavelix.Droid.Fragments
{
    public class PaypalFragment : BaseFragment
    {
        WebView _localWebView;

        public PaypalFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public PaypalFragment() { }

        public string PaypalUrl { get; set; }

        /// <summary>
        /// Looked up in the fragment's view on first access and kept in the field after that.
        /// </summary>
        public WebView LocalWebView => _localWebView ?? (_localWebView = this.FindViewById<WebView>(Resource.Id.LocalWebView));

        public override void OnResume()
        {
            base.OnResume();
            // Runs after the base resume, so the title is set again on every return to this
            // fragment.
            this.GetMain().SetToolbarTitle(Data.Res.Strings.Fragment_InsertAd_Payment_PayPal_Title);
        }

        /// <inheritdoc />
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return inflater.Inflate(Resource.Layout.Fragment_Payment_Paypal, null);
        }

        /// <inheritdoc />
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            BindView();
        }

        #region Private

        void BindView()
        {
            // A new client per bound view, so the success and failure handlers attach to the
            // client of the page being loaded.
            var ppwvc = new PaypalWebViewClient();
            ppwvc.PaymentSuccess += () =>
            {
                Activity.ShowToast(Data.Res.Strings.Payment_Success);
                this.GetMain().GotoHome();
            };
            ppwvc.PaymentFailed += () =>
            {
                Activity.ShowToast(Data.Res.Strings.Payment_Failed);
                this.GetMain().OnBackPressed();
            };
            LocalWebView.SetWebViewClient(ppwvc);
            // Turned on before LoadUrl so the page's scripts run from its first load.
            LocalWebView.Settings.JavaScriptEnabled = true; 
            LocalWebView.LoadUrl(PaypalUrl);
        }

        #endregion
    }
}
