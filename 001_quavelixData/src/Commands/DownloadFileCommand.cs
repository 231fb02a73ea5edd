/*
 * Downloads the bytes at Url and passes them to the SaveFile callback. Any exception during the
 * request is caught, and the callback then receives null instead of data.
 */
namespace quavelix.Data.Commands
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class DownloadFileCommand
    {
        public string Url { get; set; }
        public Action<byte[]> SaveFile { get; set; }

        public async Task Execute()
        {
            byte[] bytes = null;
            using (var handler = new HttpClientHandler() { CookieContainer = new CookieContainer() })
            using (var client = new HttpClient(handler))
            {
                try
                {
                    bytes = await client.GetByteArrayAsync(Url).ConfigureAwait(false);
                }
                catch (Exception) { }
            }
            // This runs after the client is disposed and, because of ConfigureAwait(false),
            // possibly on a pool thread; a null SaveFile skips it.
            SaveFile?.Invoke(bytes);
        }
    }
}
