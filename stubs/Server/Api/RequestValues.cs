// Stand-in of the marketplace web server: the named values of one request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace quavelix.Server.Api
{
    /// <summary>
    /// The parameters of a request: the query string, then the form fields of a POST (url-encoded
    /// or multipart), and the bytes of each multipart file part by its name. Names ignore case.
    /// </summary>
    public sealed class RequestValues
    {
        public Dictionary<string, List<string>> Values { get; } =
            new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<string> Names => Values.Keys.Concat(Files.Keys);

        public void Add(string name, string value)
        {
            if (!Values.TryGetValue(name, out var list))
                Values[name] = list = new List<string>();
            list.Add(value);
        }

        public static async Task<RequestValues> ReadAsync(HttpRequest request)
        {
            var values = new RequestValues();
            foreach (var pair in request.Query)
                foreach (var value in pair.Value)
                    values.Add(pair.Key, value);

            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync().ConfigureAwait(false);
                foreach (var pair in form)
                    foreach (var value in pair.Value)
                        values.Add(pair.Key, value);
                foreach (var file in form.Files)
                {
                    using var buffer = new MemoryStream();
                    await file.CopyToAsync(buffer).ConfigureAwait(false);
                    values.Files[file.Name] = buffer.ToArray();
                }
            }
            return values;
        }
    }
}
