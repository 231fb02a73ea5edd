/*
 * Turns the Facebook SDK's callback-driven login into a single awaited task behind the shared
 * IFacebookService interface. Login creates a TaskCompletionSource and starts the SDK login. The
 * activity must forward OnActivityResult so that the callback manager can call OnSuccess, OnCancel
 * or OnError. OnSuccess then sends a Graph "me" request, and its OnCompleted builds the
 * LoginResult from the profile, the response and the current access token. Callbacks complete only
 * the most recent source, and TrySetResult makes any second completion a no-op.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Crashlytics;
using Java.Lang;
using Org.Json;
using quavelix.Data.Helpers;
using Plugin.CurrentActivity;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Exception = System.Exception;
using SocialMediaHelper = quavelix.Data.Helpers.SocialMediaHelper;

namespace quavelix.Droid.Extensions.SocialMediaService
{
    public class AndroidFacebookService : Java.Lang.Object, SocialMediaHelper.IFacebookService, GraphRequest.IGraphJSONObjectCallback, GraphRequest.ICallback, IFacebookCallback
    {
        /// <summary>
        /// The instance is created lazily, so the constructor registers the callback once when only
        /// Instance is used. Every extra instance made with new registers again.
        /// </summary>
        private static Lazy<AndroidFacebookService> LazyInstance = new Lazy<AndroidFacebookService>(() =>
            new AndroidFacebookService());

        private readonly ICallbackManager _callbackManager = CallbackManagerFactory.Create();

        /// <summary>
        /// Read permissions requested at login; the Graph response holds an email only if that
        /// permission is granted.
        /// </summary>
        private readonly string[] _permissions = {
            "public_profile",
            "email"
        };

        private TaskCompletionSource<SocialMediaHelper.LoginResult> _completionSource;

        private SocialMediaHelper.LoginResult _loginResult;

        public AndroidFacebookService()
        {
            LoginManager.Instance.RegisterCallback(_callbackManager, this);
        }

        public static AndroidFacebookService Instance => LazyInstance.Value;

        public Func<SocialMediaHelper.LoginResult, Task> FacebookLogin { get; set; }

        public Task<SocialMediaHelper.LoginResult> Login()
        {
            // Replaced on every call, so SDK callbacks complete whichever task was returned last.
            _completionSource = new TaskCompletionSource<SocialMediaHelper.LoginResult>();
            try
            {
                // If starting the login throws, the error is logged and the returned task completes
                // with it, as OnError does.
                LoginManager.Instance.LogInWithReadPermissions(CrossCurrentActivity.Current.Activity, _permissions);
            }
            catch (Exception e)
            {
                Crashlytics.Crashlytics.Log(3, "Facebook sdk login service issue", e.Message.ToString());
                Crashlytics.Crashlytics.SetString("Facebook sdk login service issue", e.Message.ToString());
                _completionSource.TrySetResult(new SocialMediaHelper.LoginResult
                {
                    LoginState = SocialMediaHelper.LoginState.Error,
                    ErrorString = e.Message
                });
            }
            

            return _completionSource.Task;
        }

        public void Logout()
        {
            LoginManager.Instance.LogOut();
        }

        public void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Hands the activity result to the SDK, which then calls OnSuccess, OnCancel or
            // OnError on this object.
            _callbackManager?.OnActivityResult(requestCode, resultCode, data);
        }

        public void OnCompleted(JSONObject data, GraphResponse response)
        {
            // The Graph JSON callback ignores the parsed object and reads the same data from the
            // response.
            OnCompleted(response);
        }

        public void OnCompleted(GraphResponse response)
        {
            // A missing response or body is reported as Failed, not Error.
            if (response?.JSONObject == null)
                _completionSource?.TrySetResult(new SocialMediaHelper.LoginResult {
                    LoginState = SocialMediaHelper.LoginState.Failed
                });
            else
            {
                // Names come from the cached profile, or from this response while the profile of a
                // fresh login is still loading; the token from the current access token. Email is
                // empty when not granted.
                _loginResult = new SocialMediaHelper.LoginResult
                {
                    FirstName = Profile.CurrentProfile?.FirstName ?? (response.JSONObject.Has("first_name") ? response.JSONObject.GetString("first_name") : null),
                    LastName = Profile.CurrentProfile?.LastName ?? (response.JSONObject.Has("last_name") ? response.JSONObject.GetString("last_name") : null),
                    Email = response.JSONObject.Has("email") ? response.JSONObject.GetString("email") : string.Empty,
                    Token = AccessToken.CurrentAccessToken.Token,
                    UserId = AccessToken.CurrentAccessToken.UserId,
                    ExpireAt = FromJavaDateTime(AccessToken.CurrentAccessToken?.Expires?.Time),
                    LoginState = SocialMediaHelper.LoginState.Logged
                };

                _completionSource?.TrySetResult(_loginResult);
            }
        }

        public void OnCancel()
        {
            // A user cancellation is reported as Failed, the same state as an empty Graph
            // response.
            _completionSource?.TrySetResult(new SocialMediaHelper.LoginResult
                { LoginState = SocialMediaHelper.LoginState.Failed });
        }

        public void OnError(FacebookException exception)
        {
            _completionSource?.TrySetResult(new SocialMediaHelper.LoginResult
            {
                LoginState = SocialMediaHelper.LoginState.Error,
                ErrorString = exception?.Message
            });
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            var loginResult = result.JavaCast<LoginResult>();
            if (loginResult == null) return;

            // The Graph request reuses the new token and asks only for id, email, first name and
            // last name; its answer arrives in OnCompleted.
            var parameters = new Bundle();
            parameters.PutString("fields", "id,email,first_name,last_name");

            var request = GraphRequest.NewMeRequest(loginResult.AccessToken, this);
            request.Parameters = parameters;
            request.ExecuteAsync();
        }

        private static DateTimeOffset FromJavaDateTime(long? longTimeMillis)
        {
            // Converts Java milliseconds since the Unix epoch into a UTC value, so 1000 gives one
            // second past the epoch. A missing expiry gives DateTimeOffset.MinValue.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return longTimeMillis == null
                ? DateTimeOffset.MinValue
                : epoch.AddMilliseconds(longTimeMillis.Value);
        }
    }
}
