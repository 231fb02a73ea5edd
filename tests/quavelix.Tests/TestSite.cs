/*
 * Gives the wire-protocol tests a throwaway HTTP endpoint. The static constructor runs once per
 * test run and moves HOME, the database file and the app settings into a fresh temp folder. Each
 * instance takes a free loopback port, listens there and writes that address into the global
 * SiteUrl setting, so only the most recently created site receives client traffic. A background
 * loop records every request, under a lock on Requests, before answering it through the handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using quavelix.Data.Tables;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace quavelix.Tests
{
    /// <summary>
    /// A small HTTP listener on 127.0.0.1 that answers each request through a handler and keeps
    /// what it received. Creating one also points the app's settings, database and site URL at a
    /// fresh temporary folder and at this listener.
    /// </summary>
    public sealed class TestSite : IDisposable
    {
        /// <summary>
        /// The handler's answer supplies the status code, the response body and any Set-Cookie
        /// header values. Serve sends a null body as empty and treats null cookies as none.
        /// </summary>
        public delegate (int Status, string Body, string[] SetCookies) Handler(HttpListenerRequest request, string body);

        /// <summary>
        /// The Guid makes the folder unique to this run, and every TestSite instance shares it.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "quavelix-tests-" + Guid.NewGuid());
        private readonly HttpListener _listener = new HttpListener();
        private readonly Handler _handler;

        public List<(string Method, string Url, string Body, string Cookie)> Requests { get; } =
            new List<(string, string, string, string)>();

        public string Url { get; }

        static TestSite()
        {
            // The folder is created before the database path and settings are pointed into it.
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("HOME", Folder);
            BaseRepository.SetConnectionParams(Path.Combine(Folder, "test.db"));
            quavelix.Data.Helpers.SettingsHelper.InitAppSettings();
        }

        public TestSite(Handler handler)
        {
            _handler = handler;
            // The URL ends with "/" because HttpListener prefixes require a trailing slash.
            Url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            PCLAppConfig.ConfigurationManager.AppSettings["SiteUrl"] = Url;
            // Serve runs unawaited in the background until the listener stops.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // After Dispose closes the listener, GetContextAsync throws, and that ends the
                // loop quietly.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                // The body is read once, because the request stream cannot be re-read. The same
                // string is both recorded and passed to the handler.
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (Requests)
                    Requests.Add((context.Request.HttpMethod, context.Request.Url.PathAndQuery, body,
                        context.Request.Headers["Cookie"]));
                // The request is logged before the handler runs, so Requests already contains it.
                var (status, answer, cookies) = _handler(context.Request, body);
                context.Response.StatusCode = status;
                foreach (var cookie in cookies ?? new string[0])
                    context.Response.Headers.Add("Set-Cookie", cookie);
                var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick a free port. It is then released so the caller can
        /// bind it, or use it as an address with nothing listening.
        /// </summary>
        public static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }
}
