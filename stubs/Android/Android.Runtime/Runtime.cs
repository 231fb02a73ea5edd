// Stand-in for Android.Runtime (Mono.Android): IJavaObject, JniHandleOwnership, JavaCast, AndroidEnvironment.
// Android.Runtime.PreserveAttribute is deliberately NOT declared here: the data library declares it.
using System;

namespace Android.Runtime
{
    /// <summary>Every Java-side object; the handle is always zero here.</summary>
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null) return null;
            return instance as TResult ?? throw new InvalidCastException("Cannot cast " + instance.GetType().FullName + " to " + typeof(TResult).FullName);
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(System.Exception exception) { Exception = exception; }
        public System.Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised by the device when app code run from the main-thread queue throws.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(System.Exception ex)
        {
            var handler = UnhandledExceptionRaiser;
            if (handler == null) return false;
            var args = new RaiseThrowableEventArgs(ex);
            handler(null, args);
            return args.Handled;
        }

        internal static void Reset() { UnhandledExceptionRaiser = null; }
    }
}
