/*
 * Keeps a SignalR connection to the site's ChatHub and turns its addEventNotify pushes into calls
 * on the static NotificationData callbacks. Connect retries Init every ten seconds until a
 * connection starts, but only while the user is logged in. Init builds a new connection carrying
 * the advertiser id and the stored cookies, and wires a Closed handler that waits and then
 * reconnects. The proxy and connection are static, so all instances and the static SendMsg and
 * TypingMsg share whatever Init created last.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using quavelix.Data.Helpers;
using quavelix.Data.Queries;
using quavelix.Data.Shared;
using Android.Runtime;

namespace quavelix.Data.Notifications
{
    [Preserve(AllMembers = true)]
    public class ChatHubClient
    {
        /// <summary>
        /// Set by Init. SendMsg and TypingMsg fail, returning false, while it is still null.
        /// </summary>
        private static IHubProxy Proxy;
        private static HubConnection _hubConnection;

        /// <summary>
        /// Returns at once when the user is not logged in. Otherwise it loops until Init returns
        /// true, waiting 10000 ms between tries, so the task does not complete while the server
        /// stays unreachable.
        /// </summary>
        public async Task Connect()
        {
            if (PazarSettings.IsLoggedIn)
                while (!await Init().ConfigureAwait(false))
                    await Task.Delay(10000).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the current cookies for the site's host to the live connection, for example after
        /// they change. It does nothing when no connection exists yet. Cookies are looked up by
        /// uri.Authority, which includes a non-default port.
        /// </summary>
        public static void AuthUser()
        {
            Uri uri = new Uri(SettingsHelper.SiteUrl);
            var Cookies = PazarSettings.GetCookiesCollection(uri.Authority);
            _hubConnection?.CookieContainer.Add(uri, Cookies);
        }

        public async Task<bool> Init()
        {
            try
            {
                // Each call replaces the static connection and proxy. The advertiser id travels as
                // the UserId query-string parameter.
                _hubConnection = new HubConnection(SettingsHelper.SiteUrl, new Dictionary<string, string> {{"UserId", PazarSettings.AdvertiserId.ToString()}});

                // Pins the protocol version the client announces to 1.4.
                _hubConnection.Protocol = new Version(1, 4);
                // The container must exist before the cookies are added to it below.
                _hubConnection.CookieContainer = new System.Net.CookieContainer();
                Uri uri = new Uri(SettingsHelper.SiteUrl);
                var Cookies = PazarSettings.GetCookiesCollection(uri.Authority);
                _hubConnection.CookieContainer.Add(uri, Cookies);

                _hubConnection.TraceLevel = TraceLevels.All;

                _hubConnection.StateChanged += change => { };
                _hubConnection.Error += exception => { };
                _hubConnection.Received += s => { };
                // On close, this blocks its thread for ten seconds and then reconnects only if the
                // connection is still disconnected. An error while reading the state also leads to
                // a reconnect. Reconnecting goes through Connect, so a logged-out user is not
                // reconnected.
                _hubConnection.Closed += () =>
                {
                    Task.Delay(10000).Wait();
                    var reconnect = true;
                    try
                    {
                        if (_hubConnection != null && _hubConnection.State != ConnectionState.Disconnected)
                            reconnect = false;
                    }
                    catch (Exception)
                    {
                    }

                    if (reconnect)
                        new ChatHubClient().Connect().Wait();
                };

                // The proxy and its handlers must be set up before Start, because SignalR only
                // subscribes hubs created before the connection starts.
                Proxy = _hubConnection.CreateHubProxy("ChatHub");

                // The type is matched against Enums.ClientNotificationType names as text, and
                // types not listed here are ignored.
                Proxy.On<ClientNotification>("addEventNotify", notification =>
                {
                    if (notification.NotificationType == Enums.ClientNotificationType.MessageUpdate
                            .ToString())
                    {
                        // Every message update goes to OnMessage, with a missing ConversationId
                        // passed as 0. A missing SendDate becomes local time here but UTC in the
                        // global call below.
                        NotificationData.OnMessage?.Invoke(new GetChatMessagesQuery.Response
                        {
                            Messages = new List<GetChatMessagesQuery.Response.MessageItem>
                            {
                                new GetChatMessagesQuery.Response.MessageItem
                                {
                                    From = notification.MessageFrom,
                                    IsYour               = !notification.YouIsAddressee,
                                    Text                 = notification.Message,
                                    MessageId            = notification.MessageId,
                                    HasText              = true,
                                    SendDateValue        = notification.SendDate ?? DateTime.Now,
                                    Uid                  = notification.Uid
                                }
                            }
                        }, notification.ConversationId ?? 0, notification.Uid, notification.Sender, notification.Message);
                        // Fires only for new messages outside the open conversation. With
                        // conversation 5 open, a new message in 7 reaches OnGlobalMessage, while
                        // an edit (IsUpdate) or a message in 5 does not.
                        if (NotificationData.ConversationId != notification.ConversationId
                            && !notification.IsUpdate)
                            NotificationData.OnGlobalMessage?.Invoke(new GetChatMessagesQuery.Response
                                {
                                    Messages = new List<GetChatMessagesQuery.Response.MessageItem>
                                    {
                                        new GetChatMessagesQuery.Response.MessageItem
                                        {
                                            From = notification.MessageFrom,
                                            IsYour = !notification.YouIsAddressee,
                                            Text = notification.Message,
                                            MessageId = notification.MessageId,
                                            HasText = true,
                                            SendDateValue = notification.SendDate ?? DateTime.UtcNow,
                                            Uid = notification.Uid
                                        }
                                    }
                                }, notification.ConversationId ?? 0, notification.Uid, notification.Sender,
                                notification.Message, notification.Title, false);
                    }
                    else if (
                        notification.NotificationType == Enums.ClientNotificationType.Blocked.ToString())
                    {
                        // Block and unblock events reach Blocked only for the conversation
                        // currently open.
                        if (NotificationData.ConversationId == notification.ConversationId)
                            NotificationData.Blocked?.Invoke(notification.ConversationId, true);
                    }
                    else if (notification.NotificationType ==
                             Enums.ClientNotificationType.UnBlocked.ToString())
                    {
                        if (NotificationData.ConversationId == notification.ConversationId)
                            NotificationData.Blocked?.Invoke(notification.ConversationId, false);
                    }
                    else if (notification.NotificationType == Enums.ClientNotificationType.ContactListUpdate.ToString())
                    {
                        // A contact list change also refreshes the unread badge.
                        NotificationData.UpdateMessageBadge?.Invoke();
                        NotificationData.ContactListUpdate?.Invoke();
                    }
                    else if (notification.NotificationType == Enums.ClientNotificationType.UnreadedUpdate.ToString())
                    {
                        NotificationData.UpdateMessageBadge?.Invoke();
                    }
                });
                await _hubConnection.Start().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any failure, including one during Start, shows only as false, which makes
                // Connect retry.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calls the hub method "send" with its arguments in this order, which must match the
        /// server method. Any failure, including having no proxy yet, returns false.
        /// </summary>
        public static async Task<bool> SendMsg(long ConversationId, long WhoSendId, string Text, string ImageGuid,
            string uid)
        {
            try
            {
                await Proxy.Invoke("send", ConversationId, WhoSendId, Text, ImageGuid, uid).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tells the hub that the user is typing in the given conversation, and returns false on
        /// any failure.
        /// </summary>
        public static async Task<bool> TypingMsg(long conversationId)
        {
            try
            {
                await Proxy.Invoke("typingMsg", conversationId).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Payload of addEventNotify, bound by property name. NotificationType holds the name of an
    /// Enums.ClientNotificationType value.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ClientNotification
    {
        public string NotificationType { get; set; }

        public string MessageFrom { get; set; }

        public string MessageId { get; set; }

        public bool IsUpdate { get; set; }

        public long? ConversationId { get; set; }

        public bool YouIsAddressee { get; set; }

        public string Sender { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public DateTime? SendDate { get; set; }

        public string Uid { get; set; }
    }
}
