using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace quavelix.Data.Base
{
    /// <summary>
    /// A query is sent as GET with its public properties in the query string.
    /// </summary>
    public abstract class QueryBase<T> : HttpMessageBase
    {
        /// <summary>
        /// The Data of the last successful Execute.
        /// </summary>
        [IgnoreHttpParameter, JsonIgnore]
        public T Result { get; set; }

        public async Task<ResultData<T>> Execute(Action<ResponseError> onError = null, Action<T> onSuccess = null)
        {
            var result = await Send<T>(HttpMethod.Get, onError).ConfigureAwait(false);
            if (result.Success)
            {
                Result = result.Data;
                onSuccess?.Invoke(result.Data);
            }
            return result;
        }
    }
}
