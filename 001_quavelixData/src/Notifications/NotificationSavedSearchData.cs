/*
 * Carries a saved-search notification's title.
 */
using Android.Runtime;

namespace quavelix.Data.Notifications
{
    [Preserve(AllMembers = true)]
    public class NotificationSavedSearchData
    {
        public string Title { get; set; }
    }
}
