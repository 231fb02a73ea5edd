using System;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using quavelix.Data.Base;
using quavelix.Droid.Extensions;
using quavelix.Droid.Platform;

namespace quavelix.Droid.Fragments
{
    /// <inheritdoc />
    /// <summary>
    ///     Represents the Map fragment
    /// </summary>
    public class MapFragment : BaseFragment
    {
        /// <summary>
        /// Shows the place at Latitude and Longitude on a web map inside the app.
        /// </summary>
        private WebView _localWebView;

        /// <summary>
        ///     Create new instance of type <see cref="MapFragment" />
        /// </summary>
        public MapFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        ///     Create new instance of type <see cref="MapFragment" />
        /// </summary>
        public MapFragment() { }

        /// <summary>
        ///     The display latitude
        /// </summary>
        public string Latitude { get; set; }

        /// <summary>
        ///     The display Longitude
        /// </summary>
        public string Longitude { get; set; }

        /// <summary>
        ///     The display Zoom
        /// </summary>
        public string Zoom { get; set; }

        /// <summary>
        ///     The display Name of the place
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     The web view that shows the map
        /// </summary>
        public WebView LocalWebView => _localWebView ?? (_localWebView = this.FindViewById<WebView>(Resource.Id.LocalWebView));

        /// <inheritdoc />
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Each view is a new layout, so the WebView cached from an earlier one is dropped.
            _localWebView = null;
            // Inflated without a parent, so layout parameters from the container are not applied
            // to the root view.
            return inflater.Inflate(Resource.Layout.Fragment_Map, null);
        }

        /// <inheritdoc />
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            BindView();
        }

        #region Private

        private void BindView()
        {
            // Only latitude and longitude go into the query. Zoom and Name are not used, and empty
            // coordinates give a malformed query.
            var url = String.Format("https://www.google.com/maps?q={0},{1}", Latitude, Longitude);
            // A plain WebViewClient keeps redirects and link taps inside this WebView instead of
            // handing them to an external browser.
            LocalWebView.SetWebViewClient(new Android.Webkit.WebViewClient());
            LocalWebView.LoadUrl(url);
        }

        #endregion
    }
}
