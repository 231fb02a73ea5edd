using System.Threading.Tasks;
using quavelix.Data.Enums;
using quavelix.Droid;
using quavelix.Droid.Fragments;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J32: customer service and the web page (WebFragment through GotoUrl); J33: the boot
    /// delivery that starts BackgroundService.
    /// </summary>
    public class WebAndBootJobTests
    {
        [Fact]
        public async Task CustomerServiceOpensAndTheEwalletButtonLoadsThePageInTheWebView()
        {
            await using var session = await AppSession.StartServerAsync();
            session.StartApp();
            session.Device.Tap("\"English\"");

            session.Device.Drawer("left");
            session.Device.Tap("\"Customer service\"");
            Assert.Contains("title: Customer service", session.Device.Screen());

            // No caller in the app builds the e-wallet steps (PayNet) yet, so the test shows them.
            var main = (MainActivity)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            main.LoadMainFragment(new PaymentInfoFragment { PaymentType = AdPaymentType.PayNet, Email = "buyer@example.com" }, addtoStack: true);
            Assert.Contains("btnCall", session.Device.Screen());
            session.Device.Tap("btnCall");

            var page = session.Device.Screen();
            Assert.Contains("navigationWebView", page);
            Assert.Contains("url " + session.Server.Url + "EWallet | PayNet e-wallet", page);
        }

        [Fact]
        public async Task BootStartsTheBackgroundServiceOnceAndASecondBootDoesNotStartItsThreadAgain()
        {
            await using var session = await AppSession.StartServerAsync();
            session.StartApp();

            var first = session.Device.Boot();
            Assert.StartsWith("boot completed delivered to AlarmReceiver;", first);
            Assert.Contains("BackgroundService", first);
            Assert.Equal(first, session.Device.Boot());
            Assert.DoesNotContain("Error occurred", session.Device.Screen());
        }
    }
}
