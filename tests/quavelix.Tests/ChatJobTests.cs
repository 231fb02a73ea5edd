using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quavelix.Data.Notifications;
using quavelix.Data.Shared;
using quavelix.Server.Hub;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J2, J22–J24: the chat list, a conversation in real time over the hub, blocking, and pushes
    /// turned into popups. The device is Arben (seed advertiser 1, owner of ad 102). The other party,
    /// Elira (2), is driven from the test with her own cookies and the real SignalR client: the app's
    /// settings and hub client are static, so a second app cannot run in this process, and a second
    /// device process cannot be pointed at this test's server port.
    /// </summary>
    public class ChatJobTests
    {
        /// <summary>
        /// An advertiser signed in on the server with her own cookies, and her hub connection.
        /// </summary>
        private sealed class Party : IDisposable
        {
            public readonly CookieContainer Cookies = new CookieContainer();
            public readonly HttpClient Http;
            public HubConnection Hub;
            public IHubProxy Proxy;
            public readonly BlockingCollection<ClientNotification> Received = new BlockingCollection<ClientNotification>();

            public Party(string site) => Http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(site) };

            public async Task<HttpResponseMessage> PostAsync(string name, params (string, string)[] form) =>
                await Http.PostAsync("en/Api/" + name, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));

            public async Task ConnectAsync()
            {
                Hub = new HubConnection(Http.BaseAddress.ToString()) { CookieContainer = Cookies, Protocol = new Version(1, 4) };
                Proxy = Hub.CreateHubProxy("ChatHub");
                Proxy.On<ClientNotification>("addEventNotify", Received.Add);
                await Hub.Start();
            }

            public async Task<JToken> GetAsync(string name, string query) =>
                JToken.Parse(await Http.GetStringAsync("en/Api/" + name + "?" + query));

            public ClientNotification Next(string type)
            {
                while (Received.TryTake(out var n, TimeSpan.FromSeconds(10)))
                    if (n.NotificationType == type) return n;
                throw new TimeoutException("no " + type);
            }

            public void Dispose()
            {
                Hub?.Stop();
                Http.Dispose();
            }
        }

        private static async Task<Party> SignInAsync(AppSession s, string email, string password)
        {
            var party = new Party(s.Server.Url);
            (await party.PostAsync("SignInAccountCommand", ("Email", email), ("Password", password), ("RememberMe", "true"))).EnsureSuccessStatusCode();
            return party;
        }

        private static async Task<AppSession> StartSignedInAsync(string email, string password)
        {
            PazarSettings.IsRedirectedToAuthorize = false;
            // Left by an earlier test's app (its statics outlive a device): an open chat, a popup,
            // the push handlers each start adds with +=.
            NotificationData.ConversationId = null;
            NotificationData.OnPriceReduction = null;
            NotificationData.OnSavedSearched = null;
            quavelix.Droid.MainApplication.IsShowingPopup = false;
            quavelix.Droid.MainApplication.PopupWindows.Clear();
            var s = await AppSession.StartServerAsync();
            s.StartApp();
            s.Device.Tap("\"English\"");
            s.Device.Wait();
            s.LogIn(email, password);
            // The app's hub connects in the background once signed in.
            for (int i = 0; i < 300 && !ChatHub.For(s.Server.State).Connected.Contains(PazarSettings.AdvertiserId); i++)
                await Task.Delay(100);
            return s;
        }

        /// <summary>
        /// The screen once it shows the text (what comes over the hub may take a moment).
        /// </summary>
        private static string ScreenWith(AppSession s, string text)
        {
            var screen = s.Device.Screen();
            for (int i = 0; i < 20 && !screen.Contains(text); i++)
            {
                s.Device.Wait();
                screen = s.Device.Screen();
            }
            return screen;
        }

        [Fact]
        public async Task TwoUsersChatInRealTimeUntilOneBlocksTheOther()
        {
            await using var s = await StartSignedInAsync("arben@example.al", "arben123");
            lock (s.Server.State.Sync)
                Assert.NotNull(s.Server.State.FindAdvertiser(1).DeviceToken);
            using var elira = await SignInAsync(s, "elira@example.al", "elira123");
            await elira.ConnectAsync();

            // Elira writes about Arben's ad from its page: Arben's app pops the message up.
            (await elira.PostAsync("AppSendMessageCommand", ("AdId", "102"), ("VisitorName", "Elira Kola"),
                ("VisitorEmail", "elira@example.al"), ("MessageText", "Hello, is the Mercedes still for sale?"))).EnsureSuccessStatusCode();
            var popup = ScreenWith(s, "dialog: Mercedes-Benz C 220 CDI");
            Assert.Contains("dialog: Mercedes-Benz C 220 CDI", popup);
            Assert.Contains("Hello, is the Mercedes still for sale?", popup);
            s.Device.Dialog("negative");

            s.Device.Drawer("left");
            s.Device.Tap("\"Messages\"");
            var list = s.Device.Screen();
            Assert.Contains("Elira Kola", list);
            Assert.Contains("Mercedes-Benz C 220 CDI", list);
            long conversationId;
            lock (s.Server.State.Sync) conversationId = s.Server.State.Conversations.Single().Id;

            // The row's "more" opens its menu alone, not the conversation under it.
            s.Device.Tap("img_more");
            var menu = s.Device.Screen();
            Assert.Contains("title: Messages", menu);
            Assert.Contains("[0] Block chat", menu);
            s.Device.Back();

            s.Device.Tap("\"Elira Kola\"");
            Assert.Contains("Hello, is the Mercedes still for sale?", s.Device.Screen());

            // Elira's message over the hub comes back to her with its Uid and shows on Arben's screen.
            while (elira.Received.TryTake(out _)) { }
            await elira.Proxy.Invoke("send", conversationId, 1L, "Can I see it tomorrow?", null, "uid-elira-1");
            Assert.Equal("uid-elira-1", elira.Next("MessageUpdate").Uid);
            Assert.Contains("Can I see it tomorrow?", ScreenWith(s, "Can I see it tomorrow?"));

            // Arben answers; Elira gets it, and the echo clears Arben's "sending" mark (the date shows).
            s.Device.Type("txtText", "Yes, at ten.");
            s.Device.Tap("btnSend");
            var answer = elira.Next("MessageUpdate");
            Assert.Equal("Yes, at ten.", answer.Message);
            Assert.True(answer.YouIsAddressee);
            Assert.Contains("Yes, at ten. Just now", ScreenWith(s, "Yes, at ten. Just now"));

            // Arben blocks Elira: both apps are told, and her sends are refused.
            s.Device.Menu("BlockUser");
            Assert.Equal(conversationId, elira.Next("Blocked").ConversationId);
            await Assert.ThrowsAnyAsync<Exception>(() => elira.Proxy.Invoke("send", conversationId, 1L, "Hello?", null, "uid-elira-2"));
            var refused = await elira.PostAsync("SendChatMessageCommand", ("ConversationId", conversationId.ToString()), ("Text", "Hello?"));
            Assert.Contains("This conversation is blocked.", await refused.Content.ReadAsStringAsync());
            var blocked = s.Device.Screen();
            Assert.Contains("conversationBlockedMessage", blocked);
            Assert.Contains("btnSend  ImageView (disabled)", blocked);

            // The menu now offers to unblock her, which unblocks both apps.
            string[] MenuItems() => s.Device.Menu().Split(", ").Select(i => i.Split(' ')[0]).ToArray();
            Assert.Contains("UnBlockUser", MenuItems());
            Assert.DoesNotContain("BlockUser", MenuItems());
            s.Device.Menu("UnBlockUser");
            Assert.Equal(conversationId, elira.Next("UnBlocked").ConversationId);
            await elira.Proxy.Invoke("send", conversationId, 1L, "Hello again.", null, "uid-elira-3");
            var unblocked = ScreenWith(s, "Hello again.");
            Assert.Contains("Hello again.", unblocked);
            Assert.DoesNotContain("conversationBlockedMessage", unblocked);
            Assert.Contains("BlockUser", MenuItems());
        }

        [Fact]
        public async Task PushMessagesShowTheirPopupsWhichOpenWhatTheyTellOf()
        {
            await using var s = await StartSignedInAsync("arben@example.al", "arben123");
            using var elira = await SignInAsync(s, "elira@example.al", "elira123");
            (await elira.PostAsync("AppSendMessageCommand", ("AdId", "102"), ("VisitorName", "Elira Kola"),
                ("VisitorEmail", "elira@example.al"), ("MessageText", "Still for sale?"))).EnsureSuccessStatusCode();
            ScreenWith(s, "dialog:");
            s.Device.Dialog("negative");

            s.Device.Push(JsonConvert.SerializeObject(new { pzmessage = JsonConvert.SerializeObject(new { Type = 2, Data = new { AdId = 102, Title = "Price lowered" } }) }));
            s.Device.Push(JsonConvert.SerializeObject(new { pzmessage = JsonConvert.SerializeObject(new { Type = 1, Data = new
                { ConversationId = 1, MessageId = 1, From = "Elira Kola", Message = "Still for sale?", Title = "About the Mercedes" } }) }));
            s.Device.Wait();
            Assert.Contains("dialog: Price lowered", s.Device.Screen());
            s.Device.Dialog("Got it");
            Assert.Contains("Mercedes-Benz C 220 CDI", s.Device.Screen());

            // The chat popup was queued behind it; it opens the conversation.
            Assert.Contains("dialog: About the Mercedes", s.Device.Screen());
            s.Device.Dialog("Got it");
            var chat = s.Device.Screen();
            Assert.Contains("title: Elira Kola", chat);
            Assert.Contains("Still for sale?", chat);

            // With the app closed, pushes become notifications; the last one opens its own ad.
            for (int i = 0; i < 10 && s.Device.Back() != "the app has ended"; i++) { }
            foreach (var (id, title) in new[] { (102, "Price lowered"), (101, "Golf price lowered") })
                s.Device.Push(JsonConvert.SerializeObject(new { pzmessage = JsonConvert.SerializeObject(new { Type = 2, Data = new { AdId = id, Title = title } }) }));
            s.Device.Wait();
            s.Device.Notification();
            Assert.Contains("Volkswagen Golf 7 1.6 TDI", s.Device.Screen());
        }

        [Fact]
        public async Task SendingIsRefusedToStrangersEmptyTextsAndBlockedConversations()
        {
            await using var s = await AppSession.StartServerAsync();
            using var elira = await SignInAsync(s, "elira@example.al", "elira123");
            using var arben = await SignInAsync(s, "arben@example.al", "arben123");
            using var gent = await SignInAsync(s, "gent@example.al", "gent123");
            (await elira.PostAsync("AppSendMessageCommand", ("AdId", "102"), ("VisitorName", "Elira Kola"),
                ("VisitorEmail", "elira@example.al"), ("MessageText", "Hello"))).EnsureSuccessStatusCode();
            Task<HttpResponseMessage> Send(Party party, string text) => party.PostAsync("SendChatMessageCommand", ("ConversationId", "1"), ("Text", text));

            var stranger = await Send(gent, "Hi");
            Assert.Equal(HttpStatusCode.NotFound, stranger.StatusCode);
            Assert.Contains("The conversation was not found.", await stranger.Content.ReadAsStringAsync());
            var empty = await Send(elira, " ");
            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
            Assert.Contains("\"Name\":\"Text\"", await empty.Content.ReadAsStringAsync());

            // Either party's block stops both; lifting it lets messages through again.
            (await elira.PostAsync("BlockChatConversationCommand", ("ConversationId", "1"))).EnsureSuccessStatusCode();
            Assert.Equal(HttpStatusCode.InternalServerError, (await Send(arben, "Hi")).StatusCode);
            (await elira.PostAsync("UnblockChatConversationCommand", ("ConversationId", "1"))).EnsureSuccessStatusCode();
            (await Send(arben, "Hi")).EnsureSuccessStatusCode();
            (await arben.PostAsync("BlockChatUserCommand", ("BlockUserId", "2"))).EnsureSuccessStatusCode();
            Assert.Equal(HttpStatusCode.InternalServerError, (await Send(elira, "Hi?")).StatusCode);
            Assert.True((bool)(await elira.GetAsync("GetChatConversationThemeQuery", "ConversationId=1"))["IsAnyBlocked"]);

            // The hub takes only signed-in apps.
            var hub = new HubConnection(s.Server.Url) { Protocol = new Version(1, 4) };
            hub.CreateHubProxy("ChatHub");
            await Assert.ThrowsAnyAsync<Exception>(() => hub.Start());
        }

        [Fact]
        public async Task HistoryComesInPagesOfOlderMessagesAndTheListFilters()
        {
            await using var s = await AppSession.StartServerAsync();
            using var elira = await SignInAsync(s, "elira@example.al", "elira123");
            (await elira.PostAsync("AppSendMessageCommand", ("AdId", "102"), ("VisitorName", "Elira Kola"),
                ("VisitorEmail", "elira@example.al"), ("MessageText", "Message 0"))).EnsureSuccessStatusCode();
            for (int i = 1; i < 30; i++)
                (await elira.PostAsync("SendChatMessageCommand", ("ConversationId", "1"), ("Text", "Message " + i))).EnsureSuccessStatusCode();

            async Task<JToken> Page(string before) => await elira.GetAsync("GetChatHistoryQuery.ForAppSinceDate",
                "ConversationId=1&PageSize=25" + (before == null ? "" : "&BeforeDate=" + Uri.EscapeDataString(before)));
            string Earliest(JToken page) => page["MessageBlocks"][0]["Messages"][0]["SendDateValue"].ToObject<DateTime>().ToString("o");
            var newest = await Page(null);
            Assert.False((bool)newest["IsLastPage"]);
            Assert.Equal("Message 5", (string)newest["MessageBlocks"][0]["Messages"][0]["Text"]);
            Assert.Equal(25, newest["MessageBlocks"].Sum(b => b["Messages"].Count()));
            var older = await Page(Earliest(newest));
            Assert.True((bool)older["IsLastPage"]);
            Assert.Equal(5, older["MessageBlocks"].Sum(b => b["Messages"].Count()));
            Assert.True((bool)(await Page(Earliest(older)))["IsEmpty"]);

            // Elira started it: hers among the contacted ads, not among her ads'; none unread for her.
            Assert.Single(await elira.GetAsync("GetChatConversationsQuery", "Filter=4"));
            Assert.Empty(await elira.GetAsync("GetChatConversationsQuery", "Filter=5"));
            Assert.Empty(await elira.GetAsync("GetChatConversationsQuery", "Filter=2"));
            (await elira.PostAsync("HideChatConversationCommand", ("ConversationId", "1"))).EnsureSuccessStatusCode();
            Assert.Empty(await elira.GetAsync("GetChatConversationsQuery", "Filter=1"));
        }
    }
}
