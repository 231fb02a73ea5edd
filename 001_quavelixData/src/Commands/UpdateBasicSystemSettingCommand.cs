using System;
using System.Linq;
using System.Threading.Tasks;
using quavelix.Data.Base;
using quavelix.Data.Queries;
using quavelix.Data.Tables;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Replaces the local SystemSettings table with the server settings that the local readers
    /// look up by name (GetLocalCountryCode, GetLocalDefaultLocationId,
    /// PazarSettings.IsMobileRegisterAvailable and the others).
    /// </summary>
    public class UpdateBasicSystemSettingCommand
    {
        /// <summary>
        /// The settings read from the local table.
        /// </summary>
        private static readonly string[] Names =
        {
            GetSystemSettingQuery.CountryCode,
            GetSystemSettingQuery.TrailingCountryCode,
            "DefaultLocationId",
            "CarMakeCategoryId",
            "MakeModelCategories",
            "RoomMatesCategoryId",
            "IsMobileRegisterAvailable"
        };

        /// <summary>
        /// Every name/value pair of the answer becomes one row. On failure the table is left as it
        /// was; the error has already gone to onError.
        /// </summary>
        public async Task Execute(Action<HttpMessageBase.ResponseError> onError)
        {
            // This runs when the server's data version changed, so the server's cache is bypassed.
            var result = await new GetSystemSettingsDictionaryQuery { Names = Names, NoCache = true }
                .Execute(onError).ConfigureAwait(false);
            if (!result.Success || result.Data == null)
                return;

            var rows = result.Data.Select(r => new SystemSettings { Name = r.Key, Value = r.Value }).ToList();

            var repository = new Repository<SystemSettings>();
            repository.DeleteAll();
            repository.InsertAll(rows);
        }
    }
}
