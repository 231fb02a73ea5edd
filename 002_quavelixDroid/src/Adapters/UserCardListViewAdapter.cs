/*
 * Shows the user's saved cards, each with an action button and a delete button. The action
 * button's text follows the card's state: default, failed (edit) or set-as-default. Pressing it on
 * a failed card recolors the button and passes the card to the redirect callback. On any other
 * card that is not default it asks SavedCardService to make it default and, on success, marks it
 * alone as default and redraws. Delete opens a Yes/No dialog; Yes runs RemoveCardCommand and, if
 * it succeeds, shows a toast through the callback, removes the card from the list and rebuilds the
 * list. Handlers read the row position from Tag.
 */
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
    public class UserCardListViewAdapter : BaseAdapter<CardViewModel>
    {
        Context _context;
        List<CardViewModel> _cardViewModels;
        /// <summary>
        /// Called with the localized message after a card is removed; may be null.
        /// </summary>
        Action<string> _showToast;
        /// <summary>
        /// Replaced by a new builder on every delete request.
        /// </summary>
        AlertDialog.Builder builder;
        /// <summary>
        /// Called with a failed card when its action button is pressed; may be null.
        /// </summary>
        Action<CardViewModel> _redirectAction;
        public UserCardListViewAdapter(Context context, List<CardViewModel> cardViewModels, Action<string> showToast, Action<CardViewModel> redirectAction)
        {
            this._context = context;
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
                    row = LayoutInflater.From(_context).Inflate(Resource.Layout.CardView, null, false);
                    // Click handlers are added once per inflated row. They read the row's current
                    // position from its Tag, so a recycled row acts on the card it shows.
                    var actionBtn = row.FindViewById<Button>(Resource.Id.setdefaultCardBtn);
                    // The handler checks IsFailed before IsDefault; for a card that is default and
                    // not failed the tap does nothing.
                    actionBtn.Click += async (s, e) =>
                    {
                        var card = _cardViewModels[(int)row.Tag];
                        if (card.IsFailed)
                        {
                            actionBtn.SetTextColor(Android.Graphics.Color.Black);
                            actionBtn.SetBackgroundResource(Resource.Color.mainPageBackgroundColor);
                            _redirectAction?.Invoke(card);
                        }
                        else if (!card.IsDefault)
                        {
                            var cardId = card.Id;
                            var cardService = new quavelix.Data.Services.SaveCardService.SavedCardService(); 
                            // The list is changed only after the service reports success, so a
                            // failed request leaves the old default shown.
                            if (await cardService.SetCardAsDefaultAsync(cardId))
                            {
                                // With cards 3, 7 and 9 and card 3 the default, making 7 the
                                // default leaves IsDefault false, true, false.
                                _cardViewModels.ForEach(c => c.IsDefault = c.Id == cardId);
                                this.NotifyDataSetChanged();
                            }
                        }
                    };
                    row.FindViewById<ImageButton>(Resource.Id.deleteBtn).Click += async (s, e) =>
                    {
                        // Passes the position at tap time; the dialog keeps using that index until
                        // Yes is pressed.
                        AlertMessage((int)row.Tag);
                    };
                }
                row.Tag = position;
                TextView txtView = row.FindViewById<TextView>(Resource.Id.cardNumber);
                Button setdefaultCardBtn = row.FindViewById<Button>(Resource.Id.setdefaultCardBtn);
                txtView.Text = _cardViewModels[position].Number;
                // IsDefault is tested first here, so a card both default and failed shows the
                // default label.
                if (_cardViewModels[position].IsDefault)
                {
                    setdefaultCardBtn.Text = Strings.SavedCard_DefaultLabel;
                    setdefaultCardBtn.SetTextColor(Android.Graphics.Color.Black);
                    setdefaultCardBtn.SetBackgroundResource(Resource.Color.mainPageBackgroundColor);
                }
                else if (_cardViewModels[position].IsFailed)
                {
                    setdefaultCardBtn.Text = Strings.CardList_Editcard;
                }
                else
                {
                    setdefaultCardBtn.Text = Strings.SavedCard_SetAsDefaultLabel;
                }

            }
            catch (Exception e)
            {
            }
            return row;
        }

        private void AlertMessage(int position)
        {
            builder = new AlertDialog.Builder(_context);
            builder.SetTitle("Confirm");
            builder.SetMessage("Are you sure?");
            // No only closes the dialog; nothing changes.
            builder.SetNegativeButton("No", delegate { });
            builder.SetPositiveButton("Yes", async delegate
            {
                // Uses the index captured when the dialog opened to find the card to remove.
                long cardId = _cardViewModels[position].Id;
                ResultData<string> result = await new RemoveCardCommand()
                {
                    CardId = cardId,
                }
                 .Execute();
                if (result.Success)
                {
                    _showToast?.Invoke(Strings.CardRemovedToastValue);
                    // RemoveAt shifts every later card down one place; invalidating makes the list
                    // rebuild its rows so the Tags hold the new positions.
                    _cardViewModels.RemoveAt(position);
                    this.NotifyDataSetInvalidated();
                }
            });
            AlertDialog alert = builder.Create();
            alert.Show();

        }
    }
}
