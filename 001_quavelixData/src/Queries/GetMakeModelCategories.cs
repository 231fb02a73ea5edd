/*
 * Declares a parameterless query whose result is a list of long values.
 */
using System.Collections.Generic;
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetMakeModelCategories : QueryBase<List<long>>
    {
    }
}
