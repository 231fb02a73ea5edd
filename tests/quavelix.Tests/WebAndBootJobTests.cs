using System.Threading.Tasks;
using quavelix.Data.Res;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J32: customer service and the web page (WebFragment through GotoUrl, from J29's e-wallet
    /// steps); J33: the boot delivery that starts BackgroundService.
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

            // The e-wallet steps (J29) of an ad reviewed with PayNet: the button opens its page.
            session.Device.Drawer("left");
            session.Device.Tap("\"" + Strings.Menu_Left_Button_AdsList + "\"");
            InsertAdPayJobTests.InsertPhoneAd(session, withContact: true);
            session.Device.Check("AdOptionGallery");
            session.Device.Tap("BtnPaymentSelect");
            session.Device.Wait();
            session.Device.Type("TxtPassword", "nokia1");
            session.Device.Type("TxtPassword2", "nokia1");
            session.Device.Tap("\"PayNet\"");
            session.Device.Wait();
            Assert.Contains("txtStep3  TextView  \"3. Send the payment to drita@example.com.\"", session.Device.Screen());
            session.Device.Tap("btnCall");

            var page = session.Device.Screen();
            Assert.Contains("navigationWebView", page);
            Assert.Contains("url " + session.Server.Url + "EWallet | PayNet e-wallet", page);

            // Back from another screen, the page shows in the web view made anew.
            session.Device.Drawer("left");
            session.Device.Tap("\"Log in\"");
            session.Device.Back();
            Assert.Contains("url " + session.Server.Url + "EWallet | PayNet e-wallet", session.Device.Screen());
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
