using System.IO;
using Android.Graphics;
using Android.OS;
using AndroidX.Annotations;

namespace quavelix.Droid.Components.LiveFrontBridge.Wrapper
{
    /// <summary>
    /// Carries a bitmap through a Parcel as PNG bytes instead of raw pixels. It also acts as its
    /// own creator.
    /// </summary>
    public class BitmapWrapper : Java.Lang.Object, IParcelable, IParcelableCreator
    {
        private Bitmap mBitmap;

        public BitmapWrapper([NonNull] Bitmap bitmap)
        {
            mBitmap = bitmap;
        }

        public Bitmap getBitmap()
        {
            return mBitmap;
        }

        /// <summary>
        /// Reads back the byte array that WriteToParcel writes, so the two must keep the same
        /// format.
        /// </summary>
        protected BitmapWrapper(Parcel source)
        {
            byte[] bytes = source.CreateByteArray();
            mBitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
        }
        public BitmapWrapper()
        {
        }

        public int DescribeContents()
        {
            return 0;
        }

        // The BitmapWrapper writes it contents into an output using the standard Parcelable mechanism
        // and extracts it from an input using the same mechanism
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // PNG is lossless, so the quality argument has no effect.
                mBitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                dest.WriteByteArray(stream.ToArray());
            }
        }

        public Java.Lang.Object CreateFromParcel(Parcel source)
        {
            return new BitmapWrapper(source);
        }

        public Java.Lang.Object[] NewArray(int size)
        {
            return new BitmapWrapper[size];
        }
    }

    public class WrapperUtils
    {
        // this methods will be used by the bridge holder in its onRestoreInstanceState method
        public static void unwrapOptimizedObjects([NonNull] Bundle bundle)
        {
            var keySet = bundle.KeySet();
            foreach (var key in keySet)
            {
                if (bundle.Get(key) is BitmapWrapper)
                {
                    var wrapper = (BitmapWrapper)bundle.Get(key);
                    bundle.PutParcelable(key, wrapper.getBitmap());
                }
            }
        }

        // this methods will be use by the bridge holder in its onSaveInstanceState method
        public static void wrapOptimizedObjects([NonNull] Bundle bundle)
        {
            var keySet = bundle.KeySet();
            foreach (var key in keySet)
            {
                if (bundle.Get(key) is Bitmap)
                {
                    var bitmap = (Bitmap)bundle.Get(key);
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 70, new MemoryStream());
                    bundle.PutParcelable(key, new BitmapWrapper(bitmap));
                }
            }
        }
    }
}
