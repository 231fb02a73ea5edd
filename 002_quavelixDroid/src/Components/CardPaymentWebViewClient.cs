/*
 * Watches each finished page load in a WebView and raises a payment event based on substrings of
 * its URL.
 */
using System;
using Android.Webkit;

namespace quavelix.Droid.Components
{
    public class CardPaymentWebViewClient : WebViewClient
    {
        public delegate void OnOwnPageLoaded();
        public event OnOwnPageLoaded PaymentSuccess;
        public event OnOwnPageLoaded PaymentContinue;
        public event OnOwnPageLoaded PaymentFailed;

        protected CardPaymentWebViewClient(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public CardPaymentWebViewClient()
        {
        }


        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            // The order matters: a URL containing both "Fail" and "Complete" raises only
            // PaymentFailed. Matching is case-sensitive, and URLs that match none of the checks
            // raise nothing.
            if (url.Contains("Fail"))
            {
                if (PaymentFailed != null)
                    PaymentFailed();
            }
            else if (url.Contains("/Result") || url.Contains("Complete"))
            {
                if (PaymentSuccess != null)
                    PaymentSuccess();
            }
            else if (url.Contains("mobile_payments/show"))
            {
                if (PaymentContinue != null)
                    PaymentContinue();
            }
        }
    }

}
