/*
 * Shows chat conversations as list rows, newest last message first, and lets the user mark rows
 * and run block, unblock and remove commands on a conversation. SetItems loads conversations and
 * UpdateItem applies an incoming message; both re-sort by last message date and notify the list,
 * so row positions shift after every change. Selection and unread bookkeeping are keyed by
 * conversation id and message uid, not by position. GetView builds each row once with a
 * ChatListViewHolder and rebinds it on every call, so each field it sets is reset for recycled
 * rows. Actions picked from a row's menu run commands and, on success, reload the chat list
 * through the activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using Android.Runtime;
using quavelix.Droid.Components;
using quavelix.Data.Queries;
using quavelix.Droid.Extensions;
using quavelix.Data.Extensions;
using quavelix.Data.Enums;
using quavelix.Data.SharedModels;
using quavelix.Data.Commands;
using Square.Picasso;
using quavelix.Data.Res;

namespace quavelix.Droid.Helpers
{
    public class ChatListViewAdapter : BaseAdapter<GetChatConversationsQuery.Response>
    {
        Activity context;
        List<GetChatConversationsQuery.Response> Items = new List<GetChatConversationsQuery.Response>();

        /// <summary>
        /// Conversation ids of marked rows; keyed by id rather than position so marks stay on the
        /// same conversation after re-sorting.
        /// </summary>
        List<long> ItemsSelected = new List<long>();

        /// <summary>
        /// Message uids already counted as unread; UpdateItem adds to a conversation's count only
        /// for a uid not seen before, so a message delivered twice counts once.
        /// </summary>
        List<string> unreadedItems = new List<string>();

        public ChatListViewAdapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {

        }

        public ChatListViewAdapter()
        {

        }

        /// <summary>
        /// GetView uses this activity for inflating, screen size, resources and command callbacks;
        /// the parameterless constructors leave it null.
        /// </summary>
        public ChatListViewAdapter(Activity context) {
            this.context = context;
        }

        /// <summary>
        /// Each incoming item is inserted at the front, which reverses the batch; the sort
        /// afterwards decides the final order, and because OrderByDescending is stable, items with
        /// equal dates keep that reversed order. With clear false the batch is added to the current
        /// rows without removing duplicates.
        /// </summary>
        public void SetItems(List<GetChatConversationsQuery.Response> items, bool clear) {
            if (clear) {
                Items.Clear();
            }
            foreach (var item in items) {
                Items.Insert(0, item);
            }
            SortItems();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Builds a new list ordered by LastMessageDate, newest first; conversations without a date
        /// sort after all dated ones.
        /// </summary>
        private void SortItems() {
            Items = Items.OrderByDescending(r => r.LastMessageDate).ToList();
        }

        /// <summary>
        /// Messages for a conversation not in the list are dropped and no row is added. Example:
        /// two calls with the same uid raise UnreadedCount by 1 only, but both update the text and
        /// date, and the conversation moves to the top after sorting.
        /// </summary>
        public void UpdateItem(long conversationId, string uid, DateTime date, string message) {
            var conv = Items.FirstOrDefault(r => r.ConversationId == conversationId);

            if (conv == null)
                return;

            if(!unreadedItems.Contains(uid)) {
                conv.UnreadedCount += 1;
                unreadedItems.Add(uid);
            }

            conv.LastMessage = message;
            conv.LastMessageDate = date;
            SortItems();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// The id is the row position, so it does not identify a conversation across re-sorts.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override GetChatConversationsQuery.Response this[int position]
        {
            get { return Items[position]; }
        }

        public override int Count
        {
            get { return Items?.Count ?? 0; }
        }

        /// <summary>
        /// Toggles the mark of the conversation now at this position; calling twice on the same row
        /// unmarks it. Invalidating the list makes GetView redraw the backgrounds.
        /// </summary>
        public void SetSelection(int position) {
            long id = this[position].ConversationId;
            if (ItemsSelected.Contains(id))
                ItemsSelected.Remove(id);
            else
                ItemsSelected.Add(id);
            NotifyDataSetInvalidated();
        }

        public int GetSelectionCount() {
            return ItemsSelected.Count;
        }

        public void ClearSelections() {
            ItemsSelected.Clear();
            NotifyDataSetInvalidated();
        }

        /// <summary>
        /// Returns the live list, so later toggles show up in what the caller holds.
        /// </summary>
        public IEnumerable<long> GetSelections() {
            return ItemsSelected;
        }

        /// <summary>
        /// Rows are built once when convertView is null and reused afterwards through the holder
        /// stored in Tag; everything after the build block is rebound on each call.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Items[position];
            
            ChatListViewHolder holder;

            if (convertView == null) {
                holder = new ChatListViewHolder();

                convertView = context.LayoutInflater.Inflate(Resource.Layout.ChatListViewItem, null);
                holder.UnreadCount = convertView.FindViewById<TextView>(Resource.Id.UnreadCount);
                holder.AccountName = convertView.FindViewById<TextView>(Resource.Id.AccountName);
                holder.AdTitle = convertView.FindViewById<TextView>(Resource.Id.AdTitle);
                holder.Image = convertView.FindViewById<ImageView>(Resource.Id.Chat);
                holder.TextLayout = convertView.FindViewById<RelativeLayout>(Resource.Id.Text_layout);
                holder.ImgMore = convertView.FindViewById<ImageView>(Resource.Id.img_more);
                holder.LastMessage = convertView.FindViewById<TextView>(Resource.Id.LastMessage);

                convertView.Tag = holder;
                holder.ImgMore.Tag = holder;

                // Row height is a fraction of the real screen height: a seventh in portrait, a
                // fifth when the screen is not taller than wide. Example: 1080×1920 portrait gives
                // height 274, width round(274×1.3333)=365, image 254×345 and a text margin of 375.
                Point p = context.GetRealScreenSize();

                if (p.Y > p.X)
                {
                    holder.Height = p.Y / 7;
                }
                else
                {
                    holder.Height = p.Y / 5;
                }

                holder.Width = (int)Math.Round(holder.Height * 1.3333);

                var metrics = new DisplayMetrics();
                context.WindowManager.DefaultDisplay.GetMetrics(metrics);

                holder.Image.LayoutParameters.Height = holder.Height - 20;
                holder.Image.LayoutParameters.Width = holder.Width - 20;
                holder.Image.SetScaleType(ImageView.ScaleType.FitCenter);

                holder.TextLayout.SetMinimumHeight(holder.Height);
                holder.TextLayout.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) { LeftMargin = holder.Width + 10 };

                // adlist item
                View adListItem = context.LayoutInflater.Inflate(Resource.Layout.OnlineIndicator, null);
                // The online indicator is a separate layout inflated per row and added into the
                // row's CustomListItem container; its Chat image and ChatStatus text are found
                // there, not in the row layout, and its distance field is hidden.
                holder.OnlineLayout = adListItem.FindViewById<RelativeLayout>(Resource.Id.OnlineLayout);
                holder.Chat = adListItem.FindViewById<ImageView>(Resource.Id.Chat);
                holder.ChatStatus = adListItem.FindViewById<TextView>(Resource.Id.ChatStatus);
                adListItem.FindViewById<TextView>(Resource.Id.Distance).Visibility = ViewStates.Gone;

                var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) { LeftMargin = 0, TopMargin = 0 };

                holder.AdListItem = convertView.FindViewById<RelativeLayout>(Resource.Id.CustomListItem);
                holder.AdListItem.AddView(adListItem, layoutParams);
            }
            else
            {
                holder = convertView.Tag as ChatListViewHolder;
            }

            // The status line shows only when the conversation has a defined status and a text;
            // otherwise it is collapsed, which also hides a status left by a recycled row. Any
            // defined status other than online gets the inactive icon.
            var showOnline = item.StatusValue != ChatStatusType.Undefined && item.StatusText != null;
            holder.OnlineLayout.Visibility = showOnline ? ViewStates.Visible : ViewStates.Gone;

            if (showOnline) {
                holder.ChatStatus.Text = item.StatusText;
                var drawableIconId = item.StatusValue == ChatStatusType.online ? Resource.Drawable.ic_message_active : Resource.Drawable.ic_message_inactive;
                holder.Chat.SetImageDrawable(ResourcesCompat.GetDrawable(context.Resources, drawableIconId, null));
            }

            // Empty text is set explicitly so a recycled row does not keep the previous
            // conversation's message. Example: a date and "hi" show as the local readable date
            // followed by ": hi".
            if (item.LastMessageDate.HasValue && !String.IsNullOrWhiteSpace(item.LastMessage))
                holder.LastMessage.Text = item.LastMessageDate.Value.ToLocalTime().ToReadableDateTime() + ": " + item.LastMessage;
            else
                holder.LastMessage.Text = "";

            // Marked conversations get the selected color, others are reset to transparent so
            // recycling does not carry a mark over.
            var bgColor = ItemsSelected.Contains(item.ConversationId) ? Resource.Color.selected : Resource.Color.transparent;
            holder.AdListItem.SetBackgroundColor(context.Resources.GetColor(bgColor));

            // The placeholder is set before any load so a recycled row never shows the previous
            // conversation's picture, and it stays when there is no image title.
            holder.Image.SetImageResource(Resource.Drawable.ic_no_image);

            if (item.ConversationImgTitle != null) {
                string url = new GetImageUrlQuery()
                {
                    Title = item.ConversationImgTitle,
                    Guid = item.ConversationImgTitle,
                    Width = holder.Width,
                    Height = holder.Height,
                    IsVideo = false.ToString(),
                    Date = item.ConversationImgDate
                }.Execute();

                try
                {
                    // Cancelling the pending request on this ImageView keeps an earlier load for a
                    // previous row from landing after this one. The picture is fitted to the row
                    // box and only shrunk, never enlarged; an exception falls back to the
                    // placeholder.
                    Picasso3Http.With(context).CancelRequest(holder.Image);

                    Picasso3Http.With(context)
                        .Load(url)
                        .Error(Resource.Drawable.ic_no_image)
                        .Resize(holder.Width, holder.Height)
                        .OnlyScaleDown()
                        .Into(holder.Image);
                }
                catch (System.Exception)
                {
                    holder.Image.SetImageResource(Resource.Drawable.ic_no_image);
                }
            }

            // user name
            holder.AccountName.SetText(Html.FromHtml(item.UserName ?? ""), TextView.BufferType.Spannable);

            // unreaded count
            holder.UnreadCount.Text = item.UnreadedCount.ToString();

            // title
            holder.AdTitle.Text = item.ConversationTitle;

            // The badge is shown in red only when there are unread messages; a count of zero
            // collapses it.
            if (item.UnreadedCount > 0)
            {
                holder.UnreadCount.Visibility = ViewStates.Visible;
                holder.UnreadCount.SetBackgroundColor(Color.Red);
            }
            else
                holder.UnreadCount.Visibility = ViewStates.Gone;

            // The menu opens through the touch listener below rather than a click; a new listener
            // is attached on every bind, replacing the one from the row's previous item so the
            // menu acts on the current conversation.
            holder.ImgMore.Clickable = false;

            // Menu order: block or unblock the conversation, then block or unblock the user only
            // when the conversation has a user id, then remove. Example: an unblocked conversation
            // with a blocked user offers BlockChat, UnblockAdvertiser, Remove.
            var actionsList = new List<ChatListAction>();

            if (item.IsBlockedConversation)
                actionsList.Add(ChatListAction.UnblockChat);
            else
                actionsList.Add(ChatListAction.BlockChat);

            if (item.UserId.HasValue)
            {
                if (item.IsBlockedUser)
                    actionsList.Add(ChatListAction.UnblockAdvertiser);
                else
                    actionsList.Add(ChatListAction.BlockAdvertiser);
            }

            actionsList.Add(ChatListAction.Remove);

            // Pairs each action with its localized name for display in the dialog.
            var actions = actionsList.Select(r => new EnumNameModel<ChatListAction>() { Id = r, Name = r.ToResourceString() }).ToList();

            // adapter for menu
            var actionsAdapter = new ArrayAdapter<string>(context, Resource.Layout.DialogItem);

            // click on image context menu
            holder.ImgMore.SetOnTouchListener(new SimpleEnumNameTouchAdapter<ChatListAction>(context, actionsAdapter, actions, settings =>
            {
                // The dialog opens with the first action preselected.
                settings.Selected = 0;
                settings.DialogTitle = Strings.ImageAction_Title;
                settings.OnSelect = action =>
                {
                    switch (action.Id)
                    {
                        case ChatListAction.BlockChat:
                            // Each command runs through TaskExt.RunSafe; failures go to the
                            // activity's validation handling, and on success the chat list is
                            // reloaded unless the activity is finishing. The item captured here is
                            // the one bound to this row when GetView ran.
                            TaskExt.RunSafe(() => new BlockChatConversationCommand()
                            {
                                ConversationId = item.ConversationId
                            }
                            .Execute(error => context.ProceedValidations(error), s =>
                            {
                                if (context.IsFinishing)
                                    return;
                                (context as MainActivity).GotoChatList(true);
                            }));
                            break;
                        case ChatListAction.UnblockChat:
                            TaskExt.RunSafe(() => new UnblockChatConversationCommand()
                            {
                                ConversationId = item.ConversationId
                            }
                            .Execute(error => context.ProceedValidations(error), s =>
                            {
                                if (context.IsFinishing)
                                    return;
                                (context as MainActivity).GotoChatList(true);
                            }));
                            break;
                        case ChatListAction.BlockAdvertiser:
                            // Leaves the selection handler without running anything when the
                            // conversation has no user.
                            if (!item.UserId.HasValue)
                                return;
                            TaskExt.RunSafe(() => new BlockChatUserCommand()
                            {
                                BlockUserId = item.UserId.Value
                            }
                            .Execute(error => context.ProceedValidations(error), s =>
                            {
                                if (context.IsFinishing)
                                    return;
                                (context as MainActivity).GotoChatList(true);
                            }));
                            break;
                        case ChatListAction.UnblockAdvertiser:
                            if (!item.UserId.HasValue)
                                return;
                            TaskExt.RunSafe(() => new UnblockChatUserCommand()
                            {
                                UnblockUserId = item.UserId.Value
                            }
                            .Execute(error => context.ProceedValidations(error), s =>
                            {
                                if (context.IsFinishing)
                                    return;
                                (context as MainActivity).GotoChatList(true);
                            }));
                            break;
                        case ChatListAction.Remove:

                            // Removing asks for confirmation first; the dialog cannot be dismissed
                            // by back or outside taps, and cancel does nothing. Only the positive
                            // button sends HideChatConversationCommand.
                            var dialog = new AlertDialog.Builder(context);

                            dialog.SetTitle(Strings.View_Conversation_AskDeleteTitle);
                            dialog.SetCancelable(false);
                            dialog.SetPositiveButton(Strings.Option_ChatListAction_Remove, (sender, args) =>
                            {
                                TaskExt.RunSafe(() => new HideChatConversationCommand()
                                {
                                    ConversationId = item.ConversationId,
                                }
                                .Execute(error => context.ProceedValidations(error), s =>
                                {
                                    if (context.IsFinishing)
                                        return;
                                    (context as MainActivity).GotoChatList(true);
                                }));
                            });
                            dialog.SetNegativeButton(Strings.Options_Cancel, (sender, args) =>
                            {
                            });
                            dialog.Show();

                            break;
                    }
                };
            }));

            return convertView;
        }

    }

    /// <summary>
    /// Holds the elements of the list view gallery.
    /// </summary>
    public class ChatListViewHolder : Java.Lang.Object
    {
        public TextView AccountName { get; set; }
        public TextView UnreadCount { get; set; }

        public TextView AdTitle { get; set; }

        public ImageView Image { get; set; }

        /// <summary>
        /// Height and Width are computed once when the row is built and reused for layout and for
        /// the image request on every rebind.
        /// </summary>
        public int Height { get; set; }

        public int Width { get; set; }

        public RelativeLayout TextLayout { get; set; }

        public TextView LastMessage { get; set; }

        public RelativeLayout OnlineLayout { get; set; }
        /// <summary>
        /// Chat and ChatStatus belong to the online indicator layout added into AdListItem, not to
        /// the row layout.
        /// </summary>
        public ImageView Chat { get; set; }
        public TextView ChatStatus { get; set; }
        public ImageView ImgMore { get; set; }

        public RelativeLayout AdListItem { get; set; }
    }
}
