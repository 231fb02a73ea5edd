/*
 * Finds a typed view inside a fragment's root view, so the fragment's view must already exist.
 */
using Android.Views;
using AndroidX.Fragment.App;

namespace quavelix.Droid.Extensions
{
    public static class AndroidDesignerExtensions
    {
        public static T FindViewById<T>(this Fragment fragment, int id) where T : View
        {
            return fragment.View.FindViewById<T>(id);
        }
    }
}
