/*
 * Shows the current advertiser's VIP plan, its expiry date, and an auto-renew setting with a card
 * to charge, and saves that setting. LoadData awaits three queries one after another: default
 * card, recurrent-pay info, and saved cards, keeping each result only on success. BindView then
 * fills the labels and the card spinner and wires the save button to UpdateVipAsync.
 * UpdateVipAsync sends the checkbox state and a card id in one command and reports the outcome
 * with a toast. The progress indicator is shown both around loading and around the save.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Droid.Adapters;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
    public class VipManagementFragment : BaseFragment
    {
        View _rootView;
        TextView _expandable_text;
        TextView _vipplanlabel;
        TextView _vipplantext;
        TextView _expiredPlanLabel;
        TextView _expiredPlanText;
        CheckBox _switchOnAutoPayCheckBox;
        TextView _chooseCardLabel;
        Spinner _cardSelectSpinner;
        Button _saveVipManagenentBtn;
        /// <summary>
        /// Used for the card id only when the spinner field is null.
        /// </summary>
        CardViewModel _defaultCard;
        /// <summary>
        /// Rebuilt on each BindView over the saved cards, which are null if their query failed.
        /// </summary>
        public CardSpinnerAdaper adapter { get; private set; }
        /// <summary>
        /// Null when the query fails; the plan and expiry texts are then empty.
        /// </summary>
        GetVipRecurrentPayInfoQuery.Response _vipInfo;


        List<CardViewModel> _userSavedCards;


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout is inflated once per instance and reused when the view is recreated.
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(
                    Resource.Layout.VipManagementFragmentLayout, container, false);
            }

            return _rootView;
        }

        public async override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            this.GetMain().ShowProgressLoading();

            // After ConfigureAwait(false), BindView and HideProgress may run off the UI thread;
            // BindView passes its text changes to RunOnUi.
            await LoadData().ConfigureAwait(false);

            BindView();

            this.GetMain().HideProgress();

        }


        async Task LoadData()
        {
            // A failed query leaves only its own field null and does not stop the later queries.
            var defaultCardResult = await new GetDefaultCardByAdvertiserIdQuery
            {
                CurrentAdvertiserId = PazarSettings.AdvertiserId
            }.Execute().ConfigureAwait(false);

            if (defaultCardResult.Success)
            {
                _defaultCard = defaultCardResult.Data;
            }

            var vipInfoResult = await new GetVipRecurrentPayInfoQuery
            {
                AdvertiserId = PazarSettings.AdvertiserId
            }.Execute().ConfigureAwait(false);

            if (vipInfoResult.Success)
            {
                _vipInfo = vipInfoResult.Data;
            }

            var userSavedCardsResult = await new GetCardsByAdvertiserIdQuery
            {
                CurrentAdvertiserId = PazarSettings.AdvertiserId
            }.Execute().ConfigureAwait(false);

            if (userSavedCardsResult.Success)
            {
                _userSavedCards = userSavedCardsResult.Data;
            }
        }

        void BindView()
        {
            _expandable_text = _rootView.FindViewById<TextView>(Resource.Id.expandable_text);
            _vipplanlabel = _rootView.FindViewById<TextView>(Resource.Id.vipplan_label);
            _vipplantext = _rootView.FindViewById<TextView>(Resource.Id.vipplan_text);
            _expiredPlanLabel = _rootView.FindViewById<TextView>(Resource.Id.ExpiredPlanLabel);
            _expiredPlanText = _rootView.FindViewById<TextView>(Resource.Id.ExpiredPlanText);
            _switchOnAutoPayCheckBox = _rootView.FindViewById<CheckBox>(Resource.Id.SwitchOnAutoPayCheckBox);
            _chooseCardLabel = _rootView.FindViewById<TextView>(Resource.Id.chooseCardLabel);
            _cardSelectSpinner = _rootView.FindViewById<Spinner>(Resource.Id.cardSelectSpinner);
            _saveVipManagenentBtn = _rootView.FindViewById<Button>(Resource.Id.saveVipManagenentBtn);

            this.RunOnUi(() =>
            {
                _vipplanlabel.Text = Strings.vipPlan_label;
                _vipplantext.Text = _vipInfo == null ? string.Empty : _vipInfo.VipPlan.ToString();
                _expiredPlanLabel.Text = Strings.CardExpirationDateHint;
                // A null response and a null expiry date both give empty text, the latter through
                // the null-conditional.
                _expiredPlanText.Text = _vipInfo == null ? string.Empty : _vipInfo.VipExpiredDate?.ToShortDateString();
                _switchOnAutoPayCheckBox.Text = Strings.SavedCard_SwitchToAutoPay;
                _chooseCardLabel.Text = Strings.SavedCard_SelectDefault;
                _saveVipManagenentBtn.Text = Strings.SaveLabel;
                _expandable_text.Text = Strings.VIPDesctiptionText;
                SetCardSpinnerAdapter(_cardSelectSpinner, _userSavedCards);

            });


            _saveVipManagenentBtn.Click += async (s, e) =>
             {
                 await UpdateVipAsync().ConfigureAwait(false);
             };
        }

        void SetCardSpinnerAdapter(Spinner spinner, List<CardViewModel> data)
        {
            // The adapter is built with the activity as context and the raw card list, which
            // supplies the spinner's rows.
            adapter = new CardSpinnerAdaper(Activity, data);
            spinner.Adapter = adapter;
        }


        async Task UpdateVipAsync()
        {
            var updateVipRecurrentPayInfo = new UpdateVipRecurrentPayInfoCommand();
            updateVipRecurrentPayInfo.AdvertiserId = PazarSettings.AdvertiserId;
            updateVipRecurrentPayInfo.IsSwitchOnAutoVipRepayEnabled = _switchOnAutoPayCheckBox.Checked;
            // The card id is the selected row's item id as reported by CardSpinnerAdaper.
            // SelectedItemId is a long, so the default card's id is used only when
            // _cardSelectSpinner itself is null.
            updateVipRecurrentPayInfo.AutoVipRepayCardId = _cardSelectSpinner?.SelectedItemId ?? _defaultCard?.Id;


            this.GetMain().ShowProgressLoading();

            var res = await updateVipRecurrentPayInfo.Execute().ConfigureAwait(false);

            // The indicator is hidden before the result is checked, so either toast appears after
            // it is gone.
            this.GetMain().HideProgress();

            // Any failure shows the generic unknown-error text; no details from the response are
            // shown.
            if (res.Success)
            {
                this.GetMain().ShowToast(Strings.Reccurent_Success);
            }
            else
                this.GetMain().ShowToast(Strings.Error_Unknown);
        }
    }
}
