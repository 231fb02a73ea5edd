/*
 * Marks ImageViews as highlighted or as primary upload images through their Tag, and decodes byte
 * arrays into bitmaps scaled down to roughly a requested size.
 */
using Android.Graphics;
using Android.Widget;
using quavelix.Data.Helpers;
using quavelix.Droid.Helpers;

namespace quavelix.Droid.Extensions
{
    public static class ImageExtensions
    {
        public static void EnablePaddings(
            this ImageView img,
            bool enable = true
        )
        {
            // When enabled, a red background behind 3-pixel padding shows as a border around the
            // image; disabling removes both.
            if (enable)
            {
                img.SetBackgroundColor(Color.Red);
                img.SetPadding(3, 3, 3, 3);
            }
            else
            {
                img.SetBackgroundColor(Color.Transparent);
                img.SetPadding(0, 0, 0, 0);
            }
        }

        public static void SetPrimary(this ImageView img, bool primary = true)
        {
            // Does nothing unless the view's Tag holds an UploadImage. IsPrimary reads the same
            // flag and gives false otherwise.
            if (img.Tag is UploadImage uploadImage)
                uploadImage.IsPrimary = primary;
        }

        public static bool IsPrimary(this ImageView img)
        {
            return (img.Tag as UploadImage)?.IsPrimary ?? false;
        }

        public static int CalculateInSampleSize(
            this BitmapFactory.Options options,
            int reqWidth, int reqHeight
        )
        {
            var (height, width) = (options.OutHeight, options.OutWidth);
            var inSampleSize = 1;

            // Doubles the power-of-two factor while both half-dimensions divided by it stay at or
            // above the request, so the decoded size never falls below it. Example: 4000x3000 with
            // a request of 800x600 gives halves of 2000x1500. Factors 1 and 2 pass, and 4 fails
            // (375 < 600), so the result is 4 and the image decodes to 1000x750.
            if (height > reqHeight || width > reqWidth)
            {
                var halfHeight = height / 2;
                var halfWidth = width / 2;

                while ((halfHeight / inSampleSize) >= reqHeight
                       && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }

        public static Bitmap DecodeSampledBitmap(
            this byte[] bytes,
            int reqWidth, int reqHeight
        )
        {
            // The first pass only reads the bounds into options and returns no bitmap; the second
            // pass decodes with the computed sample size.
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);
        }
    }
}
