/*
 * Declares a query returning a list of ad payment types for the named option set.
 */
using System.Collections.Generic;
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetPaymentOptionsQuery : QueryBase<List<Enums.AdPaymentType>>
    {
        public string OptionsName { get; set; }
    }
}
