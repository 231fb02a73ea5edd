// Stand-in of the marketplace web server: the chat between advertisers (the conversations that
// AppSendMessageCommand starts), its queries and commands, and what the chat hub tells the apps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Notifications;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;
using quavelix.Server.Api;
using quavelix.Server.Hub;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// A signed-in advertiser sees the conversations he is a party of (not those he hid). While
    /// either party has blocked the conversation, or either has blocked the other, no message can
    /// be sent in it. Each new message goes over the hub to both parties: to the addressee as new,
    /// to the sender's apps as an update carrying the Uid his app gave it.
    /// </summary>
    public static class Chat
    {
        public static void Register(HandlerRegistry registry)
        {
            registry.Query<GetChatConversationsQuery, List<GetChatConversationsQuery.Response>>(Conversations);
            registry.Query<GetChatConversationThemeQuery, GetChatConversationThemeQuery.Response>(Theme);
            registry.Query<GetChatHistoryQuery.ForAppSinceDate, GetChatHistoryQuery.Response>(History);
            registry.Query<GetChatMessagesQuery, List<GetChatMessagesQuery.Response>>(Messages);
            registry.Query<GetUnreadedCountByAllConversationsQuery, GetUnreadedCountByAllConversationsQuery.Response>((context, query) =>
            {
                var me = context.RequireAdvertiser();
                var count = context.State.Conversations.Where(c => IsParty(c, me.Id) && !c.HiddenBy.Contains(me.Id)).Sum(c => Unread(c, me.Id));
                return new GetUnreadedCountByAllConversationsQuery.Response { HasUnreaded = count > 0, UnreadedCount = count };
            });
            registry.Command<SendChatMessageCommand, string>((context, command) =>
            {
                Send(context.State, context.RequireAdvertiser(), command.ConversationId, command.Text, command.ImageGuid, command.Uid, context.Locale);
                return "";
            });
            registry.Command<SetChatMessageStatusCommand, string>(SetRead);
            registry.Command<HideChatConversationCommand, string>((context, command) =>
            {
                var me = context.RequireAdvertiser();
                var conversation = Find(context.State, me.Id, command.ConversationId, context.Locale);
                if (!conversation.HiddenBy.Contains(me.Id))
                    conversation.HiddenBy.Add(me.Id);
                return "";
            });
            registry.Command<BlockChatConversationCommand, string>((context, command) => BlockConversation(context, command.ConversationId, true));
            registry.Command<UnblockChatConversationCommand, string>((context, command) => BlockConversation(context, command.ConversationId, false));
            registry.Command<BlockChatUserCommand, string>((context, command) => BlockUser(context, command.BlockUserId, true));
            registry.Command<UnblockChatUserCommand, string>((context, command) => BlockUser(context, command.UnblockUserId, false));
        }

        private static bool IsParty(Conversation conversation, long advertiserId) =>
            conversation.FromAdvertiserId == advertiserId || conversation.ToAdvertiserId == advertiserId;

        private static long Partner(Conversation conversation, long advertiserId) =>
            conversation.FromAdvertiserId == advertiserId ? conversation.ToAdvertiserId : conversation.FromAdvertiserId;

        private static int Unread(Conversation conversation, long advertiserId) =>
            conversation.Messages.Count(m => m.SenderId != advertiserId && !m.IsRead);

        public static bool IsBlocked(MarketState state, Conversation conversation) =>
            conversation.BlockedBy.Count > 0
            || (state.FindAdvertiser(conversation.FromAdvertiserId)?.BlockedUserIds.Contains(conversation.ToAdvertiserId) ?? false)
            || (state.FindAdvertiser(conversation.ToAdvertiserId)?.BlockedUserIds.Contains(conversation.FromAdvertiserId) ?? false);

        /// <summary>
        /// The conversation, when the advertiser is one of its parties; otherwise 404.
        /// </summary>
        public static Conversation Find(MarketState state, long advertiserId, long conversationId, string locale) =>
            state.Conversations.FirstOrDefault(c => c.Id == conversationId && IsParty(c, advertiserId))
            ?? throw new ApiException(state.Text("ChatNotFound", locale), 404);

        /// <summary>
        /// The ad's title, or the store's name for a conversation with a store.
        /// </summary>
        private static string Title(MarketState state, Conversation conversation) =>
            state.FindAd(conversation.AdId)?.Title ?? state.StoreOfAdvertiser(conversation.ToAdvertiserId)?.Name;

        private static string ImageDate(Ad ad) =>
            ad != null && ad.Images.Count > 0 ? ad.CreateDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : null;

        private static string StatusText(ApiContext context, Advertiser advertiser) =>
            advertiser == null || advertiser.ChatStatus == ChatStatusType.Undefined ? null : context.T("ChatStatus_" + advertiser.ChatStatus);

        /// <summary>
        /// Newest first, narrowed by Filter (an unknown filter: all).
        /// </summary>
        public static List<GetChatConversationsQuery.Response> Conversations(ApiContext context, GetChatConversationsQuery query)
        {
            var me = context.RequireAdvertiser();
            var state = context.State;
            var rows = new List<GetChatConversationsQuery.Response>();
            foreach (var conversation in state.Conversations.Where(c => IsParty(c, me.Id) && !c.HiddenBy.Contains(me.Id)))
            {
                var partner = state.FindAdvertiser(Partner(conversation, me.Id));
                var ad = state.FindAd(conversation.AdId);
                var store = ad == null ? state.StoreOfAdvertiser(conversation.ToAdvertiserId) : null;
                var last = conversation.Messages.OrderBy(m => m.Date).LastOrDefault();
                var row = new GetChatConversationsQuery.Response
                {
                    ConversationId = conversation.Id,
                    UserId = partner?.Id,
                    ConversationImgTitle = ad?.Images.FirstOrDefault() ?? store?.Logo,
                    ConversationImgDate = ImageDate(ad),
                    ConversationTitle = Title(state, conversation),
                    IsBlockedConversation = conversation.BlockedBy.Contains(me.Id),
                    IsBlockedUser = partner != null && me.BlockedUserIds.Contains(partner.Id),
                    LastMessageDate = last?.Date,
                    LastMessage = last?.Text,
                    Status = partner?.ChatStatus.ToString(),
                    StatusValue = partner?.ChatStatus ?? ChatStatusType.Undefined,
                    StatusText = StatusText(context, partner),
                    UnreadedCount = Unread(conversation, me.Id),
                    UserName = partner?.Name
                };
                bool shown;
                switch (query.Filter)
                {
                    case ChatConversationFilter.Unreaded: shown = row.UnreadedCount > 0; break;
                    case ChatConversationFilter.Online: shown = Listings.IsChatOnline(partner); break;
                    case ChatConversationFilter.ContactedAds: shown = conversation.FromAdvertiserId == me.Id && ad != null; break;
                    case ChatConversationFilter.MyAds: shown = conversation.ToAdvertiserId == me.Id && ad != null; break;
                    case ChatConversationFilter.Blocked: shown = IsBlocked(state, conversation); break;
                    case ChatConversationFilter.Store: shown = ad == null; break;
                    default: shown = true; break;
                }
                if (shown)
                    rows.Add(row);
            }
            return rows.OrderByDescending(r => r.LastMessageDate).ToList();
        }

        /// <summary>
        /// The header of a conversation: its ad (or the partner's store) and the block states.
        /// </summary>
        public static GetChatConversationThemeQuery.Response Theme(ApiContext context, GetChatConversationThemeQuery query)
        {
            var me = context.RequireAdvertiser();
            var state = context.State;
            var conversation = Find(state, me.Id, query.ConversationId, context.Locale);
            var partner = state.FindAdvertiser(Partner(conversation, me.Id));
            var ad = state.FindAd(conversation.AdId);
            var store = partner != null ? state.StoreOfAdvertiser(partner.Id) : null;
            var currency = ad != null ? state.FindCurrency(ad.Currency) : null;
            return new GetChatConversationThemeQuery.Response
            {
                ConversationId = conversation.Id,
                IsAdNull = ad == null,
                AdId = ad?.Id ?? 0,
                AdTitle = ad != null ? new NameWithLink { Name = ad.Title, Link = context.SiteUrl + context.UrlLocale + "ad/" + ad.Id } : null,
                AdImgTitle = ad?.Images.FirstOrDefault(),
                AdImgDate = ImageDate(ad),
                AdPrice = ad?.Price != null ? Listings.PriceText(context, ad.Price.Value) + " " + (currency != null ? context.T(currency.Display) : ad.Currency) : null,
                IsStore = store != null,
                UserLogin = store?.Login,
                UserImgTitle = store?.Logo,
                UserName = store?.Name ?? partner?.Name,
                UserId = partner?.Id,
                StatusValue = partner?.ChatStatus ?? ChatStatusType.Undefined,
                StatusText = StatusText(context, partner),
                IsBlockedConversation = conversation.BlockedBy.Contains(me.Id),
                IsBlockedUser = partner != null && me.BlockedUserIds.Contains(partner.Id),
                IsBlockedByPartner = partner != null && (conversation.BlockedBy.Contains(partner.Id) || partner.BlockedUserIds.Contains(me.Id)),
                IsAnyBlocked = IsBlocked(state, conversation)
            };
        }

        /// <summary>
        /// The PageSize (25 unless told) newest messages sent before BeforeDate (all when null),
        /// oldest first, in blocks by day. IsEmpty when there is none; IsLastPage when no older ones
        /// are left.
        /// </summary>
        public static GetChatHistoryQuery.Response History(ApiContext context, GetChatHistoryQuery.ForAppSinceDate query)
        {
            var me = context.RequireAdvertiser();
            var conversation = Find(context.State, me.Id, query.ConversationId, context.Locale);
            var older = conversation.Messages.Where(m => query.BeforeDate == null || m.Date < query.BeforeDate.Value).OrderBy(m => m.Date).ToList();
            int size = query.PageSize > 0 ? query.PageSize.Value : 25;
            var page = older.Skip(Math.Max(0, older.Count - size)).ToList();
            return new GetChatHistoryQuery.Response
            {
                IsEmpty = page.Count == 0,
                IsLastPage = older.Count <= size,
                MessageBlocks = page.GroupBy(m => m.Date.Date).Select(day => Block(context, me.Id, day.ToList())).ToList()
            };
        }

        /// <summary>
        /// The messages of MessageIds ("12" or "12,13") in the advertiser's conversations, as one
        /// block; none found: an empty list.
        /// </summary>
        public static List<GetChatMessagesQuery.Response> Messages(ApiContext context, GetChatMessagesQuery query)
        {
            var me = context.RequireAdvertiser();
            var ids = (query.MessageIds ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => long.TryParse(id, out var n) ? n : 0).ToList();
            var messages = context.State.Conversations.Where(c => IsParty(c, me.Id)).SelectMany(c => c.Messages)
                .Where(m => ids.Contains(m.Id)).OrderBy(m => m.Date).ToList();
            return messages.Count == 0 ? new List<GetChatMessagesQuery.Response>() : new List<GetChatMessagesQuery.Response> { Block(context, me.Id, messages) };
        }

        private static GetChatMessagesQuery.Response Block(ApiContext context, long me, List<ChatMessage> messages)
        {
            var day = messages[0].Date.Date;
            var today = context.State.Now.Date;
            return new GetChatMessagesQuery.Response
            {
                IsHistory = true,
                MessageBlockName = day == today ? context.T("Today") : day == today.AddDays(-1) ? context.T("Yesterday")
                    : day.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
                Messages = messages.Select(m => new GetChatMessagesQuery.Response.MessageItem
                {
                    MessageId = m.Id.ToString(CultureInfo.InvariantCulture),
                    Uid = m.Uid,
                    From = context.State.FindAdvertiser(m.SenderId)?.Name,
                    IsYour = m.SenderId == me,
                    IsReaded = m.IsRead,
                    IsHistory = true,
                    Text = m.Text,
                    HasText = !string.IsNullOrEmpty(m.Text),
                    ImageGuid = m.ImageGuid,
                    HasImage = m.ImageGuid != null,
                    SendDateValue = m.Date,
                    SendDate = m.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
                    SendTime = m.Date.ToString("HH:mm", CultureInfo.InvariantCulture)
                }).ToList()
            };
        }

        /// <summary>
        /// A message from the sender in the conversation (the hub's send and SendChatMessageCommand):
        /// refused while the conversation is blocked; a text or an image is required.
        /// </summary>
        public static ChatMessage Send(MarketState state, Advertiser sender, long conversationId, string text, string imageGuid, string uid, string locale)
        {
            var conversation = Find(state, sender.Id, conversationId, locale);
            if (IsBlocked(state, conversation))
                throw new ApiException(state.Text("ChatBlocked", locale));
            if (string.IsNullOrWhiteSpace(text) && string.IsNullOrWhiteSpace(imageGuid))
                throw new ApiValidationException(nameof(SendChatMessageCommand.Text), state.Text("ChatMessageRequired", locale));
            var message = new ChatMessage
            {
                Id = state.NextId(state.Conversations.SelectMany(c => c.Messages), m => m.Id),
                SenderId = sender.Id,
                Text = text,
                ImageGuid = string.IsNullOrWhiteSpace(imageGuid) ? null : imageGuid,
                Uid = uid,
                Date = state.Now
            };
            conversation.Messages.Add(message);
            Delivered(state, conversation, message);
            return message;
        }

        /// <summary>
        /// Tells both parties of a new message over the hub (a conversation's first message also
        /// makes the addressee's list reload), and shows the conversation again to whoever hid it.
        /// </summary>
        public static void Delivered(MarketState state, Conversation conversation, ChatMessage message)
        {
            conversation.HiddenBy.Clear();
            var sender = state.FindAdvertiser(message.SenderId);
            var hub = ChatHub.For(state);
            foreach (var party in new[] { conversation.FromAdvertiserId, conversation.ToAdvertiserId })
            {
                hub.Notify(party, new ClientNotification
                {
                    NotificationType = nameof(ClientNotificationType.MessageUpdate),
                    ConversationId = conversation.Id,
                    MessageId = message.Id.ToString(CultureInfo.InvariantCulture),
                    MessageFrom = sender?.Name,
                    Sender = sender?.Name,
                    Title = Title(state, conversation),
                    Message = message.Text,
                    SendDate = message.Date,
                    Uid = message.Uid,
                    YouIsAddressee = party != message.SenderId,
                    IsUpdate = party == message.SenderId
                });
                if (party != message.SenderId && conversation.Messages.Count == 1)
                    hub.Notify(party, new ClientNotification { NotificationType = nameof(ClientNotificationType.ContactListUpdate) });
            }
        }

        /// <summary>
        /// Tells the partner that the advertiser is typing (the app ignores it).
        /// </summary>
        public static void Typing(MarketState state, long advertiserId, long conversationId)
        {
            var conversation = Find(state, advertiserId, conversationId, state.DefaultLocale);
            ChatHub.For(state).Notify(Partner(conversation, advertiserId), new ClientNotification
            {
                NotificationType = nameof(ClientNotificationType.WrittingMessage),
                ConversationId = conversation.Id
            });
        }

        /// <summary>
        /// The addressee has read the message (the sender's own call changes nothing).
        /// </summary>
        public static string SetRead(ApiContext context, SetChatMessageStatusCommand command)
        {
            var me = context.RequireAdvertiser();
            var message = context.State.Conversations.Where(c => IsParty(c, me.Id)).SelectMany(c => c.Messages).FirstOrDefault(m => m.Id == command.MessageId)
                          ?? throw new ApiException(context.T("ChatMessageNotFound"), 404);
            if (message.SenderId != me.Id)
                message.IsRead = true;
            return "";
        }

        private static string BlockConversation(ApiContext context, long conversationId, bool block)
        {
            var me = context.RequireAdvertiser();
            var conversation = Find(context.State, me.Id, conversationId, context.Locale);
            conversation.BlockedBy.Remove(me.Id);
            if (block)
                conversation.BlockedBy.Add(me.Id);
            TellBlockState(context.State, conversation);
            return "";
        }

        private static string BlockUser(ApiContext context, long userId, bool block)
        {
            var me = context.RequireAdvertiser();
            var state = context.State;
            if (state.FindAdvertiser(userId) == null || userId == me.Id)
                throw new ApiException(context.T("ChatUserNotFound"), 404);
            me.BlockedUserIds.Remove(userId);
            if (block)
                me.BlockedUserIds.Add(userId);
            foreach (var conversation in state.Conversations.Where(c => IsParty(c, me.Id) && IsParty(c, userId)))
                TellBlockState(state, conversation);
            return "";
        }

        /// <summary>
        /// Blocked or UnBlocked to both parties' apps, as the conversation now stands.
        /// </summary>
        private static void TellBlockState(MarketState state, Conversation conversation)
        {
            var type = IsBlocked(state, conversation) ? ClientNotificationType.Blocked : ClientNotificationType.UnBlocked;
            foreach (var party in new[] { conversation.FromAdvertiserId, conversation.ToAdvertiserId })
                ChatHub.For(state).Notify(party, new ClientNotification { NotificationType = type.ToString(), ConversationId = conversation.Id });
        }
    }
}
