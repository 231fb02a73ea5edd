/*
 * Catches the OAuth redirect that arrives on the registered custom scheme and path, passes the URI
 * to the shared authenticator, and closes at once.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Content;
using Pazar.Business.OAuth;

namespace quavelix.Droid
{
    [Activity (Label = "CustomUrlSchemeInterceptorActivity", NoHistory = true, LaunchMode = LaunchMode.SingleTop)]
	[IntentFilter(new[] { Android.Content.Intent.ActionView },
									Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
									DataSchemes = new[] { "com.googleusercontent.apps.your-google-client-id" },
									DataPath = "/oauth2redirect")]
	public class CustomUrlSchemeInterceptorActivity : Android.App.Activity
	{

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Intent.Data carries the redirect URI that matched the filter. It is converted to a
            // System.Uri for the authenticator.
            var uri = new System.Uri(Intent.Data.ToString());

            // Load redirectUrl page
            Persistance.Authenticator.OnPageLoading(uri);
            // Together with NoHistory, this keeps the activity off the back stack.
            Finish();
		}
    }
}
