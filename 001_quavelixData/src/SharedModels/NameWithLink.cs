/*
 * A display name paired with its link, used for locations and categories.
 */
using Android.Runtime;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class NameWithLink
    {
        public string Name { get; set; }
        public string Link { get; set; }
    }
}
