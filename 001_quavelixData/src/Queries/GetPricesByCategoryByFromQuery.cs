/*
 * Declares a query that returns drop-down price items for a category.
 */
using System.Collections.Generic;
using quavelix.Data.Base;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetPricesByCategoryByFromQuery : QueryBase<List<DropDownExSelectListItem>>
    {
        public long CategoryId { get; set; }
        /// <summary>
        /// IsFrom and AddOptional are flags, and PriceFrom and PriceTo carry the range bounds as
        /// text, not as numbers.
        /// </summary>
        public bool IsFrom { get; set; }

        public bool AddOptional { get; set; }

        public string PriceFrom { get; set; }
        public string PriceTo { get; set; }

        
    }
}
