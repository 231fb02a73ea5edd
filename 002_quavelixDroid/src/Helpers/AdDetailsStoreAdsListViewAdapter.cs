/*
 * Shows a store's other ads in a list, one row per AdDetailStoreAdModel with a title, a price and
 * a thumbnail. SetItems fills or replaces the Items list and refreshes the list view. GetView
 * inflates a row only when no recycled view is given, keeps its views in an AdStoreAdViewHolder on
 * the view's Tag, and reuses that holder afterwards. Thumbnails load through the shared
 * Picasso3Http instance at the size fixed in the holder, with the noimage_empty drawable as
 * placeholder and fallback.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using quavelix.Data.Queries;
using quavelix.Droid.Extensions;
using Android.Widget;
using Android.Graphics.Drawables;
using AdDetailStoreAdModel = quavelix.Data.Queries.GetAdIndexQuery.AdDetailContainer.AdDetailStoreModel.AdDetailStoreAdModel;

namespace quavelix.Droid.Helpers
{
    public class AdDetailsStoreAdsListViewAdapter: BaseAdapter<AdDetailStoreAdModel>
    {
        /// <summary>
        /// Set only by the Activity constructor; GetView needs it to inflate rows, size images and
        /// load them.
        /// </summary>
        Activity context;
        /// <summary>
        /// Loaded once and used both as the placeholder on every bind and as the fallback when a
        /// load fails.
        /// </summary>
        Drawable _noImageDrawable;
        readonly List<AdDetailStoreAdModel> Items = new List<AdDetailStoreAdModel>();

        public AdDetailsStoreAdsListViewAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public AdDetailsStoreAdsListViewAdapter()
        {
        }

        public AdDetailsStoreAdsListViewAdapter(Activity context)
        {
            this.context = context;

            _noImageDrawable = ResourcesCompat.GetDrawable(context.Resources, Resource.Drawable.noimage_empty, null);
        }

        public void SetItems(List<AdDetailStoreAdModel> items, bool clearList)
        {
            // With clearList false the new items are appended after the current ones; with true
            // they replace them.
            if (clearList) Items.Clear();
            Items.AddRange(items);
            NotifyDataSetChanged();
        }

        public override long GetItemId(int position)
        {
            // The position doubles as the id, so ids shift when the list is cleared or reordered.
            return position;
        }

        public override AdDetailStoreAdModel this[int position] => Items[position];

        public override int Count => Items?.Count ?? 0;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Items[position];

            AdStoreAdViewHolder holder;
            if (convertView == null)
            {
                holder = new AdStoreAdViewHolder();
                convertView = context.LayoutInflater.Inflate(Resource.Layout.store_ad_details_list_item, null);

                holder.TextLayout = convertView.FindViewById<RelativeLayout>(Resource.Id.layoutText);
                holder.Title = convertView.FindViewById<TextView>(Resource.Id.title);
                holder.IsCompany = convertView.FindViewById<TextView>(Resource.Id.is_company);
                holder.PriceLowered = convertView.FindViewById<ImageView>(Resource.Id.price_lowered);
                holder.Date = convertView.FindViewById<TextView>(Resource.Id.date);
                holder.Location = convertView.FindViewById<TextView>(Resource.Id.location);
                holder.Price = convertView.FindViewById<TextView>(Resource.Id.price);
                holder.Prop = convertView.FindViewById<TextView>(Resource.Id.prop);
                holder.Image = convertView.FindViewById<ImageView>(Resource.Id.image);

                // These fields are blanked and the two indicators hidden only when the row is
                // inflated; binding never sets them, so they stay empty for every item.
                holder.Location.Text = "";
                holder.Prop.Text = "";
                holder.Date.Text = "";
                holder.PriceLowered.Visibility = ViewStates.Gone;
                holder.IsCompany.Visibility = ViewStates.Gone;

                // The image size is computed once per inflated row and stored in the holder, so
                // every later bind of that row requests images at the same width and height.
                var imgSize = context.GetImgSize();

                holder.Height = imgSize.Y;
                holder.Width = imgSize.X;

                holder.Image.LayoutParameters.Height = holder.Height;
                holder.Image.LayoutParameters.Width = holder.Width;

                holder.Image.SetScaleType(ImageView.ScaleType.CenterCrop);

                // Keeps the text column at least as tall as the image beside it.
                holder.TextLayout.SetMinimumHeight(holder.Height);

                convertView.Tag = holder;
            }
            else
            {
                holder = convertView.Tag as AdStoreAdViewHolder;
            }

            holder.Title.Text = item.Title;
            holder.Price.Text = item.Price;
            // The placeholder is set on every bind so a recycled row never keeps the previous
            // item's picture while the new one loads, or when the item has no image.
            holder.Image.SetImageDrawable(_noImageDrawable);

            if (item.HasImage)
            {
                // The image URL is built from the primary image's date, title and video flag plus
                // the holder's size.
                var imageUrl = new GetImageUrlQuery()
                {
                    Title = item.Title,
                    Date = item.ImagePrimary.Date,
                    Width = holder.Width,
                    Height = holder.Height,
                    Guid = item.ImagePrimary.Title,
                    IsVideo = item.ImagePrimary.IsVideo.ToString()
                }.Execute();

                try
                {
                    // Cancelling first drops any load still pending for this recycled ImageView,
                    // so an earlier item's image cannot arrive after this one.
                    Picasso3Http.With(context).CancelRequest(holder.Image);
                    // Resize with OnlyScaleDown shrinks larger images to the holder size but
                    // leaves smaller ones at their own size.
                    Picasso3Http.With(context).Load(imageUrl)
                    .Error(Resource.Drawable.noimage_empty).Resize(holder.Width, holder.Height)
                    .OnlyScaleDown().Into(holder.Image);
                }
                catch (Exception)
                {
                    // Any exception here, including one caused by a null Picasso instance, leaves
                    // the placeholder in place.
                    holder.Image.SetImageDrawable(_noImageDrawable);
                }
            }

            return convertView;
        }
    }
}
