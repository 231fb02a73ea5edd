using System.Net.Http;
using System.Threading.Tasks;
using quavelix.Data.Base;

namespace quavelix.Droid.Platform
{
    /// <summary>
    /// The app's HTTP transport for every query and command. Cookies are not handled here: the
    /// data layer adds the stored ones and keeps those the server sets.
    /// </summary>
    public class HttpCaller : IHttpCaller
    {
        private static readonly HttpClient Client =
            new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false });

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            return Client.SendAsync(request);
        }
    }
}
