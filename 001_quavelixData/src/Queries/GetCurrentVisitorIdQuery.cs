/*
 * Declares a parameterless query returning a long, next to the Guid-typed
 * GetCurrentVisitorUIdQuery.
 */
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Helpers;
using quavelix.Data.Services;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetCurrentVisitorIdQuery: QueryBase<long>
    {
    }
}
