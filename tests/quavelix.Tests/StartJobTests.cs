/*
 * These tests cover start-up. The first start shows the splash with the language choice. Choosing
 * English syncs the reference data, which can be read back from the local Categories table, and
 * opens the home list. A second start skips the choice. A server MinAppVersion above the app's
 * version replaces the choice with an update button.
 */
using System.Linq;
using System.Threading.Tasks;
using quavelix.Data.Tables;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J1: the version gate, the language choice with the reference-data sync, and the home list.
    /// </summary>
    public class StartJobTests
    {
        [Fact]
        public async Task FirstStartAsksTheLanguageThenSyncsAndShowsTheHomeList()
        {
            await using var session = await AppSession.StartServerAsync();

            var first = session.StartApp();
            Assert.Contains("SplashActivity", first);
            Assert.Contains("\"English\"", first);

            session.Device.Tap("\"English\"");
            var home = session.Device.Screen();
            Assert.Contains("MainActivity", home);
            Assert.Contains("Volkswagen Golf 7 1.6 TDI", home);
            // The category is read from the local repository, which proves the sync wrote it to
            // the device's database.
            Assert.Contains(new Repository<Categories>().GetAll(), c => c.Title == "Cars");

            // Same data version: straight home, in the language chosen before.
            var second = session.StartApp();
            Assert.Contains("MainActivity", second);
            Assert.Contains("Ads", second);
        }

        [Fact]
        public async Task AServerMinimumAboveTheAppVersionShowsTheUpdateDialog()
        {
            await using var session = await AppSession.StartServerAsync();
            // This is set before StartApp, so the version check on the splash screen already sees
            // it.
            session.Server.State.MinAppVersion = 99;

            var screen = session.StartApp();
            Assert.Contains("SplashActivity", screen);
            Assert.Contains(quavelix.Data.Res.Strings.AppVersionOutdated_UpdateButton, screen);
            // Without the language choice on screen, the update dialog blocks the way past the
            // splash.
            Assert.DoesNotContain("\"English\"", screen);
        }
    }
}
