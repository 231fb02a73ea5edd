/*
 * Callback that receives the image view, the bitmap, its URL and whether the bitmap came from
 * cache.
 */
using Android.Graphics;
using Android.Widget;

namespace UrlImageViewHelper
{
    public interface IUrlImageViewCallback
    {
        void OnLoaded(ImageView imageView, Bitmap loadedDrawable, string url, bool loadedFromCache);
    }
}
