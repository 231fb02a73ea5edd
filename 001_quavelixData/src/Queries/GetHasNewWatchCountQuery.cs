/*
 * Declares a parameterless query whose result is an int count.
 */
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetHasNewWatchCountQuery : QueryBase<int>
    {
    }
}
