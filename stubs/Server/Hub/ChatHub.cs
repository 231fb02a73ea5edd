// Stand-in of the marketplace web server: its chat hub at /signalr, speaking the classic ASP.NET
// SignalR 2 protocol (version 1.4) as Microsoft.AspNet.SignalR.Client 2.4.2 uses it: negotiate,
// connect and reconnect over server-sent events or long polling, poll, start, send, ping and
// abort, with one hub, "ChatHub". Written from the client's behaviour and the protocol's public
// description.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quavelix.Data.Notifications;
using quavelix.Server.Api;
using quavelix.Server.Handlers;
using quavelix.Server.State;

namespace quavelix.Server.Hub
{
    /// <summary>
    /// The connections of the signed-in apps. The server calls the app's <c>addEventNotify</c> with
    /// <see cref="Notify"/>; the app calls <c>send</c> and <c>typingMsg</c> (see <see cref="Chat"/>).
    /// </summary>
    public sealed class ChatHub
    {
        public const string HubName = "ChatHub";

        private static readonly ConditionalWeakTable<MarketState, ChatHub> Hubs = new ConditionalWeakTable<MarketState, ChatHub>();

        /// <summary>
        /// The hub of the server that keeps this state.
        /// </summary>
        public static ChatHub For(MarketState state) => Hubs.GetValue(state, s => new ChatHub(s));

        private readonly MarketState _state;

        /// <summary>
        /// By connection token.
        /// </summary>
        private readonly ConcurrentDictionary<string, Connection> _connections = new ConcurrentDictionary<string, Connection>();

        private ChatHub(MarketState state)
        {
            _state = state;
        }

        /// <summary>
        /// The client's KeepAliveTimeout; the server sends an empty message every third of it.
        /// </summary>
        public TimeSpan KeepAliveTimeout { get; set; } = TimeSpan.FromSeconds(20);

        /// <summary>
        /// How long a long poll waits for a message before it answers with none.
        /// </summary>
        public TimeSpan PollTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The advertiser ids of the open connections, one per connection.
        /// </summary>
        public IEnumerable<long> Connected => _connections.Values.Select(c => c.AdvertiserId).ToList();

        /// <summary>
        /// Answers /signalr/{action}. Open streams and polls end when the server stops.
        /// </summary>
        public static void Map(WebApplication app, MarketState state)
        {
            var stopping = app.Lifetime.ApplicationStopping;
            app.Map("/signalr/{action}", (HttpContext http, string action) => For(state).HandleAsync(http, action, stopping));
        }

        /// <summary>
        /// Calls addEventNotify(notification) on every connection of the advertiser.
        /// </summary>
        public void Notify(long advertiserId, ClientNotification notification)
        {
            var json = JsonConvert.SerializeObject(new { H = HubName, M = "addEventNotify", A = new object[] { notification } });
            foreach (var connection in _connections.Values.Where(c => c.AdvertiserId == advertiserId))
                connection.Enqueue(json);
        }

        private async Task HandleAsync(HttpContext http, string action, CancellationToken stopping)
        {
            var query = http.Request.Query;
            string transport = query["transport"];
            switch (action.ToLowerInvariant())
            {
                case "negotiate":
                    await NegotiateAsync(http).ConfigureAwait(false);
                    return;
                case "ping":
                    await ApiEndpoint.WriteAsync(http, StatusCodes.Status200OK, new { Response = "pong" }).ConfigureAwait(false);
                    return;
            }

            string token = query["connectionToken"];
            if (string.IsNullOrEmpty(token) || !_connections.TryGetValue(token, out var connection))
            {
                await ApiEndpoint.WriteAsync(http, StatusCodes.Status403Forbidden, new { Message = "The connection token is not known." }).ConfigureAwait(false);
                return;
            }

            switch (action.ToLowerInvariant())
            {
                case "connect":
                case "reconnect":
                    if (transport == "serverSentEvents")
                        await StreamAsync(http, connection, action == "connect", stopping).ConfigureAwait(false);
                    else if (transport == "longPolling" && action == "connect")
                        await WriteRawAsync(http, Payload(new List<string>(), 0, initialized: true)).ConfigureAwait(false);
                    else if (transport == "longPolling")
                        await PollAsync(http, connection, stopping).ConfigureAwait(false);
                    else
                        await ApiEndpoint.WriteAsync(http, StatusCodes.Status400BadRequest, new { Message = "The transport is not supported." }).ConfigureAwait(false);
                    return;
                case "poll":
                    await PollAsync(http, connection, stopping).ConfigureAwait(false);
                    return;
                case "start":
                    await ApiEndpoint.WriteAsync(http, StatusCodes.Status200OK, new { Response = "started" }).ConfigureAwait(false);
                    return;
                case "send":
                    // The client posts "data={invocation}" form-encoded, without a content type.
                    var body = await new StreamReader(http.Request.Body).ReadToEndAsync().ConfigureAwait(false);
                    QueryHelpers.ParseQuery(body).TryGetValue("data", out var data);
                    await WriteRawAsync(http, Invoke(connection, data)).ConfigureAwait(false);
                    return;
                case "abort":
                    _connections.TryRemove(token, out _);
                    connection.Aborted.Cancel();
                    return;
                default:
                    http.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
            }
        }

