/*
 * Lets a touch on a host view open a single-choice list dialog over items with an Id and a Name,
 * and keeps a one-entry ArrayAdapter showing the Name of the item whose Id equals Selected. The
 * constructor runs the caller's settings callback and writes the first summary; a tap in the
 * dialog stores the item's Id, calls OnSelect and rewrites the summary.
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
    public class SimpleTouchAdapter<T, TV> : View, View.IOnTouchListener
        where T : class, ISimpleSpinnerItem<TV>
    {
        private Activity activity;
        private AdapterSettings _settings;
        private readonly ArrayAdapter<string> _arrayAdapter;
        private List<T> _items;

        protected SimpleTouchAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SimpleTouchAdapter(Context context) : base(context)
        {
        }

        public SimpleTouchAdapter(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SimpleTouchAdapter(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public SimpleTouchAdapter(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public SimpleTouchAdapter(Activity context, ArrayAdapter<string> arrayAdapter, List<T> items, Action<AdapterSettings> settings) : base(context)
        {
            activity = context;
            _items = items;

            _settings = new AdapterSettings();
            settings(_settings);

            _arrayAdapter = arrayAdapter;
            BuildTitle();
        }

        /// <summary>
        /// Down and move events are consumed so the host view does not react to them; only the
        /// release opens the dialog.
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
            if (activity.IsFinishing)
                return;
            var titles = _items.Select(r => r.Name)
                .ToArray();

            // Marks as top items the selected one, any whose Id equals the boxed int 0, and null
            // Ids when IsSelectedNull is set; with TV an enum, Equals(0) is false because the
            // types differ, so only the other two cases apply.
            var adapter = new DropDownListAdapter(activity, Resource.Layout.DropDownListItem, titles)
            {
                IsTopItem = i => _items[i].Id.Equals(_settings.Selected) ||
                                 _items[i].Id.Equals(0) ||
                                 (_items[i].Id is null && _settings.IsSelectedNull)
            };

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
                // Which is the tapped row and rows follow _items order, so it indexes the list
                // directly; OnSelect has no null check and must be set by the caller.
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

            alertDialog.Show();
        }

        private void BuildTitle()
        {
            _arrayAdapter.Clear();
            // Picks the first item whose Id equals Selected, else EmptyTitle; with TV int and
            // Selected never set, Selected is 0, so an item with Id 0 is shown instead of
            // EmptyTitle.
            _arrayAdapter.Add(_items.FirstOrDefault(r => r.Id.Equals(_settings.Selected))?.Name ?? _settings.EmptyTitle);
            _arrayAdapter.NotifyDataSetChanged();
        }

        public class AdapterSettings
        {
            public Action<T> OnSelect;
            public TV Selected { get; set; }
            public bool IsSelectedNull { get; set; }
            public string DialogTitle { get; set; }
            public string EmptyTitle { get; set; }
        }

    }
}
