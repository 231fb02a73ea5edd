/*
 * Lets a touch on a host view open a dialog with two lists for picking a lower and an upper bound,
 * and keeps a one-entry ArrayAdapter showing the chosen range's title. Both item lists gain a
 * leading entry with an empty Value and the Unlimited text, and the current choice is kept as the
 * Values in SelectedFrom and SelectedTo. The constructor resolves those Values to items and writes
 * the first title; ShowDialog works on local copies of the Values, and only OK writes them back,
 * resolves the items again and calls OnSelect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using quavelix.Data.Bindings;
using quavelix.Data.Extensions;
using quavelix.Data.Res;

namespace quavelix.Droid.Helpers
{
    public class RangeTouchAdapter<T> : View, View.IOnTouchListener
       where T : class, IStringTitleItem, new()
    {
        private Activity activity;
        private AdapterSettings _settings;
        private readonly ArrayAdapter _arrayAdapter;
        private List<T> _fromItems;
        private List<T> _toItems;
        private T _fromSelected;
        private T _toSelected;

        protected RangeTouchAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public RangeTouchAdapter(Context context) : base(context)
        {
        }

        public RangeTouchAdapter(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RangeTouchAdapter(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public RangeTouchAdapter(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public RangeTouchAdapter(Activity context, ArrayAdapter arrayAdapter, List<T> fromItems, List<T> toItems, Action<AdapterSettings> settings) : base(context)
        {
            activity = context;
            _fromItems = fromItems;
            _toItems = toItems;
            // The caller's lists are changed in place, so positions here are shifted by one
            // against the caller's original order, and building a second adapter on the same lists
            // inserts a second such entry.
            _fromItems.Insert(0, new T() { Value = "", Text = Strings.Unlimited });
            _toItems.Insert(0, new T() { Value = "", Text = Strings.Unlimited });

            _settings = new AdapterSettings();
            settings(_settings);

            _arrayAdapter = arrayAdapter;

            // A Value matching no item leaves the field null; the title is written only when
            // GetRangeTitle returns visible text, otherwise the adapter keeps whatever it already
            // held.
            _fromSelected = _fromItems.FirstOrDefault(r => r.Value == _settings.SelectedFrom);
            _toSelected = _toItems.FirstOrDefault(r => r.Value == _settings.SelectedTo);
            var title = _fromSelected.GetRangeTitle(_toSelected);
            if (!string.IsNullOrWhiteSpace(title))
            {
                _arrayAdapter.Clear();
                _arrayAdapter.Add(title);
                _arrayAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Down and move events are consumed so the host view's own handling does not react; the
        /// release opens the dialog and is passed on.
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
            // Both list adapters are built from the item lists in their order, so a clicked
            // position indexes straight back into _fromItems or _toItems.
            var fromSource = _fromItems.Select(r => r.Text).ToList();
            var toSource = _toItems.Select(r => r.Text).ToList();

            var fromAdapter = new DropDownListAdapter(activity, Resource.Layout.DropDownListItem, fromSource.ToArray());
            var toAdapter = new DropDownListAdapter(activity, Resource.Layout.DropDownListItem, toSource.ToArray());

            var view = View.Inflate(activity, Resource.Layout.RangeLayout, null);
            var fromList = view.FindViewById<ListView>(Resource.Id.FromList);
            var toList = view.FindViewById<ListView>(Resource.Id.ToList);
            var fromTitle = view.FindViewById<TextView>(Resource.Id.FromTitle);
            var toTitle = view.FindViewById<TextView>(Resource.Id.ToTitle);
            fromTitle.SetText(Html.FromHtml(_settings.FromTitle), TextView.BufferType.Spannable);
            toTitle.SetText(Html.FromHtml(_settings.ToTitle), TextView.BufferType.Spannable);
            // A tap only records the value for this dialog; OK stores and reports it, Cancel
            // drops it.
            var selectedFrom = _settings.SelectedFrom;
            var selectedTo = _settings.SelectedTo;
            fromList.ItemClick += (sender, args) =>
            {
                selectedFrom = _fromItems[args.Position]?.Value;
            };
            toList.ItemClick += (sender, args) =>
            {
                selectedTo = _toItems[args.Position]?.Value;
            };

            fromList.Adapter = fromAdapter;
            toList.Adapter = toAdapter;
            // Scrolls each list to the stored item; IndexOf gives -1 when the stored Value matched
            // nothing.
            fromList.SetSelection(_fromItems.IndexOf(_fromSelected));
            toList.SetSelection(_toItems.IndexOf(_toSelected));

            var titleView = View.Inflate(activity, Resource.Layout.TitleOnlyLayout, null);
            titleView.FindViewById<TextView>(Resource.Id.Title).Text = _settings.DialogTitle;

            var alertDialog = new AndroidX.AppCompat.App.AlertDialog.Builder(activity, Resource.Style.AlertDialogStyle)
                .SetCustomTitle(titleView)
                .SetTitle(_settings.DialogTitle)
                .SetPositiveButton(Strings.OK, (sender, args) =>
                {
                    // Items are looked up again by value so that the latest taps are what gets
                    // reported, and the next opening starts at them.
                    _settings.SelectedFrom = selectedFrom;
                    _settings.SelectedTo = selectedTo;
                    _fromSelected = _fromItems.FirstOrDefault(r => r.Value == _settings.SelectedFrom);
                    _toSelected = _toItems.FirstOrDefault(r => r.Value == _settings.SelectedTo);
                    // OnSelect has no null check, so the caller must set it; either argument can
                    // be null when the chosen Value is not in its list.
                    _settings.OnSelect(_fromSelected, _toSelected);
                    _arrayAdapter.Clear();
                    _arrayAdapter.Add(_fromSelected.GetRangeTitle(_toSelected));
                    _arrayAdapter.NotifyDataSetChanged();
                })
                .SetNegativeButton(Strings.Options_Cancel, (sender, args) =>
                {
                    // Cancel does not touch SelectedFrom or SelectedTo, and the field text shows
                    // the range they still hold.
                    _arrayAdapter.Clear();
                    _arrayAdapter.Add(_fromSelected.GetRangeTitle(_toSelected));
                    _arrayAdapter.NotifyDataSetChanged();
                })
                .Create();

            alertDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);

            // The finishing check is repeated here, after the lists, title view and dialog have
            // all been built, just before the dialog is shown.
            if (activity.IsFinishing)
                return;
            alertDialog.SetView(view);

            alertDialog.Show();
        }

        /// <summary>
        /// SelectedFrom and SelectedTo hold item Values, not texts, and may be preset by the
        /// constructor callback to choose the starting range; FromTitle and ToTitle are parsed as
        /// HTML for the list headings.
        /// </summary>
        public class AdapterSettings
        {
            public Action<T, T> OnSelect;
            public string SelectedFrom { get; set; }
            public string SelectedTo { get; set; }

            public string DialogTitle { get; set; }
            public string FromTitle { get; set; }
            public string ToTitle { get; set; }
        }

    }
}
