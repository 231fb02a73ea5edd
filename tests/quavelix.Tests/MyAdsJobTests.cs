/*
 * End-to-end tests for My ads, the edit screen and the renewal form drive the app on a simulated
 * device against an in-process test server. Each test taps, types and checks controls, then reads
 * the device's screen dump as plain text. Under the state's Sync lock, the tests also read or
 * change the server's ads, advertisers, payments and settings. StartAsync gives every test the
 * same starting point: static persistence and two settings flags are reset, then the server and
 * app start, English is picked and, by default, the user logs in. EditFirstOfMyAds then opens the
 * edit screen for the first row of My ads.
 */
using System.Linq;
using System.Threading.Tasks;
using quavelix.Data.Bindings;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Server.State;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J13–J15: My ads, the edit screen (remove, quick renewal, change and renew) and the renewal form.
    /// </summary>
    public class MyAdsJobTests
    {
        /// <summary>
        /// Statics are reset before the server starts, so values left by an earlier test in the
        /// same process cannot carry over. Passing false leaves the app as a guest on the home
        /// list.
        /// </summary>
        private static async Task<AppSession> StartAsync(bool signIn = true)
        {
            StaticPersistance.Reset();
            PazarSettings.IsRedirectedToAuthorize = false;
            PazarSettings.CheckUserAd = false;
            var s = await AppSession.StartServerAsync();
            s.StartApp();
            // A quoted argument names a control by its shown text; a bare one names it by its id.
            s.Device.Tap("\"English\"");
            s.Device.Wait();
            if (signIn)
            {
                s.LogIn("arben@example.al", "arben123");
                s.Device.Wait();
            }
            return s;
        }

        /// <summary>
        /// The edit button is tapped without an index, so it acts on the list's first row: ad 102
        /// at first, and ad 107 once 102 has been removed.
        /// </summary>
        private static void EditFirstOfMyAds(AppSession s)
        {
            s.Device.Drawer("left");
            s.Device.Tap("\"My ads\"");
            s.Device.Wait();
            // The edit screen's radio choice only takes effect when btnNext is tapped, so callers
            // check a radio and then tap Next.
            s.Device.Tap("btnMyAdEdit");
            s.Device.Wait();
        }

        [Fact]
        public async Task MyAdsListsTheUsersAdsOneIsRemovedAnotherChangedAndRenewed()
        {
            await using var s = await StartAsync();
            s.Device.Drawer("left");
            s.Device.Tap("\"My ads\"");
            s.Device.Wait();
            var list = s.Device.Screen();
            Assert.Contains("title: My ads", list);
            // Arben's five ads, the newest (102, Mercedes) first.
            Assert.Equal(5, list.Split('\n').Count(l => l.Contains("Views: 0 Emails: 0 Shown in lists:")));
            // The first row's image URL starts with the running server's Url, so the list loads
            // its photos from this test server.
            Assert.Contains("[0] image " + s.Server.Url + "Image/9ba2ae7d-c8e0-5cf5-8c20-0f6c2f2d43e2/", list);

            s.Device.Tap("btnMyAdEdit");
            s.Device.Wait();
            s.Device.Check("radio_remove");
            s.Device.Tap("btnNext");
            s.Device.Wait();
            Assert.Contains("toast: Your ad has been removed.", s.Device.Screen());
            // The removal is checked in the server's state as well as by the toast, so a toast
            // shown without the delete would still fail the test.
            lock (s.Server.State.Sync)
                Assert.Null(s.Server.State.FindAd(102));

            EditFirstOfMyAds(s);
            // Change and renew opens the insert form, prefilled with the ad's current title.
            s.Device.Check("radio_change_renew");
            s.Device.Tap("btnNext");
            s.Device.Wait();
            Assert.Contains("TxtAdTitle  EditText  \"Yamaha MT-07\"", s.Device.Screen());
            s.Device.Type("TxtAdTitle", "Yamaha MT-07 ABS");
            s.Device.Type("TxtUserPhone", "0692223344");
            // The ad's two photos fill the first slots; a third comes from the gallery.
            s.PickGalleryPhoto("#3015");
            // Offline, the photo's upload fails and the form is usable again.
            s.Device.Online = false;
            // With the device offline, the review tap fails during the photo upload.
            s.Device.Tap("BtnReview");
            s.Device.Wait();
            // No progress_text left on screen means the failed upload hid the progress and gave
            // the form back to the user.
            Assert.DoesNotContain("progress_text", s.Device.Screen());
            s.Device.Online = true;
            // Back online, the same tap is tried again and this time the upload and the update
            // succeed.
            s.Device.Tap("BtnReview");
            s.Device.Wait();
            lock (s.Server.State.Sync)
            {
                Assert.Equal("Yamaha MT-07 ABS", s.Server.State.FindAd(107).Title);
                // Single() requires exactly one stored upload, which proves the failed offline
                // attempt stored nothing; that upload's name must be among ad 107's images.
                Assert.Contains(s.Server.State.Uploads.Single().Name, s.Server.State.FindAd(107).Images);
            }
            Assert.Contains("title: Review your ad", s.Device.Screen());
            // The review and payment are the insert's (AdPrice 0: posted for free).
            s.Device.Tap("BtnPaymentSelect");
            s.Device.Wait();
            Assert.Contains("toast: Your ad has been posted.", s.Device.Screen());
            // The details' Call dials the ad's renewed phone, not the account's.
            s.Device.Tap("\"Yamaha MT-07 ABS\"");
            s.Device.Wait();
            s.Device.Tap("btn_call");
            // The call intent carries the number typed into TxtUserPhone during the renewal.
            Assert.Contains("act=android.intent.action.CALL dat=tel:0692223344", s.Device.Screen());
        }

        [Fact]
        public async Task AGuestsAdNeedsItsPasswordAndAnotherAccountsAdAsksToLogIn()
        {
            await using var s = await StartAsync(false);
            // Ad 900 has a Password and no AdvertiserId, so it is edited by password rather than
            // by the signed-in account.
            lock (s.Server.State.Sync)
                s.Server.State.Ads.Add(new Ad
                {
                    Id = 900, Title = "Biçikletë malore", Description = "Biçikletë 26 inç.", CategoryId = 4, LocationId = 2,
                    Price = 9000, Currency = "ALL", CreateDate = s.Server.State.Now, Password = "ana123"
                });
            s.Device.Drawer("left");
            s.Device.Tap("\"Ads\"");
            s.Device.Wait();
            s.Device.Tap("\"Biçikletë malore\"");
            s.Device.Wait();
            s.Device.Tap("btn_ad_edit");
            s.Device.Wait();
            // A wrong password is rejected with a field error, and the ad stays on the server.
            s.Device.Type("listingPassword", "wrong");
            s.Device.Check("radio_remove");
            s.Device.Tap("btnNext");
            s.Device.Wait();
            Assert.Contains("[error: The ad password is wrong.]", s.Device.Screen());
            lock (s.Server.State.Sync)
                Assert.NotNull(s.Server.State.FindAd(900));

            // The ad's details answer late, as over a network: after the pages that asked again on
            // the way home are detached, which then do not report the removed ad's 404.
            s.Server.Handlers.QueryAsync<GetAdIndexQuery, GetAdIndexQuery.AdDetailContainer>(async (context, query) =>
            {
                // The one-second delay comes before the lock is taken, so the waiting reply does
                // not hold the state while other requests are handled.
                await Task.Delay(1000);
                lock (s.Server.State.Sync)
                    return Server.Handlers.Ads.AdIndex(context, query);
            });
            // radio_remove is still checked from the failed try, so only the password is typed
            // again.
            s.Device.Type("listingPassword", "ana123");
            s.Device.Tap("btnNext");
            s.Device.Wait();
            var removed = s.Device.Screen();
            Assert.Contains("toast: Your ad has been removed.", removed);
            // The late 404 for the removed ad must not surface as the unknown-error message.
            Assert.DoesNotContain(Strings.Error_Unknown, removed);
            lock (s.Server.State.Sync)
                Assert.Null(s.Server.State.FindAd(900));

            // This ad belongs to an account, and the app is signed out, so the edit screen offers
            // a login button instead of Next.
            s.Device.Tap("\"Volkswagen Golf 7 1.6 TDI\"");
            s.Device.Tap("btn_ad_edit");
            s.Device.Wait();
            var other = s.Device.Screen();
            Assert.Contains("btnLogin  Button", other);
            Assert.DoesNotContain("btnNext", other);
        }

        [Fact]
        public async Task AQuickRenewalWithoutAPriceIsFreeAndOtherwisePaid()
        {
            await using var s = await StartAsync();
            lock (s.Server.State.Sync)
            {
                // The setting is stored as a string; "0" makes the first quick renewal free.
                s.Server.State.SystemSettings["QuickRenewalPrice"] = "0";
                s.Server.State.FindAdvertiser(1).Balance = 500;
            }
            EditFirstOfMyAds(s);
            s.Device.Check("radio_quickrenewal");
            s.Device.Tap("btnNext");
            s.Device.Wait();
            Assert.Contains("toast: Payment successful.", s.Device.Screen());
            lock (s.Server.State.Sync)
            {
                // A quick renewal moves CreateDate to the server's Now, so the ad counts as new
                // again.
                Assert.True(s.Server.State.Now - s.Server.State.FindAd(102).CreateDate < System.TimeSpan.FromMinutes(1));
                // From here on, a quick renewal costs 200 and goes through payment.
                s.Server.State.SystemSettings["QuickRenewalPrice"] = "200";
            }

            EditFirstOfMyAds(s);
            s.Device.Check("radio_quickrenewal");
            s.Device.Tap("btnNext");
            s.Device.Wait();
            // The payment choice shows the advertiser's balance of 500 set above.
            Assert.Contains("TextView  \"Account balance (500 ALL)\"", s.Device.Screen());
            s.Device.Tap("\"Account balance (500 ALL)\"");
            s.Device.Wait();
            lock (s.Server.State.Sync)
            {
                // Paying from the balance takes 200 off the 500, leaving 300.
                Assert.Equal(300, s.Server.State.FindAdvertiser(1).Balance);
                // Single() proves the free renewal recorded no payment for ad 102; only the paid
                // one exists, and it is marked paid.
                Assert.True(s.Server.State.Payments.Single(p => p.AdId == 102).IsPaid);
            }

            // Paid by phone (J29): the call steps with the number and the code; the button calls.
            EditFirstOfMyAds(s);
            s.Device.Check("radio_quickrenewal");
            s.Device.Tap("btnNext");
            s.Device.Wait();
            s.Device.Tap("\"Phone\"");
            s.Device.Wait();
            var call = s.Device.Screen();
            Assert.Contains("txtStep1  TextView  \"1. Call 0692000300.\"", call);
            // The code is read from the last payment, which is the one the phone choice has just
            // created.
            Assert.Contains("txtStep3  TextView  \"3. When asked, enter the code " + s.Server.State.Payments.Last().CallGeneratedId + ".\"", call);
            s.Device.Tap("btnCall");
            // The call button hands a CALL intent to another app, with the same number shown in
            // step 1.
            Assert.Contains("intent to another app: Intent { act=android.intent.action.CALL dat=tel:0692000300 }", s.Device.Screen());
        }

        [Fact]
        public async Task MyAdsLoadTheNextPageAtTheEndAndAPullToRefreshStartsOver()
        {
            await using var s = await StartAsync();
            // The 20 added ads are dated 30 days or more in the past, so they sort after the
            // user's five; that makes 25 ads in all.
            lock (s.Server.State.Sync)
                for (var i = 0; i < 20; i++)
                    s.Server.State.Ads.Add(new Ad
                    {
                        Id = 900 + i, Title = "Libër " + i, Description = "Libër.", CategoryId = 4, LocationId = 2, AdvertiserId = 1,
                        CreateDate = s.Server.State.Now.AddDays(-30 - i)
                    });
            s.Device.Drawer("left");
            s.Device.Tap("\"My ads\"");
            s.Device.Wait();
            // Each ad row contains "Shown in lists:", so counting those lines counts the rows.
            int Rows() => s.Device.Screen().Split('\n').Count(l => l.Contains("Shown in lists:"));
            // The first page holds 20 rows.
            Assert.Equal(20, Rows());
            s.Device.Scroll("AdsListView");
            s.Device.Wait();
            // Scrolling to the end loads the remaining five: 20 + 5 = 25.
            Assert.Equal(25, Rows());
            s.Device.Refresh("AdsSwipeRefreshLayout");
            s.Device.Wait();
            // Pull to refresh starts again from page 1, so only 20 rows remain.
            Assert.Equal(20, Rows());
        }
    }
}
