using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using quavelix.Data.Base;
using quavelix.Data.Queries;
using quavelix.Data.Tables;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Replaces the local Locations table with the server's locations in the current locale.
    /// </summary>
    public class UpdateLocationsCommand
    {
        /// <summary>
        /// The map's Altitude is the latitude and Longtitude the longitude, both sent as text; a
        /// missing or unreadable coordinate is stored as null. A location is the last level when
        /// no other location names it as ParentId. On failure the table is left as it was; the
        /// error has already gone to onError.
        /// </summary>
        public async Task Execute(Action<HttpMessageBase.ResponseError> onError)
        {
            var result = await new GetAllLocationsQuery().Execute(onError).ConfigureAwait(false);
            if (!result.Success || result.Data == null)
                return;

            var parents = result.Data.Where(r => r.ParentId.HasValue).Select(r => r.ParentId.Value).ToHashSet();
            var rows = result.Data.Select(r => new Locations
            {
                Id = r.Id,
                Name = r.Name,
                ParentId = r.ParentId,
                Latitude = ParseCoordinate(r.Map?.Altitude),
                Longitude = ParseCoordinate(r.Map?.Longtitude),
                Zoom = r.Map?.Zoom,
                Sequence = r.Sequence,
                IsLast = !parents.Contains(r.Id)
            }).ToList();

            var repository = new Repository<Locations>();
            repository.DeleteAll();
            repository.InsertAll(rows);
        }

        private static double? ParseCoordinate(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var coordinate)
                ? coordinate
                : (double?)null;
        }
    }
}
