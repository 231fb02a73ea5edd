/*
 * Minimal reference to one image or video: its date, title and video flag.
 */
using Android.Runtime;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class SimpleMediaModel
    {
        public string Date { get; set; }
        public string Title { get; set; }
        public bool IsVideo { get; set; }
    }
}
