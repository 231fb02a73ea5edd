/*
 * Raises PaymentSuccess or PaymentFailed when a finished page URL contains one of two fixed paths.
 * Any other URL raises nothing.
 */
using System;
using Android.Webkit;

namespace quavelix.Droid.Components
{
    public  class PaypalWebViewClient : WebViewClient
    {
        protected PaypalWebViewClient(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        public PaypalWebViewClient()
        {
        }

        public delegate void OnOwnPageLoaded();
        public event OnOwnPageLoaded PaymentSuccess;
        public event OnOwnPageLoaded PaymentFailed;

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // Checked before the review path, so a URL containing both counts as success.
            if (url.Contains("Payment/ResultSuccessed"))
            {
                PaymentSuccess?.Invoke();
            }
            else if (url.Contains("Ad/Review"))
            {
                PaymentFailed?.Invoke();
            }
        }
    }
}
