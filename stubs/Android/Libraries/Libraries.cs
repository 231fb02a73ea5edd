// Stand-in for the Android-only libraries the app calls: Crashlytics and Fabric (Xamarin.Android.Crashlytics),
// Square.Picasso and JakeWharton.Picasso (Square.Picasso, Xamarin.Picasso.OkHttp3Downloader), Xamarin.Facebook and
// Xamarin.Facebook.Login (Xamarin.Facebook.Android), Xamarin.Auth, Plugin.Permissions, Plugin.CurrentActivity,
// Plugin.Media, FFImageLoading, ImageViews.Photo (PhotoView), AppExtras.Showcases, UrlImageViewHelper's SetUrlDrawable
// and Xamarin.Essentials' DeviceDisplay. Plain: images are not downloaded (the URL is kept on the ImageView), sign-ins
// answer with AndroidStandIn.Device's stand-in accounts, permissions are granted, photos come from Device.NextPhoto.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidStandIn;

namespace Fabric
{
    public abstract class Kit : Java.Lang.Object
    {
    }

    public class Fabric : Java.Lang.Object
    {
        private Fabric() { }
        public static Fabric With(Context context, params Kit[] kits) => new Fabric();
    }
}

namespace Crashlytics
{
    /// <summary>Logged exceptions are listed among the device's events.</summary>
    public class Crashlytics : global::Fabric.Kit
    {
        private static readonly Dictionary<string, string> Keys = new Dictionary<string, string>();

        public Crashlytics() { }

        /// <summary>
        /// The priority is ignored, and every message goes to the debug log.
        /// </summary>
        public static void Log(int priority, string tag, string msg) => Android.Util.Log.Debug(tag, msg);
        public static void LogException(Java.Lang.Throwable throwable) => Host.Note("crashlytics: " + throwable?.Message);
        /// <summary>
        /// The keys are only kept in this dictionary; nothing reads them or attaches them to any
        /// report.
        /// </summary>
        public static void SetLong(string key, long value) { lock (Keys) Keys[key] = value.ToString(); }
        public static void SetString(string key, string value) { lock (Keys) Keys[key] = value; }
    }
}

namespace Square.Picasso
{
    public interface IDownloader : IJavaObject
    {
    }

    public class Picasso : Java.Lang.Object
    {
        public interface IListener : IJavaObject
        {
            void OnImageLoadFailed(Picasso picasso, Android.Net.Uri uri, Java.Lang.Exception exception);
        }

        private Picasso() { }

        public RequestCreator Load(string path) => new RequestCreator(path);
        public RequestCreator Load(int resourceId) => new RequestCreator(Host.Resources.NameOf(resourceId));
        /// <summary>
        /// This does nothing: Into finishes at once, so there is never a pending request to cancel.
        /// </summary>
        public void CancelRequest(ImageView view) { }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }
            public Picasso Build() => new Picasso();
            public Builder Downloader(IDownloader downloader) => this;
            public Builder Listener(IListener listener) => this;
        }
    }

    /// <summary>Into() puts the URL (or resource name) on the image view; nothing is downloaded.</summary>
    public class RequestCreator : Java.Lang.Object
    {
        private readonly string _source;
        internal RequestCreator(string source) { _source = source; }

        public RequestCreator CenterCrop() => this;
        /// <summary>
        /// The error drawable is ignored; since nothing is downloaded, a load never fails and no
        /// error image is shown.
        /// </summary>
        public RequestCreator Error(int errorResId) => this;
        public RequestCreator OnlyScaleDown() => this;
        public RequestCreator Resize(int targetWidth, int targetHeight) => this;

        public void Into(ImageView target)
        {
            if (target == null) throw new Java.Lang.IllegalArgumentException("Target must not be null.");
            target.ImageUrl = _source;
        }
    }
}

namespace JakeWharton.Picasso
{
    public sealed class OkHttp3Downloader : Java.Lang.Object, Square.Picasso.IDownloader
    {
        public OkHttp3Downloader(Context context) { }
    }
}

namespace UrlImageViewHelper
{
    public static class UrlImageViewHelper
    {
        public static void SetUrlDrawable(this ImageView imageView, string url) => imageView.ImageUrl = url;
    }
}

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
        internal TaskParameter(string url) { Url = url; }
        internal string Url { get; }
        /// <summary>
        /// Nothing is fetched or cached; the URL is only kept.
        /// </summary>
        public void Preload() { }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        private ImageService() { }
        public static ImageService Instance { get; } = new ImageService();
        public Work.TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null) => new Work.TaskParameter(url);
    }
}

