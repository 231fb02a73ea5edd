/*
 * Binds ad search results to list rows. SetItems fills the backing list and notifies the view.
 * GetView inflates a row once, caches its child views in a ViewHolder kept in the row's Tag, and
 * then rebinds the text, badges, price, Carfax link, chat status and image for whichever ad the
 * row now shows. When IsStatic is set, every read and write goes to the static TheItems list
 * shared by all adapter instances; otherwise each adapter uses its own list. Selection is a
 * separate list of ad ids, toggled by SetSelection and drawn as a highlighted background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;
using Activity = Android.App.Activity;
using LayoutParams = Android.App.ActionBar.LayoutParams;
using ResourcesCompat = AndroidX.Core.Content.Resources.ResourcesCompat;
using Orientation = Android.Widget.Orientation;
using StringExt = quavelix.Data.Extensions.StringExtensions;
using ObjectExt = quavelix.Data.Extensions.ObjectExtensions;
using quavelix.Data.SharedModels;
using quavelix.Data.Queries;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Helpers
{
    public class AdListViewAdapter : BaseAdapter<ListingSearchAdVm>
    {
        /// <summary>
        /// SoItems reads this flag on every access, so changing it after items are set switches
        /// lists without moving the items across.
        /// </summary>
        public bool IsStatic { get; set; } = false;
        public static List<ListingSearchAdVm> TheItems { get; set; } = new List<ListingSearchAdVm>();
        private List<ListingSearchAdVm> _internalItems = new List<ListingSearchAdVm>();
        private List<ListingSearchAdVm> SoItems => IsStatic ? TheItems : _internalItems;
        /// <summary>
        /// Keyed by ad id, not by position, so a highlight stays with its ad when pages are
        /// appended or the list is refilled.
        /// </summary>
        private List<long> ItemsSelected = new List<long>();
        private readonly Activity context;

        private Drawable _noImageDrawable;
        private LayoutInflater _layoutInflater;

        public bool IsCarfaxEnabled { get; set; }
        public Action<string> RedirectToCarFax { get; set; }

        public AdListViewAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {

        }

        public AdListViewAdapter() { }

        /// <summary>
        /// GetView needs the context, the inflater and the placeholder, and only this constructor
        /// sets them.
        /// </summary>
        public AdListViewAdapter(Activity context)
        {
            this.context = context;
            _layoutInflater = context.LayoutInflater;
            _noImageDrawable = ResourcesCompat.GetDrawable(context.Resources, Resource.Drawable.noimageadded, null);
        }

        /// <summary>
        /// Appends the ads and empties the list first when clearList is true, so one call can add a
        /// page or replace the results; the ListView is then told to redraw.
        /// </summary>
        public void SetItems(List<ListingSearchAdVm> items, bool clearList)
        {
            if (clearList)
            {
                SoItems.Clear();
            }

            SoItems.AddRange(items);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Ids are list positions, so the same ad can get a different id after SetItems.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override ListingSearchAdVm this[int position]
        {
            get
            {
                // A negative position reads the first ad, the same clamp GetView applies; an empty
                // list still throws.
                if (position >= 0 )
                {
                    return SoItems[position];
                }
                else
                    return SoItems[0];
            }
        }

        public override int Count
        {
            get
            {
                if (SoItems == null)
                    return 0;

                return SoItems.Count;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A negative position is clamped to 0 and binds the first ad.
            if (position < 0)
            {
                position = 0;
            }
            var item = SoItems[position];

            ViewHolder viewHolder;
            // A row is built only when there is none to recycle, and its views are looked up once
            // and kept in the holder.
            if (convertView == null)
            {
                viewHolder = new ViewHolder();
                convertView = _layoutInflater.Inflate(Resource.Layout.rowAdItemV, null);
                viewHolder.ListItem = convertView.FindViewById<LinearLayout>(Resource.Id.listItem);
                viewHolder.TextLayout = convertView.FindViewById<RelativeLayout>(Resource.Id.current_ads_item_text);
                viewHolder.Title = convertView.FindViewById<TextView>(Resource.Id.adDetailDesc);
                viewHolder.IsCompany = convertView.FindViewById<TextView>(Resource.Id.adCompany);
                viewHolder.PriceLowered = convertView.FindViewById<ImageView>(Resource.Id.adPriceLowered);
                viewHolder.Date = convertView.FindViewById<TextView>(Resource.Id.adDetailDate);
                viewHolder.Location = convertView.FindViewById<TextView>(Resource.Id.adDetailContactNo);
                viewHolder.Price = convertView.FindViewById<TextView>(Resource.Id.adDetailsPrice);
                viewHolder.Prop = convertView.FindViewById<TextView>(Resource.Id.adNoView);
                viewHolder.Image = convertView.FindViewById<ImageView>(Resource.Id.imgAdd);

                viewHolder.CarfaxLayout = convertView.FindViewById<LinearLayout>(Resource.Id.carfax_layout);
                viewHolder.CarfaxLink = convertView.FindViewById<TextView>(Resource.Id.carfax_link);
                viewHolder.CarfaxLink.Text = Data.Res.Strings.CarfaxListingText;

                // The size from GetImgSize is stored in the holder, so the image box, the minimum
                // text height and the image request all use the same pixel size.
                var size = context.GetImgSize();
                viewHolder.Height =  size.Y;
                viewHolder.Width =  size.X;
                viewHolder.Image.LayoutParameters.Height = viewHolder.Height;
                viewHolder.Image.LayoutParameters.Width = viewHolder.Width;
                viewHolder.Image.SetScaleType(ImageView.ScaleType.CenterCrop);
                viewHolder.TextLayout.SetMinimumHeight(viewHolder.Height);

                // The chat-status block is a separate layout added into rel_layout once per
                // inflated row, and its views are cached in the same holder.
                var onlineView = _layoutInflater.Inflate(Resource.Layout.rowOnlineView, null);

                // The link opens the Carfax URL of the ad bound last, so a recycled row follows its
                // new ad.
                viewHolder.CarfaxLayout.Click += (s, e) =>
                {
                    if (!string.IsNullOrEmpty(viewHolder.CarfaxUrl))
                        RedirectToCarFax?.Invoke(viewHolder.CarfaxUrl);
                };
                
                viewHolder.OnlineLayout = onlineView.FindViewById<RelativeLayout>(Resource.Id.online_layout);
                viewHolder.Chat = onlineView.FindViewById<ImageView>(Resource.Id.adDetailChat);
                viewHolder.ChatStatus = onlineView.FindViewById<TextView>(Resource.Id.online_ad_chat);
                viewHolder.TxtIsNew = onlineView.FindViewById<TextView>(Resource.Id.new_ad_chat);

                var layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                layoutParams.LeftMargin = 0;
                layoutParams.TopMargin = 0;
                convertView.FindViewById<RelativeLayout>(Resource.Id.rel_layout).AddView(onlineView, layoutParams);
                convertView.Tag = viewHolder;
            }
            else
            {
                viewHolder = convertView.Tag as ViewHolder;
            }

            // Every visibility is set both ways on each bind, because a recycled row still carries
            // the previous ad's state.
            viewHolder.CarfaxLayout.Visibility = IsCarfaxEnabled && item.AdIsCarCategory ? ViewStates.Visible : ViewStates.Gone;
            viewHolder.CarfaxUrl = item.AdCarfaxUrl;

            viewHolder.TxtIsNew.Visibility = item.IsNew ? ViewStates.Visible : ViewStates.Gone;

            // The chat block shows only when chat is online and a status text exists; a
            // ChatStatusClass of exactly "online" picks the online icon, and any other value picks
            // the busy one.
            var isOnlineVisible = item.IsChatOnline && item.ChatStatus != null;
            viewHolder.OnlineLayout.Visibility = isOnlineVisible ? ViewStates.Visible : ViewStates.Gone;
            if (isOnlineVisible)
            {
                viewHolder.ChatStatus.Text = item.ChatStatus;
                var drawableId = item.ChatStatusClass == "online" ? Resource.Drawable.ic_chat_online : Resource.Drawable.ic_chat_busy;
                viewHolder.Chat.SetImageDrawable(ResourcesCompat.GetDrawable(context.Resources, drawableId, null));
            }

            viewHolder.Title.Text = item.Title;

            viewHolder.Date.Text = item.CreateDate;
            viewHolder.Location.Text = item.Location != null ? item.Location.Name : "";

            if (item.HasPrice)
            {
                // Rent prices include the frequency, e.g. "1500 USD / Monthly" (18 characters); on
                // displays under 550 pixels wide this is cut to its first 12 characters, "1500 USD
                // / M", and up to two lines are allowed.
                if (item.IsRent)
                {
                    viewHolder.Price.Text = item.Price + " " + item.Currency + " / " + item.PriceFrequency;
                    if (CheckScreenSizes() && viewHolder.Price.Text.Length > 12)
                    {
                        viewHolder.Price.Text = viewHolder.Price.Text.Substring(0, 12);
                    }
                    viewHolder.Price.SetMaxLines(2);
                }
                else
                {
                    viewHolder.Price.Text = item.Price + " " + item.Currency;
                    viewHolder.Price.SetMaxLines(1);
                }
            }
            else
            {
                viewHolder.Price.SetMaxLines(1);
                viewHolder.Price.Text = "";
            }

            // Shows the ad's first property as "Text: Value"; when the chain yields null, the text
            // is cleared so it does not keep the previous ad's value.
            viewHolder.Prop.Text = ObjectExt.With(item.Props, x => ObjectExt.With(x.FirstOrDefault(), r => r.Text + ": " + r.Value)) ?? "";

            // The badge shows for companies and stores alike, and its text is
            // StringExt.FirstLetter of StoreText.
            viewHolder.IsCompany.Visibility = (item.IsCompany || item.IsStore) ? ViewStates.Visible : ViewStates.Gone;
            viewHolder.IsCompany.Text = StringExt.FirstLetter(item.StoreText);
            viewHolder.PriceLowered.Visibility = item.PriceLowered ? ViewStates.Visible : ViewStates.Gone;

            // Selected ads get the light primary colour, and all others get the normal background.
            var bg = ItemsSelected.Contains(item.Id) ? Resource.Color.colorPrimaryLight : Resource.Color.primary_background_color;
            viewHolder.ListItem.SetBackgroundColor(context.Resources.GetColor(bg));
            // The placeholder is loaded into every row first, so an ad without an image does not
            // keep the previous ad's picture.
            Picasso3Http.With(context).Load(Resource.Drawable.noimageadded).Error(Resource.Drawable.noimageadded).Into(viewHolder.Image);

            if (item.HasImage())
            {
                // The URL is built for the row's exact pixel width and height.
                var url = item.GetImageUrl(viewHolder.Width, viewHolder.Height);
                
                try
                {
                    Picasso3Http.With(context).Load(url)
                        .Error(Resource.Drawable.noimageadded)
                        .Resize(viewHolder.Width, viewHolder.Height)
                        .OnlyScaleDown()   //sadece sýgan atlasýn büyütürsek kalitesi bozulmasýn
                        .Into(viewHolder.Image);
                }
                catch (Exception)
                {
                    // If starting the load throws, the row keeps the placeholder and collections
                    // are forced on both the .NET and Java heaps.
                    System.GC.Collect();
                    Java.Lang.JavaSystem.Gc();
                }
            }

            return convertView;
        }

        /// <summary>
        /// Toggles the ad at this position in or out of the selection, then invalidates the list so
        /// every visible row redraws its background.
        /// </summary>
        public void SetSelection(int position)
        {
            var ad = this[position];
            var id = ad.Id;
            if (ItemsSelected.Contains(id))
                ItemsSelected.Remove(id);
            else
                ItemsSelected.Add(id);

            NotifyDataSetInvalidated();
        }

        public int GetSelectionCount()
        {
            return ItemsSelected.Count;
        }

        public void ClearSelections()
        {
            ItemsSelected.Clear();
            NotifyDataSetInvalidated();
        }

        /// <summary>
        /// Returns the live list, so later selection changes show through it.
        /// </summary>
        public IEnumerable<long> GetSelections()
        {
            return ItemsSelected;
        }

        /// <summary>
        /// True on displays narrower than 550 pixels, which is when rent prices are trimmed.
        /// </summary>
        private bool CheckScreenSizes()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var displayWidth = displayInfo.Width;
            return displayWidth < 550;
        }
    }
}
