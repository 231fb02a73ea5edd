using System;
using System.Net.Http;
using System.Text;
using quavelix.Data.SharedModels;
using quavelix.Data.Helpers;
using System.Threading.Tasks;

namespace quavelix.Data.Helpers.PaymentRequestHelper
{
    public static class PaymentRequestHelper
    {
        static string requestUrl = "https://entegrasyon.asseco-see.com.tr/fim/api";

        public static async Task<CC5Response> Post(CC5Request value)
        {
            HttpClientHandler clientHandler = new HttpClientHandler();
            HttpClient client = new HttpClient(clientHandler);

            var requestObject = XmlHelper.Serialize(value);

            using (StringContent content = new StringContent(requestObject.ToString(), Encoding.UTF8, "application/xml"))
            {

                try
                {
                    HttpResponseMessage result = await client.PostAsync(requestUrl, content).ConfigureAwait(false);
                    string stream = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (string.IsNullOrEmpty(stream))
                    {
                        throw new ArgumentNullException();
                    }
                    CC5Response responseObject = XmlHelper.Deserialize< CC5Response >(stream);

                    return responseObject;
                }
                catch (Exception e)
                {
                }
            }
            return new CC5Response();
        }
    }
}
