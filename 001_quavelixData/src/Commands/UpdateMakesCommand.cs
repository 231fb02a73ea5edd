using System;
using System.Linq;
using System.Threading.Tasks;
using quavelix.Data.Base;
using quavelix.Data.Queries;
using quavelix.Data.Tables;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Replaces the local CarMakes table with the server's makes and model groups.
    /// </summary>
    public class UpdateMakesCommand
    {
        /// <summary>
        /// On failure the table is left as it was; the error has already gone to onError.
        /// </summary>
        public async Task Execute(Action<HttpMessageBase.ResponseError> onError)
        {
            var result = await new GetAllCarMakesQuery().Execute(onError).ConfigureAwait(false);
            if (!result.Success || result.Data == null)
                return;

            var rows = result.Data.Select(r => new CarMakes
            {
                Id = r.ID,
                Name = r.Name,
                ParentId = r.ID_Parent,
                CategoryId = r.CategoryId,
                Sequence = r.Sequence
            }).ToList();

            var repository = new Repository<CarMakes>();
            repository.DeleteAll();
            repository.InsertAll(rows);
        }
    }
}
