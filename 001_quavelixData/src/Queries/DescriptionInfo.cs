/*
 * Carries a short and a full description with a HasMore flag.
 */
using Android.Runtime;

namespace quavelix.Data.Queries
{
    [Preserve(AllMembers = true)]
    public class DescriptionInfo
    {
        public bool HasMore { get; set; }
        public string ShortDesc { get; set; }
        public string FullDesc { get; set; }
    }
}
