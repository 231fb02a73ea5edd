/*
 * Shows a card-entry form inside a WebView. Once the view exists, the form's HTML is fetched
 * asynchronously from the saved-card service. The WebView is then given a BankWebViewClient and
 * JavaScript, and the HTML is loaded into it.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using quavelix.Data.Services.SaveCardService;

namespace quavelix.Droid.Fragments
{
    public class AddCardWebViewFragment : BaseFragment
    {

        public WebView LocalAddCardWebView { get; private set; }

        private readonly ISavedCardService _savedCardService;
        private string formString;

        public AddCardWebViewFragment()
        {
            this._savedCardService = new SavedCardService();
        }

        View view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_webview_add_card, null);

            return view;
        }

        public async override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // BindView runs only after the HTML has arrived, so formString is already set when the
            // WebView loads it.
            formString = await _savedCardService.AddCardAsync();
            BindView();
        }

        private void BindView()
        {
            BankWebViewClient bankWebViewClient = new BankWebViewClient();

            LocalAddCardWebView = view.FindViewById<Android.Webkit.WebView>(Resource.Id.add_card_webview);


            LocalAddCardWebView.SetWebViewClient(bankWebViewClient);
            LocalAddCardWebView.Settings.JavaScriptEnabled = true;

            try
            {
                // Passing null for the base URL and history URL loads the string as UTF-8 HTML
                // with no origin. Any exception is only written to the console, which leaves the
                // WebView blank.
                LocalAddCardWebView.LoadDataWithBaseURL(null, formString, "text/html", "UTF-8", null);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
