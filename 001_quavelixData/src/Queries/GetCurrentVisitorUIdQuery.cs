/*
 * Declares a parameterless query whose result is a System.Guid value.
 */
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetCurrentVisitorUIdQuery : QueryBase<System.Guid>
    {
    }
}
