/*
 * Carries a price-lowered notification: the ad id and its title.
 */
using Android.Runtime;

namespace quavelix.Data.Notifications
{
    [Preserve(AllMembers = true)]
    public class NotificationPriceLoweredData
    {
        public long AdId { get; set; }

        public string Title { get; set; }
    }
}