        /// <summary>
        /// A connection for the signed-in advertiser of the auth cookie; a visitor is answered 401.
        /// </summary>
        private async Task NegotiateAsync(HttpContext http)
        {
            string connectionData = http.Request.Query["connectionData"];
            var hubs = string.IsNullOrEmpty(connectionData) ? new JArray() : JArray.Parse(connectionData);
            var unknown = hubs.Select(h => (string)h["Name"]).FirstOrDefault(n => !string.Equals(n, HubName, StringComparison.OrdinalIgnoreCase));
            if (unknown != null)
            {
                await ApiEndpoint.WriteAsync(http, StatusCodes.Status500InternalServerError, new { Message = "'" + unknown + "' Hub could not be resolved." }).ConfigureAwait(false);
                return;
            }

            Advertiser advertiser;
            string signInFirst;
            lock (_state.Sync)
            {
                var context = new ApiContext(http, _state, "negotiate", null);
                advertiser = context.CurrentAdvertiser;
                signInFirst = context.T("SignInFirst");
            }
            if (advertiser == null)
            {
                await ApiEndpoint.WriteAsync(http, StatusCodes.Status401Unauthorized, new { Message = signInFirst }).ConfigureAwait(false);
                return;
            }

            var connection = new Connection
            {
                Id = Guid.NewGuid().ToString(),
                Token = Guid.NewGuid().ToString("N"),
                AdvertiserId = advertiser.Id
            };
            _connections[connection.Token] = connection;
            await ApiEndpoint.WriteAsync(http, StatusCodes.Status200OK, new
            {
                Url = "/signalr",
                ConnectionToken = connection.Token,
                ConnectionId = connection.Id,
                KeepAliveTimeout = KeepAliveTimeout.TotalSeconds,
                DisconnectTimeout = 30.0,
                ConnectionTimeout = PollTimeout.TotalSeconds,
                TryWebSockets = false,
                ProtocolVersion = "1.4",
                TransportConnectTimeout = 5.0,
                LongPollDelay = 0.0
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Server-sent events: "initialized", the init message (on connect), then each message as
        /// it comes and an empty one as keep-alive, until the app leaves, aborts or the server stops.
        /// </summary>
        private async Task StreamAsync(HttpContext http, Connection connection, bool initialize, CancellationToken stopping)
        {
            using var end = CancellationTokenSource.CreateLinkedTokenSource(http.RequestAborted, stopping, connection.Aborted.Token);
            http.Response.ContentType = "text/event-stream";
            http.Response.Headers.CacheControl = "no-cache";
            long sent = MessageId(http);
            try
            {
                await EventAsync(http, "initialized", end.Token).ConfigureAwait(false);
                if (initialize)
                    await EventAsync(http, Payload(new List<string>(), sent, initialized: true), end.Token).ConfigureAwait(false);
                while (!end.IsCancellationRequested)
                {
                    var batch = connection.After(sent, out var signal);
                    if (batch.Count > 0)
                    {
                        sent += batch.Count;
                        await EventAsync(http, Payload(batch, sent, false), end.Token).ConfigureAwait(false);
                        continue;
                    }
                    var keepAlive = Task.Delay(TimeSpan.FromTicks(KeepAliveTimeout.Ticks / 3), end.Token);
                    if (await Task.WhenAny(signal, keepAlive).ConfigureAwait(false) == keepAlive)
                        await EventAsync(http, keepAlive.IsCanceled ? null : "{}", end.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (IOException)
            {
                // The app went away mid-write.
            }
        }

        /// <summary>
        /// Long polling: the messages after messageId, waiting for one at most PollTimeout.
        /// </summary>
        private async Task PollAsync(HttpContext http, Connection connection, CancellationToken stopping)
        {
            long after = MessageId(http);
            var batch = connection.After(after, out var signal);
            if (batch.Count == 0)
            {
                using var end = CancellationTokenSource.CreateLinkedTokenSource(http.RequestAborted, stopping, connection.Aborted.Token);
                await Task.WhenAny(signal, Task.Delay(PollTimeout, end.Token)).ConfigureAwait(false);
                batch = connection.After(after, out _);
            }
            await WriteRawAsync(http, Payload(batch, after + batch.Count, false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs a hub invocation {H, M, A, I} and answers its result {I} or error {I, E}.
        /// </summary>
        private string Invoke(Connection connection, string data)
        {
            var invocation = JObject.Parse(data ?? "{}");
            var id = (string)invocation["I"];
            var args = invocation["A"] as JArray ?? new JArray();
            string method = (string)invocation["M"];
            try
            {
                if (!string.Equals((string)invocation["H"], HubName, StringComparison.OrdinalIgnoreCase))
                    throw new ApiException("'" + invocation["H"] + "' Hub could not be resolved.");
                switch (method?.ToLowerInvariant())
                {
                    case "send" when args.Count == 5:
                        lock (_state.Sync)
                            Chat.Send(_state, _state.FindAdvertiser(connection.AdvertiserId), (long)args[0], (string)args[2], (string)args[3], (string)args[4], _state.DefaultLocale);
                        break;
                    case "typingmsg" when args.Count == 1:
                        lock (_state.Sync)
                            Chat.Typing(_state, connection.AdvertiserId, (long)args[0]);
                        break;
                    default:
                        throw new ApiException("'" + method + "' method could not be resolved.");
                }
                return JsonConvert.SerializeObject(new { I = id });
            }
            catch (ApiValidationException e)
            {
                return JsonConvert.SerializeObject(new { I = id, E = e.ModelStates.FirstOrDefault()?.ErrorMessage ?? e.Message });
            }
            catch (ApiException e)
            {
                return JsonConvert.SerializeObject(new { I = id, E = e.Message });
            }
        }

        private static long MessageId(HttpContext http) =>
            long.TryParse(http.Request.Query["messageId"], out var id) ? id : 0;

        /// <summary>
        /// A persistent response: {C: the id of the last message, S: 1 on the init, M: the messages}.
        /// </summary>
        private static string Payload(List<string> messages, long last, bool initialized) =>
            "{\"C\":\"" + last + "\"" + (initialized ? ",\"S\":1" : "") + ",\"M\":[" + string.Join(",", messages) + "]}";

        private static async Task EventAsync(HttpContext http, string data, CancellationToken token)
        {
            if (data == null) return;
            await http.Response.WriteAsync("data: " + data + "\n\n", token).ConfigureAwait(false);
            await http.Response.Body.FlushAsync(token).ConfigureAwait(false);
        }

        private static Task WriteRawAsync(HttpContext http, string json)
        {
            http.Response.ContentType = "application/json; charset=utf-8";
            return http.Response.WriteAsync(json);
        }

        /// <summary>
        /// One app's connection: the messages sent to it, numbered from 1.
        /// </summary>
        private sealed class Connection
        {
            private readonly List<string> _messages = new List<string>();

            private TaskCompletionSource<bool> _signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            public string Id { get; set; }

            public string Token { get; set; }

            public long AdvertiserId { get; set; }

            public CancellationTokenSource Aborted { get; } = new CancellationTokenSource();

            public void Enqueue(string json)
            {
                TaskCompletionSource<bool> signal;
                lock (_messages)
                {
                    _messages.Add(json);
                    signal = _signal;
                    _signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }
                signal.TrySetResult(true);
            }

            /// <summary>
            /// The messages after the id; signal completes when the next one comes.
            /// </summary>
            public List<string> After(long id, out Task signal)
            {
                lock (_messages)
                {
                    signal = _signal.Task;
                    return _messages.Skip((int)Math.Max(0, Math.Min(id, _messages.Count))).ToList();
                }
            }
        }
    }
}
