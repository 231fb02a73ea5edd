/*
 * Sends a CC5Request as XML to the payment URL and parses the XML answer into a CC5Response. Any
 * failure on the way returns null.
 */
using System;
using System.Net.Http;
using System.Text;
using quavelix.Data.Extensions;
using quavelix.Data.SharedModels;
using quavelix.Data.Helpers;
using System.Threading.Tasks;

namespace quavelix.Data.Helpers.PaymentRequestHelper
{
    public static class PaymentRequestHelper
    {
        /// <summary>
        /// Posts the request as XML to the CC5 gateway of the App.config key PaymentApiUrl. A
        /// failure (no connection, an empty or unreadable answer) is reported through
        /// TaskExt.OnError and returns null, so it is not taken for a declined payment.
        /// </summary>
        public static async Task<CC5Response> Post(CC5Request value)
        {
            HttpClientHandler clientHandler = new HttpClientHandler();
            HttpClient client = new HttpClient(clientHandler);

            var requestObject = XmlHelper.Serialize(value);

            using (StringContent content = new StringContent(requestObject.ToString(), Encoding.UTF8, "application/xml"))
            {

                try
                {
                    // The status code is not consulted: whatever body comes back goes on to
                    // parsing.
                    HttpResponseMessage result = await client.PostAsync(SettingsHelper.PaymentApiUrl, content).ConfigureAwait(false);
                    string stream = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // An empty body is thrown on purpose so it takes the same catch path as a
                    // network or parse error and ends as null.
                    if (string.IsNullOrEmpty(stream))
                    {
                        throw new ArgumentNullException();
                    }
                    // XmlHelper wraps a bad body in InvalidOperationException, which the catch
                    // below also turns into null.
                    CC5Response responseObject = XmlHelper.Deserialize< CC5Response >(stream);

                    return responseObject;
                }
                catch (Exception e)
                {
                    TaskExt.ReportError(e);
                }
            }
            return null;
        }
    }
}
