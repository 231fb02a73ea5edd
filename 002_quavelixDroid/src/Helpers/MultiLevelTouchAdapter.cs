/*
 * Turns a spinner into a tree picker. Touching the spinner opens a dialog listing the items whose
 * parent id matches the current level, and choosing an item that has children opens another dialog
 * one level down. The walk ends when the user picks an item with no children, or the parent row
 * offered at the top of a sublevel. At that point the id is stored, OnSelect runs and the
 * spinner's array adapter is reduced to that item's title. The flat item list is fetched once from
 * the settings and cached for later dialogs.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using quavelix.Data.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace quavelix.Droid.Helpers {
    public class MultiLevelTouchAdapter<T> : View, View.IOnTouchListener where T : class, IMultiLevelSpinnerItem {
        protected MultiLevelTouchAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference,
            transfer) {
        }

        public MultiLevelTouchAdapter(Context context) : base(context) {
        }

        public MultiLevelTouchAdapter(Context context, IAttributeSet attrs) : base(context, attrs) {
        }

        public MultiLevelTouchAdapter(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr) {
        }

        public MultiLevelTouchAdapter(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(
            context, attrs, defStyleAttr, defStyleRes) {
        }

        /// <summary>
        /// The settings callback runs first, so it has to assign GetTitle. When there is no
        /// SelectedId, GetTitle receives 0, and a blank title leaves the array adapter as it was.
        /// </summary>
        public MultiLevelTouchAdapter(Activity context, ArrayAdapter arrayAdapter, Action<AdapterSettings> settings) : base(context) {
            activity = context;
            _settings = new AdapterSettings();
            settings(_settings);

            _arrayAdapter = arrayAdapter;
            var title = _settings.GetTitle(_settings.SelectedId.GetValueOrDefault());
            if (!string.IsNullOrWhiteSpace(title)) {
                _arrayAdapter.Clear();
                _arrayAdapter.Add(title);
                _arrayAdapter.NotifyDataSetChanged();
            }
        }

        private Activity activity;
        private AdapterSettings _settings;
        private List<T> _items = null;
        private readonly ArrayAdapter _arrayAdapter;

        /// <summary>
        /// Loaded on first use and then kept, so later dialogs reuse the same list even if the
        /// source changes.
        /// </summary>
        private List<T> GetItems() {
            if (_items == null) {
                _items = _settings.GetAllItems();
            }

            return _items;
        }

        /// <summary>
        /// Down and move events return true so they are consumed. Only the release opens the
        /// dialog, and it returns false so the view's own handling still receives that release.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e) {
            if (e.Action == MotionEventActions.Up) {
                ShowDialog();
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null parentId lists the items whose parent id is null, which is the top level.
        /// </summary>
        public void ShowDialog(long? parentId = null) {
            var allItems = GetItems();
            var items = allItems.Where(r => r.GetParentId() == parentId).ToList();
            var hasParent = false;
            // When top selection is allowed, a sublevel starts with its parent row so the user can
            // stop there, and the top level starts with the GetAllItemsTitle entry when one is
            // given.
            if (_settings.AllowTopSelection) {
                if (parentId != null) {
                    var parent = allItems.FirstOrDefault(r => r.GetId() == parentId);
                    if (parent != null) {
                        hasParent = true;
                        items.Insert(0, parent);
                    }
                }
                else if (_settings.GetAllItemsTitle != null) items.Insert(0, _settings.GetAllItemsTitle(parentId));
            }
            var optionAll = _settings.GetAllItemsTitle != null ? _settings.GetAllItemsTitle(parentId).GetTitle() : quavelix.Data.Res.Strings.Options_All;
            var optionalEntries = items.Select(r => {
                // Only the parent row gets the prefix; with optionAll "All" and a parent titled
                // "Cars", that row reads "All Cars".
                return (hasParent && r.GetId() == parentId ? $"{optionAll} " : "") + r.GetTitle();
            }).ToList();
            var currentParentId = parentId;
            var dropDownAdapter = new DropDownListAdapter(activity, Resource.Layout.multi_level_select_list_item, optionalEntries.ToArray()) {
                IsTopItem = i => items[i].GetId() == currentParentId || items[i].GetId() == 0L
            };

            // Checked here and again before Show, so a dialog is neither built nor shown for an
            // activity that is finishing.
            if (activity.IsFinishing) return;

            var view = Inflate(activity, Resource.Layout.dialog_simple_title, null);
            view.FindViewById<TextView>(Resource.Id.lbDialogTitle).Text = _settings.DialogTitle;

            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(activity, Resource.Style.AlertDialogTheme)
                            .SetCustomTitle(view)
                            .SetTitle(_settings.DialogTitle)
                            .SetAdapter(dropDownAdapter, (sender, dialogClickEventArgs) => {
                                var selected = items.ElementAt(dialogClickEventArgs.Which);

                                // isRoot marks the parent row inserted above, so picking it
                                // selects the parent instead of reopening the same level.
                                var isRoot = _settings.AllowTopSelection && selected.GetId() == currentParentId;

                                if (allItems.Any(r => r.GetParentId() == selected.GetId()) && !isRoot) {
                                    _settings.OnIntermediateSelected?.Invoke(selected);
                                    // Opens a new dialog for the next level; for example, picking
                                    // id 1 when it has children lists the items whose parent id is
                                    // 1.
                                    ShowDialog(selected.GetId());
                                }
                                else {
                                    _settings.SelectedId = selected.GetId();
                                    // OnSelect is called without a null check, so the settings
                                    // must supply it.
                                    _settings.OnSelect(selected);

                                    _arrayAdapter.Clear();
                                    _arrayAdapter.Add(_settings.GetTitle(selected.GetId()));
                                    _arrayAdapter.NotifyDataSetChanged();
                                }
                            })
                            .Create();
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            var color = ContextCompat.GetColor(activity, Resource.Color.colorListSeparator);
            dialog.ListView.Divider = new ColorDrawable(new Color(color));
            dialog.ListView.DividerHeight = 1;

            if (activity.IsFinishing) return;
            dialog.Show();
        }
        
        public class AdapterSettings {
            /// <summary>
            /// A flat list of every item, where the tree comes only from each item's parent id.
            /// </summary>
            public Func<List<T>> GetAllItems;
            /// <summary>
            /// Maps an id to the text shown in the spinner after a choice.
            /// </summary>
            public Func<long,string> GetTitle;
            public Action<T> OnSelect;
            public Action<T> OnIntermediateSelected;

            public long? SelectedId {
                get; set;
            }
            public bool AllowTopSelection {
                get; set;
            }
            public Func<long?,T> GetAllItemsTitle {
                get; set;
            }
            public string DialogTitle {
                get; set;
            }
        }
    }
}