namespace ImageViews.Photo
{
    public class PhotoView : ImageView
    {
        public PhotoView(Context context) : base(context) { }
        public PhotoView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AppExtras.Showcases
{
    /// <summary>The first-run tour: its steps are shown as the device's events (once per name).</summary>
    public class Showcase
    {
        private static readonly HashSet<string> Shown = new HashSet<string>();

        public static void ResetAll(Context context) { lock (Shown) Shown.Clear(); }

        public static void Start(Activity activity, string name, params ShowcaseStep[] steps)
        {
            // A name is shown only once per process until ResetAll clears the set. Steps are
            // written as device events, and no overlay is drawn.
            lock (Shown) if (!Shown.Add(name)) return;
            foreach (var s in steps) Host.Note("showcase " + name + ": " + s.Title + " — " + s.Text);
        }
    }
}

namespace Xamarin.Essentials
{
    public struct DisplayInfo
    {
        internal DisplayInfo(double width) { Width = width; }
        /// <summary>In pixels.</summary>
        public double Width { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(Android.Views.Display.DefaultWidth);
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Application application);
    }

    public class CrossCurrentActivity
    {
        private sealed class Implementation : ICurrentActivity
        {
            private Activity _activity;
            /// <summary>
            /// Without a value set through Init or the setter, this falls back to the host's top
            /// activity, so it can still give an activity before Init.
            /// </summary>
            public Activity Activity { get => _activity ?? Host.TopActivity; set => _activity = value; }
            public void Init(Application application) { }
        }

        public static ICurrentActivity Current { get; } = new Implementation();
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown = 0,
        Phone = 6,
        Storage = 11,
    }

    public enum PermissionStatus
    {
        Denied = 0,
        Disabled = 1,
        Granted = 2,
        Restricted = 3,
        Unknown = 4,
    }

    public interface IPermissions
    {
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    /// <summary>Every permission is granted on the simulated device.</summary>
    public static class CrossPermissions
    {
        private sealed class Implementation : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                var d = new Dictionary<Permission, PermissionStatus>();
                // No prompt is shown and every permission is granted. A permission listed twice
                // gives one dictionary entry.
                foreach (var p in permissions) d[p] = PermissionStatus.Granted;
                return Task.FromResult(d);
            }

            public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
            /// <summary>
            /// No settings screen opens; the call is only noted, and it always returns true.
            /// </summary>
            public bool OpenAppSettings() { Host.Note("settings: app settings opened"); return true; }
        }

        public static IPermissions Current { get; } = new Implementation();
    }
}

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear = 0,
        Front = 1,
    }

    public class PickMediaOptions
    {
        public PickMediaOptions() { }
    }

    public class StoreCameraMediaOptions
    {
        public StoreCameraMediaOptions() { }
        public CameraDevice DefaultCamera { get; set; }
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        private readonly string _path;
        internal MediaFile(string path) { _path = path; }
        public Stream GetStream() => File.OpenRead(_path);
        public void Dispose() { }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsPickPhotoSupported { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<bool> Initialize();
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    /// <summary>Picking or taking a photo returns Device.NextPhoto (a file path), or null (cancelled) when none is set.</summary>
    public class CrossMedia
    {
        private sealed class Implementation : IMedia
        {
            public bool IsCameraAvailable => true;
            public bool IsPickPhotoSupported => true;
            public bool IsTakePhotoSupported => true;
            public Task<bool> Initialize() => Task.FromResult(true);
            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Next());
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Next());

            private static MediaFile Next()
            {
                var path = Device.NextPhoto;
                // The path is used up even when its file is missing. One pick is then null, as if
                // cancelled, and the next pick is null too until NextPhoto is set again.
                Device.NextPhoto = null;
                return path != null && File.Exists(path) ? new MediaFile(path) : null;
            }
        }

        public static IMedia Current { get; } = new Implementation();
    }
}

namespace AppExtras.Showcases
{
    public class ShowcaseStep
    {
        public ShowcaseStep(string title, string text) { Title = title; Text = text; }
        public string Title { get; }
        public string Text { get; }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace AndroidX.Transitions
{
    public class Transition : Java.Lang.Object
    {
        internal Transition(string name) { Name = name; }
        internal string Name { get; }
    }

    public class TransitionInflater : Java.Lang.Object
    {
        private TransitionInflater() { }
        public static TransitionInflater From(Android.Content.Context context) => new TransitionInflater();
        /// <summary>
        /// The transition holds only the resource's name; nothing is parsed or animated.
        /// </summary>
        public Transition InflateTransition(int resource) => new Transition(AndroidStandIn.Host.Resources.NameOf(resource));
    }
}
