// Stand-in of the marketplace web server: a text that may differ per language.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quavelix.Server.State
{
    /// <summary>
    /// A text kept per culture ("sq", "en"). In seed.json it is either a plain string, the same in
    /// every language, or an object such as {"sq":"Makina","en":"Cars"}.
    /// </summary>
    [JsonConverter(typeof(LocalTextConverter))]
    public sealed class LocalText
    {
        private readonly Dictionary<string, string> _texts =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LocalText()
        {
        }

        public LocalText(string text)
        {
            if (text != null)
                _texts[""] = text;
        }

        public IReadOnlyDictionary<string, string> Texts => _texts;

        public void Set(string locale, string text) => _texts[locale ?? ""] = text;

        /// <summary>
        /// The text in the locale, else in the fallback locale, else the language-neutral one,
        /// else any; null when there is none.
        /// </summary>
        public string Get(string locale, string fallbackLocale = null)
        {
            if (locale != null && _texts.TryGetValue(locale, out var text)) return text;
            if (fallbackLocale != null && _texts.TryGetValue(fallbackLocale, out text)) return text;
            if (_texts.TryGetValue("", out text)) return text;
            return _texts.Values.FirstOrDefault();
        }

        /// <summary>
        /// True when any of the texts equals the value, ignoring case.
        /// </summary>
        public bool Matches(string value) =>
            _texts.Values.Any(t => string.Equals(t, value, StringComparison.OrdinalIgnoreCase));

        public override string ToString() => Get(null);

        public static implicit operator LocalText(string text) => new LocalText(text);
    }

    /// <summary>
    /// Reads and writes LocalText as a plain string or as an object of locale to text.
    /// </summary>
    public sealed class LocalTextConverter : JsonConverter<LocalText>
    {
        public override LocalText ReadJson(JsonReader reader, Type objectType, LocalText existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            switch (token.Type)
            {
                case JTokenType.Null:
                    return null;
                case JTokenType.Object:
                    var text = new LocalText();
                    foreach (var property in ((JObject)token).Properties())
                        text.Set(property.Name, (string)property.Value);
                    return text;
                default:
                    return new LocalText((string)token);
            }
        }

        public override void WriteJson(JsonWriter writer, LocalText value, JsonSerializer serializer)
        {
            if (value.Texts.Count == 1 && value.Texts.ContainsKey(""))
            {
                writer.WriteValue(value.Texts[""]);
                return;
            }
            writer.WriteStartObject();
            foreach (var pair in value.Texts)
            {
                writer.WritePropertyName(pair.Key);
                writer.WriteValue(pair.Value);
            }
            writer.WriteEndObject();
        }
    }
}
