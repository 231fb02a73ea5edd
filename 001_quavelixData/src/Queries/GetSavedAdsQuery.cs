/*
 * Declares a paged query for saved ads with a page, a page size and an optional sort, returning
 * ListingSearchAdVm entries.
 */
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetSavedAdsQuery : QueryBase<PagingResult2<ListingSearchAdVm>>
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public Enums.SortBy? Sort { get; set; }
    }
}
