using System.Net.Http;
using System.Threading.Tasks;

namespace quavelix.Data.Base
{
    /// <summary>
    /// The platform's HTTP transport. Cookies are added and kept by HttpMessageBase, so an
    /// implementation only sends the request as it is.
    /// </summary>
    public interface IHttpCaller
    {
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    }
}
