// Stand-in of the marketplace web server: saving the home list's current search as a watch,
// asking whether it is saved, and removing it.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using quavelix.Data.Commands;
using quavelix.Data.Queries;
using quavelix.Server.Api;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// The watch button of the home list (jobs.md J4). A watch belongs to the signed-in advertiser,
    /// else to the visitor (its cookie); two searches are the same watch when their filters are
    /// equal (sort and page aside).
    /// </summary>
    public static class Watches
    {
        public static void Register(HandlerRegistry registry)
        {
            registry.Query<AppIsSearchExistQuery, AppIsSearchExistQuery.Response>(Exists);
            registry.Command<AppSaveListingSearchCommand, AppSaveListingSearchCommand.Response>(Save);
            registry.Command<DeleteVisitorSearchResultBySearchResultIdCommand, string>(Delete);
        }

        /// <summary>
        /// The requester's watches: the signed-in advertiser's, else the visitor's.
        /// </summary>
        public static IEnumerable<Watch> OfRequester(ApiContext context)
        {
            var advertiser = context.CurrentAdvertiser;
            return advertiser != null
                ? context.State.Watches.Where(w => w.AdvertiserId == advertiser.Id)
                : context.State.Watches.Where(w => w.AdvertiserId == null && w.VisitorId == context.VisitorId);
        }

        /// <summary>
        /// Whether the requester has a watch of these filters, and its id.
        /// </summary>
        public static AppIsSearchExistQuery.Response Exists(ApiContext context, AppIsSearchExistQuery query)
        {
            var search = query.Query ?? new GetAppListingSearchQuery();
            ListingFilter.From(context, search, "Query.");
            context.ThrowIfInvalid();

            var key = Key(search);
            var watch = OfRequester(context).FirstOrDefault(w => Key(w.Query) == key);
            return new AppIsSearchExistQuery.Response { Exist = watch != null, WatchId = watch?.Id ?? 0 };
        }

        /// <summary>
        /// Keeps the search as a watch of the requester; an equal watch is answered instead of a
        /// second one, and one past MaxWatches is TooMany (nothing kept). A sign-in cookie whose
        /// session the server does not know is not Authorized (nothing kept).
        /// </summary>
        public static AppSaveListingSearchCommand.Response Save(ApiContext context, AppSaveListingSearchCommand command)
        {
            var search = command.Query ?? new GetAppListingSearchQuery();
            ListingFilter.From(context, search, "Query.");
            context.ThrowIfInvalid();

            var advertiser = context.CurrentAdvertiser;
            if (advertiser == null && context.Http.Request.Cookies.ContainsKey(ApiContext.AuthCookie))
                return new AppSaveListingSearchCommand.Response { Authorized = false };

            var state = context.State;
            var key = Key(search);
            var owned = OfRequester(context).ToList();
            var watch = owned.FirstOrDefault(w => Key(w.Query) == key);
            if (watch == null)
            {
                if (owned.Count >= state.MaxWatches)
                    return new AppSaveListingSearchCommand.Response { Authorized = true, TooMany = true };
                watch = new Watch
                {
                    Id = state.NextId(state.Watches, w => w.Id),
                    AdvertiserId = advertiser?.Id,
                    VisitorId = advertiser == null ? context.VisitorId : null,
                    Query = search,
                    CreateDate = state.Now
                };
                state.Watches.Add(watch);
            }
            return new AppSaveListingSearchCommand.Response { Authorized = true, WatchId = watch.Id };
        }

        /// <summary>
        /// Removes the requester's watch SearchId; another's or an unknown id changes nothing.
        /// </summary>
        public static string Delete(ApiContext context, DeleteVisitorSearchResultBySearchResultIdCommand command)
        {
            var watch = OfRequester(context).FirstOrDefault(w => w.Id == command.SearchId);
            if (watch != null)
                context.State.Watches.Remove(watch);
            return string.Empty;
        }

        /// <summary>
        /// The filters of a search as one text: equal texts, equal searches (array items in any
        /// order, search words in any case).
        /// </summary>
        public static string Key(GetAppListingSearchQuery q)
        {
            string List<T>(IEnumerable<T> items) =>
                string.Join(",", (items ?? Enumerable.Empty<T>()).Select(i => string.Format(CultureInfo.InvariantCulture, "{0}", i)).OrderBy(i => i));
            return string.Join("|", Listings.Fold(q.Search ?? "").Trim(), q.CategoryId, q.LocationId, q.CarMakeId, q.CarGroupId,
                q.CarModelId, List(q.Types), List(q.Prop), List(q.CarBody), List(q.CarColor), q.Private, q.IsOnline, q.ImagesOnly,
                q.PriceFrom?.Trim(), q.PriceTo?.Trim(), q.AdvertiserId);
        }
    }
}
