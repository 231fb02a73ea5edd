/*
 * Binds store search results to list rows with a logo, name, slogan, location, ad count and chat
 * status. SetItems starts an FFImageLoading preload for each incoming store's logo URL at the
 * GetImgSize dimensions that GetView later requests, then adds the stores and notifies the list.
 * GetView inflates a row once and keeps its views, the logo size and an added chat-status block in
 * a StoreViewHolder stored in the row's Tag. It then rebinds every field for the store the row
 * shows.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using quavelix.Droid.Extensions;
using quavelix.Data.SharedModels;
using Activity = Android.App.Activity;
using ResourcesCompat = AndroidX.Core.Content.Resources.ResourcesCompat;
using TaskExt = quavelix.Data.Extensions.TaskExt;

namespace quavelix.Droid.Helpers
{
    public class StoreListViewAdapter : BaseAdapter<StoreSearchVm>
    {
        private List<StoreSearchVm> Items = new();
        private readonly Activity context;

        private Drawable _noImageDrawable;

        public StoreListViewAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {

        }

        public StoreListViewAdapter() { }

        /// <summary>
        /// Only this constructor sets the context and placeholder that SetItems and GetView use.
        /// </summary>
        public StoreListViewAdapter(Activity context)
        {
            this.context = context;
            _noImageDrawable = context.Resources.GetDrawable(Resource.Drawable.noimageadded);
        }

        /// <summary>
        /// When clear is false, the stores are appended, as for a further page of results.
        /// </summary>
        public void SetItems(List<StoreSearchVm> items, bool clear)
        {
            if (clear)
            {
                Items.Clear();
            }

            var size = context.GetImgSize();
            // Each preload is wrapped in TaskExt.RepeatAsync and is not awaited here.
            foreach (var item in items)
                TaskExt.RepeatAsync(() => ImageService.Instance.LoadUrl(item.GetImageUrl(size.X, size.Y)).Preload());

            Items.AddRange(items);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Ids are list positions.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Positions are not checked, so one outside the list throws.
        /// </summary>
        public override StoreSearchVm this[int position]
        {
            get { return Items[position]; }
        }

        public override int Count
        {
            get
            {
                if (Items == null)
                    return 0;

                return Items.Count;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Items[position];

            StoreViewHolder storeViewHolder;

            // A row is built only when there is none to recycle.
            if (convertView == null)
            {
                storeViewHolder = new StoreViewHolder();
                convertView = context.LayoutInflater.Inflate(Resource.Layout.rowStoreItem, null);
                storeViewHolder.Name = convertView.FindViewById<TextView>(Resource.Id.adDetailsPrice);
                storeViewHolder.Location = convertView.FindViewById<TextView>(Resource.Id.adDetailDate);
                storeViewHolder.Logo = convertView.FindViewById<ImageView>(Resource.Id.imgAdLogo);
                storeViewHolder.AdsCount = convertView.FindViewById<TextView>(Resource.Id.adDetailContactNo);
                storeViewHolder.Slogan = convertView.FindViewById<TextView>(Resource.Id.adDetailsName);
                storeViewHolder.StoreRightContent = convertView.FindViewById<LinearLayout>(Resource.Id.store_right_content);
                
                Point size = context.GetImgSize();
                storeViewHolder.Height =  size.Y;
                storeViewHolder.Width = size.X;
                storeViewHolder.Logo.LayoutParameters.Height = storeViewHolder.Height;
                storeViewHolder.Logo.LayoutParameters.Width = storeViewHolder.Width;
                storeViewHolder.Logo.SetScaleType(ImageView.ScaleType.CenterCrop);
                storeViewHolder.StoreRightContent.SetMinimumHeight(storeViewHolder.Height);
                // The text column starts 10 pixels past the logo, keeps the two_side_spacing
                // dimension on its right, and its minimum height matches the logo.
                storeViewHolder.StoreRightContent.LayoutParameters = new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                { 
                    LeftMargin = storeViewHolder.Width + 10,
                    RightMargin = (int)context.Resources.GetDimension(Resource.Dimension.two_side_spacing)
                };

                // The chat block from rowOnlineView is added into rel_layout once per inflated
                // row; its new-ad label is hidden here, and no bind in this adapter shows it
                // again.
                var onlineView = context.LayoutInflater.Inflate(Resource.Layout.rowOnlineView, null);
                storeViewHolder.OnlineLayout = onlineView.FindViewById<RelativeLayout>(Resource.Id.online_layout);
                storeViewHolder.Chat = onlineView.FindViewById<ImageView>(Resource.Id.adDetailChat);
                storeViewHolder.ChatStatus = onlineView.FindViewById<TextView>(Resource.Id.online_ad_chat);
                storeViewHolder.TxtIsNew = onlineView.FindViewById<TextView>(Resource.Id.new_ad_chat);

                storeViewHolder.TxtIsNew.Visibility = ViewStates.Gone;

                var layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                layoutParams.LeftMargin = 0;
                layoutParams.TopMargin = 0;
                convertView.FindViewById<RelativeLayout>(Resource.Id.rel_layout).AddView(onlineView, layoutParams);

                convertView.Tag = storeViewHolder;
            }
            else
            {
                storeViewHolder = convertView.Tag as StoreViewHolder;
            }

            // The block is visible only when chat is online and a status text exists; a
            // ChatStatusClass of exactly "online" picks the online icon, and any other value picks
            // the busy one.
            var isOnlineVisible = item.IsChatOnline && item.ChatStatus != null;
            storeViewHolder.OnlineLayout.Visibility = isOnlineVisible ? ViewStates.Visible : ViewStates.Gone;
            if (item.IsChatOnline)
            {
                storeViewHolder.ChatStatus.Text = item.ChatStatus;
                var drawableId = item.ChatStatusClass == "online" ? Resource.Drawable.ic_chat_online : Resource.Drawable.ic_chat_busy;
                storeViewHolder.Chat.SetImageDrawable(ResourcesCompat.GetDrawable(context.Resources, drawableId, null));
            }

            storeViewHolder.Name.Text = item.Name;
            storeViewHolder.Slogan.Text = item.Slogan;
            storeViewHolder.Location.Text = item.Location != null ? item.Location.Name : "";
            // The ad count is inserted into the localized template.
            storeViewHolder.AdsCount.Text = string.Format(Data.Res.Strings.Fragment_StoreList_AdsNum, item.AdsCount);

            // A pending load for this logo is cancelled before the new one starts, so an earlier
            // store's logo cannot land on this row.
            if (item.HasImage)
            {
                var imageUrl = item.GetImageUrl(storeViewHolder.Width, storeViewHolder.Height);
                
                try
                {
                    Picasso3Http.With(context).CancelRequest(storeViewHolder.Logo);
                    Picasso3Http.With(context).Load(imageUrl)
                        .Error(Resource.Drawable.noimageadded)
                        .Resize(storeViewHolder.Width, storeViewHolder.Height)
                        .OnlyScaleDown() //sadece sýgan atlasýn büyütürsek kalitesi bozulmasýn              
                        .Into(storeViewHolder.Logo);
                }
                catch (Exception)
                {
                    // If starting the load throws, the placeholder is shown instead.
                    storeViewHolder.Logo.SetImageDrawable(_noImageDrawable);
                }
            }
            else
            {
                // This is set explicitly so a recycled row drops the previous store's logo, and
                // its pending load is cancelled so that logo does not land later.
                Picasso3Http.With(context)?.CancelRequest(storeViewHolder.Logo);
                storeViewHolder.Logo.SetImageDrawable(_noImageDrawable);
            }

            return convertView;
        }
    }
}
