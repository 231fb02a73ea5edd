/*
 * Works like SimpleTouchAdapter but with items whose Value is an IconText, so the dialog rows and
 * the one-entry summary adapter show an icon with text. The constructor runs the settings callback
 * and writes the first summary; OnTouch opens the dialog on release, and a tap stores the item's
 * Id in Selected, calls OnSelect and rewrites the summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using quavelix.Data.Bindings;
using Color = Android.Graphics.Color;

namespace quavelix.Droid.Helpers
{
    public class SimpleTouchIconAdapter<T, TV> : View, View.IOnTouchListener
        where T : class, ISimpleSpinnerIconItem<TV, IconText>
    {
        private Activity activity;
        private AdapterSettings _settings;
        private readonly ArrayAdapter<IconText> _arrayAdapter;
        private List<T> _items;

        protected SimpleTouchIconAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SimpleTouchIconAdapter(Context context) : base(context)
        {
        }
        public SimpleTouchIconAdapter(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SimpleTouchIconAdapter(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public SimpleTouchIconAdapter(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public SimpleTouchIconAdapter(Activity context, ArrayAdapter<IconText> arrayAdapter, List<T> items, Action<AdapterSettings> settings) : base(context)
        {
            activity = context;
            _items = items;

            _settings = new AdapterSettings();
            settings(_settings);

            _arrayAdapter = arrayAdapter;
            BuildTitle();
        }

        /// <summary>
        /// Consumes down and move so the host view ignores them, and opens the dialog on release.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                ShowDialog();
                return false;
            }

            return true;
        }

        public void ShowDialog()
        {
            var titles = _items.Select(r => r.Value).ToArray();
            // No row is marked as a top item, whatever is selected.
            var adapter = new DropDownListIconsAdapter(activity, Resource.Layout.DropDownListItem, titles) { IsTopItem = i => false };

            // The finishing check comes after the row data is built and is repeated before Show,
            // after the title view is inflated and the dialog created.
            if (activity.IsFinishing)
                return;
            var titleView = View.Inflate(activity, Resource.Layout.TitleOnlyLayout, null);

            if (!string.IsNullOrWhiteSpace(_settings.DialogTitle))
                titleView.FindViewById<TextView>(Resource.Id.Title).Text = _settings.DialogTitle;


            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(activity, Resource.Style.AlertDialogStyle)
                .SetCustomTitle(titleView);
               
            if (!String.IsNullOrWhiteSpace(_settings.DialogTitle))
                builder = builder.SetTitle(_settings.DialogTitle);

            var alertDialog = builder
            .SetAdapter(adapter, (sender, dialogClickEventArgs) =>
            {
                // Rows follow _items order, so Which indexes the tapped item; OnSelect is called
                // without a null check and must be set.
                var s = _items.ElementAt(dialogClickEventArgs.Which);
                _settings.Selected = s.Id;
                _settings.OnSelect(s);
                BuildTitle();
            })
            .Create();

            alertDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            // Rows are divided by one-pixel lines in the quavelix_blue colour.
            var dividerColor = ContextCompat.GetColor(activity, Resource.Color.quavelix_blue);
            alertDialog.ListView.Divider = new Android.Graphics.Drawables.ColorDrawable(new Color(dividerColor));
            alertDialog.ListView.DividerHeight = 1;

            if (activity.IsFinishing)
                return;
            alertDialog.Show();
        }

        private void BuildTitle()
        {
            _arrayAdapter.Clear();
            // Shows the IconText of the first item whose Id equals Selected, else EmptyTitle,
            // which is itself an IconText so the empty state can carry an icon too.
            _arrayAdapter.Add(_items.FirstOrDefault(r => r.Id.Equals(_settings.Selected))?.Value ?? _settings.EmptyTitle);
            _arrayAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Filled by the constructor callback; Selected may be preset there to choose the starting
        /// summary.
        /// </summary>
        public class AdapterSettings
        {
            public Action<T> OnSelect;
            public TV Selected { get; set; }
            public string DialogTitle { get; set; }
            public IconText EmptyTitle { get; set; }
        }

    }
}
