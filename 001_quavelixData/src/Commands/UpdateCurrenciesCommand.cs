using System;
using System.Linq;
using System.Threading.Tasks;
using quavelix.Data.Base;
using quavelix.Data.Queries;
using quavelix.Data.Tables;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Replaces the local Currencies table with the server's list in the current locale.
    /// </summary>
    public class UpdateCurrenciesCommand
    {
        /// <summary>
        /// On failure the table is left as it was; the error has already gone to onError.
        /// </summary>
        public async Task Execute(Action<HttpMessageBase.ResponseError> onError)
        {
            var result = await new GetCurrenciesQuery().Execute(onError).ConfigureAwait(false);
            if (!result.Success || result.Data == null)
                return;

            var rows = result.Data.Select(r => new Currencies
            {
                Currency = r.Currency,
                Display = r.Display,
                Default = r.Default
            }).ToList();

            var repository = new Repository<Currencies>();
            repository.DeleteAll();
            repository.InsertAll(rows);
        }
    }
}
