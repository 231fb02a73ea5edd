/*
 * End-to-end account tests drive the app through its device API (tap, type, drawer, menu, back)
 * and assert on the text dump that Screen returns. Each test starts a fresh server and app session
 * through StartAsync, which leaves the app on the sign-in screen. Server-side state is read or
 * altered only while holding State.Sync. Client-side results are checked through the static
 * PazarSettings.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using quavelix.Data.Commands;
using quavelix.Data.Shared;
using quavelix.Server.Handlers;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J18–J21: sign-up with the SMS confirmation, sign-in, the account settings and sign-out.
    /// </summary>
    public class AccountsJobTests
    {
        /// <summary>
        /// Resets two process-wide static PazarSettings flags before the server starts, since a
        /// previous test could have left them changed. It then picks English and opens sign-in from
        /// the left drawer.
        /// </summary>
        private static async Task<AppSession> StartAsync()
        {
            PazarSettings.IsRedirectedToAuthorize = false;
            PazarSettings.CheckUserAd = false;
            var session = await AppSession.StartServerAsync();
            session.StartApp();
            session.Device.Tap("\"English\"");
            session.Device.Drawer("left");
            session.Device.Tap("\"Log in\"");
            return session;
        }

        /// <summary>
        /// Every field but the email is fixed, so a caller can reuse an existing address to provoke
        /// the taken-email error. BtnCreateAccount opens the form and btnCreateAccount, differing
        /// only in case, submits it.
        /// </summary>
        private static void SignUp(AppSession s, string email)
        {
            s.Device.Tap("BtnCreateAccount");
            s.Device.Type("name", "Drita Leka");
            s.Device.Type("email", email);
            s.Device.Type("phone", "0691112233");
            s.Device.Type("password", "drita123");
            s.Device.Tap("btnCreateAccount");
        }

        [Fact]
        public async Task ANewUserSignsUpConfirmsSignsInEditsTheSettingsAndSignsOut()
        {
            // await using disposes the session when the test ends, even after a failed assertion.
            await using var s = await StartAsync();
            SignUp(s, "drita@example.com");
            Assert.Contains("confirmationCode  EditText", s.Device.Screen());
            quavelix.Server.State.Advertiser drita;
            // The lock keeps this read from racing the server's handler threads. The confirmation
            // code is taken from the new advertiser record rather than from an SMS.
            lock (s.Server.State.Sync)
                drita = s.Server.State.Advertisers.Single(a => a.Email == "drita@example.com");
            s.Device.Type("confirmationCode", drita.SmsCode);
            s.Device.Tap("confirm");
            Assert.Contains("title: Ads", s.Device.Screen());

            // Signs in with the email and password that SignUp used, proving the confirmed account
            // now accepts them.
            s.Device.Drawer("left");
            s.Device.Tap("\"Log in\"");
            s.Device.Type("TxtLogin", "drita@example.com");
            s.Device.Type("TxtPassword", "drita123");
            s.Device.Tap("BtnLogin");
            s.Device.Drawer("left");
            var menu = s.Device.Screen();
            Assert.Contains("left_menu_header  TextView  \"Drita Leka\"", menu);
            Assert.Contains("] Sign out", menu);
            Assert.True(PazarSettings.IsLoggedIn);
            // The stored advertiser id must match the record created at sign-up.
            Assert.Equal(drita.Id, PazarSettings.AdvertiserId);

            s.Device.Tap("\"Account settings\"");
            s.Device.Type("txt_skype", "drita.leka");
            s.Device.Tap("btn_submit");
            Assert.Contains("toast: Your settings have been saved.", s.Device.Screen());
            // Leaving for Ads and reopening settings shows the form anew, so the Skype value
            // checked next is the one that was saved, not leftover typed text.
            s.Device.Drawer("left");
            s.Device.Tap("\"Ads\"");
            s.Device.Drawer("left");
            s.Device.Tap("\"Account settings\"");
            Assert.Contains("txt_skype  EditText  \"drita.leka\"", s.Device.Screen());

            s.Device.Menu("action_logout");
            s.Device.Drawer("left");
            var signedOut = s.Device.Screen();
            Assert.Contains("] Log in", signedOut);
            Assert.DoesNotContain("Sign out", signedOut);
            Assert.False(PazarSettings.IsLoggedIn);
            // Sign-out must clear both sides: no server sessions remain, and no PazarAdvAuth
            // cookie is left for the server's host.
            Assert.Empty(s.Server.State.Sessions);
            Assert.DoesNotContain(PazarSettings.GetCookiesCollection(new System.Uri(s.Server.Url).Authority).Cast<System.Net.Cookie>(),
                c => c.Name == "PazarAdvAuth");
        }

        [Fact]
        public async Task SignInShowsTheServersErrorsOnTheFields()
        {
            await using var s = await StartAsync();
            // Submitting empty fields shows both required-field errors from the server on their
            // fields.
            s.Device.Tap("BtnLogin");
            var empty = s.Device.Screen();
            Assert.Contains("[error: The Email field is required.]", empty);
            Assert.Contains("[error: The Password field is required.]", empty);

            s.Device.Type("TxtLogin", "arben@example.al");
            s.Device.Type("TxtPassword", "wrong");
            s.Device.Tap("BtnLogin");
            // The password stays masked, and the server's error is appended to that field.
            Assert.Contains("TxtPassword  EditText  \"••••• [error: The e-mail or password is wrong.]\"", s.Device.Screen());

            // An account whose SMS code is still pending is refused, even with its password.
            lock (s.Server.State.Sync)
                s.Server.State.FindAdvertiser(1).SmsCode = "123456";
            // Only the password is retyped, and the email typed earlier stays. The pending SmsCode
            // set above is therefore the only reason for the refusal.
            s.Device.Type("TxtPassword", "arben123");
            s.Device.Tap("BtnLogin");
            Assert.Contains("[error: Confirm the account with the code sent by SMS first.]", s.Device.Screen());
            Assert.False(PazarSettings.IsLoggedIn);

            // Facebook's answer to a fresh login comes before its profile has loaded.
            s.Device.Tap("BtnFacebook");
            // The drawer header reads the profile name, which shows the app picked it up after the
            // login answer.
            s.Device.Drawer("left");
            Assert.Contains("left_menu_header  TextView  \"Test\"", s.Device.Screen());
            Assert.True(PazarSettings.IsLoggedIn);
        }

        [Fact]
        public async Task ATakenEmailIsShownOnItsFieldAndAWrongSmsCodeKeepsTheAccountUnconfirmed()
        {
            await using var s = await StartAsync();
            SignUp(s, "arben@example.al");
            Assert.Contains("email  EditText  \"arben@example.al [error: 'arben@example.al' is already taken.]\"", s.Device.Screen());

            s.Device.Type("email", "drita@example.com");
            s.Device.Tap("btnCreateAccount");
            // Back on the code screen from another one, OK still sends the code once.
            var confirms = 0;
            // Wraps the real ConfirmSms handler with a counter. Interlocked is used because the
            // handler runs on a server thread.
            s.Server.Handlers.Command<ConfirmSmsAccountCommand, string>((context, command) =>
            {
                Interlocked.Increment(ref confirms);
                return Accounts.ConfirmSms(context, command);
            });
            // Leaves the code screen and comes back with Back, to check that the return does not
            // add a second confirm handler.
            s.Device.Drawer("left");
            s.Device.Tap("\"Log in\"");
            s.Device.Back();
            s.Device.Type("confirmationCode", "000000");
            s.Device.Tap("confirm");
            Assert.Contains("confirmationCode  EditText  \"000000\"", s.Device.Screen());
            // Exactly one request means OK fired once despite the round trip. The wrong code
            // leaves the field filled in and SmsCode still set.
            Assert.Equal(1, confirms);
            lock (s.Server.State.Sync)
                Assert.NotNull(s.Server.State.Advertisers.Single(a => a.Email == "drita@example.com").SmsCode);

            // Back from the code screen shows the create-account form alone.
            s.Device.Back();
            var form = s.Device.Screen();
            Assert.Contains("btnCreateAccount  Button", form);
            Assert.DoesNotContain("confirmationCode", form);
        }
    }
}
