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

    /// <summary>
    /// ListView adapter for chat bubbles, ordered by send date. Rendering a received message that
    /// is unread also reports it as read.
    /// </summary>
    public class ChatMessagesViewAdapter : BaseAdapter<MessageItem>
    {
        Activity activity;
        private Android.Graphics.Drawables.Drawable _noImageDrawable;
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
        /// If clear is true, the existing list is emptied before anything is added. When uid
        /// matches a message already in the list, that message is treated as confirmed by the
        /// server and is updated in place, not added again.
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
                // The list is re-sorted after every append, so a page of older messages loaded
                // later still ends up in date order.
                this.Items = this.Items.OrderBy(r => r.SendDateValue).ToList();
            }
            else
            {
                // Only the first incoming item is used to confirm the message. If items is empty,
                // MessageId becomes null and the send date is kept.
                oldItem.MessageId = items.FirstOrDefault()?.MessageId;
                oldItem.SendDateValue = items.FirstOrDefault()?.SendDateValue ?? oldItem.SendDateValue;
                oldItem.StillSending = false;
            }

            this.NotifyDataSetChanged();
        }

        public void AddItem(MessageItem item)
        {
            // This adds the item without sorting, so it appears last whatever its date.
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

            // The list is refreshed even when no message matches uid.
            this.NotifyDataSetChanged();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override MessageItem this[int position] => Items[position];

        public override int Count => Items?.Count ?? 0;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            MessageItem item = Items[position];
            ChatMessageViewHolder view;

            if (convertView == null)
            {
                view = new ChatMessageViewHolder();
                convertView = activity.LayoutInflater.Inflate(Resource.Layout.inflater_message, null);
                view.Image = convertView.FindViewById<ImageView>(Resource.Id.user_image);
                view.txtMessage = convertView.FindViewById<TextView>(Resource.Id.txtMessage);
                view.txtSendDate = convertView.FindViewById<TextView>(Resource.Id.txtSendDate);
                view.messageHolder = convertView.FindViewById<LinearLayout>(Resource.Id.messageHolder);
                view.messageHolderInner = convertView.FindViewById<LinearLayout>(Resource.Id.messageHolderInner);
                view.messageContainer = convertView.FindViewById<RelativeLayout>(Resource.Id.messageContainer);
                // The screen width is read once per inflated view and cached. Bubble width is
                // computed from it below.
                view.TotalWidth = this.activity.GetRealScreenSize().X;
                convertView.Tag = view;
            }
            else
            {
                view = convertView.Tag as ChatMessageViewHolder;
            }

            // This can run on every redraw until the server call succeeds and sets IsReaded, so it
            // may be sent more than once.
            if (!item.IsYour && !item.IsReaded)
            {
                TaskExt.RunSafe(() => SendMessageStatus(item));
            }

            // Hide the image first, so a recycled view does not keep the previous row's image.
            view.Image.Visibility = ViewStates.Gone;
            if (item.ImageGuid != null)
            {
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
                view.Image.Visibility = ViewStates.Visible;

                try
                {
                    // Any pending load for this recycled ImageView is cancelled, so an image from
                    // an older row cannot land in this one.
                    Picasso3Http.With(this.activity)
                    .CancelRequest(view.Image);
                    Picasso3Http.With(this.activity)
                        .Load(imgUrl)
                        .Error(Resource.Drawable.users_img)
                        .Resize(view.Image.Width, view.Image.Height)
                        .Into(view.Image);
                }
                catch (Exception)
                {
                    view.Image.Visibility = ViewStates.Gone;
                }
            }


            var bubbleColor = ContextCompat.GetColor(activity, item.IsYour ? Resource.Color.holo_me : Resource.Color.holo_ur);
            view.messageHolderInner.SetBackgroundColor(new Color(bubbleColor));

            var textColor = ContextCompat.GetColor(activity, item.StillSending ? Resource.Color.holo_ur_text : Resource.Color.holo_me_text);
            view.txtMessage.SetTextColor(new Color(textColor));


            view.messageContainer.SetGravity(item.IsYour ? GravityFlags.Right
                : GravityFlags.Left);




            var LayoutParms =
                new LinearLayout.LayoutParams(-2, -2);

            // A bubble is three fifths of the screen width. For example, a 1080 px screen gives
            // 1080 * 3 / 5 = 648 px.
            view.messageHolder.LayoutParameters = new RelativeLayout.LayoutParams(
                view.TotalWidth * 3 / 5,
                LayoutParams.WrapContent);

            if (item.IsYour)
            {
                view.messageHolder.SetGravity(GravityFlags.Right);
                LayoutParms.Gravity = GravityFlags.Right;
                view.txtSendDate.LayoutParameters = LayoutParms;
                view.txtMessage.LayoutParameters = new LinearLayout.LayoutParams(
                    LayoutParams.WrapContent,
                    LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.Right
                };
            }
            else
            {
                view.messageHolder.SetGravity(GravityFlags.Left);
                // The date gets the same params object that is now set to Left. Its gravity is
                // applied when the layout runs.
                view.txtSendDate.LayoutParameters = LayoutParms;
                LayoutParms.Gravity = GravityFlags.Left;
                view.txtMessage.LayoutParameters = new LinearLayout.LayoutParams(
                    LayoutParams.WrapContent,
                    LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.Left
                };
            }

            view.txtMessage.Text = item.Text;

            var date = item.SendDateValue.ToLocalTime();
            view.txtSendDate.Text = date.ToReadableDateTime();
            view.txtSendDate.Visibility = item.StillSending ? ViewStates.Gone : ViewStates.Visible;
            return convertView;
        }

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

            // This is set whether or not the status call succeeded.
            MainActivity.FlagCheckUnreadCount = true;
        }

        public DateTime? GetEarliestDate()
        {
            // Returns null when there are no messages.
            return this.Items.Select(r => (DateTime?)r.SendDateValue).OrderBy(r => r).FirstOrDefault();
        }
    }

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
