/*
 * UI tests of the funds screens: adding funds, invoices, VIP plans, saved cards and VIP
 * management. Each test turns off two static settings, signs in through the app and moves between
 * screens with the left drawer. Assertions combine screen dumps with the server's shared state,
 * which the tests lock through its Sync object around every read and change. Some steps replace a
 * server handler to count calls or make them fail. The counting wrappers still call the built-in
 * Funds handler, so the app sees normal results.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using quavelix.Data.Enums;
using quavelix.Data.Shared;
using quavelix.Server.State;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J25, J27, J30, J31: add funds, saved cards, the invoices list and VIP.
    /// </summary>
    public class FundsJobTests
    {
        /// <summary>
        /// The two settings are static, so they are set before the server starts and stay set for
        /// every later step of the session.
        /// </summary>
        private static async Task<AppSession> SignInAsync(string email, string password)
        {
            PazarSettings.IsRedirectedToAuthorize = false;
            PazarSettings.CheckUserAd = false;
            var session = await AppSession.StartServerAsync();
            session.StartApp();
            session.Device.Tap("\"English\"");
            session.Device.Wait();
            session.LogIn(email, password);
            session.Device.Wait();
            return session;
        }

        /// <summary>
        /// Drawer navigation: opens the left drawer, taps the menu item by its quoted visible text
        /// and waits for the screen to load.
        /// </summary>
        private static void Open(AppSession s, string menuItem)
        {
            s.Device.Drawer("left");
            s.Device.Tap("\"" + menuItem + "\"");
            s.Device.Wait();
        }

        [Fact]
        public async Task AUserSeesTheBalanceGetsATopUpInvoiceWalksTheVipPlansDownloadsAnInvoiceAndTopsUpByCard()
        {
            // The shared state's own row is added under the lock, because the running server reads
            // the same lists.
            await using var s = await SignInAsync("arben@example.al", "arben123");
            // A guest's ad bank invoice: the top-up invoice must take another number.
            lock (s.Server.State.Sync)
                s.Server.State.BankInvoices.Add(new BankInvoice { Id = 1, Name = "Drita Leka", Amount = 240 });

            Open(s, "Add funds");
            // The balance starts at 1500. Only the later card top-up of 100 changes it, to 1600;
            // the unpaid 250 bank-transfer invoice adds nothing.
            Assert.Contains("user_amount  TextView  \"1500\"", s.Device.Screen());
            s.Device.Type("editText2", "250");
            s.Device.Tap("\"Bank transfer\"");
            s.Device.Tap("btnSubmit");
            s.Device.Wait();
            // The invoice is read once and kept: its Id names the PDF files and sets the id of the
            // ad payment added later.
            StoreInvoice invoice;
            lock (s.Server.State.Sync)
                invoice = s.Server.State.StoreInvoices.Single();
            // The bank-transfer top-up is stored for advertiser 1 as 250 and unpaid.
            Assert.Equal((1L, 250m, AdPaymentType.BankTransfer, false),
                (invoice.AdvertiserId, invoice.Sum, invoice.PaymentMethod, invoice.IsPaid));
            Assert.Contains("title: Invoice created", s.Device.Screen());
            s.Device.Tap("btnDownload");
            s.Device.Wait();
            // The viewer is given a content URI of the app's FileProvider, not a file:// one.
            Assert.Contains("dat=content://al.galladex.fileprovider/", s.Device.Screen());
            // The PDF is searched for by name anywhere under the app's data folder. Single fails
            // if it is missing or duplicated. It is deleted afterwards, so the later download from
            // the invoices list must create it again.
            var created = Directory.GetFiles(s.DataDir, "Invoice" + invoice.Id + ".pdf", SearchOption.AllDirectories).Single();
            // PDF literal strings sit in parentheses, which is why the amount and the name are
            // matched with them.
            Assert.Contains("(250 ALL)", File.ReadAllText(created));
            Assert.Contains("(Arben Hoxha)", File.ReadAllText(created));
            File.Delete(created);

            Open(s, "Upgrade to VIP");
            s.Device.Tap("\"6 months\"");
            s.Device.Tap("upgrateToVipButton");
            s.Device.Wait();
            var payment = s.Device.Screen();
            // The 6-month plan costs 900 ALL, and the saved-card option is unchecked because the
            // user has no card yet.
            Assert.Contains("pricetopay  TextView  \"900 ALL\"", payment);
            Assert.Contains("[ ] Saved card", payment);
            // PayPal: the PayPal page declines, and the choice of payment shows again.
            s.Device.Tap("#" + (int)AdPaymentType.PayPal);
            s.Device.Tap("buttonGoToPay");
            s.Device.Wait();
            var paypal = s.Device.Screen();
            Assert.Contains("toast: Payment failed.", paypal);
            Assert.Contains("pricetopay  TextView  \"900 ALL\"", paypal);
            // Bank transfer: the VIP screen that the back stack re-creates is replaced before its plans load.
            s.Device.Tap("#" + (int)AdPaymentType.BankTransfer);
            s.Device.Tap("buttonGoToPay");
            s.Device.Wait();
            var bank = s.Device.Screen();
            Assert.Contains("title: Invoice created", bank);
            Assert.DoesNotContain("progress_overlay", bank);
            Assert.DoesNotContain("crashlytics", bank);

            Open(s, "Add funds");
            s.Device.Tap("gotopayment");
            s.Device.Wait();
            // The invoices list shows the 250 top-up as Unpaid, because nothing has paid it.
            Assert.Contains("Unpaid", s.Device.Screen());
            s.Device.Tap("txt_downloadinvoice");
            s.Device.Wait();
            // The file deleted earlier is found again, so this download wrote a new PDF.
            var pdf = Directory.GetFiles(s.DataDir, "Invoice" + invoice.Id + ".pdf", SearchOption.AllDirectories).Single();
            var text = File.ReadAllText(pdf);
            Assert.StartsWith("%PDF", text);
            Assert.Contains("(250 ALL)", text);
            // The menu's Add funds over the invoices list: the Add funds screen that it re-creates throws nothing.
            Open(s, "Add funds");
            Assert.DoesNotContain("crashlytics", s.Device.Screen());
            s.Device.Tap("gotopayment");
            s.Device.Wait();

            // A card top-up on the approving card page: an unpaid ad payment has the invoice's number.
            var adPayment = new Payment { Id = invoice.Id + 1, AdId = 126, AdvertiserId = 1, PaymentType = AdPaymentType.Card, Amount = 200 };
            lock (s.Server.State.Sync)
            {
                s.Server.State.Payments.Add(adPayment);
                // With BillingApproves set, the simulated card page approves the next card
                // payment.
                s.Server.State.BillingApproves = true;
            }
            // Back on Add funds from the invoices list, one OK makes one invoice.
            s.Device.Back();
            s.Device.Wait();
            s.Device.Type("editText2", "100");
            s.Device.Tap("\"Card\"");
            s.Device.Tap("btnSubmit");
            s.Device.Wait();
            Assert.Contains("toast: Payment successful.", s.Device.Screen());
            lock (s.Server.State.Sync)
            {
                // Two invoices means the OK tap made exactly one more. The balance is 1500 + 100 =
                // 1600.
                Assert.Equal(2, s.Server.State.StoreInvoices.Count);
                Assert.Equal(1600m, s.Server.State.FindAdvertiser(1).Balance);
                Assert.False(adPayment.IsPaid || s.Server.State.FindAd(126).IsPublished);
            }

            // The top-up settings fail to load: Add funds opens with the box unchecked, nothing thrown.
            s.Server.Handlers.Query<Data.Queries.GetRecurentAddFundsInfoQuery, Data.Queries.GetRecurentAddFundsInfoQuery.Response>((context, query) =>
                throw new Server.Api.ApiException("Unavailable"));
            Open(s, "Add funds");
            var funds = s.Device.Screen();
            Assert.Contains("switch_On_Auto_Pay__check_box  CheckBox  \"[ ] Turn on automatic top-up\"", funds);
            Assert.DoesNotContain("crashlytics", funds);

            // VIP by saved card with no card yet, on a bank whose cards are typed in the form.
            var cardsSent = 0;
            s.Server.Handlers.Command<Data.Commands.AddCardSecureCommand, string>((context, command) =>
            {
                cardsSent++;
                return Server.Handlers.Funds.AddCardSecure(context, command);
            });
            lock (s.Server.State.Sync)
                s.Server.State.SystemSettings["PaymentProvider"] = "Halkbank";
            Open(s, "Upgrade to VIP");
            s.Device.Tap("\"6 months\"");
            s.Device.Tap("upgrateToVipButton");
            s.Device.Wait();
            s.Device.Tap("\"Saved card\"");
            s.Device.Tap("buttonGoToPay");
            s.Device.Wait();
            // A slash typed twice is dropped; without a CVV the card is not sent.
            s.Device.Type("cardnumber", "4111111111111111");
            // Typed as "12//29", it is shown as "12/29" because the doubled slash is dropped.
            s.Device.Type("carddate", "12//29");
            s.Device.Tap("saveCardBtn");
            s.Device.Wait();
            var form = s.Device.Screen();
            Assert.Contains("carddate  EditText  \"12/29\"", form);
            Assert.Contains("[error: CVV is required.]", form);
            // No command was counted, so the missing CVV stopped the card in the app before any
            // request.
            Assert.Equal(0, cardsSent);
            s.Device.Type("cvv", "123");
            s.Device.Tap("saveCardBtn");
            s.Device.Wait();
            // The card saved, the choice of payment goes on with the plan's price.
            Assert.Contains("pricetopay  TextView  \"900 ALL\"", s.Device.Screen());
            // Back on the form, a second card is sent once.
            s.Device.Back();
            s.Device.Wait();
            s.Device.Type("cardnumber", "5555555555554444");
            s.Device.Type("cvv", "321");
            // An expiry typed as "0130", with no slash, is still accepted.
            s.Device.Type("carddate", "0130");
            s.Device.Tap("saveCardBtn");
            s.Device.Wait();
            // Two sends: one from the first card with its CVV and one from this form. A repeated
            // send would make it three.
            Assert.Equal(2, cardsSent);
            s.Device.Tap("#" + (int)AdPaymentType.SavedCard);
            s.Device.Tap("buttonGoToPay");
            s.Device.Wait();
            // Paying with the saved card finishes the 6-month plan on the spot.
            Assert.Contains("toast: Your account updated to VIP", s.Device.Screen());
            lock (s.Server.State.Sync)
                Assert.Equal((true, (Data.Models.VipPlans?)Data.Models.VipPlans.SixMonths), (s.Server.State.FindAdvertiser(1).IsVip, s.Server.State.FindAdvertiser(1).VipPlan));
        }

        [Fact]
        public async Task ACardFromTheApprovedBankPageIsListedSetDefaultAndRemovedAndADeclinedOneEdited()
        {
            // A local alias for the shared state, which every later step locks.
            await using var s = await SignInAsync("arben@example.al", "arben123");
            var state = s.Server.State;
            Open(s, "Upgrade to VIP");
            s.Device.Tap("\"1 month\"");
            s.Device.Tap("upgrateToVipButton");
            s.Device.Wait();
            s.Device.Tap("\"Saved card\"");
            s.Device.Tap("buttonGoToPay");
            s.Device.Wait();
            // Adding a card creates a card request on the server. Its token, read next, links the
            // posted bank form to this user.
            s.Device.Tap("addcardbtn");
            s.Device.Wait();
            string token;
            lock (state.Sync)
            {
                token = state.CardRequests.Single().Token;
                // Card 1, ending 4444, is already saved. The list therefore shows two cards once
                // the posted card is approved.
                state.SavedCards.Add(new SavedCard { Id = 1, AdvertiserId = 1, Number = "5555555555554444", ExpirationDateMonth = "01", ExpirationDateYear = "29" });
            }
            var form = new Dictionary<string, string>
            {
                ["Token"] = token, ["Number"] = "4111 1111 1111 1111", ["ExpirationDateMonth"] = "12",
                ["ExpirationDateYear"] = "28", ["CvvCode"] = "123"
            };
            // A plain HttpClient posts the card straight to the server's bank page, as the bank's
            // own form would, with spaces in the number.
            using var bank = new HttpClient();
            var declined = await bank.PostAsync(s.Server.Url + "Bank/AddCard", new FormUrlEncodedContent(form));
            // BillingApproves is still false, so the card is declined and SavedCards keeps its
            // single entry.
            Assert.Contains("Declined", await declined.Content.ReadAsStringAsync());
            lock (state.Sync)
            {
                Assert.Single(state.SavedCards);
                state.BillingApproves = true;
            }
            // The same token and form are posted again, and now the card is added.
            var added = await bank.PostAsync(s.Server.Url + "Bank/AddCard", new FormUrlEncodedContent(form));
            Assert.Contains("Card added", await added.Content.ReadAsStringAsync());

            Open(s, "Saved cards");
            var list = s.Device.Screen();
            Assert.Contains("**** **** **** 4444", list);
            Assert.Contains("**** **** **** 1111", list);
            // The set-default tap makes card 1 the only default card.
            s.Device.Tap("setdefaultCardBtn");
            s.Device.Wait();
            lock (state.Sync)
                Assert.Equal(new[] { 1L }, state.SavedCards.Where(c => c.IsDefault).Select(c => c.Id));
            // Both rows are bound again: each shows its own card's label.
            list = s.Device.Screen();
            Assert.Contains("**** **** **** 4444 Default", list);
            Assert.Contains("**** **** **** 1111 Set as default card", list);

            // The rebound row asks once, and Yes removes its card alone.
            s.Device.Tap("deleteBtn");
            s.Device.Dialog("Yes");
            s.Device.Wait();
            list = s.Device.Screen();
            Assert.DoesNotContain("dialog:", list);
            Assert.Contains("toast: Card removed.", list);
            Assert.DoesNotContain("4444", list);
            lock (state.Sync)
            {
                Assert.Equal("4111111111111111", state.SavedCards.Single().Number);
                // Card 9 is added already failed, so the list offers "Edit card" for it.
                state.SavedCards.Add(new SavedCard { Id = 9, AdvertiserId = 1, Number = "5105105105105100", ExpirationDateMonth = "03", ExpirationDateYear = "27", IsFailed = true });
            }

            // A declined card's edit form shows its number and expiry; saved with a CVV, it is no longer failed.
            Open(s, "Saved cards");
            s.Device.Tap("\"Edit card\"");
            s.Device.Wait();
            var edit = s.Device.Screen();
            Assert.Contains("cardNumberTextBox  EditText  \"5105105105105100\"", edit);
            // The stored month and year are joined as MM/YY in the expiry field.
            Assert.Contains("carddateTextBox  EditText  \"03/27\"", edit);
            s.Device.Type("cardCVVCodeTextBox", "321");
            s.Device.Tap("saveCardBtn");
            s.Device.Wait();
            SavedCard edited;
            lock (state.Sync)
                edited = state.SavedCards.Single(c => c.Id == 9);
            // Saving with a CVV stores the CVV and clears IsFailed.
            Assert.Equal(("321", false), (edited.CvvCode, edited.IsFailed));
            // Back on the list, the card's row is built afresh: no longer the declined card's Edit card.
            s.Device.Back();
            s.Device.Wait();
            Assert.Contains("**** **** **** 5100 Set as default card", s.Device.Screen());

            // Declined again, its number typed anew: without a CVV nothing is sent, then the number goes without the form's dashes.
            var numbersSent = new List<string>();
            // The wrapper records each card number the update sends, or null if the command has no
            // card, and then runs the built-in update.
            s.Server.Handlers.Command<Data.Commands.UpdateCardCommand, string>((context, command) =>
            {
                numbersSent.Add(command.Card?.Number);
                return Server.Handlers.Funds.UpdateCard(context, command);
            });
            lock (state.Sync)
                state.SavedCards.Single(c => c.Id == 9).IsFailed = true;
            Open(s, "Saved cards");
            s.Device.Tap("\"Edit card\"");
            s.Device.Wait();
            // The number is typed anew with no CVV, so the save must stop in the app.
            s.Device.Type("cardNumberTextBox", "5105105105105100");
            s.Device.Tap("saveCardBtn");
            s.Device.Wait();
            Assert.Contains("toast: CVV is required.", s.Device.Screen());
            Assert.Empty(numbersSent);
            s.Device.Type("cardCVVCodeTextBox", "456");
            s.Device.Tap("saveCardBtn");
            s.Device.Wait();
            // Exactly one update was sent, with the digits only.
            Assert.Equal(new[] { "5105105105105100" }, numbersSent);
        }

        [Fact]
        public async Task VipAutoRenewalIsSavedOnAndOff()
        {
            // This user is advertiser 6, and card 7 is saved as that user's default card.
            await using var s = await SignInAsync("john@example.com", "john123");
            var state = s.Server.State;
            lock (state.Sync)
                state.SavedCards.Add(new SavedCard { Id = 7, AdvertiserId = 6, Number = "4111111111111111", IsDefault = true });

            Open(s, "VIP management");
            var screen = s.Device.Screen();
            // The plan is shown by its enum name, "SixMonths".
            Assert.Contains("vipplan_text  TextView  \"SixMonths\"", screen);
            // Check toggles the box, so the same call later turns auto-renewal off.
            s.Device.Check("SwitchOnAutoPayCheckBox");
            s.Device.Tap("saveVipManagenentBtn");
            s.Device.Wait();
            Assert.Contains("toast: Settings saved.", s.Device.Screen());
            lock (state.Sync)
                Assert.Equal((true, (long?)7), (state.FindAdvertiser(6).IsSwitchOnAutoVipRepayEnabled, state.FindAdvertiser(6).AutoVipRepayCardId));

            // The second toggle unchecks the box, and the save clears the flag.
            s.Device.Check("SwitchOnAutoPayCheckBox");
            s.Device.Tap("saveVipManagenentBtn");
            s.Device.Wait();
            lock (state.Sync)
                Assert.False(state.FindAdvertiser(6).IsSwitchOnAutoVipRepayEnabled);
        }
    }
}
