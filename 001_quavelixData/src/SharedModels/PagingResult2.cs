/*
 * One page of TModel results, with page number and size, total count, the From and To range, Max
 * and HasData. Nothing here derives these values from Items.
 */
using System.Collections.Generic;
using Android.Runtime;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class PagingResult2<TModel>
    {
        public List<TModel> Items  { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
        public int From { get; set; }
        public int To { get; set; }
        public int Max { get; set; }
        public bool HasData { get; set; }
    }
}
