/*
 * String and number helpers for display. They parse ids from slugs, look up localized resource
 * strings by key or enum value, format prices with the local default currency, and trim, truncate
 * and join text. Range titles build "from - to" text, falling back to the all-options string when
 * both ends are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using quavelix.Data.Bindings;

namespace quavelix.Data.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Spaces here are literal, so integer digits fall in groups of three with up to two
        /// decimals, e.g. 1234567.5 shows as 1 234 567.5 once trimmed.
        /// </summary>
        private const string Format = "{0:### ### ### ##0.##}";
        private const string FormatRtl = "{0:###########0.##}";

        /// <summary>
        /// Takes the part before the first hyphen, e.g. "123-blue-car" gives 123. Returns null for
        /// blank or non-numeric input.
        /// </summary>
        public static long? SeoTranslateIdToNumber(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return null;

            var index = str.IndexOf("-", StringComparison.Ordinal);
            var number = index >= 0 ? str.Substring(0, index) : str;

            return long.TryParse(number, out var result) ? (long?)result : null;
        }

        /// <summary>
        /// Gives 0 for null or non-numeric text, as TryParse leaves 0 on failure.
        /// </summary>
        public static long ToLong(this string str)
        {
            long.TryParse(str ?? "", out var l);
            return l;
        }

        public static string AsString(this IEnumerable<object> values, string separate)
        {
            return string.Join(separate, values);
        }

        /// <summary>
        /// Builds a new ResourceManager over the assembly holding Res.Strings on each call;
        /// GetString gives null for an unknown key.
        /// </summary>
        public static string ToResource(this string key)
        {
            var assembly = typeof(Res.Strings).GetTypeInfo().Assembly;
            var resourceManager = new ResourceManager("quavelix.Data.Res.Strings", assembly);
            // With no culture set, the current UI culture is used.
            return resourceManager.GetString(key, Res.Strings.Culture);
        }

        /// <summary>
        /// The key joins Option_, the enum type name and the value name, e.g. value Red of an enum
        /// Color looks up Option_Color_Red.
        /// </summary>
        public static string ToResourceString<T>(this T val) where T : struct
        {
            var enumName = typeof(T).GetTypeInfo().Name;
            return $"Option_{enumName}_{val.ToString()}".ToResource();
        }

        public static string ReplaceHtmlSigns(this string str)
        {
            return str
                .Replace("&euro;", "€")
                .Replace("&#x00B2", "2");
        }

        public static string GetFormat()
        {
            return Format;
        }

        /// <summary>
        /// A null price is treated as zero.
        /// </summary>
        public static string ToDisplayPrice(this decimal? price, bool useZero = false, bool emptyNull = false)
        {
            return ToDisplayPrice(price ?? 0, useZero, emptyNull);
        }

        /// <summary>
        /// Zero gives "-", or "" with emptyNull, unless useZero is set. Otherwise 1500 with a
        /// currency display X gives "1 500 X".
        /// </summary>
        public static string ToDisplayPrice(this decimal price, bool useZero = false, bool emptyNull = false)
        {
            if (price == 0 && !useZero)
                return emptyNull ? "" : "-";

            var currency = new Queries.GetLocalDefaultCurrencyQuery().Execute().Display;
            return string.Format(
                GetFormat() + " {1}", price, currency).Trim();
        }

        public static string UrlEncode(this string str)
        {
            return Uri.EscapeDataString(str);
        }

        /// <summary>
        /// Swaps each character that is not a letter or digit for one hyphen, e.g. "A&amp;B c"
        /// gives "A-B-c".
        /// </summary>
        public static string SeoName(this string str)
        {
            var sb = new StringBuilder();
            foreach (var ch in str)
            {
                sb.Append(char.IsLetterOrDigit(ch) ? ch : '-');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses with the current culture and gives null for blank or non-numeric text.
        /// </summary>
        public static double? TryToDouble(this string str)
        {
            if (!string.IsNullOrWhiteSpace(str) && double.TryParse(str, out var result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns the first character after trimming, e.g. "  anna" gives "a", or "" for null or
        /// blank input.
        /// </summary>
        public static string FirstLetter(this string str)
        {
            str = (str ?? "").Trim();
            if (string.IsNullOrWhiteSpace(str))
            {
                return "";
            }

            return str.Length > 1 ? new string(str[0], 1) : str;
        }

        /// <summary>
        /// Null stays null; longer text is cut to len characters.
        /// </summary>
        public static string CutOffExceedLength(this string str, int len)
        {
            if (str == null)
            {
                return null;
            }

            return str.Length > len ? str.Substring(0, len) : str;
        }

        /// <summary>
        /// Longer text is cut to length-2 characters plus "..", e.g. "abcdefgh" with 5 gives
        /// "abc..". Null becomes "" and a length under 2 throws.
        /// </summary>
        public static string MaxLength(this string str, int length)
        {
            str = str ?? "";
            if (length < 2)
            {
                throw new NotSupportedException();
            }

            if (str.Length <= length)
                return str;

            return new StringBuilder(str.Substring(0, length - 2))
                .Append("..")
                .ToString();
        }

        /// <summary>
        /// Emptiness is judged by Value but Text is shown, e.g. only a to item with Text "10" gives
        /// " - 10".
        /// </summary>
        public static string GetRangeTitle(this IStringTitleItem from, IStringTitleItem to)
        {
            var fromValue = from?.Value;
            var toValue = to?.Value;
            var toText = to?.Text;
            var fromText = from?.Text;

            if (string.IsNullOrWhiteSpace(fromValue) && string.IsNullOrWhiteSpace(toValue))
            {
                return Res.Strings.Options_All;
            }
            if (string.IsNullOrWhiteSpace(fromValue))
            {
                return " - " + toText;
            }
            if (string.IsNullOrWhiteSpace(toValue))
            {
                return fromText + " - ";
            }
            return fromText + " - " + toText;
        }

        /// <summary>
        /// Same rules on plain strings, e.g. from "5" and a blank to give "5 - ".
        /// </summary>
        public static string GetRangeTitle(this string from, string to)
        {
            if (string.IsNullOrWhiteSpace(from) && string.IsNullOrWhiteSpace(to))
            {
                return Res.Strings.Options_All;
            }
            if (string.IsNullOrWhiteSpace(from))
            {
                return " - " + to;
            }
            if (string.IsNullOrWhiteSpace(to))
            {
                return from + " - ";
            }
            return from + " - " + to;
        }
    }
}
