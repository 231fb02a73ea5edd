/*
 * Array adapter for strings that can draw chosen rows in bold and renders entries containing HTML
 * tags as formatted text.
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
    public class DropDownListAdapter : ArrayAdapter<string>
    {
        /// <summary>
        /// Optional predicate on position: rows for which it returns true are drawn bold and all
        /// others normal, which also resets the typeface on recycled views.
        /// </summary>
        public Func<int, bool> IsTopItem = null;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = base.GetView(position, convertView, parent) as TextView;

            // A row whose view is not a TextView is returned from base.GetView as is, with no
            // styling.
            if (view == null)
                return base.GetView(position, convertView, parent);

            if (IsTopItem != null && IsTopItem(position))
                view.SetTypeface(Typeface.DefaultBold, Android.Graphics.TypefaceStyle.Bold);
            else
                view.SetTypeface(Typeface.Default, Android.Graphics.TypefaceStyle.Normal);

            var text = GetItem(position);
            // Only text containing a closing or self-closing tag marker is parsed as HTML; other
            // text stays as the base adapter set it.
            if (text.Contains("/>") || text.Contains("</"))
            {
                view.SetText(Html.FromHtml(text), TextView.BufferType.Spannable);
            }
            return view;
        }

        public DropDownListAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public DropDownListAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId)
        {
        }

        public DropDownListAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId)
        {
        }

        public DropDownListAdapter(Context context, int textViewResourceId, string[] objects) : base(context, textViewResourceId, objects)
        {
        }

        public DropDownListAdapter(Context context, int resource, int textViewResourceId, string[] objects) : base(context, resource, textViewResourceId, objects)
        {
        }

        public DropDownListAdapter(Context context, int textViewResourceId, IList<string> objects) : base(context, textViewResourceId, objects)
        {
        }

        public DropDownListAdapter(Context context, int resource, int textViewResourceId, IList<string> objects) : base(context, resource, textViewResourceId, objects)
        {
        }
    }
}
