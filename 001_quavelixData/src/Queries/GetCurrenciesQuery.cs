/*
 * Declares a parameterless query whose result is a list of Currencies table rows.
 */
using System.Collections.Generic;
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetCurrenciesQuery : QueryBase<List<Currencies>>
    {
    }
}
