/*
 * A WebViewClient whose OnPageFinished only calls the base implementation, so pages get the
 * default WebView handling.
 */
namespace quavelix.Droid.Fragments
{
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Webkit;
    using Android.Widget;

    public class BankWebViewClient : WebViewClient
    {
        public BankWebViewClient()
        {
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
        }
    }
}
