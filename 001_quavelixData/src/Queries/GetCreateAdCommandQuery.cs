/*
 * Declares a query that takes an id and returns a CreateAdCommand object.
 */
using quavelix.Data.Base;
using quavelix.Data.Commands;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetCreateAdCommandQuery : QueryBase<CreateAdCommand>
    {
        public long Id { get; set; }
    }
}
