// Stand-in for java.lang's Throwable/Exception/Error hierarchy (Mono.Android); a Throwable is a System.Exception.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
        /// <summary>
        /// Handle is always zero here and Dispose does nothing, unlike Mono.Android, where a
        /// Throwable wraps a JNI reference to a Java object.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
        public virtual void PrintStackTrace() => Console.Error.WriteLine(ToString());
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class Error : Throwable
    {
        public Error() { }
        public Error(string message) : base(message) { }
    }

    public class VirtualMachineError : Error
    {
        public VirtualMachineError() { }
        public VirtualMachineError(string message) : base(message) { }
    }

    public class OutOfMemoryError : VirtualMachineError
    {
        public OutOfMemoryError() { }
        public OutOfMemoryError(string message) : base(message) { }
    }

    public class ReflectiveOperationException : Exception
    {
        public ReflectiveOperationException() { }
        public ReflectiveOperationException(string message) : base(message) { }
    }

    public class IllegalAccessException : ReflectiveOperationException
    {
        public IllegalAccessException() { }
        public IllegalAccessException(string message) : base(message) { }
    }

    public class NoSuchMethodException : ReflectiveOperationException
    {
        public NoSuchMethodException() { }
        public NoSuchMethodException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public class InterruptedException : Exception
    {
        public InterruptedException() { }
        public InterruptedException(string message) : base(message) { }
    }
}

namespace Java.Security
{
    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException() { }
        public GeneralSecurityException(string message) : base(message) { }
    }

    public class NoSuchAlgorithmException : GeneralSecurityException
    {
        public NoSuchAlgorithmException() { }
        public NoSuchAlgorithmException(string message) : base(message) { }
    }
}
