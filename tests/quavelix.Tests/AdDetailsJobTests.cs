/*
 * End-to-end tests that drive the app on a simulated device against a local market server and
 * check both the screen dump and the server's in-memory state. Each UI test starts from a reset
 * persisted store, picks English and opens the same car ad from the home list. It then taps and
 * types by element id or quoted visible text, and reads the device's screen text to assert on. The
 * last test skips the device and calls the server's API over HTTP with two cookie-keeping clients,
 * each standing for a separate visitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J5–J8: an ad's details from the home list (a car's Carfax and financing panels), saving it, the
    /// mail form and the report form.
    /// </summary>
    public class AdDetailsJobTests
    {
        /// <summary>
        /// Shared start for the UI tests here. The persisted store is cleared before the server
        /// starts, so saved data from an earlier test cannot change what the app shows. The ad is
        /// then tapped by its quoted title, so it has to be on the home list once the language
        /// screen is passed. Each tap that loads a new screen is followed by Wait before the next
        /// step reads or taps.
        /// </summary>
        private static async Task<AppSession> OpenGolfAsync()
        {
            StaticPersistance.Reset();
            var session = await AppSession.StartServerAsync();
            session.StartApp();
            session.Device.Tap("\"English\"");
            session.Device.Wait();
            session.Device.Tap("\"Volkswagen Golf 7 1.6 TDI\"");
            session.Device.Wait();
            return session;
        }

        [Fact]
        public async Task AnAdOfTheHomeListShowsItsDetailsAndCarPanelsAndIsMailedReportedAndSaved()
        {
            // await using disposes the session when the test ends, even if an assertion throws
            // first.
            await using var s = await OpenGolfAsync();
            var ad = s.Device.Screen();
            Assert.Contains("selectedAd_title  TextView  \"Volkswagen Golf 7 1.6 TDI\"", ad);
            Assert.Contains("selectedAd_price_new  TextView  \"11,500 €\"", ad);
            Assert.Contains("advertisementName  TextView  \"Auto Tirana\"", ad);

            // A car: the vehicle-history panel and the financing button (a quote, then a lead).
            s.Device.Tap("carFaxBtn");
            // The vehicle-history button starts a view intent instead of a screen. Its URL is the
            // server's base URL plus the language segment and ad id 101, and the dump shows it as
            // the intent's data.
            Assert.Contains("VIEW dat=" + s.Server.Url + "en/Carfax/Report/101 }", s.Device.Screen());
            s.Device.Tap("goMogoBtn");
            Assert.Contains("mogoRecomPrice  TextView  \"Recommended price: 256 EUR\"", s.Device.Screen());
            s.Device.Type("mogoClientName", "Ana Berisha");
            s.Device.Type("mogoClientNumber", "0691112233");
            s.Device.Tap("mogoSubmitBtn");
            Assert.Contains("toast: Thank you! We will contact you soon.", s.Device.Screen());
            // Single fails if the submit reached the server zero times or more than once, so one
            // tap must record exactly one lead and one request.
            Assert.Equal("Ana Berisha", s.Server.State.MogoLeads.Single().ClientName);
            var request = s.Server.State.MogoRequests.Single();
            // Comparing tuples checks the ad id and the request status in one assertion.
            Assert.Equal((101L, MogoStatusRequest.Success), (request.AdId, request.RequestStatus));

            s.Device.Tap("btn_sendMessage");
            s.Device.Type("txt_name", "Ana");
            s.Device.Type("txt_email", "ana@example.com");
            s.Device.Type("txt_message", "Is it still for sale?");
            s.Device.Tap("btn_submit");
            Assert.Contains("toast: Your message has been sent.", s.Device.Screen());
            // The mail is picked out by its text, and its recipient must be advertiser 4 rather
            // than anyone tied to the sender.
            Assert.Equal(4, s.Server.State.Mails.Single(m => m.Text == "Is it still for sale?").ToAdvertiserId);

            // Back from another screen, the report form still shows the ad and sends.
            s.Device.Tap("btn_ad_security_alert");
            // Opening the login screen from the drawer and pressing Back makes the report screen
            // show again. The next assertion then checks that it still holds the ad id.
            s.Device.Drawer("left");
            s.Device.Tap("\"Log in\"");
            s.Device.Back();
            Assert.Contains("txtAdId  TextView  \"101\"", s.Device.Screen());
            s.Device.Type("txtName", "Ana");
            s.Device.Type("txtEmail", "ana@example.com");
            s.Device.Type("txtMessage", "The price is too low.");
            s.Device.Tap("btnSendReport");
            var back = s.Device.Screen();
            // After the report is sent the app returns to the ad's details: both the title bar and
            // the title view name the ad.
            Assert.Contains("title: Volkswagen Golf 7 1.6 TDI", back);
            Assert.Contains("selectedAd_title  TextView  \"Volkswagen Golf 7 1.6 TDI\"", back);
            // The stored report URL ends with the ad id and a slug of the title. "Volkswagen Golf
            // 7 1.6 TDI" becomes lowercase, with spaces and dots turned into hyphens.
            Assert.EndsWith("/Ad/101/volkswagen-golf-7-1-6-tdi", s.Server.State.FraudReports.Single().AdUrl);

            // Another ad of the store opens on its own page; back from its report form, its
            // properties are still listed.
            s.Device.Tap("\"Toyota Yaris Hybrid\"");
            s.Device.Wait();
            s.Device.Tap("BtnSecurityNotes");
            s.Device.Back();
            Assert.Contains("[2] Fuel Hybrid", s.Device.Screen());
            s.Device.Back();

            // Saving needs a signed-in advertiser.
            s.Device.Back();
            // The two Backs leave the other ad and then this ad's details. The drawer login signs
            // in the advertiser that the last assertion expects as the saver (id 6), and then the
            // same ad is opened again.
            s.Device.Drawer("left");
            s.Device.Tap("\"Log in\"");
            s.Device.Type("TxtLogin", "john@example.com");
            s.Device.Type("TxtPassword", "john123");
            s.Device.Tap("BtnLogin");
            s.Device.Tap("\"Volkswagen Golf 7 1.6 TDI\"");
            // The Save item's icon shows the saved state: icon_save before the tap,
            // icon_save_active after it.
            Assert.Contains("menu_ad_details_save \"Save\" (image icon_save)", s.Device.Screen());
            s.Device.Menu("menu_ad_details_save");
            Assert.Contains("menu_ad_details_save \"Save\" (image icon_save_active)", s.Device.Screen());
            // IsVisited false marks the record as a save rather than a visit.
            Assert.Contains(s.Server.State.SavedAds, a => a.AdId == 101 && a.AdvertiserId == 6 && !a.IsVisited);
        }

        [Fact]
        public async Task EmptyMailAndReportFormsShowTheFieldErrorsAndSendNothing()
        {
            // Same reset and ad as the first test, so the forms start empty.
            await using var s = await OpenGolfAsync();

            s.Device.Tap("btn_sendMessage");
            // Only a partial e-mail is typed. The e-mail field therefore shows a format error,
            // while the empty name and message show required errors next to their hints.
            s.Device.Type("txt_email", "ana@");
            s.Device.Tap("btn_submit");
            var mail = s.Device.Screen();
            Assert.Contains("txt_name  EditText  \"(hint: Your name) [error: The name is required.]\"", mail);
            Assert.Contains("txt_email  EditText  \"ana@ [error: The e-mail is not valid.]\"", mail);
            Assert.Contains("txt_message  EditText  \"(hint: Message) [error: The message is required.]\"", mail);

            // Back leaves the mail form for the ad's details, where the report button is.
            s.Device.Back();
            s.Device.Tap("btn_ad_security_alert");
            s.Device.Tap("btnSendReport");
            var report = s.Device.Screen();
            Assert.Contains("txtName  EditText  \"(hint: Your name) [error: The name is required.]\"", report);
            // Here the e-mail is empty, so the report form's error is the required one, not the
            // format one seen on the mail form.
            Assert.Contains("txtEmail  EditText  \"(hint: Your email) [error: The e-mail is required.]\"", report);
            Assert.Contains("txtMessage  EditText  \"(hint: Message) [error: The description is required.]\"", report);
            // Both lists are empty, so neither invalid form reached the server.
            Assert.Empty(s.Server.State.Mails);
            Assert.Empty(s.Server.State.FraudReports);
        }

        [Fact]
        public async Task AnAdIsSavedOnlyForItsOwnVisitorAndAVisitIsNoSave()
        {
            // No app is involved here: requests go straight to a fresh server at the address it
            // reports in Url.
            await using var server = await quavelix.Server.MarketServer.StartAsync("http://127.0.0.1:0/");
            // Each client has its own CookieContainer, so a cookie set for one is never sent by
            // the other. That separation is what lets the test see saves kept per visitor.
            using var visitor = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(server.Url) };
            using var other = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(server.Url) };
            // The query's body is the plain text "true" or "false" for whether ad 101 is saved by
            // the calling visitor.
            Task<string> IsSaved(HttpClient client) => client.GetStringAsync("Api/AppIsSavedVisitedAdQuery?AdId=101&IsSaved=true");
            // Sends AdId and IsVisited as a form; bool.ToString yields "True" or "False". adId
            // defaults to 101, the ad every other call uses.
            Task<HttpResponseMessage> Post(HttpClient client, string command, bool isVisited, long adId = 101) =>
                client.PostAsync("Api/" + command, new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("AdId", adId.ToString()),
                    new KeyValuePair<string, string>("IsVisited", isVisited.ToString())
                }));

            (await Post(visitor, "AppSaveOrVisitAdCommand", true)).EnsureSuccessStatusCode();
            // A visit (IsVisited true) does not count as a save.
            Assert.Equal("false", await IsSaved(visitor));

            (await Post(visitor, "AppSaveOrVisitAdCommand", false)).EnsureSuccessStatusCode();
            // The same visitor now saves the ad, and only that visitor's query turns true.
            Assert.Equal("true", await IsSaved(visitor));
            Assert.Equal("false", await IsSaved(other));

            (await Post(visitor, "AppClearVisitedSavedCommand", false)).EnsureSuccessStatusCode();
            // The clear command with IsVisited false drops the save again.
            Assert.Equal("false", await IsSaved(visitor));

            // The unpublished ad 126 cannot be saved.
            var hidden = await Post(visitor, "AppSaveOrVisitAdCommand", false, 126);
            // Saving an unpublished ad is rejected with 400, and the body's validation entry names
            // the AdId field.
            Assert.Equal(HttpStatusCode.BadRequest, hidden.StatusCode);
            Assert.Contains("\"Name\":\"AdId\"", await hidden.Content.ReadAsStringAsync());
        }
    }
}
