/*
 * Carries only the Id of the search result to delete.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class DeleteSearchResultCommand : CommandBase
    {
        public long Id { get; set; }
    }
}
