/*
 * Location data: an optional location id and zoom and two coordinates kept as strings, with no
 * command base class.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class ChangeAdLocationCommand
    {
        public long? LocationId { get; set; }

        public int? Zoom { get; set; }

        public string Longitude { get; set; }

        public string Altitude { get; set; }
    }
}
