// Stand-in of the PayNet e-wallet site (http://e-wallet.mk, outside the marketplace), served by the
// marketplace stand-in at /EWallet (App.config's EwalletUrl) so the app's web page has a page to load.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace quavelix.Server.Api
{
    /// <summary>
    /// Answers /EWallet with a plain HTML page naming the site it stands in for.
    /// </summary>
    public static class EWalletPage
    {
        public const string Html =
            "<html><head><title>PayNet e-wallet</title></head><body>" +
            "<h1>PayNet e-wallet</h1><p>Stand-in of http://e-wallet.mk: no wallet or payment here.</p>" +
            "</body></html>";

        public static Task HandleAsync(HttpContext http)
        {
            http.Response.StatusCode = StatusCodes.Status200OK;
            http.Response.ContentType = "text/html; charset=utf-8";
            return http.Response.WriteAsync(Html);
        }
    }
}
