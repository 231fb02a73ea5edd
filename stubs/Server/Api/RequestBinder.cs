// Stand-in of the marketplace web server: fills a query or command object from the request,
// reading the names exactly as quavelix.Data's HttpMessageBase.GetParameters writes them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using quavelix.Data.Base;

namespace quavelix.Server.Api
{
    /// <summary>
    /// The mirror of the client's parameter writer. The bound members are the public instance
    /// properties with a getter, except those declared in quavelix.Data.Base and those marked
    /// [IgnoreHttpParameter]; a nested object's properties come as "Outer.Prop", a list's items
    /// as "Name[0]" or "Name[0].Prop", a dictionary's as "Name[key]"; enums come as numbers (names
    /// are taken too), bools as "true"/"false", dates in the "o" format, numbers in the invariant
    /// culture, and a byte[] as the multipart file part of its name. A property absent from the
    /// request keeps the value its class gives it. A value that does not convert is a validation
    /// error named by its dotted path.
    /// </summary>
    public sealed class RequestBinder
    {
        // The client stops at the same depth (cycles have nothing to send).
        private const int MaxDepth = 8;

        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> PropertiesByType =
            new ConcurrentDictionary<Type, PropertyInfo[]>();

        private readonly RequestValues _values;
        private readonly List<HttpMessageBase.ModelState> _errors;

        private RequestBinder(RequestValues values, List<HttpMessageBase.ModelState> errors)
        {
            _values = values;
            _errors = errors;
        }

        /// <summary>
        /// A new instance of the type with the request bound into it; conversion failures are
        /// added to errors.
        /// </summary>
        public static object Bind(Type type, RequestValues values, List<HttpMessageBase.ModelState> errors)
        {
            var instance = Activator.CreateInstance(type, nonPublic: true);
            new RequestBinder(values, errors).BindProperties(instance, "", 0);
            return instance;
        }

        public static T Bind<T>(RequestValues values, List<HttpMessageBase.ModelState> errors) =>
            (T)Bind(typeof(T), values, errors);

