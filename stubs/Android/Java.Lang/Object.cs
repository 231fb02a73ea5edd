// Stand-in for Java.Lang.Object, Java.Lang.String, Java.Lang.Class, ICharSequence and the small Java.Lang helpers (Mono.Android).
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every Java-side object. Plain managed object; Handle is always zero.</summary>
    public class Object : IJavaObject, IDisposable
    {
        public Object() { }
        /// <summary>
        /// Both arguments are ignored and no Java object is wrapped, unlike Mono.Android, where
        /// this constructor takes over the given JNI reference.
        /// </summary>
        public Object(IntPtr javaReference, JniHandleOwnership transfer) { }

        public IntPtr Handle => IntPtr.Zero;

        public Class Class => Class.FromType(GetType());

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);

        public static explicit operator int(Object value)
        {
            switch (value)
            {
                case Integer i: return i.Value;
                case String s: return int.Parse(s.ToString());
                case null: throw new NullReferenceException();
                default: throw new InvalidCastException("Cannot cast " + value.GetType().FullName + " to int");
            }
        }
    }

    /// <summary>Boxed int (java.lang.Integer); made by the implicit conversion from int.</summary>
    internal sealed class Integer : Object
    {
        public Integer(int value) { Value = value; }
        public int Value { get; }
        public override bool Equals(object obj) => obj is Integer i && i.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public interface ICharSequence : IJavaObject
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;
        public String(string s) { _value = s ?? string.Empty; }
        public override string ToString() => _value;
        public override bool Equals(object obj) => obj is String s && s._value == _value;
        public override int GetHashCode() => _value.GetHashCode();

        /// <summary>java.lang.String.format: %s, %d and %1$s style specifiers.</summary>
        public static string Format(string format, params Object[] args)
        {
            var sb = new System.Text.StringBuilder();
            int next = 0;
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                if (c != '%' || i + 1 >= format.Length) { sb.Append(c); continue; }
                int j = i + 1;
                if (format[j] == '%') { sb.Append('%'); i = j; continue; }
                if (format[j] == 'n') { sb.Append('\n'); i = j; continue; }
                int argIndex = -1;
                int k = j;
                while (k < format.Length && char.IsDigit(format[k])) k++;
                if (k < format.Length && format[k] == '$' && k > j) { argIndex = int.Parse(format.Substring(j, k - j)) - 1; j = k + 1; }
                while (j < format.Length && !char.IsLetter(format[j])) j++;
                if (j >= format.Length) { sb.Append(format, i, format.Length - i); break; }
                // A missing argument prints null here, where Java throws
                // MissingFormatArgumentException.
                var arg = args != null && (argIndex >= 0 ? argIndex : next) < args.Length ? args[argIndex >= 0 ? argIndex : next] : null;
                if (argIndex < 0) next++;
                sb.Append(arg?.ToString() ?? "null");
                i = j;
            }
            return sb.ToString();
        }
    }

    public sealed class ClassLoader : Object
    {
    }

    public sealed class Class : Object
    {
        private Class(Type type) { ManagedType = type; }
        internal Type ManagedType { get; }

        /// <summary>The Java-style name: lower-cased namespace plus the type name.</summary>
        public string Name => (ManagedType.Namespace ?? string.Empty).ToLowerInvariant() + "." + ManagedType.Name;

        public ClassLoader ClassLoader { get; } = new ClassLoader();

        public static Class FromType(Type type) => new Class(type);

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            // parameterTypes is ignored and the lookup is by name alone, so an overloaded name
            // makes this throw AmbiguousMatchException, unlike Java, which picks by parameter
            // types.
            var method = ManagedType.GetMethod(name);
            if (method == null) throw new NoSuchMethodException(ManagedType.FullName + "." + name);
            return new Reflect.Method(method);
        }
    }

    public sealed class JavaSystem : Object
    {
        public static void Gc() => GC.Collect();
    }

    public sealed class Math : Object
    {
        public static float Abs(float a) => System.Math.Abs(a);
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        private readonly System.Reflection.MethodInfo _method;
        internal Method(System.Reflection.MethodInfo method) { _method = method; }

        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
        {
            object result;
            try { result = _method.Invoke(receiver, args); }
            catch (System.Reflection.TargetInvocationException e) { throw new InvocationTargetException(e.InnerException?.Message); }
            switch (result)
            {
                case null: return null;
                case Java.Lang.Object o: return o;
                case int i: return i;
                default: return result.ToString();
            }
        }
    }

    public class InvocationTargetException : Java.Lang.ReflectiveOperationException
    {
        public InvocationTargetException() { }
        public InvocationTargetException(string message) : base(message) { }
    }
}
