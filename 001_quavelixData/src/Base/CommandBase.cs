using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace quavelix.Data.Base
{
    /// <summary>
    /// A command is sent as a POST form of its public properties (multipart when it carries bytes).
    /// </summary>
    public abstract class CommandBase<T> : HttpMessageBase
    {
        /// <summary>
        /// The Data of the last successful Execute.
        /// </summary>
        [IgnoreHttpParameter, JsonIgnore]
        public T Result { get; set; }

        public async Task<ResultData<T>> Execute(Action<ResponseError> onError = null, Action<T> onSuccess = null)
        {
            var result = await Send<T>(HttpMethod.Post, onError).ConfigureAwait(false);
            if (result.Success)
            {
                Result = result.Data;
                onSuccess?.Invoke(result.Data);
            }
            return result;
        }
    }

    /// <summary>
    /// A command whose answer is plain text.
    /// </summary>
    public abstract class CommandBase : CommandBase<string>
    {
    }
}
