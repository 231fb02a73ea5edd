/*
 * Declares a parameterless query typed to return a long result.
 */
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetCarMakeCategoryId : QueryBase<long>
    {
    }
}
