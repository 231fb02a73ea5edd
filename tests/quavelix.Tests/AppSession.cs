using System;
using System.IO;
using System.Threading.Tasks;
using AndroidStandIn;
using quavelix.Server;

namespace quavelix.Tests
{
    /// <summary>
    /// The server stand-in on a free port and a device running the app against it, as a person
    /// uses them at the console.
    /// </summary>
    public sealed class AppSession : IAsyncDisposable
    {
        public MarketServer Server { get; private set; }

        public Device Device { get; private set; }

        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "quavelix-device-" + Guid.NewGuid());

        public static async Task<AppSession> StartServerAsync()
        {
            var session = new AppSession { Server = await MarketServer.StartAsync("http://127.0.0.1:0/") };
            PCLAppConfig.ConfigurationManager.AppSettings["SiteUrl"] = session.Server.Url;
            PCLAppConfig.ConfigurationManager.AppSettings["EwalletUrl"] = session.Server.Url + "EWallet";
            PCLAppConfig.ConfigurationManager.AppSettings["MogoApiUrl"] = session.Server.Url + "Mogo/Leads";
            PCLAppConfig.ConfigurationManager.AppSettings["PaymentApiUrl"] = session.Server.Url + "fim/api";
            return session;
        }

        /// <summary>
        /// Starts the app on a new device that keeps this session's data folder, and returns the
        /// first screen.
        /// </summary>
        public string StartApp()
        {
            Device?.Dispose();
            // A longer quiet spell before a command counts as done: the app's work between two
            // requests (SQLite writes, posted UI work) must not pass for idle on a busy machine.
            Device = new Device(DataDir) { Settle = TimeSpan.FromMilliseconds(700) };
            return Device.Start(typeof(quavelix.Droid.MainActivity).Assembly);
        }

        /// <summary>
        /// Signs in through the left menu's Log in form, as a person does.
        /// </summary>
        public void LogIn(string email, string password)
        {
            Device.Drawer("left");
            Device.Tap("\"Log in\"");
            Device.Type("TxtLogin", email);
            Device.Type("TxtPassword", password);
            Device.Tap("BtnLogin");
        }

        public async ValueTask DisposeAsync()
        {
            Device?.Dispose();
            await Server.DisposeAsync();
        }
    }
}
