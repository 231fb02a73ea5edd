/*
 * Declares a query that takes a price and an optional ad id and returns MogoMonthlyData.
 */
using quavelix.Data.Base;
using quavelix.Data.Models;

namespace quavelix.Data.Queries
{
    public class GetMogoMonthlyPriceQuery : QueryBase<MogoMonthlyData>
    {
        public decimal Price { get; set; }
        public long? AdId { get; set; }

    }
}
