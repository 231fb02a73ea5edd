using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace quavelix.Droid.Helpers
{
    /// <summary>
    /// ArrayAdapter with support for Spanned string value
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class HtmlArrayAdapter<T> : ArrayAdapter<T>
    {
        /// <summary>
        /// Re-parses the text the base adapter bound as HTML, so items whose string form holds
        /// markup show styled in the dropdown list.
        /// </summary>
        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            // When the base view is not a TextView (a custom layout), null is returned rather than
            // the unformatted view.
            if (!(base.GetDropDownView(position, convertView, parent) is TextView textView))
                return null;

            // The markup is read back from the view's own text, so the item's ToString() result
            // must already be the HTML source.
            textView.SetText(Html.FromHtml(textView.Text), TextView.BufferType.Spannable);

            return textView;
        }

        public HtmlArrayAdapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public HtmlArrayAdapter(Android.Content.Context context, int textViewResourceId) : base(context, textViewResourceId)
        {
        }

        public HtmlArrayAdapter(Android.Content.Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId)
        {
        }

        public HtmlArrayAdapter(Android.Content.Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects)
        {
        }

        public HtmlArrayAdapter(Android.Content.Context context, int resource, int textViewResourceId, T[] objects) : base(context, resource, textViewResourceId, objects)
        {
        }

        public HtmlArrayAdapter(Android.Content.Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects)
        {
        }

        public HtmlArrayAdapter(Android.Content.Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects)
        {
        }
    }
}
