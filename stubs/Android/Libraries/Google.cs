// Stand-in for Google Play services (Xamarin.GooglePlayServices.Auth/Base: Android.Gms.Auth.Api, Android.Gms.Auth.Api.Credentials,
// Android.Gms.Common, Android.Gms.Common.Apis) and Firebase (Xamarin.Firebase.Common/Iid/Messaging). Plain: a client connects
// at once, no credential is stored (a request answers "not found"), a save succeeds; pushes come from the device's "push".
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;

namespace Android.Gms.Common
{
    public sealed class ConnectionResult : Java.Lang.Object
    {
        internal ConnectionResult(bool success) { IsSuccess = success; }
        public bool IsSuccess { get; }
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object
    {
        internal Api() { }
    }

    public interface IResult : IJavaObject
    {
        Statuses Status { get; }
    }

    public interface IResultCallback : IJavaObject
    {
        void OnResult(Java.Lang.Object result);
    }

    public class ResultCallback<T> : Java.Lang.Object, IResultCallback where T : class, IJavaObject
    {
        private readonly Action<T> _onResult;
        public ResultCallback(Action<T> onResult) { _onResult = onResult; }
        public void OnResult(Java.Lang.Object result) => _onResult(result as T);
    }

    public abstract class PendingResult : Java.Lang.Object
    {
        public abstract void SetResultCallback(IResultCallback callback);
    }

    /// <summary>A result known at once, delivered on the main thread.</summary>
    internal sealed class ImmediateResult : PendingResult
    {
        private readonly Java.Lang.Object _result;
        public ImmediateResult(Java.Lang.Object result) { _result = result; }
        public override void SetResultCallback(IResultCallback callback) => Host.Post(() => callback.OnResult(_result));
    }

    /// <summary>
    /// A result that comes back after Play services' round trip (taken as 100 ms), on the main thread: the caller's
    /// thread goes on meanwhile, as on a phone.
    /// </summary>
    internal sealed class RoundTripResult : PendingResult
    {
        private readonly Java.Lang.Object _result;
        public RoundTripResult(Java.Lang.Object result) { _result = result; }
        public override void SetResultCallback(IResultCallback callback) =>
            System.Threading.Tasks.Task.Delay(100).ContinueWith(_ => Host.Post(() => callback.OnResult(_result)));
    }

    public sealed class Statuses : Java.Lang.Object, IResult
    {
        internal Statuses(bool success, bool hasResolution = false) { IsSuccess = success; HasResolution = hasResolution; }
        public bool HasResolution { get; }
        public bool IsSuccess { get; }
        public Statuses Status => this;
        /// <summary>
        /// No resolution screen is launched and no activity result ever comes back; the request
        /// code is only noted among the device's events.
        /// </summary>
        public void StartResolutionForResult(Activity activity, int requestCode) => Host.Note("google: resolution requested (" + requestCode + ")");
    }

    public class GoogleApiClient : Java.Lang.Object
    {
        internal GoogleApiClient() { }

        public virtual bool IsConnected { get; internal set; }
        public virtual void Disconnect() => IsConnected = false;
        public virtual void StopAutoManage(AndroidX.Fragment.App.FragmentActivity lifecycleActivity) { }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly List<Action> _onConnected = new List<Action>();

            public Builder(Context context) { }

            public GoogleApiClient Build()
            {
                var client = new GoogleApiClient();
                // The client connects on the next main-thread turn right after Build, with no
                // connect call needed. Every registered connected callback then runs once, in the
                // order it was added.
                Host.Post(() =>
                {
                    client.IsConnected = true;
                    foreach (var a in _onConnected) a();
                });
                return client;
            }

            public Builder AddApi(Api api) => this;

            /// <summary>
            /// The suspension callback is dropped, so it is never called.
            /// </summary>
            public Builder AddConnectionCallbacks(Action onConnected, Action<int> onConnectionSuspended = null)
            {
                if (onConnected != null) _onConnected.Add(onConnected);
                return this;
            }

            /// <summary>
            /// The failure callback is dropped; since connecting never fails here, it never runs.
            /// </summary>
            public Builder EnableAutoManage(AndroidX.Fragment.App.FragmentActivity fragmentActivity, Action<Android.Gms.Common.ConnectionResult> onConnectionFailed) => this;
            public Builder SetAccountName(string accountName) => this;
        }
    }
}

namespace Android.Gms.Auth.Api
{
    using Android.Gms.Auth.Api.Credentials;
    using Android.Gms.Common.Apis;

