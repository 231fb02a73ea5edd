using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using quavelix.Data.Helpers;
using quavelix.Data.Models;

namespace quavelix.Data.Services
{
    /// <summary>
    /// Sends car-finance leads to the Mogo partner (App.config key MogoApiUrl). This is the
    /// partner's API, not the site's, so no session cookies go with it.
    /// </summary>
    public class MogoService
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Posts the lead as JSON; true when the partner answers with a 2xx status. A transport
        /// failure throws.
        /// </summary>
        public async Task<bool> PostMogoModelAsync(MogoModel model)
        {
            using (var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json"))
            using (var response = await Client.PostAsync(SettingsHelper.MogoApiUrl, content).ConfigureAwait(false))
            {
                return response.IsSuccessStatusCode;
            }
        }
    }
}
