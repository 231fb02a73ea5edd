/*
 * Sets up process-wide services when the app starts: the HTTP caller, a shared cookie store, the
 * database path, crash logging for several error sources, Firebase and push registration. It also
 * attaches the NotificationData handlers. Each handler wraps a push payload back into typed JSON,
 * queues an in-app popup on the main thread, and posts a system notification when the app is not
 * running. CymerioFirebaseListenerService reads incoming Firebase messages, picks a handler by the
 * payload's type and invokes it directly, so it relies on OnCreate having set those handlers
 * first. CymerioFirebaseInstanceIdService stores refreshed tokens and registers the device again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using Crashlytics;
using Firebase;
using Firebase.Iid;
using Firebase.Messaging;
using Java.Net;
using Java.Security;
using Newtonsoft.Json;
using quavelix.Droid.Components.Bridge;
using quavelix.Data.Base;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Helpers;
using quavelix.Data.Notifications;
using quavelix.Data.Shared;
using quavelix.Data.Tables;
using quavelix.Droid.Extensions;
using quavelix.Droid.Platform;
using Plugin.CurrentActivity;

namespace quavelix.Droid
{
    [Application]
    [MetaData("com.facebook.sdk.ApplicationId", Value = "YOUR_FACEBOOK_APP_ID")]
    [MetaData("io.fabric.ApiKey", Value = "YOUR_FABRIC_API_KEY")]
    [MetaData("asset_statements", Resource = "@string/al_galladex_asset")]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Null until OnCreate assigns ApplicationContext to it partway through startup, so
        /// anything that reads it before that point gets null.
        /// </summary>
        public static Context AppContext { get; set; }

        /// <summary>
        /// The Xamarin.Android runtime uses this handle-and-ownership constructor to wrap an
        /// existing Java instance; both constructors do nothing beyond the base call.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer){}
        public MainApplication() {}

        /// <summary>
        /// EnqueueToast invokes this to start showing queued popups; while it is null, queued
        /// entries simply stay in PopupWindows.
        /// </summary>
        public static Action ShowToastAction { get; set; } = null;

        /// <summary>
        /// Queue&lt;T&gt; has no locking; the notification handlers below enqueue only through
        /// posts to the main looper, which keeps their writes on one thread. Nothing in this class
        /// dequeues entries or sets IsShowingPopup.
        /// </summary>
        public static Queue<PopupData> PopupWindows { get; private set; } = new Queue<PopupData>();
        public static bool IsShowingPopup { get; set; }

        public override void OnCreate()
        {
            base.OnCreate();

            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;
            
            // Installed before anything else in startup that could make HTTP calls.
            StaticPersistance.HttpCallerImpl = new HttpCaller();
            // Making one cookie manager the process-wide default lets cookies from one response go
            // out with later requests made through Java's URL stack.
            var cookieMgr = new Java.Net.CookieManager();
            cookieMgr.SetCookiePolicy(CookiePolicy.AcceptAll);
            CookieHandler.Default = cookieMgr;

            // On Xamarin.Android, SpecialFolder.Personal resolves to the app's private files
            // directory; the path is set before any repository can open the database.
            var dbPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "database.db3");
            BaseRepository.SetConnectionParams(dbPath);

            // Registering the application itself makes the OnActivity* methods below keep
            // CrossCurrentActivity pointed at the latest active activity.
            this.RegisterActivityLifecycleCallbacks(this);

            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                Crashlytics.Crashlytics.LogException(new Java.Lang.Throwable("UnobservedTask Ex: " + args.Exception.Message));

                // Marking the exception observed after logging it stops the runtime from treating
                // the fault as unobserved.
                if (!args.Observed)
                    args.SetObserved();
            };

            // A network that is still connecting counts as online; with no active network,
            // ActiveNetworkInfo is null and the check returns false.
            HttpMessageBase.IsOnlineCheck = () =>
            {
                var connectivityManager = (ConnectivityManager)ApplicationContext.GetSystemService(ConnectivityService);
                var activeConnection = connectivityManager.ActiveNetworkInfo;

                return (activeConnection != null) && activeConnection.IsConnectedOrConnecting;
            };

            HttpMessageBase.OnHttpError += (exception, url) =>
            {

            };

            HttpMessageBase.OnGlobalError += (ex, url) =>
            {
                // The URL and stack trace are set as custom keys before the exception is logged,
                // so they go with this report; null values are replaced with empty strings.
                Crashlytics.Crashlytics.SetString("FullUrl", url ?? string.Empty);
                Crashlytics.Crashlytics.SetString("Stack trace", ex.StackTrace ?? string.Empty);

                Crashlytics.Crashlytics.LogException(new Java.Lang.Throwable("Url: " + url + " ex:" + ex.Message));
            };

            TaskExt.OnError += ex =>
            {
                Crashlytics.Crashlytics.LogException(new Java.Lang.Throwable("On TaskExt Error: " + (ex != null ? " + Ex: " + ex.Message : "")));
            };

            var currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += (sender, args) =>
            {
                // Exception objects that are not .NET Exceptions fail the cast and are not logged;
                // the message records whether the runtime is terminating.
                var ex = args.ExceptionObject as Exception;

                if (ex != null)
                    Crashlytics.Crashlytics.LogException(new Java.Lang.Throwable("Unhandled Ex: " + ex.Message + ". Terminating: " + args.IsTerminating));
            };

            // Unhandled exceptions on the Android side go through
            // AndroidEnvironmentOnUnhandledExceptionRaiser below.
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledExceptionRaiser;

            AppContext = ApplicationContext;

            var options = new FirebaseOptions.Builder()
                .SetApplicationId("YOUR_FIREBASE_APPLICATION_ID")
                .SetApiKey("YOUR_FIREBASE_API_KEY")
                .SetDatabaseUrl("YOUR_FIREBASE_DATABASE_URL")
                .SetGcmSenderId("YOUR_GCM_SENDER_ID")
                .SetStorageBucket("YOUR_FIREBASE_STORAGE_BUCKET")
                .Build();

            // Any exception from Firebase initialization is swallowed and startup goes on.
            try
            {
                FirebaseApp.InitializeApp(BaseContext, options);
            }
            catch (Exception) { }

            Bridge.initialize(this, new NoOpSavedStateHandler());

            // Attached before the command runs near the end of startup, so a RegisterPush raised
            // by that command finds this handler in place.
            RegisterPushNotificationsCommand.RegisterPush += () =>
            {
                TaskExt.RunSafe(async () =>
                {
                    FirebaseInstanceId instanceId = FirebaseInstanceId.Instance;

                    // Token is null until Firebase has issued one;
                    // CymerioFirebaseInstanceIdService stores the later token and registers again.
                    CymerioSettings.DeviceToken = instanceId.Token;
                    // Nothing after the await needs the UI thread, so the continuation does not
                    // return to the captured context.
                    await new ProceedDeviceRegistrationCommand(DeviceType.Android).Execute().ConfigureAwait(false);
                });
            };

            TaskExt.RunSafe(() =>
            {
                new RegisterPushNotificationsCommand().Execute();
            });

            // The payload is wrapped back into a PushMessage with its type so the popup and the
            // notification carry the same JSON. For example, a payload titled "Sale" gives a popup
            // with Title "Sale" and an empty Message; if the app is not running, it also gives a
            // notification with an empty title and the text "Sale".
            NotificationData.OnPriceReduction += (data, silent) =>
            {
                TaskExt.SafeAction(() =>
                {
                    // Read before anything is posted, so the running check reflects the moment the
                    // push was handled.
                    var appNotRunning = !this.IsAppRunning();

                    var pushData = new NotificationData.PushMessage<NotificationPriceLoweredData>
                    {
                        Type = NotificationData.MessageType.PriceLowered,
                        Data = data

                    };

                    var json = JsonConvert.SerializeObject(pushData);

                    // The popup is posted to the main looper because callers, such as the
                    // messaging service, may be on any thread.
                    var mainHandler = new Handler(Looper.MainLooper);

                    mainHandler.Post(() =>
                    {
                        EnqueueToast(new PopupData
                        {
                            Message = "",
                            Title = data.Title,
                            Extra = json
                        });
                    });

                    if (appNotRunning)
                    {
                        ShowNotification("", data.Title, json);
                    }
                });
            };

            // Same flow as the price handler, but the JSON is tagged as a Watch message.
            NotificationData.OnSavedSearched += (data, silent) =>
            {
                TaskExt.SafeAction(() =>
                {
                    var appNotRunning = !this.IsAppRunning();

                    var pushData = new NotificationData.PushMessage<NotificationSavedSearchData>
                    {
                        Type = NotificationData.MessageType.Watch,
                        Data = data

                    };

                    var json = JsonConvert.SerializeObject(pushData);

                    var mainHandler = new Handler(Looper.MainLooper);

                    mainHandler.Post(() =>
                    {
                        EnqueueToast(new PopupData
                        {
                            Message = "",
                            Title = data.Title,
                            Extra = json
                        });
                    });

                    if (appNotRunning)
                    {
                        ShowNotification("", data.Title, json);
                    }
                });
            };

            // Assigned with "=" rather than "+=", so this replaces any earlier handler. Silent
            // test pushes return before any popup or notification is made.
            NotificationData.OnTest = (data, silent) =>
            {
                TaskExt.SafeAction(() =>
                {
                    if (silent)
                        return;

                    var appNotRunning = !this.IsAppRunning();

                    var pushData = new NotificationData.PushMessage<NotificationTestData>
                    {
                        Type = NotificationData.MessageType.Test,
                        Data = data

                    };

                    var json = JsonConvert.SerializeObject(pushData);

                    var mainHandler = new Handler(Looper.MainLooper);

                    mainHandler.Post(() =>
                    {
                        EnqueueToast(new PopupData
                        {
                            Message = "Test",
                            Title = data.Title,
                            Extra = json
                        });
                    });

                    if (appNotRunning)
                    {
                        ShowNotification("Test", data.Title, json);
                    }
                });
            };

            // Stops for silent pushes, blank text, or a logged-out user. Otherwise it flags
            // MainActivity to recheck unread counts and builds chat JSON from the first entry of
            // message.Messages.
            NotificationData.OnGlobalMessage = (message, convId, uid, from, text, title, silent) =>
            {
                TaskExt.SafeAction(() =>
                {
                    if (silent || string.IsNullOrWhiteSpace(text) || !CymerioSettings.IsLoggedIn)
                        return;

                    MainActivity.FlagCheckUnreadCount = true;

                    var appNotRunning = !this.IsAppRunning();

                    var pushData = new NotificationData.PushMessage<NotificationChatData>
                    {
                        Type = NotificationData.MessageType.Chat,
                        Data = new NotificationChatData
                        {
                            ConversationId = convId,
                            Message = text,
                            From = from,
                            Title = title,
                            MessageId = long.Parse(message.Messages[0].MessageId),
                            Uid = message.Messages[0].Uid
                        }
                    };

                    var json = JsonConvert.SerializeObject(pushData);

                    var mainHandler = new Handler(Looper.MainLooper);

                    mainHandler.Post(() =>
                    {
                        EnqueueToast(new PopupData
                        {
                            Message = text,
                            Title = title,
                            Extra = json
                        });
                    });

                    if (appNotRunning)
                    {
                        // Unlike the other handlers, the notification here uses the sender as its
                        // title and the message text as its body.
                        ShowNotification(from, text, json);
                    }
                });
            };

            // Initialized with this application; the lifecycle callbacks then keep its Activity
            // property current.
            CrossCurrentActivity.Current.Init(this);

            SettingsHelper.InitAppSettings();
            GenerateHashKeys();
        }
        
        /// <summary>
        /// Does nothing for a logged-out user. Tapping the notification opens MainActivity with the
        /// JSON under NotificationData.DataKey, and ClearTop closes any activities stacked above an
        /// existing MainActivity.
        /// </summary>
        private void ShowNotification(string from, string text, string extra)
        {
            if (!CymerioSettings.IsLoggedIn)
                return;

            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra(NotificationData.DataKey, extra);
            // Every notification asks for request code 0, so the system hands back a pending one
            // still untapped; UpdateCurrent gives it this message's extra.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

            // Uses the device's default notification sound.
            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

            var notificationBuilder = new NotificationCompat.Builder(this)
                .SetSmallIcon(Resource.Drawable.notification_icon_new)
                .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.bttn_user_icon))
                .SetContentTitle(from)
                .SetContentText(text)
                .SetTicker(text)
                .SetAutoCancel(true)
                .SetSound(defaultSoundUri)
                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManagerCompat.From(this);
            // Every notification uses id 0, so each new one replaces the previous one and at most
            // one shows at a time.
            notificationManager.Notify(0, notificationBuilder.Build());
        }

        /// <summary>
        /// A queued popup entry; Extra holds the serialized PushMessage JSON.
        /// </summary>
        public class PopupData
        {
            public string Title { get; set; }
            public string Message { get; set; }
            public string Extra { get; set; }
        }

        /// <summary>
        /// Always enqueues, but starts display only when no popup is showing. For example, two
        /// entries added while one is on screen are both queued and ShowToastAction is not invoked.
        /// </summary>
        public static void EnqueueToast(PopupData data)
        {
            PopupWindows.Enqueue(data);

            if (IsShowingPopup)
                return;

            ShowToastAction?.Invoke();
        }

        void AndroidEnvironmentOnUnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs raiseThrowableEventArgs)
        {
            // Logged, then left unhandled, so the runtime ends the process as for any crash
            // instead of running on in a broken state.
            Crashlytics.Crashlytics.LogException(new Java.Lang.Throwable("Unhandled Android Ex: " + raiseThrowableEventArgs.Exception.Message));
            raiseThrowableEventArgs.Handled = false;
        }

        /// <summary>
        /// Only RunningCritical forces a full collection of every managed generation; all levels
        /// are then passed to the base class.
        /// </summary>
        public override void OnTrimMemory(TrimMemory level)
        {
            if (level == TrimMemory.RunningCritical)
            {
                System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
            }
            base.OnTrimMemory(level);
        }

        /// <summary>
        /// Android does not call OnTerminate when a process is killed on a device, so this
        /// unregistration rarely runs.
        /// </summary>
        public override void OnTerminate()
        {
            base.OnTerminate();

            this.UnregisterActivityLifecycleCallbacks(this);
        }     

        /// <summary>
        /// Created, started and resumed all set the current activity, so it tracks whichever
        /// activity reached any of these states most recently.
        /// </summary>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }
        
        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        void GenerateHashKeys()
        {
            try
            {
                // This logs a Base64 SHA digest of each signing certificate for the "al.galladex"
                // package. A missing package or algorithm is silently ignored.
                PackageInfo info = PackageManager.GetPackageInfo("al.galladex", PackageInfoFlags.Signatures);
                // A fresh digest is made for each signature, and each Base64 hash is logged at
                // debug level under the "KeyHash:" tag.
                foreach (var signature in info.Signatures)
                {
                    var md = MessageDigest.GetInstance("SHA");
                    md.Update(signature.ToByteArray());
                    Log.Debug("KeyHash:", Base64.EncodeToString(md.Digest(), Base64Flags.Default));
                }
            }
            catch (PackageManager.NameNotFoundException e)
            {
            }
            catch (NoSuchAlgorithmException e)
            {
            }
        }

        /// <summary>
        /// The remaining lifecycle callbacks are required by the interface but do nothing here.
        /// </summary>
        public void OnActivityDestroyed(Activity activity) { }
        public void OnActivityPaused(Activity activity) { }
        public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }
        public void OnActivityStopped(Activity activity)
        { }
    }

    [Service()]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class CymerioFirebaseInstanceIdService : FirebaseInstanceIdService
    {
        // Stores the new token and runs device registration again without awaiting it, so
        // OnTokenRefresh returns before the registration finishes.
        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;

            CymerioSettings.DeviceToken = refreshedToken;
            TaskExt.RunSafe(() => new ProceedDeviceRegistrationCommand(DeviceType.Android).Execute());
        }
    }

    [Service()]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class CymerioFirebaseListenerService : FirebaseMessagingService
    {
        // Messages are ignored entirely while logged out, before the base class is called. Title
        // and body come from the notification part if there is one, otherwise from the data keys.
        public override void OnMessageReceived(RemoteMessage message)
        {
            if (!CymerioSettings.IsLoggedIn)
                return;

            base.OnMessageReceived(message);
            
            var notification = message.GetNotification();

            string title, body;
            bool isSilent;

            if (notification != null)
            {
                title = notification.Title;
                body = notification.Body;
            }
            else
            {
                message.Data.TryGetValue("title", out title);
                message.Data.TryGetValue("body", out body);
            }

            message.Data.TryGetValue("silent", out string silent);
            // Only "true" in any letter case parses as true; a missing value or text such as "yes"
            // leaves isSilent false.
            bool.TryParse(silent ?? "", out isSilent);

            title = title ?? "";
            body = body ?? "";

            message.Data.TryGetValue(NotificationData.DataKey, out string extra);

            // Messages with no payload under NotificationData.DataKey are dropped.
            if (string.IsNullOrWhiteSpace(extra))
                return;

            // The payload is first read without a type argument only to get its Type, then read
            // again as the matching generic PushMessage; unmatched types fall through the switch
            // and nothing happens.
            var data = JsonConvert.DeserializeObject<NotificationData.PushMessage>(message.Data[NotificationData.DataKey]);

            switch (data.Type)
            {
                case NotificationData.MessageType.Chat:
                    var chatData = JsonConvert.DeserializeObject<NotificationData.PushMessage<NotificationChatData>>(message.Data[NotificationData.DataKey]);

                    TaskExt.RunSafe(() => ProceedChatMessage(chatData.Data, isSilent));
                    break;
                case NotificationData.MessageType.Watch:
                    var watchData = JsonConvert.DeserializeObject<NotificationData.PushMessage<NotificationSavedSearchData>>(message.Data[NotificationData.DataKey]);

                    TaskExt.RunSafe(() => ProceedWatchData(watchData.Data, isSilent));
                    break;
                case NotificationData.MessageType.PriceLowered:
                    var priceReduceData = JsonConvert.DeserializeObject<NotificationData.PushMessage<NotificationPriceLoweredData>>(message.Data[NotificationData.DataKey]);

                    TaskExt.RunSafe(() => ProceedPriceReduceData(priceReduceData.Data, isSilent));
                    break;
                case NotificationData.MessageType.Test:
                    var testData = JsonConvert.DeserializeObject<NotificationData.PushMessage<NotificationTestData>>(message.Data[NotificationData.DataKey]);

                    TaskExt.RunSafe(() => ProceedTestData(testData.Data, isSilent));
                    break;
            }
        }

        // Calls Invoke with no null check, so it relies on MainApplication.OnCreate having
        // assigned the handler first.
        private void ProceedTestData(NotificationTestData data, bool isSilent)
        {
            NotificationData.OnTest.Invoke(data, isSilent);
        }

        // Like the handler above, this relies on OnCreate having attached a handler before any
        // message arrives.
        private void ProceedPriceReduceData(NotificationPriceLoweredData data, bool silent)
        {
            NotificationData.OnPriceReduction.Invoke(data, silent);
        }

        private void ProceedWatchData(NotificationSavedSearchData data, bool silent)
        {
            NotificationData.OnSavedSearched.Invoke(data, silent);
        }

        // A null result from ProceedChatDataMessage raises nothing. Otherwise OnMessage is raised,
        // and OnGlobalMessage is raised too only for a different conversation. For example, with
        // NotificationData.ConversationId 5, a message in conversation 5 raises only OnMessage,
        // while one in conversation 7 raises both.
        private async System.Threading.Tasks.Task ProceedChatMessage(NotificationChatData data, bool silent)
        {
            var chatMessage = await new ProceedChatDataMessage
                {
                    Data = data
                }
                .Execute()
                .ConfigureAwait(false);

            if (chatMessage != null)
            {
                NotificationData.OnMessage?.Invoke(chatMessage, data.ConversationId, data.Uid, data.From, data.Message);

                if (NotificationData.ConversationId != data.ConversationId)
                {
                    NotificationData.OnGlobalMessage.Invoke(chatMessage, data.ConversationId, data.Uid, data.From, data.Message, data.Title, silent);
                }
            }
        }
    }
}
