/*
 * Shares one Picasso instance, built on the first call with an OkHttp3 downloader and a
 * PicassoListener; later calls ignore their context. If building fails, the error is swallowed and
 * null is returned, and the next call tries again.
 */
using Android.Content;
using JakeWharton.Picasso;
using Square.Picasso;

namespace quavelix.Droid.Helpers
{
    public class Picasso3Http
    {
        static Picasso picasso;

        public static Picasso With(Context context)
        {
            try
            {
                if (picasso == null)
                {
                    picasso = new Picasso
                       .Builder(context)
                       .Downloader(new OkHttp3Downloader(context))
                       .Listener(new PicassoListener())
                       .Build();
                }
            }
            catch (Java.Lang.OutOfMemoryError)
            {
            }
            catch (Java.Lang.Exception)
            {
            }

            return picasso;
        }
    }
}