        /// <summary>
        /// The properties the client sends for a type, in the same selection.
        /// </summary>
        public static PropertyInfo[] BoundProperties(Type type) =>
            PropertiesByType.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0
                            && p.DeclaringType?.Namespace != typeof(HttpMessageBase).Namespace
                            && p.GetCustomAttribute<IgnoreHttpParameterAttribute>() == null)
                .ToArray());

        private void BindProperties(object target, string prefix, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (var property in BoundProperties(target.GetType()))
            {
                var name = prefix + property.Name;
                var setter = property.GetSetMethod(nonPublic: true);
                object current = null;
                try
                {
                    current = property.GetValue(target);
                }
                catch (TargetInvocationException)
                {
                    // A computed getter that fails on a fresh object has no value to keep.
                }

                if (!TryBind(property.PropertyType, name, current, depth, out var value))
                    continue;

                if (setter != null)
                    setter.Invoke(target, new[] { value });
                else if (current is IList list && !list.IsFixedSize && value is IEnumerable items && !ReferenceEquals(current, value))
                {
                    // A get-only list is filled in place.
                    list.Clear();
                    foreach (var item in items)
                        list.Add(item);
                }
            }
        }

        /// <summary>
        /// Reads the value named name as the type; false when the request has nothing for it or
        /// it does not convert.
        /// </summary>
        private bool TryBind(Type type, string name, object current, int depth, out object value)
        {
            value = null;
            if (depth > MaxDepth) return false;

            if (type == typeof(byte[]))
            {
                if (!_values.Files.TryGetValue(name, out var bytes)) return false;
                value = bytes;
                return true;
            }

            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (IsScalar(underlying) || type == typeof(object))
            {
                if (!_values.Values.TryGetValue(name, out var texts) || texts.Count == 0) return false;
                return TryConvert(texts[0], type, name, out value);
            }

            var dictionaryTypes = DictionaryTypes(type);
            if (dictionaryTypes != null)
                return TryBindDictionary(type, dictionaryTypes, name, current, depth, out value);

            var elementType = ElementType(type);
            if (elementType != null)
                return TryBindList(type, elementType, name, depth, out value);

            if (!HasChildren(name + ".")) return false;
            var instance = current;
            if (instance == null)
            {
                try
                {
                    instance = Activator.CreateInstance(underlying, nonPublic: true);
                }
                catch (Exception e) when (e is MemberAccessException || e is ArgumentException || e is NotSupportedException)
                {
                    return false;
                }
            }
            BindProperties(instance, name + ".", depth + 1);
            value = instance;
            return true;
        }

        private bool TryBindList(Type type, Type elementType, string name, int depth, out object value)
        {
            value = null;
            var items = new SortedDictionary<int, object>();
            foreach (var index in Indexes(name))
            {
                if (TryBind(elementType, name + "[" + index.ToString(CultureInfo.InvariantCulture) + "]", null, depth + 1, out var item))
                    items[index] = item;
            }

            if (items.Count == 0)
            {
                // Not the client's way, but handy by hand: "Types=1&Types=8".
                if (!IsScalar(Nullable.GetUnderlyingType(elementType) ?? elementType)
                    || !_values.Values.TryGetValue(name, out var texts)) return false;
                var i = 0;
                foreach (var text in texts)
                    if (TryConvert(text, elementType, name, out var item))
                        items[i++] = item;
                if (items.Count == 0) return false;
            }

            // An index the client skipped (a null item) stays empty, so positions are kept.
            var count = items.Keys.Max() + 1;
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            for (var i = 0; i < count; i++)
                list.Add(items.TryGetValue(i, out var item) ? item : Default(elementType));

            if (type.IsArray)
            {
                var array = Array.CreateInstance(elementType, count);
                list.CopyTo(array, 0);
                value = array;
            }
            else if (type.IsAssignableFrom(list.GetType()))
                value = list;
            else
            {
                try
                {
                    var collection = Activator.CreateInstance(type);
                    var add = type.GetMethod("Add", new[] { elementType });
                    if (add == null) return false;
                    foreach (var item in list)
                        add.Invoke(collection, new[] { item });
                    value = collection;
                }
                catch (Exception e) when (e is MemberAccessException || e is ArgumentException || e is NotSupportedException)
                {
                    return false;
                }
            }
            return true;
        }

        private bool TryBindDictionary(Type type, Type[] keyValue, string name, object current, int depth, out object value)
        {
            value = null;
            var keys = Keys(name).ToList();
            if (keys.Count == 0) return false;

            IDictionary dictionary;
            if (current is IDictionary existing && !existing.IsReadOnly)
                dictionary = existing;
            else if (!type.IsInterface && !type.IsAbstract)
                dictionary = (IDictionary)Activator.CreateInstance(type);
            else
                dictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyValue));

            foreach (var key in keys)
            {
                if (!TryConvert(key, keyValue[0], name, out var typedKey) || typedKey == null) continue;
                if (TryBind(keyValue[1], name + "[" + key + "]", null, depth + 1, out var item))
                    dictionary[typedKey] = item;
            }
            value = dictionary;
            return true;
        }

        private bool HasChildren(string prefix) =>
            _values.Names.Any(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The numbers i for which some name is "name[i]" or starts with "name[i]." or "name[i][".
        /// </summary>
        private IEnumerable<int> Indexes(string name) =>
            Keys(name).Select(k => int.TryParse(k, NumberStyles.None, CultureInfo.InvariantCulture, out var i) ? i : -1)
                .Where(i => i >= 0).Distinct().OrderBy(i => i);

        /// <summary>
        /// The distinct k for which some name is "name[k]" or starts with "name[k]." or "name[k][".
        /// </summary>
        private IEnumerable<string> Keys(string name)
        {
            var pattern = new Regex("^" + Regex.Escape(name) + @"\[([^\]]*)\](?:$|[.\[])",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            return _values.Names.Select(n => pattern.Match(n)).Where(m => m.Success)
                .Select(m => m.Groups[1].Value).Distinct(StringComparer.OrdinalIgnoreCase);
        }

        private bool TryConvert(string text, Type type, string name, out object value)
        {
            value = null;
            var underlying = Nullable.GetUnderlyingType(type);
            if (type == typeof(string) || type == typeof(object))
            {
                value = text;
                return true;
            }
            if (string.IsNullOrEmpty(text) && (underlying != null || !type.IsValueType))
                return true;

            var target = underlying ?? type;
            try
            {
                value = ConvertScalar(text.Trim(), target);
                if (value != null) return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
            }

            var shortName = name.Substring(name.LastIndexOf('.') + 1);
            _errors.Add(new HttpMessageBase.ModelState
            {
                Name = name,
                IsValid = false,
                ErrorMessage = $"The value '{text}' is not valid for {shortName}."
            });
            return false;
        }

        /// <summary>
        /// The value, or null when the text does not name one.
        /// </summary>
        private static object ConvertScalar(string text, Type type)
        {
            var invariant = CultureInfo.InvariantCulture;
            if (type.IsEnum)
            {
                if (long.TryParse(text, NumberStyles.Integer, invariant, out var number))
                {
                    var value = Enum.ToObject(type, number);
                    return type.IsDefined(typeof(FlagsAttribute), false) || Enum.IsDefined(type, value) ? value : null;
                }
                return Enum.TryParse(type, text, true, out var named) ? named : null;
            }
            if (type == typeof(bool))
            {
                if (bool.TryParse(text, out var flag)) return flag;
                if (text == "1" || text.Equals("on", StringComparison.OrdinalIgnoreCase)) return true;
                if (text == "0" || text.Equals("off", StringComparison.OrdinalIgnoreCase)) return false;
                return null;
            }
            if (type == typeof(DateTime))
                return DateTime.Parse(text, invariant, DateTimeStyles.RoundtripKind);
            if (type == typeof(DateTimeOffset))
                return DateTimeOffset.Parse(text, invariant);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, invariant);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            if (type == typeof(char))
                return text.Length == 1 ? text[0] : (object)null;
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(text, type, invariant);
            return null;
        }

        private static bool IsScalar(Type type) =>
            type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
            || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan)
            || type == typeof(Guid);

        private static object Default(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        /// <summary>
        /// The key and value types of a dictionary type, or null.
        /// </summary>
        private static Type[] DictionaryTypes(Type type)
        {
            var dictionary = (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>) ? type : null)
                             ?? type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            if (dictionary != null) return dictionary.GetGenericArguments();
            return typeof(IDictionary).IsAssignableFrom(type) ? new[] { typeof(string), typeof(object) } : null;
        }

        /// <summary>
        /// The item type of an array or list type, or null for any other type.
        /// </summary>
        private static Type ElementType(Type type)
        {
            if (type == typeof(string)) return null;
            if (type.IsArray) return type.GetElementType();
            var enumerable = (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? type : null)
                             ?? type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (enumerable != null) return enumerable.GetGenericArguments()[0];
            return typeof(IEnumerable).IsAssignableFrom(type) ? typeof(object) : null;
        }
    }
}