    public sealed class Auth : Java.Lang.Object
    {
        public static Api CREDENTIALS_API { get; } = new Api();
        public static ICredentialsApi CredentialsApi { get; } = new StandInCredentialsApi();
    }
}

namespace Android.Gms.Auth.Api.Credentials
{
    using Android.Gms.Common.Apis;

    public class Credential : Java.Lang.Object, IParcelable
    {
        internal Credential(string id) { Id = id; }
        public string Id { get; }
        public string Name { get; internal set; }
        public string Password { get; internal set; }

        public int DescribeContents() => 0;
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            dest.WriteString(Id); dest.WriteString(Name); dest.WriteString(Password);
        }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly Credential _c;
            public Builder(string id) { _c = new Credential(id); }
            public Credential Build() => _c;
            public Builder SetName(string name) { _c.Name = name; return this; }
            public Builder SetPassword(string password) { _c.Password = password; return this; }
        }
    }

    public sealed class CredentialRequest : Java.Lang.Object
    {
        private CredentialRequest() { }

        public sealed class Builder : Java.Lang.Object
        {
            public Builder() { }
            public CredentialRequest Build() => new CredentialRequest();
            public Builder SetPasswordLoginSupported(bool supported) => this;
        }
    }

    public interface ICredentialRequestResult : IJavaObject, IResult
    {
        Credential Credential { get; }
    }

    public interface ICredentialsApi : IJavaObject
    {
        PendingResult Request(GoogleApiClient client, CredentialRequest request);
        PendingResult Save(GoogleApiClient client, Credential credential);
    }

    /// <summary>Smart Lock for Passwords: saved credentials live for the process; a request returns the last one saved.</summary>
    internal sealed class StandInCredentialsApi : Java.Lang.Object, ICredentialsApi
    {
        internal static Credential Saved;

        private sealed class RequestResult : Java.Lang.Object, ICredentialRequestResult
        {
            public Credential Credential { get; set; }
            public Statuses Status { get; set; }
        }

        /// <summary>
        /// A request answers only what an earlier Save in this process stored. Before any save,
        /// Credential is null and the status fails without a resolution.
        /// </summary>
        public PendingResult Request(GoogleApiClient client, CredentialRequest request)
            => new ImmediateResult(new RequestResult { Credential = Saved, Status = new Statuses(Saved != null) });

        public PendingResult Save(GoogleApiClient client, Credential credential)
        {
            // The credential is stored at once, so a Request made before the save's 100 ms
            // callback already returns it. The save always succeeds, and the user is never asked
            // to confirm.
            Saved = credential;
            return new RoundTripResult(new Statuses(true));
        }
    }
}

namespace Firebase
{
    public sealed class FirebaseOptions : Java.Lang.Object
    {
        internal FirebaseOptions() { }

        public sealed class Builder : Java.Lang.Object
        {
            public Builder() { }
            public FirebaseOptions Build() => new FirebaseOptions();
            public Builder SetApiKey(string apiKey) => this;
            public Builder SetApplicationId(string applicationId) => this;
            public Builder SetDatabaseUrl(string databaseUrl) => this;
            public Builder SetGcmSenderId(string gcmSenderId) => this;
            public Builder SetStorageBucket(string storageBucket) => this;
        }
    }

    public class FirebaseApp : Java.Lang.Object
    {
        private FirebaseApp() { }
        public static FirebaseApp InitializeApp(Context context, FirebaseOptions options) => new FirebaseApp();
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        private FirebaseInstanceId() { }
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>A token kept in the device's data folder, so it survives restarts of the same device.</summary>
        public virtual string Token
        {
            get
            {
                var file = System.IO.Path.Combine(Host.DataDir ?? System.IO.Path.GetTempPath(), "firebase_token");
                // Unlike Firebase, where Token can be null before a token exists, this never
                // returns null. The first read writes a new token file, and later reads return it
                // unchanged, so OnTokenRefresh is never triggered.
                if (!System.IO.File.Exists(file)) System.IO.File.WriteAllText(file, "stand-in-token-" + Guid.NewGuid().ToString("N"));
                return System.IO.File.ReadAllText(file);
            }
        }
    }

    public class FirebaseInstanceIdService : Service
    {
        public FirebaseInstanceIdService() { }
        public override IBinder OnBind(Intent intent) => null;
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public FirebaseMessagingService() { }
        public override IBinder OnBind(Intent intent) => null;
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification _notification;

        internal RemoteMessage(IDictionary<string, string> data, Notification notification)
        {
            Data = data ?? new Dictionary<string, string>();
            _notification = notification;
        }

        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => _notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body) { Title = title; Body = body; }
            public string Body { get; }
            public string Title { get; }
        }
    }
}
