/*
 * Maps the image-source and image-action enums to built-in Android menu icon resource ids. Each
 * listed value has its own icon, and any other value throws ArgumentOutOfRangeException carrying
 * that value.
 */
using System;
using Android;
using quavelix.Data.Enums;

namespace quavelix.Droid.Extensions
{
    public static class EnumDrawableExtensions
    {
        /// <summary>
        /// Taking a shot gets the camera icon, and picking from the gallery gets the gallery icon.
        /// </summary>
        public static int GetIconFromEnum(this ImageTakeOrPickAction val)
        {
            switch (val)
            {
                case ImageTakeOrPickAction.TakeShot:
                    return Android.Resource.Drawable.IcMenuCamera;
                case ImageTakeOrPickAction.PickFromGallery:
                    return Android.Resource.Drawable.IcMenuGallery;
                default:
                    throw new ArgumentOutOfRangeException(nameof(val), val, null);
            }
        }

        /// <summary>
        /// Maps an image action to a built-in menu icon. Change uses the compass icon, and unlisted
        /// values throw.
        /// </summary>
        public static int GetIconFromEnum(this ImageAction val)
        {
            switch (val)
            {
                case ImageAction.SetPrimary:
                    return Android.Resource.Drawable.IcMenuEdit;
                case ImageAction.Remove:
                    return Android.Resource.Drawable.IcMenuDelete;
                case ImageAction.Change:
                    return Android.Resource.Drawable.IcMenuCompass;
                default:
                    throw new ArgumentOutOfRangeException(nameof(val), val, null);
            }
        }
    }
}
