// Stand-in of the marketplace web server: the choices of the listing's filter drawer (category
// properties, price steps, car and motorbike models).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using quavelix.Data.Enums;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;
using quavelix.Server.Api;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// The drawer's queries (jobs.md J3). Their item values are what ListingFilter reads back:
    /// a property item's Value, "{propertyId}:from:{n}" and "{propertyId}:to:{n}", prices as
    /// invariant numbers in the default currency.
    /// </summary>
    public static class SearchFilters
    {
        public static void Register(HandlerRegistry registry)
        {
            registry.Query<GetPropertiesListByCategoryQuery, List<GetPropertiesListByCategoryQuery.Response>>(Properties);
            registry.Query<GetPricesByCategoryByFromQuery, List<DropDownExSelectListItem>>(Prices);
            registry.Query<GetAppCarModelsByMakeQuery, List<GetAppCarModelsByMakeQuery.Response>>(CarModels);
            registry.Query<GetMotoModelsQuery, List<GetMotoModelsQuery.Response>>(MotoModels);
        }

        /// <summary>
        /// The category's properties and its ancestors' (nearest first). A FromTo property gets
        /// its range lists (its items' values, else the values the published ads give it), the
        /// others their items; the lists not used are empty, never null (the app reads all three).
        /// CategoryId that is not a number is a validation error of CategoryId.
        /// </summary>
        public static List<GetPropertiesListByCategoryQuery.Response> Properties(ApiContext context, GetPropertiesListByCategoryQuery query)
        {
            long categoryId = 0;
            if (!string.IsNullOrWhiteSpace(query.CategoryId)
                && !long.TryParse(query.CategoryId, NumberStyles.Integer, CultureInfo.InvariantCulture, out categoryId))
                throw new ApiValidationException(nameof(query.CategoryId), $"The value '{query.CategoryId}' is not valid for CategoryId.");

            var state = context.State;
            return state.PropertiesOf(categoryId).Select(p =>
            {
                var range = p.DisplayType == DisplaySearchTypeEnum.FromTo ? RangeSteps(state, p) : new List<(string Value, string Text)>();
                var id = p.Id.ToString(CultureInfo.InvariantCulture);
                return new GetPropertiesListByCategoryQuery.Response
                {
                    PropertyId = id,
                    Optional = context.T(p.Name),
                    OptionalFrom = context.T("From"),
                    OptionalTo = context.T("To"),
                    DisplayType = p.DisplayType,
                    Items = p.DisplayType == DisplaySearchTypeEnum.FromTo
                        ? new DropDownExSelectListItem[0]
                        : p.Items.Select(i => new DropDownExSelectListItem { Value = i.Value, Text = context.T(i.Text) }).ToArray(),
                    ItemsFrom = range.Select(s => new DropDownExSelectListItem { Value = id + ":from:" + s.Value, Text = s.Text }).ToArray(),
                    ItemsTo = range.Select(s => new DropDownExSelectListItem { Value = id + ":to:" + s.Value, Text = s.Text }).ToArray()
                };
            }).ToList();

            List<(string Value, string Text)> RangeSteps(MarketState state, CategoryProperty property)
            {
                var steps = property.Items.Count > 0
                    ? property.Items.Select(i => (i.Value, Text: context.T(i.Text)))
                    : state.Ads.Where(a => a.IsPublished).SelectMany(a => a.Props)
                        .Where(v => v.PropertyId == property.Id).Select(v => v.Value).Distinct().Select(v => (Value: v, Text: v));
                return steps.Where(s => decimal.TryParse(s.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
                    .OrderBy(s => decimal.Parse(s.Value, NumberStyles.Number, CultureInfo.InvariantCulture)).ToList();
            }
        }

        /// <summary>
        /// Price steps of 1, 2 and 5 times a power of ten, in the default currency, from the step at
        /// or below the cheapest to the one at or above the dearest published ad of the category
        /// (every category for 0); none when it has no priced ad. The current bound (PriceFrom when
        /// IsFrom, else PriceTo) is Selected; with AddOptional a current bound that is not a step
        /// is added as its own item.
        /// </summary>
        public static List<DropDownExSelectListItem> Prices(ApiContext context, GetPricesByCategoryByFromQuery query)
        {
            var state = context.State;
            var categories = query.CategoryId == 0 ? null : state.CategorySubtree(query.CategoryId);
            var prices = state.Ads.Where(a => a.IsPublished && a.Price.HasValue && (categories == null || categories.Contains(a.CategoryId)))
                .Select(a => state.ToDefaultCurrency(a.Price.Value, a.Currency)).ToList();

            var steps = new List<decimal>();
            if (prices.Count > 0)
            {
                var ladder = new List<decimal>();
                for (var power = 1m; power <= Math.Max(prices.Max(), 1) * 10; power *= 10)
                    ladder.AddRange(new[] { power, 2 * power, 5 * power });
                var first = ladder.LastOrDefault(s => s <= prices.Min());
                var last = ladder.First(s => s >= prices.Max());
                steps = ladder.Where(s => s >= first && s <= last).ToList();
            }

            var current = query.IsFrom ? query.PriceFrom : query.PriceTo;
            var hasCurrent = decimal.TryParse(current?.Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out var currentValue);
            if (query.AddOptional && hasCurrent && !steps.Contains(currentValue))
                steps = steps.Append(currentValue).OrderBy(s => s).ToList();

            var currency = state.DefaultCurrency != null ? " " + context.T(state.DefaultCurrency.Display) : "";
            return steps.Select(s => new DropDownExSelectListItem
            {
                Value = s.ToString(CultureInfo.InvariantCulture),
                Text = Listings.PriceText(context, s) + currency,
                Selected = hasCurrent && s == currentValue
            }).ToList();
        }

        /// <summary>
        /// The models of a make or of a model group, by name; with Category, only when the make
        /// belongs to that category or below it.
        /// </summary>
        public static List<GetAppCarModelsByMakeQuery.Response> CarModels(ApiContext context, GetAppCarModelsByMakeQuery query) =>
            ModelsOf(context.State, query.CarMakeId, query.Category)
                .Select(m => new GetAppCarModelsByMakeQuery.Response { Id = m.Id, Name = m.Name, MakeId = m.MakeId, GroupId = m.GroupId })
                .ToList();

        /// <summary>
        /// The autocomplete of motorbike models: the brand's models whose name holds term, within
        /// CategoryId (else TopCategoryId) when given.
        /// </summary>
        public static List<GetMotoModelsQuery.Response> MotoModels(ApiContext context, GetMotoModelsQuery query)
        {
            long.TryParse(string.IsNullOrWhiteSpace(query.CategoryId) ? query.TopCategoryId : query.CategoryId,
                NumberStyles.Integer, CultureInfo.InvariantCulture, out var category);
            return ModelsOf(context.State, query.MotoBrandId ?? 0, category)
                .Where(m => string.IsNullOrWhiteSpace(query.term) || Listings.Fold(m.Name).Contains(Listings.Fold(query.term.Trim())))
                .Select(m => new GetMotoModelsQuery.Response { label = m.Name, value = m.Id })
                .ToList();
        }

        private static IEnumerable<CarModel> ModelsOf(MarketState state, long makeId, long categoryId)
        {
            var make = state.FindCarMake(makeId);
            if (make == null || categoryId != 0 && !(make.CategoryId.HasValue && state.CategorySubtree(categoryId).Contains(make.CategoryId.Value)))
                return Enumerable.Empty<CarModel>();
            return state.CarModels.Where(m => m.MakeId == makeId || m.GroupId == makeId).OrderBy(m => m.Name);
        }
    }
}
