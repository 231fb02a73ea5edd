/*
 * Declares a query for a decimal rate between two currencies, given as the From and To strings.
 */
using quavelix.Data.Base;
using quavelix.Data.Models;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetCurrencyRateQuery : QueryBase<decimal>
    {
        public string From { get; set; }
        public string To { get; set; }
    }
}
