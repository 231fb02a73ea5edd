/*
 * Fills a list view with VIP information strings. The constructor loads the whole list once from
 * VipStringsSettings. Count and GetItem read that list. GetView inflates a row, or reuses the
 * recycled one, and writes the string at the given position into the row's label.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using quavelix.Data.Services.VipStrings;

namespace quavelix.Droid.Adapters
{
    class VipDescriptionAdapter : BaseAdapter
    {
        Context context;
        List<string> infoList;

        public VipDescriptionAdapter(Context context)
        {
            this.context = context;
            infoList = VipStringsSettings.GetVipInformation();
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // The string is turned into a Java.Lang.Object by Xamarin's implicit conversion.
            return infoList[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View itemView = convertView;
            try
            {
                if (itemView == null)
                {
                    itemView = LayoutInflater.From(context).Inflate(Resource.Layout.vip_description_item, null);
                }

                var label = itemView.FindViewById<TextView>(Resource.Id.listItemText);
                // Android's (add, multiplier) form: each line's height is 1.5 times the font's
                // line height plus one extra pixel.
                label.SetLineSpacing(1f, 1.5f);
                label.Text = infoList[position].ToString();
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
            return itemView;
        }

        public override int Count => infoList.Count;
    }
}
