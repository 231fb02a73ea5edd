// Stand-in of the marketplace web server: the reference data the app asks for at its start
// (versions, languages, settings, currencies, categories, car makes, locations).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using quavelix.Data.Queries;
using quavelix.Data.Tables;
using quavelix.Server.Api;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// The start's queries (jobs.md J1); the lists feed the app's SQLite tables through the data
    /// library's Update* commands, so their texts are in the request's language.
    /// </summary>
    public static class ReferenceData
    {
        public static void Register(HandlerRegistry registry)
        {
            registry.Query<GetAppMinVersionQuery, int>((context, query) => context.State.MinAppVersion);
            registry.Query<GetAppDataVersionQuery, string>((context, query) => context.State.DataVersion);
            registry.Query<GetCultureChangeLinksQuery, List<GetCultureChangeLinksQuery.Response>>(CultureChangeLinks);
            registry.Query<GetSystemSettingsDictionaryQuery, Dictionary<string, string>>(SystemSettingsDictionary);
            registry.Query<GetSystemSettingQuery, string>(SystemSetting);
            registry.Query<GetCurrenciesQuery, List<Currencies>>(Currencies);
            registry.Query<GetAllCategoriesTreeQuery, List<GetAllCategoriesTreeQuery.Response>>(CategoriesTree);
            registry.Query<GetAllCarMakesQuery, List<GetAllCarMakesQuery.Response>>(CarMakes);
            registry.Query<GetAllLocationsQuery, List<GetAllLocationsQuery.Response>>(AllLocations);
        }

        /// <summary>
        /// One link per language, the request's language Selected.
        /// </summary>
        public static List<GetCultureChangeLinksQuery.Response> CultureChangeLinks(ApiContext context, GetCultureChangeLinksQuery query) =>
            context.State.Cultures.Select(c => new GetCultureChangeLinksQuery.Response
            {
                CultureValue = c.Value,
                CultureDisplay = c.Display,
                Selected = c.Value == context.Locale
            }).ToList();

        /// <summary>
        /// The named settings that exist (every setting when no name is given); NoCache changes
        /// nothing here, the state being always current.
        /// </summary>
        public static Dictionary<string, string> SystemSettingsDictionary(ApiContext context, GetSystemSettingsDictionaryQuery query)
        {
            var settings = context.State.SystemSettings;
            var names = query.Names?.Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
            if (names == null || names.Count == 0)
                return settings.ToDictionary(s => s.Key, s => s.Value);

            var answer = new Dictionary<string, string>();
            foreach (var name in names.Distinct())
                if (settings.TryGetValue(name, out var value))
                    answer[name] = value;
            return answer;
        }

        /// <summary>
        /// The setting's value; an unknown or missing Name is a validation error of Name.
        /// </summary>
        public static string SystemSetting(ApiContext context, GetSystemSettingQuery query)
        {
            if (string.IsNullOrWhiteSpace(query.Name))
                throw new ApiValidationException(nameof(query.Name), "The Name field is required.");
            var value = context.State.Setting(query.Name);
            if (value == null)
                throw new ApiValidationException(nameof(query.Name), "No setting is named '" + query.Name + "'.");
            return value;
        }

        public static List<Currencies> Currencies(ApiContext context, GetCurrenciesQuery query) =>
            context.State.Currencies.Select(c => new Currencies
            {
                Currency = c.Code,
                Display = context.T(c.Display),
                Default = c == context.State.DefaultCurrency
            }).ToList();

        /// <summary>
        /// The categories depth first, each level by Sequence then Id; NodeLevel 0 is the top, and
        /// AllTitle the path of titles ("Automjete / Makina").
        /// </summary>
        public static List<GetAllCategoriesTreeQuery.Response> CategoriesTree(ApiContext context, GetAllCategoriesTreeQuery query)
        {
            var state = context.State;
            var answer = new List<GetAllCategoriesTreeQuery.Response>();

            void Add(long? parent, int level, string path)
            {
                foreach (var category in state.Categories.Where(c => c.Parent == parent).OrderBy(c => c.Sequence).ThenBy(c => c.Id))
                {
                    var title = context.T(category.Title);
                    var allTitle = path == null ? title : path + " / " + title;
                    answer.Add(new GetAllCategoriesTreeQuery.Response
                    {
                        Id = category.Id,
                        Title = title,
                        Parent = category.Parent,
                        NodeLevel = level,
                        AllTitle = allTitle
                    });
                    if (level < 16)
                        Add(category.Id, level + 1, allTitle);
                }
            }

            Add(null, 0, null);
            return answer;
        }

        /// <summary>
        /// The makes and their model groups (the models themselves are asked per make).
        /// </summary>
        public static List<GetAllCarMakesQuery.Response> CarMakes(ApiContext context, GetAllCarMakesQuery query) =>
            context.State.CarMakes.OrderBy(m => m.ParentId.HasValue).ThenBy(m => m.CategoryId).ThenBy(m => m.ParentId)
                .ThenBy(m => m.Sequence).ThenBy(m => m.Name)
                .Select(m => new GetAllCarMakesQuery.Response
                {
                    ID = m.Id,
                    Name = m.Name,
                    ID_Parent = m.ParentId,
                    CategoryId = m.CategoryId,
                    Sequence = m.Sequence
                }).ToList();

        /// <summary>
        /// Every location with its map (Altitude is the latitude, as the app reads it), null when
        /// it has no coordinates.
        /// </summary>
        public static List<GetAllLocationsQuery.Response> AllLocations(ApiContext context, GetAllLocationsQuery query) =>
            context.State.Locations.OrderBy(l => l.ParentId.HasValue).ThenBy(l => l.Sequence ?? int.MaxValue).ThenBy(l => l.Id)
                .Select(l => new GetAllLocationsQuery.Response
                {
                    Id = l.Id,
                    Name = context.T(l.Name),
                    ParentId = l.ParentId,
                    Sequence = l.Sequence,
                    Map = l.Latitude.HasValue && l.Longitude.HasValue
                        ? new GetAllLocationsQuery.Response.MapVm
                        {
                            Altitude = l.Latitude.Value.ToString(CultureInfo.InvariantCulture),
                            Longtitude = l.Longitude.Value.ToString(CultureInfo.InvariantCulture),
                            Zoom = l.Zoom
                        }
                        : null
                }).ToList();
    }
}
