/*
 * Caches the views of one ad row, its image size in pixels, and CarfaxUrl, the link of the ad
 * bound last, which the row's Carfax click handler reads. It is a Java object so it can be stored
 * in a view's Tag.
 */
using Android.Widget;
using Java.Lang;

namespace quavelix.Droid.Helpers
{
    public class ViewHolder : Object
    {
        public TextView Title;
        public TextView Date;
        public TextView Location;
        public TextView Price;
        public TextView IsCompany;
        public ImageView PriceLowered;
        public ImageView Image;
        public TextView Prop;
        public int Height;
        public int Width;
        public RelativeLayout TextLayout;
        public LinearLayout CarfaxLayout { get; internal set; }
        public TextView CarfaxLink { get; internal set; }
        public string CarfaxUrl;
        public LinearLayout ListItem;
        public ImageView Chat;
        public RelativeLayout OnlineLayout;
        public TextView ChatStatus;
        public TextView TxtIsNew;
    }
}
