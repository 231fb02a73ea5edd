/*
 * Feeds a spinner with the user's saved cards: Count, GetItem and GetItemId read the list given at
 * construction, and GetView shows only the last four characters of each card number, inflating
 * CardItem only when no recycled view is passed in.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using quavelix.Data.Models;

namespace quavelix.Droid.Adapters
{
    public class CardSpinnerAdaper : BaseAdapter
    {
        List<CardViewModel> _cardModels;
        Activity _context;
        public CardSpinnerAdaper(Activity context,List<CardViewModel> cardModel)
        {
            _cardModels = cardModel;
             _context = context;
        }

        /// <summary>
        /// A null list counts as empty, so the spinner shows no rows instead of failing.
        /// </summary>
        public override int Count => _cardModels != null ? _cardModels.Count : 0;

        public override Java.Lang.Object GetItem(int position)
        {
            return _cardModels[position].Number;
        }

        public override long GetItemId(int position)
        {
            return _cardModels[position].Id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.CardItem, null);
            }
            // Takes the final four characters, so "4111222233334444" shows as "4444"; Number must
            // be at least four characters long.
            var last4Digit = _cardModels[position].Number.Substring(_cardModels[position].Number.Length - 4, 4);
            view.FindViewById<TextView>(Resource.Id.cardItem).Text = last4Digit;

            return view;
        }
    }
}
