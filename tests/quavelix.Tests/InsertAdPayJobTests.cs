/*
 * UI tests of posting an ad and paying for it, as a guest or as a signed-in advertiser. Shared
 * helpers start the app without signing in, optionally sign in, and fill the insert form up to the
 * review screen. The tests then choose extras and a payment method, and check toasts, screen
 * titles, the generated invoice PDF and the ad, payments and uploads in the server's shared state.
 * Payment results are steered through state, such as BillingApproves or a low balance, and by
 * pointing the payment gateway setting at an address where nothing answers.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using quavelix.Data.Shared;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J11, J12, J26, J28: insert an ad, review its extras and pay (bank-transfer invoice, card,
    /// PayPal).
    /// </summary>
    public class InsertAdPayJobTests
    {
        /// <summary>
        /// Same start as the funds tests but with no sign-in, so the inserting user is a guest
        /// unless SignIn is called.
        /// </summary>
        private static async Task<AppSession> StartAsync()
        {
            PazarSettings.IsRedirectedToAuthorize = false;
            PazarSettings.CheckUserAd = false;
            var session = await AppSession.StartServerAsync();
            session.StartApp();
            session.Device.Tap("\"English\"");
            session.Device.Wait();
            return session;
        }

        /// <summary>
        /// Signs in advertiser 1, whom the approved-payment test expects as the ad's owner.
        /// </summary>
        private static void SignIn(AppSession s)
        {
            s.LogIn("arben@example.al", "arben123");
            s.Device.Wait();
        }

        /// <summary>
        /// Fills the form with a phone ad in Electronics / Mobile phones and goes to its review.
        /// </summary>
        internal static void InsertPhoneAd(AppSession s, bool withContact)
        {
            // The category is picked in two dialogs, a parent and then a child, before the photo
            // and the text fields are filled. Controls with no id of their own are tapped by
            // numeric id.
            s.Device.Tap("insert_ad_btn");
            s.Device.Wait();
            s.Device.Tap("SpnCategory");
            s.Device.Dialog("Electronics");
            s.Device.Dialog("Mobile phones");
            s.Device.Wait();
            s.PickGalleryPhoto("#1005");
            s.Device.Type("TxtAdTitle", "Nokia 3310");
            s.Device.Type("TxtAdDescription", "The battery lasts a week.");
            s.Device.Type("TxtPriceValue", "5000");
            s.Device.Tap("#1001");
            // A signed-in user's form is sent without the guest's location and contact.
            if (withContact)
                FillGuestContact(s);
            s.Device.Tap("BtnReview");
            s.Device.Wait();
        }

        /// <summary>
        /// A guest's location and contact on the insert form.
        /// </summary>
        private static void FillGuestContact(AppSession s)
        {
            s.Device.Tap("SpnLocation");
            s.Device.Dialog("Albania");
            s.Device.Dialog("Durres");
            s.Device.Type("TxtUserName", "Drita Leka");
            s.Device.Type("TxtUserEmail", "drita@example.com");
            s.Device.Type("TxtUserPhone", "0691112233");
        }

        [Fact]
        public async Task AGuestInsertsAnAdReviewsItAndGetsABankTransferInvoice()
        {
            await using var s = await StartAsync();
            InsertPhoneAd(s, withContact: true);
            // Reaching review already stores the ad, unpublished, with no owner (AdvertiserId 0).
            // It sits in category 21, carries the typed price and the guest's e-mail, and has the
            // single uploaded photo.
            Assert.Contains("title: Review your ad", s.Device.Screen());
            Server.State.Ad ad;
            lock (s.Server.State.Sync)
                ad = s.Server.State.Ads.Single(a => a.Title == "Nokia 3310");
            Assert.False(ad.IsPublished);
            Assert.Equal(0, ad.AdvertiserId);
            Assert.Equal(21, ad.CategoryId);
            Assert.Equal(5000m, ad.Price);
            Assert.Equal("drita@example.com", ad.Contact.Email);
            Assert.Equal(s.Server.State.Uploads.Single().Name, Assert.Single(ad.Images));

            // A checked extra makes the ad need payment. The passwords set the guest's password
            // for the ad, which is checked at the end.
            s.Device.Check("AdOptionGallery");
            s.Device.Tap("BtnPaymentSelect");
            s.Device.Wait();
            s.Device.Type("TxtPassword", "nokia1");
            s.Device.Type("TxtPassword2", "nokia1");
            s.Device.Tap("\"Bank transfer\"");
            s.Device.Wait();
            s.Device.Type("txtFirst", "Drita");
            s.Device.Type("txtLast", "Leka");
            s.Device.Tap("btnCreate");
            s.Device.Wait();
            Assert.Contains("btnDownload  Button", s.Device.Screen());
            s.Device.Tap("btnDownload");
            s.Device.Wait();
            // The viewer gets the PDF by path and type. It is Invoice1 because this is the first
            // invoice in a fresh state.
            Assert.Contains("Invoices/Invoice1.pdf typ=application/pdf", s.Device.Screen());

            var pdf = File.ReadAllText(Directory.GetFiles(s.DataDir, "Invoice1.pdf", SearchOption.AllDirectories).Single());
            Assert.StartsWith("%PDF-1.4", pdf);
            Assert.Contains("(To: Drita Leka)", pdf);
            Assert.Contains("(Ad " + ad.Id + ": Nokia 3310)", pdf);
            // The PDF's literal strings carry the recipient, the ad and the total of 240.00.
            Assert.Contains("(Total: 240.00)", pdf);
            Assert.Equal("nokia1", ad.Password);
            // The bank-transfer invoice is unpaid, so the ad stays unpublished.
            Assert.False(ad.IsPublished);
        }

        [Fact]
        public async Task ARejectedAdShowsTheServersErrorsOnItsFields()
        {
            await using var s = await StartAsync();
            s.Device.Tap("insert_ad_btn");
            s.Device.Wait();
            // "12x" gets past the form; the field errors shown next come back from the server's
            // rejection.
            s.Device.Type("TxtPriceValue", "12x");
            s.Device.Tap("BtnReview");
            s.Device.Wait();
            var screen = s.Device.Screen();
            Assert.Contains("SpnCategory  Spinner  \"selected: Select category [error: Choose a category.]", screen);
            Assert.Contains("[error: The Name field is required.]", screen);
            Assert.Contains("[error: The Email field is required.]", screen);
            Assert.Contains("[error: The Phone field is required.]", screen);
            Assert.Contains("[error: The Title field is required.]", screen);
            Assert.Contains("[error: The price is not a number.]", screen);
            Assert.Contains("title: Post an ad", screen);
            // No ad with an id above 126 was stored, so the rejected form created nothing.
            Assert.DoesNotContain(s.Server.State.Ads, a => a.Id > 126);

            // A car ad's types are offered by name.
            s.Device.Tap("SpnCategory");
            s.Device.Dialog("Vehicles");
            s.Device.Dialog("Cars");
            s.Device.Wait();
            // The type spinner is set twice, and the later choice alone stays selected.
            s.Device.Tap("SpnType");
            s.Device.Dialog("Wanted to buy");
            s.Device.Tap("SpnType");
            s.Device.Dialog("Car");
            Assert.Contains("SpnType  Spinner  \"selected: Car (1 items)\"", s.Device.Screen());
            // Back from another screen, the form still lists the car's properties.
            s.Device.Drawer("left");
            s.Device.Tap("\"Log in\"");
            s.Device.Back();

            // Corrected, with one fuel of the check-box list ticked: only that one is kept.
            s.Device.Tap("VehicleMakeSpinner");
            s.Device.Dialog("Toyota");
            s.Device.Tap("propCheckbox");
            s.Device.Dialog("Diesel");
            s.Device.Dialog("OK");
            s.Device.Type("TxtAdTitle", "Toyota Auris");
            s.Device.Type("TxtAdDescription", "One owner.");
            s.Device.Type("TxtPriceValue", "5200");
            s.Device.Tap("#2002");
            FillGuestContact(s);
            s.Device.Check("SwitchHidePhone");
            // Offline, the photo's upload fails: its message is shown and the form is usable again.
            s.PickGalleryPhoto("#1005");
            // The device goes offline only after the photo is picked, so the failure comes from
            // the upload at review. It is back online before the retry.
            s.Device.Online = false;
            s.Device.Tap("BtnReview");
            s.Device.Wait();
            var offline = s.Device.Screen();
            Assert.Contains("toast: Could not upload the photo.", offline);
            Assert.DoesNotContain("progress_text", offline);
            s.Device.Online = true;
            s.Device.Tap("BtnReview");
            s.Device.Wait();
            // Property 2 keeps a single value, "21", so the one ticked fuel is stored and nothing
            // else.
            lock (s.Server.State.Sync)
                Assert.Equal(new[] { "21" }, s.Server.State.Ads.Single(a => a.Title == "Toyota Auris").Props.Where(p => p.PropertyId == 2).Select(p => p.Value));

            // Posted for free, its details show neither Call nor SMS: the phone is hidden.
            s.Device.Tap("BtnPaymentSelect");
            s.Device.Wait();
            s.Device.Type("TxtPassword", "toyota1");
            s.Device.Type("TxtPassword2", "toyota1");
            s.Device.Tap("BtnContinueReview");
            s.Device.Wait();
            s.Device.Tap("\"Toyota Auris\"");
            s.Device.Wait();
            var details = s.Device.Screen();
            Assert.Contains("advertisementName  TextView  \"Drita Leka\"", details);
            // Call and SMS are absent because SwitchHidePhone was checked on the form.
            Assert.DoesNotContain("btn_call", details);
            Assert.DoesNotContain("btn_sms", details);
        }

        [Fact]
        public async Task DeclinedCardAndPayPalPaymentsGoBackAndAnApprovedOneGoesHome()
        {
            await using var s = await StartAsync();
            SignIn(s);
            InsertPhoneAd(s, withContact: false);
            // The highlight extra is what later shows up as the ad's Extras value,
            // ExtSpecialMarking.
            s.Device.Check("AdOptionHighlight");

            // Too little on the balance: the server's message, which names no field of the form, is shown.
            lock (s.Server.State.Sync)
                s.Server.State.FindAdvertiser(1).Balance = 10;
            s.Device.Tap("BtnPaymentSelect");
            s.Device.Wait();
            s.Device.Tap("\"Account balance\"");
            s.Device.Wait();
            Assert.Contains("toast: PaymentType: The balance is too low.", s.Device.Screen());
            s.Device.Back();

            // BillingApproves is still false, so the card page declines and the app returns to the
            // review.
            s.Device.Tap("BtnPaymentSelect");
            s.Device.Wait();
            s.Device.Tap("\"Card\"");
            s.Device.Wait();
            s.Device.Type("cardNumberTextBox", "4111111111111111");
            s.Device.Type("cardCVVCodeTextBox", "123");
            s.Device.Type("carddateTextBox", "12/29");
            s.Device.Tap("saveCardBtn");
            s.Device.Wait();
            var declined = s.Device.Screen();
            Assert.Contains("toast: Payment failed.", declined);
            Assert.Contains("title: Review your ad", declined);

            // The review paid by card once more, its number typed anew.
            void PayByCardAgain()
            {
                s.Device.Tap("BtnPaymentSelect");
                s.Device.Wait();
                s.Device.Tap("\"Card\"");
                s.Device.Wait();
                s.Device.Type("cardNumberTextBox", "4111111111111111");
                s.Device.Tap("saveCardBtn");
                s.Device.Wait();
            }

            // A gateway that cannot be reached fails the payment too, and the failure is reported.
            var gateway = PCLAppConfig.ConfigurationManager.AppSettings["PaymentApiUrl"];
            PCLAppConfig.ConfigurationManager.AppSettings["PaymentApiUrl"] = "http://127.0.0.1:9/fim/api";
            PayByCardAgain();
            var unreachable = s.Device.Screen();
            Assert.Contains("toast: Payment failed.", unreachable);
            Assert.Contains("crashlytics: On TaskExt Error:  + Ex: Connection refused", unreachable);
            PCLAppConfig.ConfigurationManager.AppSettings["PaymentApiUrl"] = gateway;

            s.Device.Tap("BtnPaymentSelect");
            s.Device.Wait();
            s.Device.Tap("\"PayPal\"");
            s.Device.Wait();
            var paypal = s.Device.Screen();
            Assert.Contains("toast: Payment failed.", paypal);
            Assert.Contains("title: Review your ad", paypal);

            // From here the card page approves, so the next card payment succeeds.
            s.Server.State.BillingApproves = true;
            PayByCardAgain();
            var approved = s.Device.Screen();
            Assert.Contains("toast: Payment successful.", approved);
            Assert.Contains("title: Ads", approved);
            // No mail server answers here: the payment's mail is reported as not sent.
            Assert.Contains("crashlytics: On TaskExt Error:  + Ex: Failure sending mail.", approved);
            lock (s.Server.State.Sync)
            {
                var ad = s.Server.State.Ads.Single(a => a.Title == "Nokia 3310");
                // The approved payment publishes the ad under advertiser 1, with the highlight
                // extra.
                Assert.True(ad.IsPublished);
                Assert.Equal(1L, ad.AdvertiserId);
                Assert.Equal(Data.Enums.PaymentReason.ExtSpecialMarking, ad.Extras);
                // The declined, unreached and PayPal payments stay unpaid.
                Assert.Equal(3, s.Server.State.Payments.Count(p => p.AdId == ad.Id && !p.IsPaid));
            }
        }
    }
}
