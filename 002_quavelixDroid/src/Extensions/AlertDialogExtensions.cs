using Android.Content;
using Android.Views;
using AndroidX.AppCompat.App;

namespace quavelix.Droid.Extensions
{
    public static class AlertDialogExtensions
    {
        /// <summary>
        /// Tints the framework title divider, found by name in the android package, with the accent
        /// colour; a theme without that view is left as it is. Returns the same dialog so calls can
        /// be chained.
        /// </summary>
        public static AlertDialog StyleDialog(this AlertDialog dialog, Context context)
        {
            var accentColor = context.Resources.GetColor(Resource.Color.accent_color);
            int dividerId = context.Resources.GetIdentifier("titleDivider", "id", "android");
            View divider = dialog.Window.DecorView.FindViewById(dividerId);
            divider?.SetBackgroundColor(accentColor);
            return dialog;
        }
    }
}
