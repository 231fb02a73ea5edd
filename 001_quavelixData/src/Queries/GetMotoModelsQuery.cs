/*
 * Declares a query returning label and value pairs, narrowed by an optional brand id, by category
 * ids given as text and by a term.
 */
using System.Collections.Generic;
using quavelix.Data.Base;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetMotoModelsQuery : QueryBase<List<GetMotoModelsQuery.Response>>
    {
        [Android.Runtime.PreserveAttribute(AllMembers = true)]
        public class Response
        {
            /// <summary>
            /// Each entry pairs display text with a long value.
            /// </summary>
            public string label { get; set; }
            public long value { get; set; }
        }
        public long? MotoBrandId { get; set; }
        public string CategoryId { get; set; }
        public string TopCategoryId { get; set; }
        public string term { get; set; }
    }
}
