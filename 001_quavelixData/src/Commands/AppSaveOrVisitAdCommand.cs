/*
 * A command carrying an ad id and an IsVisited flag, with all members preserved.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class AppSaveOrVisitAdCommand : CommandBase
    {
        public long AdId { get; set; }

        public bool IsVisited { get; set; }
    }
}
