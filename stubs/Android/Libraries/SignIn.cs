// Stand-in for Xamarin.Facebook / Xamarin.Facebook.Login (Xamarin.Facebook.Android) and Xamarin.Auth with
// Xamarin.Auth.Presenters. Plain: a Facebook login answers at once with Device.FacebookAccount (or a cancel when it is
// null); an OAuth sign-in page is "opened" (noted by the device) and completes when a redirect URL is handed to
// WebAuthenticator.OnPageLoading.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;
using Org.Json;

namespace Xamarin.Facebook
{
    public class FacebookException : Java.Lang.RuntimeException
    {
        public FacebookException() { }
        public FacebookException(string message) : base(message) { }
    }

    public interface ICallbackManager : IJavaObject
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public class CallbackManagerFactory : Java.Lang.Object
    {
        private sealed class Manager : Java.Lang.Object, ICallbackManager
        {
            /// <summary>
            /// Always false and passes the result to no callback, unlike the Facebook SDK, whose
            /// manager hands it to the callback registered for its request code.
            /// </summary>
            public bool OnActivityResult(int requestCode, int resultCode, Intent data) => false;
        }

        public static ICallbackManager Create() => new Manager();
    }

    public interface IFacebookCallback : IJavaObject
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public sealed class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token, string userId, Java.Util.Date expires) { Token = token; UserId = userId; Expires = expires; }
        public static AccessToken CurrentAccessToken { get; internal set; }
        public Java.Util.Date Expires { get; }
        public string Token { get; }
        public string UserId { get; }
    }

    public sealed class Profile : Java.Lang.Object
    {
        internal Profile(string first, string last) { FirstName = first; LastName = last; }
        public static Profile CurrentProfile { get; internal set; }
        public string FirstName { get; }
        public string LastName { get; }
    }

    public class GraphResponse : Java.Lang.Object
    {
        internal GraphResponse(JSONObject json) { JSONObject = json; }
        public JSONObject JSONObject { get; }
    }

    public class GraphRequestAsyncTask : Java.Lang.Object
    {
    }

    /// <summary>The "me" request answers with the stand-in account's fields.</summary>
    public class GraphRequest : Java.Lang.Object
    {
        public interface ICallback : IJavaObject
        {
            void OnCompleted(GraphResponse response);
        }

        public interface IGraphJSONObjectCallback : IJavaObject
        {
            void OnCompleted(JSONObject obj, GraphResponse response);
        }

        private readonly IGraphJSONObjectCallback _callback;
        private GraphRequest(IGraphJSONObjectCallback callback) { _callback = callback; }

        public virtual Bundle Parameters { get; set; }

        public static GraphRequest NewMeRequest(AccessToken accessToken, IGraphJSONObjectCallback callback) => new GraphRequest(callback);

        /// <summary>
        /// Parameters and the access token are ignored and nothing is sent: the answer always holds
        /// the five fields below, or is empty when Device.FacebookAccount is null, while the SDK
        /// queries the Graph API.
        /// </summary>
        public virtual GraphRequestAsyncTask ExecuteAsync()
        {
            var a = Device.FacebookAccount;
            var fields = new Dictionary<string, string>();
            if (a != null)
            {
                fields["id"] = a.UserId;
                fields["email"] = a.Email;
                fields["first_name"] = a.FirstName;
                fields["last_name"] = a.LastName;
                fields["name"] = a.FirstName + " " + a.LastName;
            }
            var json = new JSONObject(fields);
            Host.Post(() => _callback?.OnCompleted(json, new GraphResponse(json)));
            return new GraphRequestAsyncTask();
        }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken token) { AccessToken = token; }
        public virtual AccessToken AccessToken { get; }
    }

    public class LoginManager : Java.Lang.Object
    {
        private IFacebookCallback _callback;
        private LoginManager() { }
        public static LoginManager Instance { get; } = new LoginManager();

        /// <summary>
        /// The manager is ignored and only the last callback is kept; the SDK registers the
        /// callback with that manager.
        /// </summary>
        public virtual void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) => _callback = callback;

        /// <summary>Answers on the main thread: success with Device.FacebookAccount (its profile loaded after), or cancel when it is null.</summary>
        public virtual void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
        {
            // The activity and permissions are ignored and no login screen opens, unlike the SDK,
            // which starts its login activity.
            var a = Device.FacebookAccount;
            Host.Post(() =>
            {
                if (a == null) { _callback?.OnCancel(); return; }
                var token = new AccessToken("fb-token-" + a.UserId, a.UserId, new Java.Util.Date(DateTimeOffset.UtcNow.AddDays(60).ToUnixTimeMilliseconds()));
                AccessToken.CurrentAccessToken = token;
                _callback?.OnSuccess(new LoginResult(token));
                // As the SDK does, the profile of a fresh login is loaded afterwards by a request of its own.
                Host.Post(() => Profile.CurrentProfile = new Profile(a.FirstName, a.LastName));
            });
        }

        public virtual void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            Profile.CurrentProfile = null;
        }
    }
}

