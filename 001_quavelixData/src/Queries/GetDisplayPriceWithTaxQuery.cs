/*
 * Declares a query that takes a price as text and returns text.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetDisplayPriceWithTaxQuery : QueryBase<string>
    
    {
        public string Price { get; set; }
    }
}
