/*
 * Declares a query that takes a card id and returns raw bytes.
 */
using quavelix.Data.Base;
using quavelix.Data.Services;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetPrivateCardByIdSafeQuery : QueryBase<byte[]>
    {
        public long CardId { get; set; }
    }
}
