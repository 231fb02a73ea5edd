using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using quavelix.Data.Base;
using quavelix.Data.SharedModels;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Uploads one file as the multipart part "Blob" to {site}{locale/}Api/UploadFileCommand in
    /// the user's session. The answer is a FileUploadResponse rather than a ResultData, and the
    /// name it gives the file is what later commands refer to it by.
    /// </summary>
    public class UploadFileCommand
    {
        public byte[] Blob { get; set; }

        /// <summary>
        /// Returns null on failure, after onError has been called once: offline, a transport
        /// failure, an error status (400 carries the validation ModelStates) or an unreadable
        /// answer.
        /// </summary>
        public async Task<FileUploadResponse> Execute(Action<HttpMessageBase.ResponseError> onError)
        {
            if (HttpMessageBase.IsOnlineCheck != null && !HttpMessageBase.IsOnlineCheck())
                return Fail(onError, new HttpMessageBase.ResponseError { Message = Res.Strings.Error_NoConnection });

            HttpResponseMessage response;
            string body;
            try
            {
                var file = new ByteArrayContent(Blob ?? new byte[0]);
                file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                var content = new MultipartFormDataContent { { file, nameof(Blob), nameof(Blob) } };
                var request = new HttpRequestMessage(HttpMethod.Post, HttpMessageBase.GetApiUrl(typeof(UploadFileCommand)))
                {
                    Content = content
                };

                response = await HttpMessageBase.SendAsync(request).ConfigureAwait(false);
                body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return Fail(onError, new HttpMessageBase.ResponseError { Message = Res.Strings.Error_NoConnection });
            }

            try
            {
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<FileUploadResponse>(body);
                    if (result != null)
                        return result;
                    return Fail(onError, new HttpMessageBase.ResponseError { Message = Res.Strings.Error_Unknown });
                }

                var error = JsonConvert.DeserializeObject<HttpMessageBase.ResponseError>(body) ?? new HttpMessageBase.ResponseError();
                error.IsValidation = response.StatusCode == HttpStatusCode.BadRequest;
                error.ModelStates = error.ModelStates ?? new List<HttpMessageBase.ModelState>();
                error.Message = error.Message ?? Res.Strings.Error_Unknown;
                return Fail(onError, error);
            }
            catch (Exception)
            {
                return Fail(onError, new HttpMessageBase.ResponseError { Message = Res.Strings.Error_Unknown });
            }
        }

        private static FileUploadResponse Fail(Action<HttpMessageBase.ResponseError> onError, HttpMessageBase.ResponseError error)
        {
            onError?.Invoke(error);
            return null;
        }
    }
}
