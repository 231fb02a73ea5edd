/*
 * Carries a test notification's title.
 */
using Android.Runtime;

namespace quavelix.Data.Notifications
{
    [Preserve(AllMembers = true)]
    public class NotificationTestData
    {
        public string Title { get; set; }
    }
}
