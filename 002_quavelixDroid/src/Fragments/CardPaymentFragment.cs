/*
 * Runs the saved-card payment for an ad inside a WebView with JavaScript enabled, loading the
 * site's AppStart page for the ad and payment id. A CardPaymentWebViewClient raises three events:
 * success shows a toast and goes home, failure shows a toast and goes back, and continue runs
 * BindView again, which sets a new client and reloads the start page. AdId, PaymentId and SmsType
 * are set by the caller and are written to and read back from the saved state on recreation.
 * Unlike the other fragments the view is not cached, so BindView runs on every view creation.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using quavelix.Data;
using quavelix.Data.Bindings;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Data.SharedModels;
using quavelix.Droid.Components;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;

namespace quavelix.Droid.Fragments
{
    public class CardPaymentFragment : BaseFragment
    {
        private Android.Webkit.WebView _localWebView;
        public Android.Webkit.WebView LocalWebView => _localWebView ?? (_localWebView = this.FindViewById<Android.Webkit.WebView>(quavelix.Droid.Resource.Id.localWebView));

        public CardPaymentFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public CardPaymentFragment() { }

        /// <summary>
        /// Stays zero unless the caller sets it or the saved state restores it.
        /// </summary>
        public long AdId { get; set; }
        public long PaymentId { get; set; }
        public string SmsType { get; set; }

        /// <summary>
        /// After the system recreates the fragment through the parameterless constructor, the ids
        /// are read back from the saved state.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // On a first creation the bundle is null, so the values set by the caller are kept.
            if (savedInstanceState != null)
            {
                AdId = savedInstanceState.GetLong("adId");
                PaymentId = savedInstanceState.GetLong("paymentId");
                SmsType = savedInstanceState.GetString("smsType");
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutLong("adId", AdId);
            outState.PutLong("paymentId", PaymentId);
            outState.PutString("smsType", SmsType);
            base.OnSaveInstanceState(outState);
        }

        public override void OnResume()
        {
            base.OnResume();
            this.GetMain().SetToolbarTitle(Strings.Fragment_InsertAd_Payment_Card_Title);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Inflated without a parent and without caching, so every view creation rebuilds the
            // WebView and reloads the payment page; the old WebView is dropped so LocalWebView
            // finds the new one.
            _localWebView = null;
            return inflater.Inflate(Resource.Layout.Fragment_CardPayment, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // BindView runs on every view creation here, with no first-load guard.
            base.OnViewCreated(view, savedInstanceState);
            BindView();
        }

        private void BindView()
        {
            // A new client and new handlers are made on each bind, so each load gets its own event
            // wiring.
            var paymentWebViewClient = new CardPaymentWebViewClient();
            paymentWebViewClient.PaymentSuccess += () =>
            {
                this.Activity.ShowToast(Strings.Payment_Success);
                this.GetMain().GotoHome();
            };
            paymentWebViewClient.PaymentFailed += () =>
            {
                this.Activity.ShowToast(Strings.Payment_Failed);
                this.GetMain().OnBackPressed();
            };
            // On continue the whole bind repeats: another client replaces this one and the start
            // page is loaded again.
            paymentWebViewClient.PaymentContinue += this.BindView;
            LocalWebView.SetWebViewClient(paymentWebViewClient);

            LocalWebView.Settings.JavaScriptEnabled = true;
            // For AdId 7 and PaymentId 15 the URL ends in
            // "Registration/Payment/AppStart/7?PaymentId=15&PaymentType=SavedCard".
            string url = $"{Data.Helpers.SettingsHelper.SiteUrl}{PazarSettings.GetUrlLocale()}Registration/Payment/AppStart/{this.AdId}?PaymentId={this.PaymentId}&PaymentType=SavedCard";
            LocalWebView.LoadUrl(url);
        }
    }
}
