/*
 * Supplies chat messages to a list view and draws each as a bubble aligned and colored by whether
 * the user sent it. The messages are kept in Items and changed through AppendItems, AddItem and
 * UpdateAsDelivered, each of which notifies the view so that GetView redraws. A locally added
 * message is tracked by Uid with StillSending set, and AppendItems or UpdateAsDelivered later
 * match it to clear that flag. GetView also marks unread incoming messages as read on the server
 * in the background.
 */
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using quavelix.Data.Extensions;
using quavelix.Data.Queries;
using static quavelix.Data.Queries.GetChatMessagesQuery.Response;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;
using static Android.Views.ViewGroup;
using Math = System.Math;

namespace quavelix.Droid.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using AndroidX.Core.Content;
    using quavelix.Droid;
    using quavelix.Data.Commands;

    public class ChatMessagesViewAdapter : BaseAdapter<MessageItem>
    {
        Activity activity;
        private Android.Graphics.Drawables.Drawable _noImageDrawable;
        /// <summary>
        /// AppendItems keeps this list in send-date order; AddItem appends at the end without
        /// sorting.
        /// </summary>
        private List<MessageItem> Items = new List<MessageItem>();
        public ChatMessagesViewAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public ChatMessagesViewAdapter()
        {
        }

        public ChatMessagesViewAdapter(Activity activity
            )
        {
            this.activity = activity;
            this._noImageDrawable = ResourcesCompat.GetDrawable(this.activity.Resources, Resource.Drawable.users_img, null);
        }

        /// <summary>
        /// With clear set, the list is emptied before the uid lookup, so nothing can match and the
        /// items are always appended. When uid matches an existing message, only that message is
        /// updated from the first of items: it takes that MessageId (null if items is empty), that
        /// send date if one is present, and stops showing as sending. Otherwise items are added and
        /// the whole list is re-sorted by SendDateValue.
        /// </summary>
        public void AppendItems(List<MessageItem> items, string uid, bool clear)
        {
            if (clear)
                this.Items.Clear();
            MessageItem oldItem = null;
            if (!string.IsNullOrWhiteSpace(uid))
                oldItem = this.Items.FirstOrDefault(r => r.Uid == uid);
            if (oldItem == null)
            {
                this.Items.AddRange(items);
                this.Items = this.Items.OrderBy(r => r.SendDateValue).ToList();
            }
            else
            {
                oldItem.MessageId = items.FirstOrDefault()?.MessageId;
                oldItem.SendDateValue = items.FirstOrDefault()?.SendDateValue ?? oldItem.SendDateValue;
                oldItem.StillSending = false;
            }

            this.NotifyDataSetChanged();
        }

        public void AddItem(MessageItem item)
        {
            this.Items.Add(item);
            this.NotifyDataSetChanged();
        }

        public void UpdateAsDelivered(string uid
            )
        {
            var item = this.Items.FirstOrDefault(r => r.Uid == uid);

            if (item != null)
            {
                item.StillSending = false;
            }

            this.NotifyDataSetChanged();
        }

        public override long GetItemId(int position)
        {
            // Ids are positions, so they change whenever the list is re-sorted or cleared.
            return position;
        }

        public override MessageItem this[int position] => Items[position];

        public override int Count => Items?.Count ?? 0;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            MessageItem item = Items[position];
            ChatMessageViewHolder holder;

            // A new row is inflated only when there is no recycled view; the holder stored in Tag
            // saves repeating the FindViewById lookups on reuse.
            if (convertView == null)
            {
                holder = new ChatMessageViewHolder();
                convertView = activity.LayoutInflater.Inflate(Resource.Layout.inflater_message, null);
                holder.Image = convertView.FindViewById<ImageView>(Resource.Id.user_image);
                holder.txtMessage = convertView.FindViewById<TextView>(Resource.Id.txtMessage);
                holder.txtSendDate = convertView.FindViewById<TextView>(Resource.Id.txtSendDate);
                holder.messageHolder = convertView.FindViewById<LinearLayout>(Resource.Id.messageHolder);
                holder.messageHolderInner = convertView.FindViewById<LinearLayout>(Resource.Id.messageHolderInner);
                holder.messageContainer = convertView.FindViewById<RelativeLayout>(Resource.Id.messageContainer);
                // Screen width is measured once per inflated row and later sets the bubble width.
                holder.TotalWidth = this.activity.GetRealScreenSize().X;
                convertView.Tag = holder;
            }
            else
            {
                holder = convertView.Tag as ChatMessageViewHolder;
            }

            // Runs on every bind of an unread incoming message; IsReaded is set only when the
            // command succeeds, so until then each redraw sends the command again.
            if (!item.IsYour && !item.IsReaded)
            {
                TaskExt.RunSafe(() => SendMessageStatus(item));
            }

            // Hidden first so that a row recycled from a message with an image does not keep
            // showing that image.
            holder.Image.Visibility = ViewStates.Gone;
            if (item.ImageGuid != null)
            {
                // The image URL is built from the image guid and the send date formatted as year,
                // month and day digits.
                var imgUrl = new GetImageUrlQuery
                {
                    Title = item.ImageGuid,
                    Guid = item.ImageGuid,
                    Width = 250,
                    Height = 250,
                    IsVideo = false.ToString(),
                    Date = item.SendDateValue.ToString("yyyyMMdd")
                }
                .Execute();
                holder.Image.Visibility = ViewStates.Visible;

                try
                {
                    // Cancelling the pending load on this ImageView stops a request started for
                    // the row's earlier message from completing into it.
                    Picasso3Http.With(this.activity)
                    .CancelRequest(holder.Image);
                    Picasso3Http.With(this.activity)
                        .Load(imgUrl)
                        .Error(Resource.Drawable.users_img)
                        .Resize(holder.Image.Width, holder.Image.Height)
                        .Into(holder.Image);
                }
                catch (Exception)
                {
                    // If starting the load throws, the image view is hidden and the row is still
                    // drawn.
                    holder.Image.Visibility = ViewStates.Gone;
                }
            }


            var bubbleColor = ContextCompat.GetColor(activity, item.IsYour ? Resource.Color.holo_me : Resource.Color.holo_ur);
            holder.messageHolderInner.SetBackgroundColor(new Color(bubbleColor));

            // Text color depends only on StillSending, so a pending message is drawn in the other
            // color until it is confirmed.
            var textColor = ContextCompat.GetColor(activity, item.StillSending ? Resource.Color.holo_ur_text : Resource.Color.holo_me_text);
            holder.txtMessage.SetTextColor(new Color(textColor));


            holder.messageContainer.SetGravity(item.IsYour ? GravityFlags.Right
                : GravityFlags.Left);




            var dateLayoutParams =
                new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

            // Bubble width is three fifths of the screen width, e.g. 1080 * 3 / 5 = 648 px.
            holder.messageHolder.LayoutParameters = new RelativeLayout.LayoutParams(
                holder.TotalWidth * 3 / 5,
                LayoutParams.WrapContent);

            // Own messages align right and others left; alignment is set on every bind because the
            // row may be recycled from a message on the other side.
            if (item.IsYour)
            {
                holder.messageHolder.SetGravity(GravityFlags.Right);
                dateLayoutParams.Gravity = GravityFlags.Right;
                holder.txtSendDate.LayoutParameters = dateLayoutParams;
                holder.txtMessage.LayoutParameters = new LinearLayout.LayoutParams(
                    LayoutParams.WrapContent,
                    LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.Right
                };
            }
            else
            {
                holder.messageHolder.SetGravity(GravityFlags.Left);
                holder.txtSendDate.LayoutParameters = dateLayoutParams;
                dateLayoutParams.Gravity = GravityFlags.Left;
                holder.txtMessage.LayoutParameters = new LinearLayout.LayoutParams(
                    LayoutParams.WrapContent,
                    LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.Left
                };
            }

            holder.txtMessage.Text = item.Text;

            // Send times are converted to the device's local time before formatting.
            var date = item.SendDateValue.ToLocalTime();
            holder.txtSendDate.Text = date.ToReadableDateTime();
            // The timestamp is hidden while the message is still sending.
            holder.txtSendDate.Visibility = item.StillSending ? ViewStates.Gone : ViewStates.Visible;
            return convertView;
        }

        /// <summary>
        /// Started through TaskExt.RunSafe from GetView; errors go to ProceedValidations, and the
        /// unread-count flag is set after the command finishes, whichever callback ran.
        /// </summary>
        async Task SendMessageStatus(MessageItem item)
        {
            await new SetChatMessageStatusCommand
            {
                MessageId = item.MessageId.ToLong()
            }.Execute(error =>
             {
                 activity.ProceedValidations(error);
             },
             s =>
            {
                item.IsReaded = true;
            })
            .ConfigureAwait(false);

            MainActivity.FlagCheckUnreadCount = true;
        }

        /// <summary>
        /// Casting to nullable makes an empty list return null rather than DateTime's default
        /// value.
        /// </summary>
        public DateTime? GetEarliestDate()
        {
            return this.Items.Select(r => (DateTime?)r.SendDateValue).OrderBy(r => r).FirstOrDefault();
        }
    }

    /// <summary>
    /// Extends Java.Lang.Object so that it can be stored in a view's Tag.
    /// </summary>
    public class ChatMessageViewHolder : Java.Lang.Object
    {
        public RelativeLayout messageContainer;
        public LinearLayout messageHolder;
        public TextView txtMessage;
        public TextView txtSendDate;
        public ImageView Image;
        public int TotalWidth;
        public LinearLayout messageHolderInner;
    }
}
