/*
 * Receives image-load failures from the shared Picasso instance and ignores them.
 */
using Square.Picasso;

namespace quavelix.Droid.Helpers
{
    public class PicassoListener : Java.Lang.Object, Picasso.IListener
    {
        public void OnImageLoadFailed(Picasso picasso, Android.Net.Uri uri, Java.Lang.Exception exception)
        {
        }
    }
}
