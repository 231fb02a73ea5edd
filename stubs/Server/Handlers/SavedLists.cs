// Stand-in of the marketplace web server: the saved (favourite) ads and the saved searches
// (watches) with their ads.
using System;
using System.Collections.Generic;
using System.Linq;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;
using quavelix.Server.Api;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// jobs.md J16, J17, over the records Ads (SavedAds) and Watches keep: the requester's, i.e.
    /// the signed-in advertiser's, else the visitor's. A watch's ads are the listing search of its
    /// filters (Listings.Search) over the current ads.
    /// </summary>
    public static class SavedLists
    {
        public static void Register(HandlerRegistry registry)
        {
            registry.Query<GetSavedAdsQuery, PagingResult2<ListingSearchAdVm>>(SavedAds);
            registry.Query<GetAdvertiserSearchResultsQuery, List<GetAdvertiserSearchResultsQuery.Response>>(SearchResults);
            registry.Query<GetAdvertiserSearchResultExecuteQuery, PagingResult2<ListingSearchAdVm>>(ExecuteSearchResult);
            registry.Command<DeleteSearchResultCommand, string>((context, command) =>
                Watches.Delete(context, new DeleteVisitorSearchResultBySearchResultIdCommand { SearchId = command.Id }));
        }

        /// <summary>
        /// The requester's saved ads that are still published, the last saved first (or by Sort),
        /// page Page (from 1) of PageSize (State.PageSize when 0).
        /// </summary>
        public static PagingResult2<ListingSearchAdVm> SavedAds(ApiContext context, GetSavedAdsQuery query)
        {
            var state = context.State;
            var saved = Ads.SavedAdsOf(context).Where(s => !s.IsVisited)
                .Select(s => (Saved: s, Ad: state.Ads.FirstOrDefault(a => a.Id == s.AdId)))
                .Where(x => x.Ad != null && x.Ad.IsPublished).ToList();
            var ads = query.Sort == null
                ? saved.OrderByDescending(x => x.Saved.Date).Select(x => x.Ad)
                : Listings.Sort(state, saved.Select(x => x.Ad), query.Sort);

            var page = Math.Max(1, query.Page);
            var size = query.PageSize > 0 ? query.PageSize : state.PageSize;
            var items = ads.Skip((page - 1) * size).Take(size).Select(a => Listings.ListingItem(context, a)).ToList();
            return Paging(items, page, size, saved.Count);
        }

        /// <summary>
        /// The requester's watches, the newest first: a title of the filters, the count of ads
        /// they find, HasNew when one of them is newer than the last look at the watch's ads.
        /// </summary>
        public static List<GetAdvertiserSearchResultsQuery.Response> SearchResults(ApiContext context, GetAdvertiserSearchResultsQuery query)
        {
            var state = context.State;
            return Watches.OfRequester(context).OrderByDescending(w => w.CreateDate).ThenByDescending(w => w.Id).ToList()
                .Select(w =>
                {
                    var found = Run(context, w, SortBy.DateDesc, 1);
                    var newest = found.Items.Select(i => state.Ads.First(a => a.Id == i.Id)).FirstOrDefault();
                    return new GetAdvertiserSearchResultsQuery.Response
                    {
                        SearchResultId = w.Id,
                        Title = Title(context, w.Query),
                        Count = found.ItemsTotal,
                        Selected = w.Id == query.SelectedSearchResultId,
                        Location = w.Query.LocationId != 0 ? Listings.LocationText(context, w.Query.LocationId) : null,
                        HasNew = newest != null && newest.CreateDate > (w.SeenDate ?? w.CreateDate)
                    };
                }).ToList();
        }

        /// <summary>
        /// Page Page of the ads the requester's watch SearchResultId finds, by Sort; the watch's
        /// ads count as seen. Another's or an unknown watch is a validation error of SearchResultId.
        /// </summary>
        public static PagingResult2<ListingSearchAdVm> ExecuteSearchResult(ApiContext context, GetAdvertiserSearchResultExecuteQuery query)
        {
            var watch = Watches.OfRequester(context).FirstOrDefault(w => w.Id == query.SearchResultId)
                ?? throw new ApiValidationException(nameof(query.SearchResultId), "The saved search was not found.");
            var page = Math.Max(1, query.Page);
            var found = Run(context, watch, query.Sort, page);
            watch.SeenDate = context.State.Now;
            return Paging(found.Items, page, context.State.PageSize, found.ItemsTotal);
        }

        /// <summary>
        /// The listing search of the watch's filters.
        /// </summary>
        private static GetAppListingSearchQuery.Response Run(ApiContext context, Watch watch, SortBy? sort, int page)
        {
            var search = watch.Query.Clone(new GetAppListingSearchQuery { Search = watch.Query.Search, AdvertiserId = watch.Query.AdvertiserId });
            search.Sort = sort;
            search.Page = page;
            return Listings.Search(context, search);
        }

        /// <summary>
        /// "Vehicles / Cars - Volkswagen - golf": the category path, the make or model and the
        /// search words that are set; "All ads" when none is.
        /// </summary>
        private static string Title(ApiContext context, GetAppListingSearchQuery q)
        {
            var state = context.State;
            var parts = new List<string>();
            if (q.CategoryId != 0)
                parts.Add(string.Join(" / ", state.CategoryPath(q.CategoryId).Select(c => context.T(c.Title))));
            var car = q.CarModelId.GetValueOrDefault() != 0 ? state.FindCarModel(q.CarModelId.Value)?.Name
                : q.CarGroupId.GetValueOrDefault() != 0 ? state.FindCarMake(q.CarGroupId.Value)?.Name
                : q.CarMakeId.GetValueOrDefault() != 0 ? state.FindCarMake(q.CarMakeId.Value)?.Name : null;
            parts.Add(car);
            parts.Add(q.Search?.Trim());
            parts.RemoveAll(string.IsNullOrEmpty);
            return parts.Count > 0 ? string.Join(" - ", parts) : context.T("AllAds");
        }

        private static PagingResult2<ListingSearchAdVm> Paging(List<ListingSearchAdVm> items, int page, int size, int total) =>
            new PagingResult2<ListingSearchAdVm>
            {
                Items = items,
                CurrentPage = page,
                PageSize = size,
                TotalCount = total,
                From = items.Count > 0 ? (page - 1) * size + 1 : 0,
                To = items.Count > 0 ? (page - 1) * size + items.Count : 0,
                Max = (total + size - 1) / size,
                HasData = total > 0
            };
    }
}
