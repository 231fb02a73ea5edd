/*
 * Shows IconText entries as text rows with a leading icon, rendering the text as HTML when it
 * looks like markup. The optional IsTopItem delegate marks positions whose text is drawn bold.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace quavelix.Droid.Helpers
{
    public class DropDownListIconsAdapter : ArrayAdapter<IconText>
    {
        /// <summary>
        /// Called with a position, and returning true draws that row bold; left null, every row
        /// uses normal weight.
        /// </summary>
        public Func<int, bool> IsTopItem = null;

        public DropDownListIconsAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public DropDownListIconsAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId)
        {
        }

        public DropDownListIconsAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId)
        {
        }

        public DropDownListIconsAdapter(Context context, int textViewResourceId, IconText[] objects) : base(context, textViewResourceId, objects)
        {
        }

        public DropDownListIconsAdapter(Context context, int resource, int textViewResourceId, IconText[] objects) : base(context, resource, textViewResourceId, objects)
        {
        }

        public DropDownListIconsAdapter(Context context, int textViewResourceId, IList<IconText> objects) : base(context, textViewResourceId, objects)
        {
        }

        public DropDownListIconsAdapter(Context context, int resource, int textViewResourceId, IList<IconText> objects) : base(context, resource, textViewResourceId, objects)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var tv = base.GetView(position, convertView, parent) as TextView;

            // If the base view is not a TextView, the base view is requested again and returned
            // without icon or styling.
            if (tv == null)
                return base.GetView(position, convertView, parent);

            tv.Gravity = GravityFlags.CenterVertical;

            // Both branches set the typeface so a recycled view does not keep the bold of an
            // earlier top item.
            if (IsTopItem != null && IsTopItem(position))
                tv.SetTypeface(Typeface.DefaultBold, TypefaceStyle.Bold);
            else
                tv.SetTypeface(Typeface.Default, TypefaceStyle.Normal);

            var item = GetItem(position);

            // The icon goes on the start side, which is left in left-to-right layouts and right in
            // right-to-left ones; an Icon of 0 shows none.
            tv.SetCompoundDrawablesRelativeWithIntrinsicBounds(item.Icon, 0, 0, 0);

            // Text counts as HTML only if it holds "/>" or "</": "<b>New</b>" is parsed as HTML,
            // while "a/b" or a lone "<b>" is shown as plain text.
            if (item.Text.Contains("/>") || item.Text.Contains("</"))
            {
                tv.SetText(Html.FromHtml(item.Text), TextView.BufferType.Spannable);
            }
            else
                tv.Text = item.Text;

            return tv;
        }
    }

    public class IconText
    {
        public string Text { get; set; }
        public int Icon { get; set; }
    }
}
