// Stand-in of the marketplace web server: the ads listing (home search with the drawer's
// filters, sorting and paging).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using quavelix.Data.Enums;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;
using quavelix.Server.Api;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// GetAppListingSearchQuery (jobs.md J3). ListingFilter and ListingItem are shared with the
    /// later listings (next items, saved searches, store ads, saved ads).
    /// </summary>
    public static class Listings
    {
        public static void Register(HandlerRegistry registry)
        {
            registry.Query<GetAppListingSearchQuery, GetAppListingSearchQuery.Response>(Search);
        }

        /// <summary>
        /// The published ads the filter keeps, sorted by Sort (newest first unless PriceAsc) and
        /// cut to page Page (from 1) of State.PageSize. Total counts every match before the
        /// private/company choice, Private and Company split it, ItemsTotal counts what Private
        /// keeps (what the pages run through).
        /// </summary>
        public static GetAppListingSearchQuery.Response Search(ApiContext context, GetAppListingSearchQuery query)
        {
            var filter = ListingFilter.From(context, query);
            context.ThrowIfInvalid();

            var state = context.State;
            var matches = state.Ads.Where(a => a.IsPublished && filter.Matches(state, a)).ToList();
            var privateCount = matches.Count(a => IsPrivateAd(state, a));
            var shown = query.Private == null ? matches : matches.Where(a => IsPrivateAd(state, a) == query.Private.Value).ToList();

            var page = Math.Max(1, query.Page);
            var items = Sort(state, shown, query.Sort)
                .Skip((page - 1) * state.PageSize).Take(state.PageSize)
                .Select(a => ListingItem(context, a)).ToList();

            return new GetAppListingSearchQuery.Response
            {
                Total = matches.Count,
                Private = privateCount,
                Company = matches.Count - privateCount,
                ItemsTotal = shown.Count,
                Items = items
            };
        }

        /// <summary>
        /// Newest first (then the higher id), or for PriceAsc the priced ads cheapest first in the
        /// default currency, then the unpriced ones newest first.
        /// </summary>
        public static IEnumerable<Ad> Sort(MarketState state, IEnumerable<Ad> ads, SortBy? sort)
        {
            if (sort == SortBy.PriceAsc)
                return ads.OrderBy(a => a.Price.HasValue ? 0 : 1)
                    .ThenBy(a => a.Price.HasValue ? state.ToDefaultCurrency(a.Price.Value, a.Currency) : 0)
                    .ThenByDescending(a => a.CreateDate).ThenByDescending(a => a.Id);
            return ads.OrderByDescending(a => a.CreateDate).ThenByDescending(a => a.Id);
        }

        /// <summary>
        /// An ad of a private person: neither a company's nor a store's.
        /// </summary>
        public static bool IsPrivateAd(MarketState state, Ad ad) =>
            !(state.FindAdvertiser(ad.AdvertiserId)?.IsCompany ?? false) && state.StoreOfAdvertiser(ad.AdvertiserId) == null;

        public static bool IsChatOnline(Advertiser advertiser) =>
            advertiser != null && (advertiser.ChatStatus == ChatStatusType.online || advertiser.ChatStatus == ChatStatusType.busy);

        /// <summary>
        /// A row of a listing, with the texts in the request's language.
        /// </summary>
        public static ListingSearchAdVm ListingItem(ApiContext context, Ad ad)
        {
            var state = context.State;
            var advertiser = state.FindAdvertiser(ad.AdvertiserId);
            var store = state.StoreOfAdvertiser(ad.AdvertiserId);
            var currency = state.FindCurrency(ad.Currency);
            var status = advertiser?.ChatStatus ?? ChatStatusType.offline;
            var isCar = IsCarAd(state, ad);
            ad.ShownInLists++;

            return new ListingSearchAdVm
            {
                Id = ad.Id,
                Title = ad.Title,
                CreateDate = DateText(context, ad.CreateDate),
                HasPrice = ad.Price.HasValue,
                Price = ad.Price.HasValue ? PriceText(context, ad.Price.Value) : null,
                Currency = currency != null ? context.T(currency.Display) : ad.Currency,
                IsRent = (ad.Type & (AdCategoryType.ForRent | AdCategoryType.WantingForRent | AdCategoryType.RoomMate)) != 0,
                PriceFrequency = ad.PriceFrequency.HasValue ? context.T("PriceFrequency_" + ad.PriceFrequency.Value) : null,
                PriceLowered = ad.Price.HasValue && ad.OldPrice.HasValue && ad.OldPrice.Value > ad.Price.Value,
                IsNew = (state.Now - ad.CreateDate).TotalHours < state.NewAdHours,
                Location = new NameWithLink
                {
                    Name = LocationText(context, ad.LocationId),
                    Link = "/" + context.UrlLocale + "Search?LocationId=" + ad.LocationId.ToString(CultureInfo.InvariantCulture)
                },
                ImageTitle = ad.Images.FirstOrDefault(),
                ImageDate = ad.Images.Count > 0 ? ad.CreateDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : null,
                ImageIsVideo = false,
                StoreLogoTitle = store?.Logo,
                Props = PropertyRows(context, ad),
                AdUrl = "/" + context.UrlLocale + "Ad/" + ad.Id.ToString(CultureInfo.InvariantCulture) + "/" + Slug(ad.Title),
                IsChatOnline = IsChatOnline(advertiser),
                ChatStatus = status == ChatStatusType.Undefined ? null : context.T("ChatStatus_" + status),
                ChatStatusClass = status == ChatStatusType.Undefined ? null : status.ToString(),
                IsCompany = advertiser?.IsCompany ?? false,
                IsStore = store != null,
                StoreText = store?.Name ?? (advertiser?.IsCompany == true ? advertiser.CompanyName ?? advertiser.Name : null),
                AdIsCarCategory = isCar,
                AdCarfaxUrl = isCar && state.SettingIsTrue(GetSystemSettingQuery.CarfaxEnabled)
                    ? context.SiteUrl + context.UrlLocale + "Carfax/Report/" + ad.Id.ToString(CultureInfo.InvariantCulture)
                    : null
            };
        }

        /// <summary>
        /// An ad of the car category (CarMakeCategoryId) or below it.
        /// </summary>
        public static bool IsCarAd(MarketState state, Ad ad)
        {
            var carCategory = state.SettingAsLong("CarMakeCategoryId");
            return carCategory != 0 && state.CategorySubtree(carCategory).Contains(ad.CategoryId);
        }

        /// <summary>
        /// The ad's property values as "Name: Value" rows, in the category's property order; an
        /// item's text stands for its value.
        /// </summary>
        public static List<KeyValueVm> PropertyRows(ApiContext context, Ad ad)
        {
            var properties = context.State.PropertiesOf(ad.CategoryId);
            return ad.Props
                .Select(v => (Value: v, Property: properties.FirstOrDefault(p => p.Id == v.PropertyId)))
                .Where(x => x.Property != null)
                .OrderBy(x => properties.IndexOf(x.Property))
                .Select(x =>
                {
                    var name = context.T(x.Property.Name);
                    var item = x.Property.Items.FirstOrDefault(i => i.Value == x.Value.Value);
                    return new KeyValueVm { Text = name, Title = name, Value = item != null ? context.T(item.Text) : x.Value.Value };
                }).ToList();
        }

        /// <summary>
        /// "Sot 14:05" / "Today 14:05", "Dje 09:30" / "Yesterday 09:30", else "dd.MM.yyyy".
        /// </summary>
        public static string DateText(ApiContext context, DateTime date)
        {
            var today = context.State.Now.Date;
            if (date.Date == today)
                return context.T("Today") + " " + date.ToString("HH:mm", CultureInfo.InvariantCulture);
            if (date.Date == today.AddDays(-1))
                return context.T("Yesterday") + " " + date.ToString("HH:mm", CultureInfo.InvariantCulture);
            return date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Digits in groups of three, by a comma in English and a space otherwise; decimals only
        /// when there are any ("12 500", "12,500", "0.5").
        /// </summary>
        public static string PriceText(ApiContext context, decimal price)
        {
            var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            if (context.Locale != "en")
                format.NumberGroupSeparator = " ";
            return price.ToString("#,0.##", format);
        }

        /// <summary>
        /// The location with its parents up to, not including, the country: "Blloku, Tiranë".
        /// </summary>
        public static string LocationText(ApiContext context, long locationId)
        {
            var path = context.State.LocationPath(locationId);
            var shown = path.Count > 1 ? path.Skip(1) : path;
            return string.Join(", ", shown.Reverse().Select(l => context.T(l.Name)));
        }

        /// <summary>
        /// The title for a URL: lower case, no accents, words joined by '-'.
        /// </summary>
        public static string Slug(string title)
        {
            var slug = Regex.Replace(Fold(title ?? ""), "[^a-z0-9]+", "-").Trim('-');
            return slug.Length == 0 ? "ad" : slug;
        }

        /// <summary>
        /// Lower case without accents ("Makinë" → "makine"), for matching search words.
        /// </summary>
        public static string Fold(string text)
        {
            var lower = text.ToLowerInvariant();
            try
            {
                var builder = new StringBuilder(lower.Length);
                foreach (var c in lower.Normalize(NormalizationForm.FormD))
                    if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                        builder.Append(c);
                return builder.ToString();
            }
            catch (PlatformNotSupportedException)
            {
                return lower.Replace('ë', 'e').Replace('ç', 'c');
            }
        }
    }

    /// <summary>
    /// The filters of a listing search. Zero and empty values filter nothing. Search keeps the ads
    /// whose title, description, make, model or category titles (any language) hold every word,
    /// ignoring case and accents. Prop tokens: an
    /// item's Value keeps the ads whose property has that item (several items of one property
    /// mean any of them), "{propertyId}:from:{number}" and "{propertyId}:to:{number}" bound a
    /// numeric property, and any other token keeps the ads with a property value equal to it.
    /// </summary>
    public sealed class ListingFilter
    {
        private static readonly Regex RangeToken = new Regex(@"^(\d+):(from|to):(-?\d+(?:\.\d+)?)$", RegexOptions.IgnoreCase);

        public string[] Words { get; set; } = new string[0];
        public long CategoryId { get; set; }
        public long LocationId { get; set; }
        public long? CarMakeId { get; set; }
        public long? CarGroupId { get; set; }
        public long? CarModelId { get; set; }
        public AdCategoryType[] Types { get; set; }
        public string[] Prop { get; set; }
        public CarBodyType[] CarBody { get; set; }
        public CarColor[] CarColor { get; set; }
        public bool IsOnline { get; set; }
        public bool ImagesOnly { get; set; }

        /// <summary>
        /// In the default currency.
        /// </summary>
        public decimal? PriceFrom { get; set; }

        public decimal? PriceTo { get; set; }

        public long? AdvertiserId { get; set; }

        /// <summary>
        /// The query's filters; a price that is not a number is a validation error of PriceFrom
        /// or PriceTo (prefix names the query when it is nested, as "Query.").
        /// </summary>
        public static ListingFilter From(ApiContext context, GetAppListingSearchQuery query, string prefix = "")
        {
            var filter = new ListingFilter
            {
                Words = Listings.Fold(query.Search ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries),
                CategoryId = query.CategoryId,
                LocationId = query.LocationId,
                CarMakeId = query.CarMakeId,
                CarGroupId = query.CarGroupId,
                CarModelId = query.CarModelId,
                Types = query.Types,
                Prop = query.Prop,
                CarBody = query.CarBody,
                CarColor = query.CarColor,
                IsOnline = query.IsOnline,
                ImagesOnly = query.ImagesOnly,
                PriceFrom = ParsePrice(context, query.PriceFrom, prefix + nameof(query.PriceFrom)),
                PriceTo = ParsePrice(context, query.PriceTo, prefix + nameof(query.PriceTo)),
                AdvertiserId = query.AdvertiserId
            };
            if (filter.PriceFrom.HasValue && filter.PriceTo.HasValue && filter.PriceTo < filter.PriceFrom)
                context.AddError(prefix + nameof(query.PriceTo), "The price to must not be below the price from.");
            return filter;
        }

        private static decimal? ParsePrice(ApiContext context, string text, string name)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var digits = text.Replace(" ", "").Replace("\u00A0", "");
            if (decimal.TryParse(digits, NumberStyles.Number, CultureInfo.InvariantCulture, out var price) && price >= 0)
                return price;
            context.AddError(name, $"The value '{text}' is not valid for {name.Substring(name.LastIndexOf('.') + 1)}.");
            return null;
        }

        public bool Matches(MarketState state, Ad ad)
        {
            if (CategoryId != 0 && !state.CategorySubtree(CategoryId).Contains(ad.CategoryId)) return false;
            if (LocationId != 0 && !state.LocationSubtree(LocationId).Contains(ad.LocationId)) return false;
            if (AdvertiserId.GetValueOrDefault() != 0 && ad.AdvertiserId != AdvertiserId) return false;
            if (ImagesOnly && ad.Images.Count == 0) return false;
            if (IsOnline && !Listings.IsChatOnline(state.FindAdvertiser(ad.AdvertiserId))) return false;

            var types = Types?.Where(t => t != AdCategoryType.All).ToList();
            if (types != null && types.Count > 0 && !types.Any(t => (ad.Type & t) != 0)) return false;

            if (!MatchesCar(state, ad)) return false;
            if (CarBody != null && CarBody.Length > 0 && !(ad.CarBody.HasValue && CarBody.Contains(ad.CarBody.Value))) return false;
            if (CarColor != null && CarColor.Length > 0 && !(ad.CarColor.HasValue && CarColor.Contains(ad.CarColor.Value))) return false;

            if (PriceFrom.HasValue || PriceTo.HasValue)
            {
                if (!ad.Price.HasValue) return false;
                var price = state.ToDefaultCurrency(ad.Price.Value, ad.Currency);
                if (price < PriceFrom || price > PriceTo) return false;
            }

            if (!MatchesProps(state, ad)) return false;

            if (Words.Length > 0)
            {
                var model = ad.CarModelId.HasValue ? state.FindCarModel(ad.CarModelId.Value) : null;
                var make = MakeOf(state, ad);
                // The category titles count in every language, so "apartment" finds the flats.
                var categories = state.CategoryPath(ad.CategoryId).SelectMany(c => c.Title?.Texts.Values ?? Enumerable.Empty<string>());
                var text = Listings.Fold(string.Join(" ", new[] { ad.Title, ad.Description, model?.Name,
                    make.HasValue ? state.FindCarMake(make.Value)?.Name : null }.Concat(categories)));
                if (!Words.All(w => text.Contains(w, StringComparison.Ordinal))) return false;
            }
            return true;
        }

        private bool MatchesCar(MarketState state, Ad ad)
        {
            var model = ad.CarModelId.HasValue ? state.FindCarModel(ad.CarModelId.Value) : null;
            if (CarModelId.GetValueOrDefault() != 0 && ad.CarModelId != CarModelId) return false;
            if (CarGroupId.GetValueOrDefault() != 0 && model?.GroupId != CarGroupId && ad.CarMakeId != CarGroupId) return false;
            // The drawer's make picker also offers the model groups under a make.
            if (CarMakeId.GetValueOrDefault() != 0 && MakeOf(state, ad) != CarMakeId
                && model?.GroupId != CarMakeId && ad.CarMakeId != CarMakeId) return false;
            return true;
        }

        /// <summary>
        /// The top make of the ad: its model's make, else the make (or group) it names.
        /// </summary>
        private static long? MakeOf(MarketState state, Ad ad)
        {
            var model = ad.CarModelId.HasValue ? state.FindCarModel(ad.CarModelId.Value) : null;
            return state.TopCarMakeId(model?.MakeId ?? ad.CarMakeId);
        }

        private bool MatchesProps(MarketState state, Ad ad)
        {
            if (Prop == null || Prop.Length == 0) return true;
            var itemsByProperty = new Dictionary<long, List<string>>();
            foreach (var token in Prop.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()))
            {
                var range = RangeToken.Match(token);
                if (range.Success)
                {
                    var propertyId = long.Parse(range.Groups[1].Value, CultureInfo.InvariantCulture);
                    var bound = decimal.Parse(range.Groups[3].Value, CultureInfo.InvariantCulture);
                    var value = ad.Props.FirstOrDefault(p => p.PropertyId == propertyId)?.Value;
                    if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var number)) return false;
                    if (range.Groups[2].Value.Equals("from", StringComparison.OrdinalIgnoreCase) ? number < bound : number > bound)
                        return false;
                    continue;
                }

                var owner = state.Categories.SelectMany(c => c.Properties)
                    .FirstOrDefault(p => p.Items.Any(i => string.Equals(i.Value, token, StringComparison.OrdinalIgnoreCase)));
                if (owner == null)
                {
                    if (!ad.Props.Any(p => string.Equals(p.Value, token, StringComparison.OrdinalIgnoreCase))) return false;
                    continue;
                }
                if (!itemsByProperty.TryGetValue(owner.Id, out var items))
                    itemsByProperty[owner.Id] = items = new List<string>();
                items.Add(token);
            }

            return itemsByProperty.All(pair => ad.Props.Any(p => p.PropertyId == pair.Key
                && pair.Value.Contains(p.Value, StringComparer.OrdinalIgnoreCase)));
        }
    }
}
