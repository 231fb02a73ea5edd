/*
 * Lets a touch on a host view open a multi-choice dialog over a list of strings, and keeps a
 * one-entry ArrayAdapter showing a comma-joined summary of the ticked items. The constructor
 * allocates the Selected array and runs the caller's settings callback, which can set titles, the
 * callback and starting ticks, then writes the first summary. Every tick and both the All and None
 * buttons write the shared Selected array, rebuild the summary and report the whole array through
 * OnSelect, so changes take effect at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Util;
using quavelix.Data.Res;
using Exception = System.Exception;

namespace quavelix.Droid.Helpers
{
    public class MultichoiceTouchAdapter : View, View.IOnTouchListener, IDialogInterfaceOnMultiChoiceClickListener
    {
        private Activity activity;
        private AdapterSettings _settings;
        private readonly ArrayAdapter<string> _arrayAdapter;
        private List<string> _items;

        protected MultichoiceTouchAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public MultichoiceTouchAdapter(Context context) : base(context)
        {
        }

        public MultichoiceTouchAdapter(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MultichoiceTouchAdapter(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public MultichoiceTouchAdapter(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public MultichoiceTouchAdapter(Activity context, ArrayAdapter<string> arrayAdapter, List<string> items, Action<AdapterSettings> settings) : base(context)
        {
            activity = context;
            _items = items;

            _settings = new AdapterSettings();
            // Selected is created before the callback runs so callers can preset ticks in it; a
            // replacement array must be at least as long as the item list, because the summary
            // reads one entry per item.
            _settings.Selected = new bool[_items.Count];
            Java.Util.Arrays.Fill(_settings.Selected, false);
            settings(_settings);

            _arrayAdapter = arrayAdapter;
            BuildTitle();
        }

        /// <summary>
        /// Down and move events are consumed so the host view's own touch handling does not react;
        /// only the release opens the dialog and is passed on.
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
            var titleView = View.Inflate(activity, Resource.Layout.TitleOnlyLayout, null);
            titleView.FindViewById<TextView>(Resource.Id.Title).Text = _settings.DialogTitle;


            var alertDialog = new AndroidX.AppCompat.App.AlertDialog.Builder(activity, Resource.Style.AlertDialogStyle);

            alertDialog.SetCustomTitle(titleView);
            alertDialog.SetMultiChoiceItems(_items.ToArray(), _settings.Selected, this);
            alertDialog.SetPositiveButton(Strings.Options_All, (sender, args) =>
            {
                Java.Util.Arrays.Fill(_settings.Selected, true);
                BuildTitle();
                _settings.OnSelect?.Invoke(_settings.Selected);
            });
            alertDialog.SetNegativeButton(Strings.Options_None, (sender, args) =>
            {
            });
            // OK only closes the dialog, because every tap has already been stored and reported.
            alertDialog.SetNeutralButton(Strings.OK, (sender, args) =>
            {
                
            });
            var dialog = alertDialog.Create();
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            
            if (activity.IsFinishing)
                return;
            dialog.Show();
            // The None action is attached here because GetButton returns the button only after
            // Show; the handler clears every tick, reports the empty selection, closes the dialog
            // and then fires the host view's click.
            dialog.GetButton((int)DialogButtonType.Negative).Click += (sender, args) =>
            {
                Java.Util.Arrays.Fill(_settings.Selected, false);
                BuildTitle();
                _settings.OnSelect?.Invoke(_settings.Selected);
                dialog.Dismiss();
                PerformClick();
            };
        }

        private void BuildTitle()
        {
            _arrayAdapter.Clear();
            _arrayAdapter.Add(BuildSelectedItemString());
        }

        /// <summary>
        /// Joins the ticked texts in list order with ", ", e.g. items A, B, C with ticks true,
        /// false, true give "A, C"; with nothing ticked it returns EmptyTitle.
        /// </summary>
        private string BuildSelectedItemString()
        {
            var result = new StringBuilder();
            var hasSelected = false;

            for (int i = 0; i < _items.Count; i++)
            {
                if (_settings.Selected[i])
                {
                    if (hasSelected)
                    {
                        result.Append(", ");
                    }
                    hasSelected = true;
                    result.Append(_items[i]);
                }
            }
            if(!hasSelected)
                result.Append(_settings.EmptyTitle);

            return result.ToString();
        }

        /// <summary>
        /// Called by the dialog with the tapped position; a null Selected array or a position past
        /// its end throws IllegalArgumentException.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which, bool isChecked)
        {
            if (_settings.Selected != null && which < _settings.Selected.Length)
            {
                _settings.Selected[which] = isChecked;
                BuildTitle();
                _settings.OnSelect?.Invoke(_settings.Selected);
            }
            else
            {
                throw new Java.Lang.IllegalArgumentException("Argument 'which' is out of bounds");
            }
        }

        /// <summary>
        /// Filled by the constructor callback; OnSelect may be left null, as every call uses
        /// ?.Invoke, and EmptyTitle is the summary when nothing is ticked.
        /// </summary>
        public class AdapterSettings
        {
            public Action<bool[]> OnSelect;
            public bool[] Selected { get; set; }
            public string DialogTitle { get; set; }
            public string EmptyTitle { get; set; }
        }

    }
}
