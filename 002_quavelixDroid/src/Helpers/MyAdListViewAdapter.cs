/*
 * Binds the user's own ads to list rows that show a thumbnail, visitor, email and page counts, and
 * an edit button. GetView inflates a row once, sizes its image from the real screen size and
 * attaches click handlers. On each bind it stores the row's position in its MyAdViewHolder. The
 * handlers read that holder back from the clicked view's Tag, so they act on the ad the row
 * currently shows. Both handlers cast the activity to MainActivity to open the edit screen or the
 * ad details.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Activity = Android.App.Activity;
using quavelix.Data.Queries;
using quavelix.Droid.Extensions;
using quavelix.Data.Res;

namespace quavelix.Droid.Helpers
{
    public class MyAdListViewAdapter : BaseAdapter<GetMyAdsQuery.Response>
    {
        private List<GetMyAdsQuery.Response> Items = new();
        private readonly Activity context;

        private Drawable _noImageDrawable;

        public MyAdListViewAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {

        }

        public MyAdListViewAdapter() { }

        /// <summary>
        /// Only this constructor sets the context and placeholder that GetView uses.
        /// </summary>
        public MyAdListViewAdapter(Activity context)
        {
            this.context = context;
            _noImageDrawable = context.Resources.GetDrawable(Resource.Drawable.noimageadded);
        }

        /// <summary>
        /// Appends the ads and empties the list first when clearList is true, then notifies the
        /// ListView.
        /// </summary>
        public void SetItems(List<GetMyAdsQuery.Response> items, bool clearList)
        {
            if (clearList)
                Items.Clear();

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
        /// Positions are not adjusted, so one outside the list throws.
        /// </summary>
        public override GetMyAdsQuery.Response this[int position]
        {
            get
            {
                return Items[position];
            }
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

            MyAdViewHolder myAdViewHolder;
            if (convertView == null)
            {
                myAdViewHolder = new MyAdViewHolder();
                convertView =
                    context.LayoutInflater.Inflate(Resource.Layout.rowMyAdItem, null);
                myAdViewHolder.VisitorCount = convertView.FindViewById<TextView>(Resource.Id.txtMyAdVisitorCount);
                myAdViewHolder.EmailCount = convertView.FindViewById<TextView>(Resource.Id.txtMyAdEmailCount);
                myAdViewHolder.OnPageCount = convertView.FindViewById<TextView>(Resource.Id.txtMyAdOnPagesCount);
                myAdViewHolder.BtnEdit = convertView.FindViewById<TextView>(Resource.Id.btnMyAdEdit);

                myAdViewHolder.Image = convertView.FindViewById<ImageView>(Resource.Id.imgCurrentAdd);
                myAdViewHolder.Text = convertView.FindViewById<LinearLayout>(Resource.Id.current_ads_item_text);

                // The holder is also the Tag of the image and of the edit button, so a click
                // handler can reach the row's current Position from the clicked view alone.
                myAdViewHolder.Image.Tag = myAdViewHolder;
                myAdViewHolder.BtnEdit.Tag = myAdViewHolder;
                convertView.Tag = myAdViewHolder;

                // Thumbnail height is a sixth of the real screen height in portrait and a quarter
                // in landscape, and the width is height times 1.3333, rounded; e.g. 1080x1920
                // portrait gives 320 by 427, and 1920x1080 landscape gives 270 by 360.
                Point size = context.GetRealScreenSize();
                if (size.Y > size.X)
                {
                    myAdViewHolder.Height = size.Y / 6;
                }
                else
                {
                    myAdViewHolder.Height = size.Y / 4;
                }
                myAdViewHolder.Width = (int)System.Math.Round(myAdViewHolder.Height * 1.3333);

                DisplayMetrics displaymetrics = new DisplayMetrics();
                context.WindowManager.DefaultDisplay.GetMetrics(displaymetrics);

                myAdViewHolder.Image.LayoutParameters.Height = myAdViewHolder.Height;
                myAdViewHolder.Image.LayoutParameters.Width = myAdViewHolder.Width;
                myAdViewHolder.Image.SetScaleType(ImageView.ScaleType.CenterCrop);
                myAdViewHolder.Text.SetMinimumHeight(myAdViewHolder.Height);
                // The text block starts 10 pixels to the right of the thumbnail, and its minimum
                // height matches the thumbnail's.
                myAdViewHolder.Text.LayoutParameters = new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent) { LeftMargin = myAdViewHolder.Width + 10 };

                // Handlers are attached only at inflation, so a recycled row keeps a single
                // handler; it indexes Items by the holder's Position, which is set on every bind.
                myAdViewHolder.BtnEdit.Click += (sender, args) =>
                {
                    var vh = (sender as View).Tag as MyAdViewHolder;
                    ((MainActivity)context).GotoEditAd(Items[vh.Position].Id);
                };

                myAdViewHolder.Image.Click += (sender, args) =>
                {
                    var vh = (sender as View).Tag as MyAdViewHolder;
                    var ad = Items[vh.Position];

                    ((MainActivity)context).GoToAdDetails(ad.Id, ad.Title, Android.Resource.Transition.SlideLeft, true);
                };
            }
            else
            {
                myAdViewHolder = convertView.Tag as MyAdViewHolder;
            }

            myAdViewHolder.Position = position;

            // Cancelling the pending load for this view stops a slow earlier request from
            // overwriting the ad now bound, with or without an image of its own.
            Picasso3Http.With(context)?.CancelRequest(myAdViewHolder.Image);
            myAdViewHolder.Image.SetImageDrawable(_noImageDrawable);
            if (item.ImageTitle != null)
            {
                // The thumbnail is requested at 250 by 250 rather than at the computed row size,
                // and the image title is passed as both title and guid.
                var url = new GetImageUrlQuery
                {
                    Title = item.ImageTitle,
                    Guid = item.ImageTitle,
                    Width = 250,
                    Height = 250,
                    IsVideo = item.ImageIsVideo.ToString(),
                    Date = item.ImageDate
                }.Execute();

                try
                {
                    Picasso3Http.With(context).Load(url)
                            .Error(Resource.Drawable.noimageadded)
                            .Into(myAdViewHolder.Image);
                }
                catch (Exception)
                {
                    // If starting the load throws, the placeholder stays.
                    myAdViewHolder.Image.SetImageDrawable(_noImageDrawable);
                }
            }

            // The counts are filled into localized format strings on every bind.
            myAdViewHolder.VisitorCount.Text =
                string.Format(Strings.Fragment_MyAds_Item_VisitorsCount, item.CountOfViewByAll);
            myAdViewHolder.EmailCount.Text =
                string.Format(Strings.Fragment_MyAds_Item_EmailCount, item.CountOfEmail);
            myAdViewHolder.OnPageCount.Text =
                string.Format(Strings.Fragment_MyAds_Item_OnPageCount, item.CountOfAllPages);

            return convertView;
        }
    }
}
