/*
 * Caches one my-ads row's views, its thumbnail size in pixels, and Position, the list index bound
 * last, which the row's click handlers read.
 */
using Android.Widget;
using Java.Lang;

namespace quavelix.Droid.Helpers
{
    public class MyAdViewHolder : Object
    {
        public TextView VisitorCount;
        public TextView EmailCount;
        public TextView OnPageCount;
        public ImageView Image;
        public int Position;
        public TextView BtnEdit;
        public LinearLayout Text;
        public int Height;
        public int Width;
    }
}
