/*
 * Declares a parameterless query whose result is a long value.
 */
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetRoomMatesCategoryId : QueryBase<long>
    {
    }
}
