/*
 * Wraps a response payload of any type with a Success flag.
 */
namespace quavelix.Data.Models
{
    public class BaseResponse<T>
    {
        public T Data { get; set; }

        public bool Success { get; set; }
    }
}
