using Android.Widget;
using Java.Lang;

namespace quavelix.Droid.Helpers
{
    /// <summary>
    /// Cached views of one store row, kept in the row's Tag. Height and Width are used as pixel
    /// sizes for the logo box and the resize.
    /// </summary>
    public class StoreViewHolder : Object
    {
        public TextView Name;
        public TextView Slogan;
        public TextView Location;
        public ImageView Logo;
        public TextView AdsCount;
        public ImageView Chat;
        public RelativeLayout OnlineLayout;
        public TextView ChatStatus;
        public TextView TxtIsNew;

        /* dp olarak deðiþirse sorun olabilir bu seriyi geliþtirmeden önce kontrol gerekli */
        public int Height { get; set; }
        /* dp olarak deðiþirse sorun olabilir bu seriyi geliþtirmeden önce kontrol gerekli */
        public int Width { get; set; }

        public LinearLayout StoreRightContent;

    }
}
