/*
 * Binds VIP plans to rows, each with a checkbox, a monthly price and a discount note, and passes
 * checkbox changes to the caller. The checked state comes from a separate list of
 * SelectedItemModel entries, matched to each plan by VipPlan. UpdateList swaps that list, and rows
 * show the new state when they are next bound. The month and discount texts are taken from Strings
 * by plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using quavelix.Data.Helpers;
using quavelix.Data.Models;
using quavelix.Data.Res;

namespace quavelix.Droid.Adapters
{
    public class VipItemAdapter : BaseAdapter<VipItemModel>
    {
        public Action Action { get; private set; }

        private string _currency;

        private List<VipItemModel> _vipItemModels;

        private Context _context;

        /// <summary>
        /// GetView takes each row's checked state from the first entry here whose model has that
        /// row's VipPlan.
        /// </summary>
        private List<SelectedItemModel<VipItemModel>> _selectedItems;

        /// <summary>
        /// Called with the row's plan and its new checked state, but only when the row has a
        /// non-null Tag. It may be null.
        /// </summary>
        private Action<VipItemModel, bool> _checkListener;

        public VipItemAdapter(Context context, List<VipItemModel> vipItemModels, Action<VipItemModel, bool> checkListener, List<SelectedItemModel<VipItemModel>> selectedItems, string currency)
        {
            _context = context;

            _vipItemModels = vipItemModels;

            _checkListener = checkListener;

            _currency = currency ?? string.Empty;

            _selectedItems = selectedItems;
        }

        public override VipItemModel this[int position] => _vipItemModels[position];

        public override int Count => _vipItemModels.Count;

        public override long GetItemId(int position)
        {
            // The id is VipPlan converted to an int, so it follows the plan rather than the plan's
            // place in the list.
            return Convert.ToInt32(_vipItemModels[position].VipPlan);
        }

        /// <summary>
        /// Only the field is replaced; nothing here notifies the list, so rows keep their old
        /// checked state until they are bound again.
        /// </summary>
        public void UpdateList(List<SelectedItemModel<VipItemModel>> selectedItems)
        {
            _selectedItems = selectedItems;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View itemView = convertView;

            try
            {
                // The handler is added once per inflated row; every bind, a recycled convertView
                // included, sets the row's texts, checked state and the position in its Tag.
                if (itemView == null)
                {
                    itemView = LayoutInflater.From(_context).Inflate(Resource.Layout.vip_item_list_row, null);
                    var row = itemView;

                    // The handler reports the plan the row shows and its new state. While the row
                    // is bound its Tag is null, so setting its checked state reports nothing.
                    row.FindViewById<CheckBox>(Resource.Id.radioButtonCheckBox).CheckedChange += (s,e) =>
                    {
                        if (row.Tag != null)
                            _checkListener?.Invoke(_vipItemModels[(int)row.Tag], e.IsChecked);
                    };
                }
                itemView.Tag = null;
                var checkbox = itemView.FindViewById<CheckBox>(Resource.Id.radioButtonCheckBox);
                var itemTextView = itemView.FindViewById<TextView>(Resource.Id.itemTextView);
                var itemDiscountTextView = itemView.FindViewById<TextView>(Resource.Id.discountTextView);

                // Matching goes by plan, not by index: the row showing SixMonths reads the entry
                // whose Model.VipPlan is SixMonths, wherever that entry sits in the list.
                var item = _selectedItems.FirstOrDefault(p => p.Model.VipPlan == _vipItemModels[position].VipPlan);

                checkbox.Checked = item.IsSelected;
                // From here on, a toggle reports the plan at this position, so a recycled row
                // reports the plan it now shows.
                itemView.Tag = position;

                checkbox.Text = GetMonthLabel(_vipItemModels[position]);

                // A MonthPrice of 4.99 with currency "$" gives "4.99$/ mo"; a null currency was
                // stored as empty, giving "4.99/ mo".
                itemTextView.Text = _vipItemModels[position].MonthPrice + _currency + "/ mo";

                // A plan with no discount label yields "()".
                itemDiscountTextView.Text = "(" + GetDiscountLabel(_vipItemModels[position]) + ")";
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
            return itemView;
        }

        /// <summary>
        /// Returns an empty string for a null model or for a plan other than the three handled.
        /// </summary>
        private string GetMonthLabel(VipItemModel vipItemModel)
        {
            if (vipItemModel == null)
                return string.Empty;

            switch (vipItemModel.VipPlan)
            {
                case VipPlans.OneMonth:
                    return Strings.OneMonthLabel;
                case VipPlans.SixMonths:
                    return Strings.SixMonthLabel;
                case VipPlans.TwelveMonths:
                    return Strings.TwelweMonthLabel;
            }

            return string.Empty;
        }

        /// <summary>
        /// Same mapping as GetMonthLabel, but to discount texts, with the same empty-string
        /// fallback.
        /// </summary>
        private string GetDiscountLabel(VipItemModel vipItemModel)
        {
            if (vipItemModel == null)
                return string.Empty;

            switch (vipItemModel.VipPlan)
            {
                case VipPlans.OneMonth:
                    return Strings.OneMonthDiscountLabel;
                case VipPlans.SixMonths:
                    return Strings.SixMonthDiscountLabel;
                case VipPlans.TwelveMonths:
                    return Strings.TwelweMonthDiscountLabel;
            }

            return string.Empty;
        }
    }
}
