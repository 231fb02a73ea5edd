/*
 * Turns a message object into an HTTP request to its API address, and turns the answer into a
 * ResultData or a ResponseError. Send builds the URL from the concrete type and asks
 * IsOnlineCheck. It then flattens the public properties through GetParameters, AddParameters and
 * AddValue into ordered name and value pairs, which go in the query string for GET and in a form
 * body otherwise. SendAsync is the one path to the network: it adds the cookies stored for the
 * host, sends through the platform caller or the shared client, and stores any cookies the answer
 * sets. Failures never reach the caller as exceptions. They go to the onError callback and to the
 * static OnHttpError or OnGlobalError events, and Send then returns an empty result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using quavelix.Data.Bindings;
using quavelix.Data.Helpers;
using quavelix.Data.Shared;

namespace quavelix.Data.Base
{
    /// <summary>
    /// Sends a query or command to {site}{locale/}Api/{TypeName}. The parameters are the public
    /// properties of the concrete type, skipping IgnoreHttpParameter and nulls: nested objects
    /// as dotted names, lists as Name[0] or Name[0].Prop, enums as numbers. The server answers
    /// 200 with the data as JSON, 400 with the validation ModelStates, or another status with a
    /// Message.
    /// </summary>
    public abstract class HttpMessageBase
    {
        /// <summary>
        /// Every ResponseError that Send hands to onError has a non-null Message and a non-null
        /// ModelStates list, even when the server body left them out.
        /// </summary>
        public class ResponseError
        {
            public bool IsValidation { get; set; }

            public string Message { get; set; }

            /// <summary>
            /// Starts as an empty list so callers can loop over it without a null check; Send also
            /// replaces a null that came from the body.
            /// </summary>
            public List<ModelState> ModelStates { get; set; } = new List<ModelState>();
        }

        public class ModelState
        {
            /// <summary>
            /// The dotted path of the property, for example "ChangeAdContactInfoCmd.Name".
            /// </summary>
            public string Name { get; set; }

            public bool IsValid { get; set; }

            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Asked before each request; false reports Error_NoConnection without sending.
        /// </summary>
        public static Func<bool> IsOnlineCheck { get; set; }

        /// <summary>
        /// Raised with the exception and the URL when the transport fails or the server answers
        /// with an error status.
        /// </summary>
        public static event Action<Exception, string> OnHttpError;

        /// <summary>
        /// Raised with the exception and the URL for any other unexpected failure.
        /// </summary>
        public static event Action<Exception, string> OnGlobalError;

        /// <summary>
        /// One client is shared by every request. Cookies are off because SendAsync writes the
        /// Cookie header itself from stored values. Redirects are not followed, so a 3xx answer is
        /// not a success status and goes down the error path.
        /// </summary>
        private static readonly HttpClient DefaultClient =
            new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false });

        /// <summary>
        /// The name the server knows this message by; nested types keep their outer name, as in
        /// "GetChatHistoryQuery.ForAppSinceDate".
        /// </summary>
        public static string GetMessageName(Type type) =>
            type.DeclaringType == null ? type.Name : GetMessageName(type.DeclaringType) + "." + type.Name;

        /// <summary>
        /// The three parts are joined with nothing between them. SiteUrl must end with a slash, and
        /// the locale must be empty or end with one, for "Api/" to land in the right place.
        /// </summary>
        public static string GetApiUrl(Type type) =>
            SettingsHelper.SiteUrl + PazarSettings.GetUrlLocale() + "Api/" + GetMessageName(type);

        /// <summary>
        /// Returns a ResultData whose Data is deserialized from the body on success. On every
        /// failure onError is called once and an empty ResultData comes back; on success onError is
        /// never called.
        /// </summary>
        protected async Task<ResultData<T>> Send<T>(HttpMethod method, Action<ResponseError> onError)
        {
            var url = GetApiUrl(GetType());
            // Checked before any parameter is read, so an offline device builds nothing and sends
            // nothing.
            if (IsOnlineCheck != null && !IsOnlineCheck())
                return Fail<T>(onError, new ResponseError { Message = Res.Strings.Error_NoConnection });

            string body;
            HttpResponseMessage response;
            try
            {
                // Read inside the try block, so a property getter that throws is reported through
                // OnHttpError as a connection error.
                var parameters = GetParameters();
                HttpRequestMessage request;
                if (method == HttpMethod.Get)
                {
                    // Each name and value is escaped on its own. Only string values survive here:
                    // a byte[] value becomes an empty value in a GET. For example, Page "2" and Q
                    // "a b" give "Page=2&Q=a%20b".
                    var query = string.Join("&", parameters.Select(p =>
                        Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value as string ?? "")));
                    // With no parameters the URL has no trailing "?".
                    request = new HttpRequestMessage(method, query.Length == 0 ? url : url + "?" + query);
                }
                else
                {
                    // Every method other than GET sends the parameters as a body; ToContent picks
                    // the encoding.
                    request = new HttpRequestMessage(method, url) { Content = ToContent(parameters) };
                }

                response = await SendAsync(request).ConfigureAwait(false);
                // The body is read before the status is checked, because both the data and the
                // error details come from it.
                body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                OnHttpError?.Invoke(ex, url);
                return Fail<T>(onError, new ResponseError { Message = Res.Strings.Error_NoConnection });
            }

            try
            {
                // Only 2xx statuses count; 3xx, 4xx and 5xx all go to the error branch below.
                if (response.IsSuccessStatusCode)
                {
                    // For a string result a plain body is returned as it stands, while a JSON
                    // string literal is deserialized. The body abc gives abc, and "abc" with
                    // quotes gives abc without them.
                    var data = typeof(T) == typeof(string) && !body.TrimStart().StartsWith("\"")
                        ? (T)(object)body
                        : JsonConvert.DeserializeObject<T>(body);
                    return new ResultData<T> { Success = true, Data = data };
                }

                // An empty body deserializes to null and becomes a blank error. A body that is not
                // JSON, such as an HTML page, throws and is reported by the catch below as an
                // unknown error.
                var error = JsonConvert.DeserializeObject<ResponseError>(body) ?? new ResponseError();
                // Whether the error is a validation error comes only from the 400 status, not from
                // anything in the body.
                error.IsValidation = response.StatusCode == HttpStatusCode.BadRequest;
                error.ModelStates = error.ModelStates ?? new List<ModelState>();
                error.Message = error.Message ?? Res.Strings.Error_Unknown;
                // Listeners get an exception built from the status name and the message, for
                // example "NotFound: " followed by the server's message.
                OnHttpError?.Invoke(new HttpRequestException(response.StatusCode + ": " + error.Message), url);
                return Fail<T>(onError, error);
            }
            catch (Exception ex)
            {
                OnGlobalError?.Invoke(ex, url);
                return Fail<T>(onError, new ResponseError { Message = Res.Strings.Error_Unknown });
            }
        }

        /// <summary>
        /// Used by every failure path, so onError runs before the result goes back, and the result
        /// is a ResultData with nothing set.
        /// </summary>
        private static ResultData<T> Fail<T>(Action<ResponseError> onError, ResponseError error)
        {
            onError?.Invoke(error);
            return new ResultData<T>();
        }

        /// <summary>
        /// Sends through the platform's caller with the cookies stored for the request's host,
        /// and stores the cookies the answer sets.
        /// </summary>
        public static async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            // Cookies are looked up by Authority, meaning the host plus any port that is not the
            // scheme's default, so stored cookies do not cross to another host or port.
            var uri = request.RequestUri;
            var cookies = PazarSettings.GetCookiesCollection(uri.Authority).OfType<Cookie>().ToList();
            // The header is added only when there is at least one cookie, joined as "a=1; b=2".
            if (cookies.Count > 0)
                request.Headers.Add("Cookie", string.Join("; ", cookies.Select(c => c.Name + "=" + c.Value)));

            // A platform caller, when one is registered, takes precedence over the shared
            // DefaultClient.
            var response = StaticPersistance.HttpCallerImpl != null
                ? await StaticPersistance.HttpCallerImpl.SendAsync(request).ConfigureAwait(false)
                : await DefaultClient.SendAsync(request).ConfigureAwait(false);

            // Cookies are saved from every answer, error statuses included.
            if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                PazarSettings.SaveCookies(uri, setCookies);
            return response;
        }

        /// <summary>
        /// The request parameters in order: each value is a string, or a byte[] sent as a file.
        /// </summary>
        public List<KeyValuePair<string, object>> GetParameters()
        {
            // Starts from an empty prefix at depth 0, so top-level names are plain property names.
            var parameters = new List<KeyValuePair<string, object>>();
            AddParameters(parameters, "", this, 0);
            return parameters;
        }

        private static void AddParameters(List<KeyValuePair<string, object>> parameters, string prefix, object value, int depth)
        {
            // Deep chains come only from cycles, which have nothing to send.
            if (depth > 8) return;

            // Skips write-only properties, indexers, properties marked IgnoreHttpParameter, and
            // any property declared by a type in HttpMessageBase's namespace, so base-class
            // members from there are never sent.
            var properties = value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0
                            && p.DeclaringType?.Namespace != typeof(HttpMessageBase).Namespace
                            && p.GetCustomAttribute<IgnoreHttpParameterAttribute>() == null);
            // The prefix carries the path from the outer objects; property Name under prefix
            // "Contact." becomes "Contact.Name".
            foreach (var property in properties)
                AddValue(parameters, prefix + property.Name, property.GetValue(value), depth);
        }

        /// <summary>
        /// The order of the cases matters. byte[] and string must come before IEnumerable, because
        /// both are enumerable and would otherwise be split into items. IDictionary must also come
        /// before IEnumerable, so that entries are keyed and not numbered.
        /// </summary>
        private static void AddValue(List<KeyValuePair<string, object>> parameters, string name, object value, int depth)
        {
            switch (value)
            {
                // A null value adds no key at all, so the server sees the parameter as absent, not
                // as empty.
                case null:
                    return;
                case byte[] bytes:
                    parameters.Add(new KeyValuePair<string, object>(name, bytes));
                    return;
                case string text:
                    parameters.Add(new KeyValuePair<string, object>(name, text));
                    return;
                // Enums go as their numeric value in invariant digits; a flags value of 1 and 4
                // combined is sent as "5".
                case Enum enumValue:
                    parameters.Add(new KeyValuePair<string, object>(name,
                        Convert.ToInt64(enumValue, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
                    return;
                case DateTime date:
                    // The round-trip "o" format keeps fractional seconds and the kind or offset of
                    // the value.
                    parameters.Add(new KeyValuePair<string, object>(name, date.ToString("o", CultureInfo.InvariantCulture)));
                    return;
                // Always lower case, whatever the culture.
                case bool flag:
                    parameters.Add(new KeyValuePair<string, object>(name, flag ? "true" : "false"));
                    return;
                // Numbers, decimals and Guids use the invariant culture, so 1.5 is sent as "1.5"
                // even where the device writes "1,5".
                case IFormattable formattable when value.GetType().IsPrimitive || value is decimal || value is Guid:
                    parameters.Add(new KeyValuePair<string, object>(name, formattable.ToString(null, CultureInfo.InvariantCulture)));
                    return;
                // Each entry is named by its key's text inside brackets, so key color under Props
                // becomes "Props[color]". Values are flattened further one level deeper.
                case IDictionary dictionary:
                    foreach (DictionaryEntry entry in dictionary)
                        AddValue(parameters, name + "[" + entry.Key + "]", entry.Value, depth + 1);
                    return;
                // Items are numbered from 0 in enumeration order. An object item continues with a
                // dot, as in "Items[0].Name".
                case IEnumerable items:
                    var i = 0;
                    foreach (var item in items)
                        AddValue(parameters, name + "[" + i++ + "]", item, depth + 1);
                    return;
                default:
                    // Reached by primitives that are not IFormattable, such as char. Any other
                    // object is walked property by property under "name.".
                    if (value.GetType().IsPrimitive)
                        parameters.Add(new KeyValuePair<string, object>(name, Convert.ToString(value, CultureInfo.InvariantCulture)));
                    else
                        AddParameters(parameters, name + ".", value, depth + 1);
                    return;
            }
        }

        /// <summary>
        /// Every value here is either a string or a byte[], because AddValue adds nothing else;
        /// that is what makes the string casts hold.
        /// </summary>
        private static HttpContent ToContent(List<KeyValuePair<string, object>> parameters)
        {
            // Without any file the body is URL-encoded. A single byte[] switches the whole body to
            // multipart, where each file part uses its parameter name as the file name too.
            if (!parameters.Any(p => p.Value is byte[]))
                return new FormUrlEncodedContent(parameters.Select(p => new KeyValuePair<string, string>(p.Key, (string)p.Value)));

            var content = new MultipartFormDataContent();
            foreach (var parameter in parameters)
            {
                if (parameter.Value is byte[] bytes)
                    content.Add(new ByteArrayContent(bytes), parameter.Key, parameter.Key);
                else
                    content.Add(new StringContent((string)parameter.Value), parameter.Key);
            }
            return content;
        }
    }
}
