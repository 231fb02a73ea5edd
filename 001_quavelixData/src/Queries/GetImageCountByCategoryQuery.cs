/*
 * Declares a query that takes a category id and returns an int result.
 */
using quavelix.Data.Base;
using quavelix.Data.Helpers;
using quavelix.Data.Services;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetImageCountByCategoryQuery : QueryBase<int>
    {
        public long CategoryId { get; set; }
        
    }
}
