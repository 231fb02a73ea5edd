/*
 * Holds the views of one inflated store-ad row, together with the image width and height computed
 * at inflation, so later binds reuse them without lookups. It derives from Java.Lang.Object so it
 * can be stored in a View's Tag.
 */
using Android.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using quavelix.Data.Queries;
using quavelix.Droid.Extensions;
using Android.Graphics.Drawables;
using Java.Lang;

namespace quavelix.Droid.Helpers
{
    public class AdStoreAdViewHolder: Java.Lang.Object
    {
        public TextView Title;
        public TextView Price;
        public TextView IsCompany;
        public ImageView Image;

        public int Height;
        public int Width;

        public RelativeLayout TextLayout;
        public ImageView PriceLowered;

        public TextView Prop;
        public TextView Location;
        public TextView Date;
    }
}
