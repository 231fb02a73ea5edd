/*
 * Loads the VIP plans offered to a private user, wraps each in a selection record, and shows them
 * in a list whose adapter reports check changes back to OnCheckedChanged; a disabled description
 * list sits alongside. Selection is kept to one plan: each check change clears every record's
 * flag, sets the flag for the changed plan, then pushes the records back into the adapter. The
 * upgrade button takes the first selected record and passes its plan to the main activity's
 * payment page, or shows a toast when none is selected. BindView searches the view inflated in
 * OnCreateView, so it must run after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using quavelix.Data.Base;
using quavelix.Data.Helpers;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Services.VipMonthPaymentService;
using quavelix.Data.Shared;
using quavelix.Droid.Adapters;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
    public class UpdateToVipFragment : BaseFragment
    {
        View _view;
        TextView _viplabel;
        ListView _subscriptionsList;
        ListView _descriptionListView;
        Button _upgrateToVipBtn;
        TextView _vipdescription;
        /// <summary>
        /// One record per loaded plan, each with its own IsSelected flag; the adapter receives this
        /// same list instance.
        /// </summary>
        List<SelectedItemModel<VipItemModel>> _selectedItems;
        IVipMonthPaymentService _vipMonthPaymentService;
        /// <summary>
        /// Stays null if the default currency query fails; the adapter is built with whatever value
        /// it holds.
        /// </summary>
        string _currency;
        List<VipItemModel> _vipItemModels;
        VipDescriptionAdapter _descriptionListViewAdaper;
        VipItemAdapter _vipAdapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Kept in _view because BindView finds its child views from this field, not from the
            // view parameter.
            _view = inflater.Inflate(Resource.Layout.UpgradeToVipFragmentLayout, null);
            return _view;
        }

        public async override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _vipMonthPaymentService = new VipMonthPaymentService();
            var main = this.GetMain();
            main.ShowProgressLoading();
            await BindView();
            main.HideProgress();
        }


        private async Task BindView()
        {
            // Fetched before the records are built so FillSelectedList has models to wrap; a null
            // result leaves the record list empty.
            _vipItemModels = await _vipMonthPaymentService.GetVipItemModelsForPrivateUser();
            _selectedItems = new List<SelectedItemModel<VipItemModel>>();
            FillSelectedList();

            _viplabel = _view.FindViewById<TextView>(Resource.Id.vipplan_label);
            _subscriptionsList = _view.FindViewById<ListView>(Resource.Id.subscriptionsList);
            _descriptionListView = _view.FindViewById<ListView>(Resource.Id.descriptionListView);

            _upgrateToVipBtn = _view.FindViewById<Button>(Resource.Id.upgrateToVipButton);

            // ORs the underline flag into the flags already set, keeping them rather than
            // replacing them.
            _viplabel.PaintFlags = _viplabel.PaintFlags | PaintFlags.UnderlineText;
            this.RunOnUi(() =>
            {
                _descriptionListView.Divider = null;
                _subscriptionsList.Divider = null;
            });




            _upgrateToVipBtn.Click += (s, e) =>
            {
                // OnCheckedChanged leaves at most one flag set, so this is the plan checked last,
                // or null when the last change was an uncheck.
                var selected = _selectedItems.FirstOrDefault(p => p.IsSelected);
                if (selected != null)
                {
                    this.GetMain().GoToSelectpaymentPage(selected.Model);
                }
                else
                    this.GetMain().ShowToast(Strings.Vip_SelectVipPlan);
            };


            // Awaited after the click handler is wired but before the adapter is built, so the
            // adapter gets the currency.
            var currencyData = await new GetDefaultCurrency().Execute();

            if (currencyData.Success)
                _currency = currencyData.Data;

            _vipAdapter = new VipItemAdapter(Context, _vipItemModels,
                                                OnCheckedChanged, _selectedItems, _currency);
            _subscriptionsList.Adapter = _vipAdapter;


            _descriptionListViewAdaper = new VipDescriptionAdapter(Context);
            _descriptionListView.Adapter = _descriptionListViewAdaper;
            // Disabling the list keeps its rows from reacting to taps.
            _descriptionListView.Enabled = false;
        }

        /// <summary>
        /// Example: three plans with the second selected; checking the third clears all three
        /// flags, then sets the third's, leaving only it selected. Unchecking a plan also clears
        /// every flag first, leaving none selected.
        /// </summary>
        void OnCheckedChanged(VipItemModel vipItemModel, bool isChecked)
        {
            ResetList();

            // Matched by VipPlan value, not by reference; if two models share a plan value, only
            // the first record changes.
            var found = _selectedItems.FirstOrDefault(p => p.Model.VipPlan == vipItemModel.VipPlan);

            found.IsSelected = isChecked;

            _vipAdapter.UpdateList(_selectedItems);
            // The adapter is assigned again after UpdateList, which rebinds the list view to it.
            _subscriptionsList.Adapter = _vipAdapter;
        }

        /// <summary>
        /// Appends to _selectedItems, so it relies on BindView creating a fresh list just before
        /// the call; a second call on the same list would add a duplicate record for each plan.
        /// </summary>
        void FillSelectedList()
        {
            if (_vipItemModels == null)
                return;


            foreach (var itemModel in _vipItemModels)
            {
                var selectedItem = new SelectedItemModel<VipItemModel>
                {
                    Model = itemModel,
                    IsSelected = false
                };
                _selectedItems.Add(selectedItem);
            }
        }

        void ResetList()
        {
            // The null-conditional makes this a no-op before any list exists.
            _selectedItems?.ForEach(p => p.IsSelected = false);
        }
    }
}
