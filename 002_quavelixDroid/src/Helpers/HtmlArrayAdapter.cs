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
            // With a layout resource the base view is the layout's root, and the text it bound is
            // in the TextView of textViewResourceId.
            var view = base.GetDropDownView(position, convertView, parent);
            var textView = view as TextView ?? view.FindViewById<TextView>(_textViewResourceId);

            // The markup is read back from the view's own text, so the item's ToString() result
            // must already be the HTML source.
            textView.SetText(Html.FromHtml(textView.Text), TextView.BufferType.Spannable);

            return view;
        }

        /// <summary>
        /// The TextView inside a layout resource; 0 when the resource is the TextView itself.
        /// </summary>
        private readonly int _textViewResourceId;

        public HtmlArrayAdapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public HtmlArrayAdapter(Android.Content.Context context, int textViewResourceId) : base(context, textViewResourceId)
        {
        }

        public HtmlArrayAdapter(Android.Content.Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId)
        {
            _textViewResourceId = textViewResourceId;
        }

        public HtmlArrayAdapter(Android.Content.Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects)
        {
        }

        public HtmlArrayAdapter(Android.Content.Context context, int resource, int textViewResourceId, T[] objects) : base(context, resource, textViewResourceId, objects)
        {
            _textViewResourceId = textViewResourceId;
        }

        public HtmlArrayAdapter(Android.Content.Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects)
        {
        }

        public HtmlArrayAdapter(Android.Content.Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects)
        {
            _textViewResourceId = textViewResourceId;
        }
    }
}