namespace Xamarin.Auth
{
    public class Account
    {
        public Account() : this(null, null) { }
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = properties != null ? new Dictionary<string, string>(properties) : new Dictionary<string, string>();
        }
        public string Username { get; set; }
        public virtual Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) { Account = account; }
        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message) { Message = message; }
        public string Message { get; }
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        /// <summary>An intent that "opens" the sign-in page (the device notes it).</summary>
        public Intent GetUI(Context context) => new Intent(Intent.ActionView, Android.Net.Uri.Parse(StartUrl ?? "about:blank"));

        /// <summary>The sign-in page's address, if the authenticator has one.</summary>
        protected virtual string StartUrl => null;

        public virtual void OnSucceeded(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        public virtual void OnCancelled() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        public virtual void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
    }

    public abstract class WebAuthenticator : Authenticator
    {
        public Intent AuthenticationUIPlatformSpecificNative(Context context) => GetUI(context);

        /// <summary>
        /// The redirect after sign-in: its query and fragment parameters become the account's properties; an "error"
        /// parameter reports an error, an access_token or code completes the sign-in.
        /// </summary>
        public virtual void OnPageLoading(Uri url)
        {
            var values = new Dictionary<string, string>();
            foreach (var part in new[] { url.Query, url.Fragment })
            {
                foreach (var pair in (part ?? string.Empty).TrimStart('?', '#').Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=', 2);
                    values[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : string.Empty;
                }
            }
            // Neither the address nor a state parameter is checked, while Xamarin.Auth's
            // OAuth2Authenticator matches the redirect URL and its own state first.
            if (values.TryGetValue("error", out var error)) OnError(error);
            else if (values.ContainsKey("access_token") || values.ContainsKey("code")) OnSucceeded(new Account(null, values));
        }
    }
}

namespace Xamarin.Auth
{
    public delegate System.Threading.Tasks.Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    /// <summary>
    /// OAuth 2 sign-in page. Plain: the page is "opened" (noted by the device); the redirect handed to OnPageLoading completes
    /// the sign-in with the redirect's parameters as the account's properties (no token exchange). The user name is
    /// getUsernameAsync's answer, else the "username", "email" or "user_id" parameter.
    /// </summary>
    public class OAuth2Authenticator : WebAuthenticator
    {
        private readonly GetUsernameAsyncFunc _getUsername;

        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            // clientSecret is not kept, unlike Xamarin.Auth.
            ClientId = clientId;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl;
            AccessTokenUrl = accessTokenUrl;
            _getUsername = getUsernameAsync;
            IsUsingNativeUI = isUsingNativeUI;
        }

        public string ClientId { get; }
        public string Scope { get; }
        public Uri AuthorizeUrl { get; }
        public Uri RedirectUrl { get; }
        public Uri AccessTokenUrl { get; }
        public bool IsUsingNativeUI { get; }

        /// <summary>
        /// Always asks for response_type=code and sends no state parameter, unlike Xamarin.Auth.
        /// </summary>
        protected override string StartUrl => AuthorizeUrl + "?client_id=" + Uri.EscapeDataString(ClientId ?? string.Empty)
            + "&redirect_uri=" + Uri.EscapeDataString(RedirectUrl?.ToString() ?? string.Empty)
            + "&response_type=code&scope=" + Uri.EscapeDataString(Scope ?? string.Empty);

        public override void OnSucceeded(Account account)
        {
            if (account.Username == null)
            {
                var p = account.Properties;
                account.Username = _getUsername != null ? _getUsername(p).GetAwaiter().GetResult()
                    : p.TryGetValue("username", out var u) ? u : p.TryGetValue("email", out var e) ? e : p.TryGetValue("user_id", out var id) ? id : null;
            }
            base.OnSucceeded(account);
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        public OAuthLoginPresenter() { }

        public void Login(Xamarin.Auth.Authenticator authenticator)
        {
            // The intent is only noted, never started, unlike Xamarin.Auth's presenter, which
            // shows the sign-in page.
            var intent = authenticator.GetUI(Host.TopActivity);
            Host.Note("sign-in page opened: " + intent.Data);
        }
    }
}
