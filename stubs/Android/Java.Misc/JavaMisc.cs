// Stand-in for Java.IO.File, Java.Net (CookieHandler, CookieManager, CookiePolicy), Java.Security.MessageDigest,
// Java.Util (Arrays, Base64, Date, UUID) and Org.Json.JSONObject (Mono.Android), each backed by .NET.
using System;
using System.Collections.Generic;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        internal File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public File(string parent, string child) : this(System.IO.Path.Combine(parent ?? string.Empty, child)) { }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child)) { }

        public string AbsolutePath { get; }

        public virtual bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);

        public virtual bool Mkdirs()
        {
            if (System.IO.Directory.Exists(AbsolutePath)) return false;
            System.IO.Directory.CreateDirectory(AbsolutePath);
            return true;
        }

        public virtual bool Delete()
        {
            if (System.IO.File.Exists(AbsolutePath)) { System.IO.File.Delete(AbsolutePath); return true; }
            // Directory.Delete without the recursive flag throws IOException on a directory that
            // still has entries, where Java's File.delete returns false.
            if (System.IO.Directory.Exists(AbsolutePath)) { System.IO.Directory.Delete(AbsolutePath); return true; }
            return false;
        }

        /// <summary>
        /// The file's permissions are never changed; this only reports whether the path exists,
        /// while Java's setReadable changes the permission and returns whether that worked.
        /// </summary>
        public virtual bool SetReadable(bool readable) => Exists();

        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Net
{
    public interface ICookiePolicy : Android.Runtime.IJavaObject
    {
    }

    public static class CookiePolicy
    {
        private sealed class AcceptAllPolicy : Java.Lang.Object, ICookiePolicy { }
        public static ICookiePolicy AcceptAll { get; } = new AcceptAllPolicy();
    }

    public abstract class CookieHandler : Java.Lang.Object
    {
        /// <summary>The process-wide cookie handler (the app's .NET HttpCaller keeps its own cookies).</summary>
        public static CookieHandler Default { get; set; }
    }

    public class CookieManager : CookieHandler
    {
        public ICookiePolicy Policy { get; private set; }
        public virtual void SetCookiePolicy(ICookiePolicy cookiePolicy) { Policy = cookiePolicy; }
    }
}

namespace Java.Security
{
    public abstract class MessageDigestSpi : Java.Lang.Object
    {
    }

    public abstract class MessageDigest : MessageDigestSpi
    {
        private sealed class HashDigest : MessageDigest
        {
            private readonly string _algorithm;
            private readonly System.IO.MemoryStream _data = new System.IO.MemoryStream();
            public HashDigest(string algorithm) { _algorithm = algorithm; }
            public override void Update(byte[] input) => _data.Write(input, 0, input.Length);
            public override byte[] Digest()
            {
                var bytes = _data.ToArray();
                _data.SetLength(0);
                switch (_algorithm)
                {
                    case "MD5": return System.Security.Cryptography.MD5.HashData(bytes);
                    case "SHA-256": return System.Security.Cryptography.SHA256.HashData(bytes);
                    default: return System.Security.Cryptography.SHA1.HashData(bytes);
                }
            }
        }

        public static MessageDigest GetInstance(string algorithm)
        {
            // A null name becomes empty, so it throws NoSuchAlgorithmException, where Java throws
            // NullPointerException for a null algorithm.
            switch ((algorithm ?? string.Empty).ToUpperInvariant())
            {
                case "SHA": case "SHA1": case "SHA-1": return new HashDigest("SHA-1");
                case "SHA256": case "SHA-256": return new HashDigest("SHA-256");
                case "MD5": return new HashDigest("MD5");
                default: throw new NoSuchAlgorithmException(algorithm);
            }
        }

        public virtual void Update(byte[] input) { }
        public virtual byte[] Digest() => Array.Empty<byte>();
    }
}

namespace Java.Util
{
    public class Arrays : Java.Lang.Object
    {
        public static void Fill(bool[] a, bool val) { for (int i = 0; i < a.Length; i++) a[i] = val; }
    }

    public class Base64 : Java.Lang.Object
    {
        public class Decoder : Java.Lang.Object
        {
            /// <summary>
            /// Bad input throws .NET's FormatException rather than the IllegalArgumentException
            /// that Java's decoder throws.
            /// </summary>
            public byte[] Decode(string src) => Convert.FromBase64String(src);
        }

        public class Encoder : Java.Lang.Object
        {
            public string EncodeToString(byte[] src) => Convert.ToBase64String(src);
        }

        public static Decoder GetDecoder() => new Decoder();
        public static Encoder GetEncoder() => new Encoder();
    }

    public class Date : Java.Lang.Object
    {
        internal Date() : this(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) { }
        internal Date(long time) { Time = time; }
        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public virtual long Time { get; }
    }

    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _value;
        private UUID(Guid value) { _value = value; }
        public static UUID RandomUUID() => new UUID(Guid.NewGuid());
        public override string ToString() => _value.ToString("D");
    }
}

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _values;

        internal JSONObject(IDictionary<string, string> values)
        {
            _values = new Dictionary<string, string>(values ?? new Dictionary<string, string>());
        }

        public virtual bool Has(string name) => _values.ContainsKey(name);

        public virtual string GetString(string name)
        {
            if (!_values.TryGetValue(name, out var value)) throw new JSONException("No value for " + name);
            return value;
        }

        public override string ToString() =>
            "{" + string.Join(",", System.Linq.Enumerable.Select(_values, kv => System.Text.Json.JsonSerializer.Serialize(kv.Key) + ":" + System.Text.Json.JsonSerializer.Serialize(kv.Value))) + "}";
    }

    internal class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private readonly string _name;
        public Locale(string language) { _name = language; }
        /// <summary>
        /// ToString gives only the two-letter language, such as "en", without the country part that
        /// Java's Locale.toString includes.
        /// </summary>
        public static Locale Default { get; set; } = new Locale(System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
        public override string ToString() => _name;
    }
}
