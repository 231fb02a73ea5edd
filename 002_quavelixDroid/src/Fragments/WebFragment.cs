using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
    /// <summary>
    /// Shows Url in a WebView; Url has to be set before the view is created.
    /// </summary>
    public class WebFragment : BaseFragment
    {

        WebView _localWebView;
        public String Url { get; set; }
        /// <summary>
        /// Found lazily and cached on first use after each inflate, which happens after the view
        /// exists.
        /// </summary>
        public WebView LocalWebView => _localWebView ?? (_localWebView = this.FindViewById<WebView>(Resource.Id.navigationWebView));

        /// <summary>
        /// JNI constructor, used by the runtime when it wraps an existing Java instance.
        /// </summary>
        public WebFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public WebFragment() { }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View rootView = inflater.Inflate(Resource.Layout.WebFragmentLayout, null);
            // A view recreated from the back stack has a new WebView; the old one is detached.
            _localWebView = null;
            return rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            BindView();
        }

        void BindView()
        {
            // A plain WebViewClient keeps link navigation inside this WebView rather than handing
            // it to a browser.
            LocalWebView.SetWebViewClient(new WebViewClient());
            LocalWebView.LoadUrl(Url);
        }

    }
}
