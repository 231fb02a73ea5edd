/*
 * Picks the default currency from the locally stored Currencies rows.
 */
using System.Linq;
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Helpers;
using quavelix.Data.Services;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetLocalDefaultCurrencyQuery
    {
        public Currencies Execute()
        {
            var currenciesRepo = new Repository<Currencies>();
            var currencies = currenciesRepo.GetAll();

            // Falls back to the first row when no row is flagged as default, and to null when the
            // table is empty.
            return currencies.FirstOrDefault(r => r.Default)?? currencies.FirstOrDefault();
        }
    }
}
