/*
 * Stores a string-to-string map as one text of key=value pairs separated by semicolons, and reads
 * it back. The constructor parses the text, AsString writes it again, and the static GetValue and
 * SetValue wrap a parse with one lookup or one update. Semicolons and equal signs inside values
 * are swapped for marker strings when written and restored when read, so a value can hold them;
 * keys get no such escaping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace quavelix.Data.Helpers
{
    public class DictionaryAsString
    {
        protected const string DictionarySeparator = ";";
        protected const string PairSeparator = "=";

        public Dictionary<string, string> Dictionary { get; set; }

        public DictionaryAsString(string dictionaryAsString)
        {
            if (string.IsNullOrWhiteSpace(dictionaryAsString))
                Dictionary = new Dictionary<string, string>();
            else
            {
                // Empty segments are dropped, so "a=1;;b=2;" gives two pairs. Every character of
                // the separator constant is a split point.
                var splitted   = dictionaryAsString.Split(DictionarySeparator.ToCharArray()).Where(r => !string.IsNullOrWhiteSpace(r));
                var keyAndvalue = splitted.Select(keyValue => keyValue.Split(PairSeparator.ToCharArray()));
                // A segment without '=' is stored under the key "sq", so "hello" becomes sq=hello.
                // With two or more '=' only the first two pieces count, so "a=1=2" gives a=1. Two
                // segments with the same key make ToDictionary throw ArgumentException.
                Dictionary = keyAndvalue.ToDictionary(tempArray => (tempArray.Length == 1 ? "sq" : tempArray[0]), tempArray => tempArray.Length == 1 ? tempArray[0] : tempArray[1].Replace("@@@semicolor@@@", ";").Replace("@@@equal@@@", "="));
            }
        }

        /// <summary>
        /// Leaves Dictionary null, so it must be set before any other member is used.
        /// </summary>
        public DictionaryAsString()
        {
        }

        bool ContainsKey(string key)
        {
            return Dictionary.ContainsKey(key);
        }

        internal void Add(string key, string value)
        {
            Dictionary.Add(key, value);
        }

        public bool TryGetValue(string key, out string value)
        {
            // A null or empty key looks up "sq", the key that a bare segment is stored under.
            return Dictionary.TryGetValue((key == null || key == "" ? "sq" : key), out value);
        }

        string this[string key]
        {
            get { return Dictionary[key]; }
            set { Dictionary[key] = value; }
        }

        IEnumerable<string> Keys
        {
            get { return Dictionary.Keys; }
        }

        /// <summary>
        /// Returns the value for key. When that value is missing or blank, it returns the value of
        /// the first key the dictionary enumerates, or empty text when there are no keys. Example:
        /// GetValue("sq=x;en=y", "de") finds no "de" and returns "x".
        /// </summary>
        public static string GetValue(string dictionary, string key)
        {
            DictionaryAsString dictionaryAsString = new DictionaryAsString(dictionary);

            dictionaryAsString.TryGetValue(key, out var returnValue);

            if (!string.IsNullOrWhiteSpace(returnValue))
                return returnValue;

            string firstKey = dictionaryAsString.Keys.FirstOrDefault();
            return string.IsNullOrWhiteSpace(firstKey) ? string.Empty : dictionaryAsString[firstKey];
        }

        public static string SetValue(string oldDictionary, string key, string value)
        {
            DictionaryAsString dictionaryAsString = new DictionaryAsString(oldDictionary);

            if (!dictionaryAsString.ContainsKey(key))
                dictionaryAsString.Add(key, value);
            else
                dictionaryAsString[key] = value;

            return dictionaryAsString.AsString();
        }

        public string AsString()
        {
            // A null value is written as empty text. Pairs come out in the order the dictionary
            // enumerates them.
            return string.Join(DictionarySeparator, Dictionary.Select(pair => $"{pair.Key}{PairSeparator}{(pair.Value ?? "").Replace(DictionarySeparator, "@@@semicolor@@@").Replace(PairSeparator, "@@@equal@@@")}"));
        }
    }
}
