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

        /// <summary>
        /// Picks a photo from the gallery into a photo slot of the insert or renew form: a 640x480
        /// JPEG's header, all the stand-in reads of a picture.
        /// </summary>
        public void PickGalleryPhoto(string slot)
        {
            var photo = Path.Combine(DataDir, "photo.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0x00, 0x11, 0x08, 0x01, 0xE0, 0x02, 0x80, 0x03, 0x01, 0x22, 0x00, 0xFF, 0xD9 });
            Device.NextPhoto = photo;
            Device.Tap(slot);
            Device.Dialog("Choose from gallery");
        }

        public async ValueTask DisposeAsync()
        {
            Device?.Dispose();
            await Server.DisposeAsync();
        }
    }
}
