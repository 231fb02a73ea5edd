namespace quavelix.Data.Base
{
    /// <summary>
    /// The outcome of one request. On failure Success is false and Data is default(T); the error
    /// itself has already gone to the onError callback.
    /// </summary>
    public class ResultData<T>
    {
        public bool Success { get; set; }

        public T Data { get; set; }
    }
}
