// Stand-in for Android.Webkit.WebView, WebSettings and WebViewClient (Mono.Android). LoadUrl fetches the page with
// HttpClient off the main thread, following redirects one by one (each redirect is offered to the client's
// ShouldOverrideUrlLoading), then calls OnPageFinished on the main thread. Nothing is rendered; the page's text is kept.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Webkit
{
    public abstract class WebSettings : Java.Lang.Object
    {
        public abstract bool JavaScriptEnabled { get; set; }
    }

    internal sealed class StandInWebSettings : WebSettings
    {
        /// <summary>
        /// The flag is only stored: the fetched page's scripts never run, whichever value it holds,
        /// unlike Android's WebView, which runs JavaScript when it is enabled.
        /// </summary>
        public override bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient() { }
        protected WebViewClient(IntPtr javaReference, JniHandleOwnership transfer) { }

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebView : ViewGroup
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = true });
        private WebViewClient _client;
        private int _generation;

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual WebSettings Settings { get; } = new StandInWebSettings();
        internal string Url { get; private set; }
        internal string PageText { get; private set; }

        public virtual void SetWebViewClient(WebViewClient client) => _client = client;

        public virtual void LoadUrl(string url)
        {
            int generation = ++_generation;
            Url = url;
            Task.Run(() => Fetch(url, generation));
        }

        public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            int generation = ++_generation;
            Url = baseUrl ?? "about:blank";
            // The HTML is not rendered; only its plain text is kept in PageText.
            PageText = Android.Text.Html.FromHtml(data ?? string.Empty).ToString();
            Host.Post(() => { if (generation == _generation) (_client ?? new WebViewClient()).OnPageFinished(this, Url); });
        }

        private async Task Fetch(string url, int generation)
        {
            string current = url;
            string text = null;
            try
            {
                for (int hop = 0; hop < 10; hop++)
                {
                    // A URL not starting with http (file:, data:, about:) is not loaded here and
                    // the page finishes with no text, whereas Android's WebView loads such schemes
                    // itself.
                    if (!current.StartsWith("http", StringComparison.OrdinalIgnoreCase)) break;
                    using var response = await Client.GetAsync(current).ConfigureAwait(false);
                    var location = response.Headers.Location;
                    if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && location != null)
                    {
                        var next = (location.IsAbsoluteUri ? location : new Uri(new Uri(current), location)).ToString();
                        var overridden = await OnMain(() => (_client ?? new WebViewClient()).ShouldOverrideUrlLoading(this, next)).ConfigureAwait(false);
                        if (overridden) return;
                        current = next;
                        continue;
                    }
                    text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    break;
                }
            }
            catch (Exception e)
            {
                text = "Webpage not available: " + e.Message;
            }
            Host.Post(() =>
            {
                if (generation != _generation) return;
                Url = current;
                PageText = Android.Text.Html.FromHtml(text ?? string.Empty).ToString();
                (_client ?? new WebViewClient()).OnPageFinished(this, current);
            });
        }

        private static Task<T> OnMain<T>(Func<T> f)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Host.Post(() => { try { done.SetResult(f()); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }

        /// <summary>A link followed inside the page (the device's "open"): offered to ShouldOverrideUrlLoading, then loaded.</summary>
        internal void Follow(string url)
        {
            if ((_client ?? new WebViewClient()).ShouldOverrideUrlLoading(this, url)) return;
            LoadUrl(url);
        }

        internal override string Describe()
        {
            var text = PageText ?? string.Empty;
            if (text.Length > 160) text = text.Substring(0, 160) + "…";
            return "url " + Url + (text.Length > 0 ? " | " + text.Replace('\n', ' ') : string.Empty);
        }
    }
}
