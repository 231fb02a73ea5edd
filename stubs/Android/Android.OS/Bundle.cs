// Stand-in for Android.OS.Bundle, Parcel, IParcelable and IParcelableCreator (Mono.Android): a Bundle is a key/value map;
// a Parcel really writes and reads bytes, so Bundle → Parcel → bytes → Parcel → Bundle round trips.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Android.OS
{
    public interface IParcelable : IJavaObject
    {
        int DescribeContents();
        void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
    }

    public interface IParcelableCreator : IJavaObject
    {
        Java.Lang.Object CreateFromParcel(Parcel source);
        Java.Lang.Object[] NewArray(int size);
    }

    [Flags]
    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1,
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> _map = new Dictionary<string, object>();

        public Bundle() { }

        public bool IsEmpty => _map.Count == 0;
        internal int Size() => _map.Count;
        /// <summary>
        /// Returns a copied list, so later changes to the bundle don't show in it, unlike Android's
        /// keySet, which is a live view of the bundle's map.
        /// </summary>
        public ICollection<string> KeySet() => _map.Keys.ToList();
        internal bool ContainsKey(string key) => _map.ContainsKey(key);

        internal IEnumerable<KeyValuePair<string, object>> Entries => _map;
        internal void PutRaw(string key, object value) => _map[key] = value;
        internal object GetRaw(string key) => _map.TryGetValue(key, out var v) ? v : null;

        public Java.Lang.Object Get(string key)
        {
            switch (GetRaw(key))
            {
                case null: return null;
                case Java.Lang.Object o: return o;
                case string s: return s;
                case int i: return i;
                // Values such as long or bool come back wrapped in the private Boxed class, not as
                // Java.Lang.Long or Java.Lang.Boolean as in Mono.Android.
                default: return new Boxed(GetRaw(key));
            }
        }

        public void PutAll(Bundle bundle) { foreach (var kv in bundle._map) _map[kv.Key] = kv.Value; }
        internal void Remove(string key) => _map.Remove(key);
        internal void Clear() => _map.Clear();

        public void PutString(string key, string value) => _map[key] = value;
        public string GetString(string key) => GetRaw(key) as string;
        public string GetString(string key, string defaultValue) => GetRaw(key) as string ?? defaultValue;

        public void PutInt(string key, int value) => _map[key] = value;
        public int GetInt(string key) => GetRaw(key) is int i ? i : 0;

        public void PutLong(string key, long value) => _map[key] = value;
        /// <summary>
        /// A stored int is widened here, whereas Android's Bundle gives 0 for a value that is not a
        /// long.
        /// </summary>
        public long GetLong(string key) => GetRaw(key) switch { long l => l, int i => i, _ => 0L };

        public void PutParcelable(string key, IParcelable value) => _map[key] = value;
        public void PutParcelableArray(string key, IParcelable[] value) => _map[key] = value;
        public IParcelable[] GetParcelableArray(string key) => GetRaw(key) as IParcelable[];

        public int DescribeContents() => 0;
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) => dest.WriteBundle(this);

        public override string ToString() => "Bundle[{" + string.Join(", ", _map.Select(kv => kv.Key + "=" + kv.Value)) + "}]";

        /// <summary>A value with no Java.Lang.Object form (long, bool...), handed out by Get.</summary>
        private sealed class Boxed : Java.Lang.Object
        {
            public Boxed(object value) { Value = value; }
            public object Value { get; }
            public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
            public override bool Equals(object obj) => obj is Boxed b && Equals(b.Value, Value);
            public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        }
    }

    public sealed class Parcel : Java.Lang.Object
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _writer;
        private readonly BinaryReader _reader;

        private Parcel()
        {
            _writer = new BinaryWriter(_stream, System.Text.Encoding.UTF8, leaveOpen: true);
            _reader = new BinaryReader(_stream, System.Text.Encoding.UTF8, leaveOpen: true);
        }

        public static Parcel Obtain() => new Parcel();
        public void Recycle() { _stream.SetLength(0); }
        public int DataSize() => (int)_stream.Length;
        internal int DataPosition() => (int)_stream.Position;
        public void SetDataPosition(int pos) => _stream.Position = pos;
        /// <summary>
        /// The bytes use this stub's own BinaryWriter layout (one-byte type tags, length-prefixed
        /// strings), not Android's Parcel format, so they only round-trip through this class.
        /// </summary>
        public byte[] Marshall() => _stream.ToArray();

        public void Unmarshall(byte[] data, int offset, int length)
        {
            _stream.SetLength(0);
            _stream.Write(data, offset, length);
        }

        public void WriteByteArray(byte[] b)
        {
            if (b == null) { _writer.Write(-1); return; }
            _writer.Write(b.Length);
            _writer.Write(b);
        }

        public byte[] CreateByteArray()
        {
            int n = _reader.ReadInt32();
            return n < 0 ? null : _reader.ReadBytes(n);
        }

        internal void WriteString(string s)
        {
            _writer.Write(s != null);
            if (s != null) _writer.Write(s);
        }

        internal string ReadString() => _reader.ReadBoolean() ? _reader.ReadString() : null;
        internal void WriteInt(int v) => _writer.Write(v);
        internal int ReadInt() => _reader.ReadInt32();

        public void WriteBundle(Bundle val)
        {
            if (val == null) { _writer.Write(-1); return; }
            var entries = val.Entries.ToList();
            _writer.Write(entries.Count);
            foreach (var kv in entries)
            {
                _writer.Write(kv.Key);
                WriteValue(kv.Value);
            }
        }

        /// <summary>
        /// The class loader is ignored; types are found by their .NET names through reflection.
        /// </summary>
        public Bundle ReadBundle(Java.Lang.ClassLoader loader) => ReadBundle();

        internal Bundle ReadBundle()
        {
            int n = _reader.ReadInt32();
            if (n < 0) return null;
            var bundle = new Bundle();
            for (int i = 0; i < n; i++)
            {
                var key = _reader.ReadString();
                bundle.PutRaw(key, ReadValue());
            }
            return bundle;
        }

        private void WriteValue(object value)
        {
            switch (value)
            {
                case null: _writer.Write((byte)0); break;
                case string s: _writer.Write((byte)1); _writer.Write(s); break;
                case int i: _writer.Write((byte)2); _writer.Write(i); break;
                case long l: _writer.Write((byte)3); _writer.Write(l); break;
                case bool b: _writer.Write((byte)4); _writer.Write(b); break;
                case double d: _writer.Write((byte)5); _writer.Write(d); break;
                case float f: _writer.Write((byte)6); _writer.Write(f); break;
                case byte[] bytes: _writer.Write((byte)7); WriteByteArray(bytes); break;
                case string[] strings: _writer.Write((byte)8); _writer.Write(strings.Length); foreach (var s in strings) WriteString(s); break;
                case Bundle bundle: _writer.Write((byte)9); WriteBundle(bundle); break;
                case IParcelable[] array:
                    _writer.Write((byte)10);
                    _writer.Write(array.GetType().GetElementType().AssemblyQualifiedName);
                    _writer.Write(array.Length);
                    foreach (var p in array) WriteParcelable(p);
                    break;
                case IParcelable p: _writer.Write((byte)11); WriteParcelable(p); break;
                // Any other Java object is written as its ToString text under the string tag and
                // reads back as a string, whereas Android's Parcel throws for a value it cannot
                // marshal.
                case Java.Lang.Object o: _writer.Write((byte)1); _writer.Write(o.ToString()); break;
                default: throw new Java.Lang.RuntimeException("Parcel: unable to marshal value " + value);
            }
        }

        private object ReadValue()
        {
            byte tag = _reader.ReadByte();
            switch (tag)
            {
                case 0: return null;
                case 1: return _reader.ReadString();
                case 2: return _reader.ReadInt32();
                case 3: return _reader.ReadInt64();
                case 4: return _reader.ReadBoolean();
                case 5: return _reader.ReadDouble();
                case 6: return _reader.ReadSingle();
                case 7: return CreateByteArray();
                case 8: { int n = _reader.ReadInt32(); var a = new string[n]; for (int i = 0; i < n; i++) a[i] = ReadString(); return a; }
                case 9: return ReadBundle();
                case 10:
                    {
                        var elementType = Type.GetType(_reader.ReadString()) ?? typeof(IParcelable);
                        int n = _reader.ReadInt32();
                        var a = Array.CreateInstance(elementType, n);
                        for (int i = 0; i < n; i++) a.SetValue(ReadParcelable(), i);
                        return a;
                    }
                case 11: return ReadParcelable();
                default: throw new Java.Lang.RuntimeException("Parcel: bad data at " + (_stream.Position - 1));
            }
        }

        private void WriteParcelable(IParcelable p)
        {
            if (p == null) { _writer.Write(string.Empty); return; }
            _writer.Write(p.GetType().AssemblyQualifiedName);
            switch (p)
            {
                case Bundle b: WriteBundle(b); break;
                case Android.Graphics.Bitmap bm: WriteByteArray(bm.Data); break;
                default: p.WriteToParcel(this, ParcelableWriteFlags.None); break;
            }
        }

        private IParcelable ReadParcelable()
        {
            var typeName = _reader.ReadString();
            if (typeName.Length == 0) return null;
            var type = Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName.Split(',')[0])).FirstOrDefault(t => t != null);
            if (type == typeof(Bundle)) return ReadBundle();
            if (type == typeof(Android.Graphics.Bitmap)) return new Android.Graphics.Bitmap(CreateByteArray());
            if (type == null) throw new Java.Lang.RuntimeException("Parcel: unknown class " + typeName);
            var creator = FindCreator(type);
            return (IParcelable)creator.CreateFromParcel(this);
        }

        /// <summary>The CREATOR of a parcelable class: a static IParcelableCreator member, else an instance that is its own creator.</summary>
        private static IParcelableCreator FindCreator(Type type)
        {
            const System.Reflection.BindingFlags statics = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            foreach (var f in type.GetFields(statics))
                if (typeof(IParcelableCreator).IsAssignableFrom(f.FieldType) && f.GetValue(null) is IParcelableCreator c) return c;
            foreach (var p in type.GetProperties(statics))
                if (typeof(IParcelableCreator).IsAssignableFrom(p.PropertyType) && p.GetValue(null) is IParcelableCreator c) return c;
            // A type with no static creator is used as its own creator when it implements
            // IParcelableCreator, whereas Android requires a static CREATOR field.
            if (typeof(IParcelableCreator).IsAssignableFrom(type))
                return (IParcelableCreator)Activator.CreateInstance(type, nonPublic: true);
            throw new Java.Lang.RuntimeException("Parcel: no CREATOR for " + type.FullName);
        }
    }
}
