using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Models;
using quavelix.Data.Res;
using System;
using System.Collections.Generic;

namespace quavelix.Droid.Adapters
{
    /// <summary>
    /// Lists saved cards. The action button shows a default label, an edit-card action for a failed
    /// card, or a set-as-default action. A delete button asks for confirmation first.
    /// </summary>
    public class UserCardListViewAdapter : BaseAdapter<CardViewModel>
    {
        Context _sContext;
        List<CardViewModel> _cardViewModels;
        Action<string> _showToast;
        AlertDialog.Builder builder;
        Action<CardViewModel> _redirectAction;
        public UserCardListViewAdapter(Context context, List<CardViewModel> cardViewModels, Action<string> showToast, Action<CardViewModel> redirectAction)
        {
            this._sContext = context;
            this._cardViewModels = cardViewModels;
            _showToast = showToast;
            _redirectAction = redirectAction;
        }
        public override CardViewModel this[int position]
        {
            get { return _cardViewModels[position]; }
        }
        public override int Count
        {
            get { return _cardViewModels.Count; }
        }

        public override long GetItemId(int position)
        {
            return _cardViewModels[position].Id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView;
            try
            {
                if (row == null)
                {
                    row = LayoutInflater.From(_sContext).Inflate(Resource.Layout.CardView, null, false);
                }
                TextView txtView = row.FindViewById<TextView>(Resource.Id.cardNumber);
                ImageButton img = row.FindViewById<ImageButton>(Resource.Id.deleteBtn);
                Button setdefaultCardBtn = row.FindViewById<Button>(Resource.Id.setdefaultCardBtn);
                txtView.Text = _cardViewModels[position].Number;
                if (_cardViewModels[position].IsDefault)
                {
                    setdefaultCardBtn.Text = Strings.SavedCard_DefaultLabel;
                    setdefaultCardBtn.SetTextColor(Android.Graphics.Color.Black);
                    setdefaultCardBtn.SetBackgroundResource(Resource.Color.mainPageBackgroundColor);
                }
                else if (_cardViewModels[position].IsFailed)
                {
                    setdefaultCardBtn.Text = Strings.CardList_Editcard;
                    // Click handlers are added on every bind and never removed, so recycled rows
                    // gather handlers from earlier positions.
                    setdefaultCardBtn.Click += async (s, e) =>
                    {
                        setdefaultCardBtn.SetTextColor(Android.Graphics.Color.Black);
                        setdefaultCardBtn.SetBackgroundResource(Resource.Color.mainPageBackgroundColor);
                        _redirectAction?.Invoke(_cardViewModels[position]);
                    };
                }
                else if (!_cardViewModels[position].IsDefault && !_cardViewModels[position].IsFailed)
                {
                    setdefaultCardBtn.Click += async (s, e) =>
                    {
                        var cardId = _cardViewModels[position].Id;
                        var cardService = new quavelix.Data.Services.SaveCardService.SavedCardService(); 
                        if (await cardService.SetCardAsDefaultAsync(cardId))
                        {
                            _cardViewModels.ForEach(c => c.IsDefault = c.Id == cardId);
                            this.NotifyDataSetChanged();
                        }
                    };
                }
                img.Click += async (s, e) =>
                {
                    AlertMessage(position);
                };

            }
            catch (Exception e)
            {
            }
            return row;
        }

        private void AlertMessage(int position)
        {
            builder = new AlertDialog.Builder(_sContext);
            builder.SetTitle("Confirm");
            builder.SetMessage("Are you sure?");
            builder.SetNegativeButton("No", delegate { });
            builder.SetPositiveButton("Yes", async delegate
            {
                long cardId;
                // The id is turned to text and parsed back. cardId is left at 0 if parsing fails.
                long.TryParse(_cardViewModels[position].Id.ToString(), out cardId);
                ResultData<string> result = await new RemoveCardCommand()
                {
                    CardId = cardId,
                }
                 .Execute();
                if (result.Success)
                {
                    _showToast?.Invoke(Strings.CardRemovedToastValue);
                    _cardViewModels.RemoveAt(position);
                    this.NotifyDataSetInvalidated();
                }
            });
            AlertDialog alert = builder.Create();
            alert.Show();

        }
    }
}
