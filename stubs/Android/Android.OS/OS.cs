// Stand-in for Android.OS: Build, Environment, Handler, Looper, IBinder, StrictMode and the RemoteException family (Mono.Android).
// Handler and Looper post to the device's main-thread queue.
using System;
using Android.Runtime;
using AndroidStandIn;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        IceCreamSandwich = 14,
        JellyBeanMr2 = 18,
        Lollipop = 21,
        P = 28,
    }

    public class Build : Java.Lang.Object
    {
        public class VERSION
        {
            /// <summary>The simulated device runs Android 9 (API 28).</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public class Environment : Java.Lang.Object
    {
        public static string DirectoryDocuments => "Documents";
        public static string DirectoryDownloads => "Download";

        /// <summary>A folder under the device's data folder stands in for shared storage.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var root = System.IO.Path.Combine(Host.DataDir ?? System.IO.Path.GetTempPath(), "sdcard", type);
            return new Java.IO.File(root);
        }
    }

    public interface IBinder : IJavaObject
    {
    }

    internal sealed class Binder : Java.Lang.Object, IBinder
    {
    }

    public sealed class Looper : Java.Lang.Object
    {
        private Looper() { }

        public static Looper MainLooper { get; } = new Looper();

        /// <summary>The main looper on the device's main thread, null on any other thread.</summary>
        public static Looper MyLooper() => Host.IsMainThread ? MainLooper : null;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { }

        /// <summary>Queues the action for the main thread.</summary>
        public bool Post(Action action)
        {
            Host.Post(action);
            return true;
        }
    }

    public sealed class StrictMode : Java.Lang.Object
    {
        public sealed class ThreadPolicy : Java.Lang.Object
        {
        }

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }

        public static ThreadPolicy AllowThreadDiskReads() => new ThreadPolicy();
        public static ThreadPolicy AllowThreadDiskWrites() => new ThreadPolicy();
        public static void SetVmPolicy(VmPolicy policy) { }
    }

    public class RemoteException : Android.Util.AndroidException
    {
        public RemoteException() { }
        public RemoteException(string message) : base(message) { }
    }

    public class TransactionTooLargeException : RemoteException
    {
        public TransactionTooLargeException() { }
        public TransactionTooLargeException(string message) : base(message) { }
    }
}
