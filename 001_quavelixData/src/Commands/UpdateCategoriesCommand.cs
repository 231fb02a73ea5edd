using System;
using System.Linq;
using System.Threading.Tasks;
using quavelix.Data.Base;
using quavelix.Data.Queries;
using quavelix.Data.Tables;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Replaces the local Categories table with the server's category tree in the current locale.
    /// </summary>
    public class UpdateCategoriesCommand
    {
        /// <summary>
        /// A category is the last level when no other category names it as Parent. On failure the
        /// table is left as it was; the error has already gone to onError.
        /// </summary>
        public async Task Execute(Action<HttpMessageBase.ResponseError> onError)
        {
            var result = await new GetAllCategoriesTreeQuery().Execute(onError).ConfigureAwait(false);
            if (!result.Success || result.Data == null)
                return;

            var parents = result.Data.Where(r => r.Parent.HasValue).Select(r => r.Parent.Value).ToHashSet();
            var rows = result.Data.Select(r => new Categories
            {
                Id = r.Id,
                Title = r.Title,
                Parent = r.Parent,
                NodeLevel = r.NodeLevel,
                AllTitle = r.AllTitle,
                IsLast = !parents.Contains(r.Id)
            }).ToList();

            var repository = new Repository<Categories>();
            repository.DeleteAll();
            repository.InsertAll(rows);
        }
    }
}
