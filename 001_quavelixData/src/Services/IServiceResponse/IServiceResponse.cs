namespace quavelix.Data.Services.IServiceResponse
{
    /// <summary>
    /// The outcome of a service call that reports its failure instead of a plain bool.
    /// </summary>
    public interface IServiceResponse<T>
    {
        bool IsError { get; }

        /// <summary>
        /// The server's answer; default(T) on failure.
        /// </summary>
        T Data { get; }

        /// <summary>
        /// The user-facing error text; null on success.
        /// </summary>
        string Message { get; }
    }

    public class ServiceResponse<T> : IServiceResponse<T>
    {
        public bool IsError { get; set; }

        public T Data { get; set; }

        public string Message { get; set; }
    }
}
