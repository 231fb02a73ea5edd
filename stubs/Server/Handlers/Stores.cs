// Stand-in of the marketplace web server: the stores list and a store's page.
using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Http;
using quavelix.Data.Enums;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;
using quavelix.Server.Api;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// GetAppStoresSearchQuery (jobs.md J9) and GetStoreDetailsByLoginQuery (J10; a store's ads are
    /// GetAppListingSearchQuery with AdvertiserId, see Listings, and its message button's
    /// FindConversationIdQuery with WhomSendId is in Ads). A store's Id is its owner's advertiser
    /// id, as the app uses it.
    /// </summary>
    public static class Stores
    {
        public static void Register(HandlerRegistry registry)
        {
            registry.Query<GetAppStoresSearchQuery, GetAppStoresSearchQuery.Response>(Search);
            registry.Query<GetStoreDetailsByLoginQuery, GetStoreDetailsByLoginQuery.Response>(Details);
        }

        /// <summary>
        /// The stores whose name holds every word of Search (case and accents ignored), only those
        /// whose owner is online for IsOnline, by name, cut to page Page (from 1) of State.PageSize.
        /// </summary>
        public static GetAppStoresSearchQuery.Response Search(ApiContext context, GetAppStoresSearchQuery query)
        {
            var state = context.State;
            var words = Listings.Fold(query.Search ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var matches = state.Stores
                .Where(s => words.All(w => Listings.Fold(s.Name ?? "").Contains(w, StringComparison.Ordinal)))
                .Where(s => !query.IsOnline || Listings.IsChatOnline(state.FindAdvertiser(s.AdvertiserId)))
                .OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase).ThenBy(s => s.Id).ToList();

            var page = Math.Max(1, query.Page);
            return new GetAppStoresSearchQuery.Response
            {
                TotalCount = matches.Count,
                Items = matches.Skip((page - 1) * state.PageSize).Take(state.PageSize).Select(s => StoreItem(context, s)).ToList()
            };
        }

        private static StoreSearchVm StoreItem(ApiContext context, Store store)
        {
            var state = context.State;
            var advertiser = state.FindAdvertiser(store.AdvertiserId);
            var status = advertiser?.ChatStatus ?? ChatStatusType.offline;
            return new StoreSearchVm
            {
                AdvertiserId = store.AdvertiserId,
                Login = store.Login,
                Name = store.Name,
                NameSeo = Listings.Slug(store.Name),
                Slogan = context.T(store.Slogan),
                Location = store.LocationId.HasValue ? new NameWithLink { Name = Listings.LocationText(context, store.LocationId.Value) } : null,
                AdsCount = state.Ads.Count(a => a.IsPublished && a.AdvertiserId == store.AdvertiserId),
                HasImage = store.Logo != null,
                LogoTitle = store.Logo,
                IsChatOnline = Listings.IsChatOnline(advertiser),
                ChatStatus = status == ChatStatusType.Undefined ? null : context.T("ChatStatus_" + status),
                ChatStatusClass = status == ChatStatusType.Undefined ? null : status.ToString()
            };
        }

        /// <summary>
        /// The store page of Login (case ignored); an unknown login is a 404 {Message}. HasMap when
        /// the store's location has coordinates (MapAltitude holds the latitude).
        /// </summary>
        public static GetStoreDetailsByLoginQuery.Response Details(ApiContext context, GetStoreDetailsByLoginQuery query)
        {
            var state = context.State;
            var store = state.Stores.FirstOrDefault(s => string.Equals(s.Login, query.Login, StringComparison.OrdinalIgnoreCase))
                        ?? throw new ApiException(context.T("StoreNotFound"), StatusCodes.Status404NotFound);
            var advertiser = state.FindAdvertiser(store.AdvertiserId);
            var location = store.LocationId.HasValue ? state.FindLocation(store.LocationId.Value) : null;
            var status = advertiser?.ChatStatus ?? ChatStatusType.offline;

            return new GetStoreDetailsByLoginQuery.Response
            {
                Id = store.Id,
                Login = store.Login,
                Name = store.Name,
                Slogan = context.T(store.Slogan),
                Location = location != null ? Listings.LocationText(context, location.Id) : null,
                HasMap = location?.Latitude != null && location.Longitude != null,
                MapAltitude = location?.Latitude?.ToString(CultureInfo.InvariantCulture),
                MapLongitude = location?.Longitude?.ToString(CultureInfo.InvariantCulture),
                Phone = store.Phone,
                Email = store.Email,
                SiteLink = store.Website,
                HasImageLogo = store.Logo != null,
                ImageLogoTitle = store.Logo,
                IsChatOnline = Listings.IsChatOnline(advertiser),
                ChatStatus = status == ChatStatusType.Undefined ? null : context.T("ChatStatus_" + status),
                ChatStatusClass = status == ChatStatusType.Undefined ? null : status.ToString()
            };
        }
    }
}
