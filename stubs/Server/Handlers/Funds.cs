// Stand-in of the marketplace web server: the balance and its top-ups, saved cards, VIP and the
// top-up invoices with their PDFs; the bank's add-card page and card charges are billing stand-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Security;
using quavelix.Data.SharedModels;
using quavelix.Server.Api;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// Add funds (jobs.md J25), saved cards (J27), the invoices list (J30) and VIP (J31), for the
    /// signed-in advertiser (an id sent by the app must be theirs). The bank stand-in declines
    /// every charge to a card and every card sent from its add-card page, unless
    /// MarketState.BillingApproves is set (by a test).
    /// </summary>
    public static class Funds
    {
        /// <summary>
        /// The card numbers the app's forms accept (SavedCardPage, PaymentFragment).
        /// </summary>
        public const string CardNumberPattern = "^(?:4[0-9]{12}(?:[0-9]{3})?|5[1-5][0-9]{14})$";

        public static void Register(HandlerRegistry registry)
        {
            registry.Query<GetAdvertiserTransactionPageQuery, GetAdvertiserTransactionPageQuery.Response>(TransactionPage);
            registry.Query<GetDefaultCurrency, string>((context, query) => context.State.DefaultCurrency?.Code);
            registry.Query<GetPaymentOptionsQuery, List<AdPaymentType>>(PaymentOptions);
            registry.Query<CreateStoreInvoiceQuery, CreateStoreInvoiceQuery.Response>(CreateInvoice);
            registry.Command<AddFundsBySavedCardCommand, string>(AddFundsBySavedCard);
            registry.Query<GetRecurentAddFundsInfoQuery, GetRecurentAddFundsInfoQuery.Response>(RecurentAddFundsInfo);
            registry.Command<UpdateRecurentAddFundsInfoCommand, string>(UpdateRecurentAddFundsInfo);
            registry.Query<GetAdvertiserCreditsQuery, PagingResult2<StoreInvoiceVm>>(Credits);

            registry.Query<GetPaymentProviderQuery, PaymentProvider>((context, query) =>
                Enum.TryParse<PaymentProvider>(context.State.Setting("PaymentProvider"), out var provider) ? provider : default);
            registry.Query<GetCardsByAdvertiserIdQuery, List<CardViewModel>>(Cards);
            registry.Query<GetDefaultCardByAdvertiserIdQuery, CardViewModel>((context, query) =>
                CardItem(CardsOf(context, query.CurrentAdvertiserId).FirstOrDefault(c => c.IsDefault), true));
            registry.Query<GetPrivateCardByIdSafeQuery, byte[]>(PrivateCard);
            registry.Query<GetAddCardFormQuery, string>(AddCardForm);
            registry.Command<AddCardCommand, string>((context, command) =>
                Saved(SaveCard(context, Own(context, command.Card?.AdvertiserId ?? 0), command.Card, "Card.")));
            registry.Command<AddCardSecureCommand, string>(AddCardSecure);
            registry.Command<UpdateCardCommand, string>(UpdateCard);
            registry.Command<SetDefaultCardCommand, string>((context, command) =>
                Saved(SetDefault(context.State, FindCard(context, command.CardId))));
            registry.Command<RemoveCardCommand, string>(RemoveCard);
            registry.Command<PayByCardCommand, string>(PayByCard);

            registry.Command<UpgradeToVipCommand, string>(UpgradeToVip);
            registry.Query<GetVipRecurrentPayInfoQuery, GetVipRecurrentPayInfoQuery.Response>(VipRecurrentPayInfo);
            registry.Command<UpdateVipRecurrentPayInfoCommand, string>(UpdateVipRecurrentPayInfo);
        }

        #region Balance and top-ups

        public static GetAdvertiserTransactionPageQuery.Response TransactionPage(ApiContext context, GetAdvertiserTransactionPageQuery query) =>
            new GetAdvertiserTransactionPageQuery.Response { Balance = Amount(context.RequireAdvertiser().Balance) };

        /// <summary>
        /// The payment types of the setting OptionsName ("Card,BankTransfer" or numbers), else of
        /// "PaymentOptions"; none when the setting is missing.
        /// </summary>
        public static List<AdPaymentType> PaymentOptions(ApiContext context, GetPaymentOptionsQuery query) =>
            (context.State.Setting(string.IsNullOrEmpty(query.OptionsName) ? "PaymentOptions" : query.OptionsName) ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(name => Enum.TryParse<AdPaymentType>(name, out var type) ? type : AdPaymentType.None)
            .Where(type => type != AdPaymentType.None).ToList();

        /// <summary>
        /// An unpaid top-up invoice of Sum (a positive number) to be paid as PaymentMethod, one of
        /// the InvoicePaymentOptions.
        /// </summary>
        public static CreateStoreInvoiceQuery.Response CreateInvoice(ApiContext context, CreateStoreInvoiceQuery query)
        {
            var advertiser = context.RequireAdvertiser();
            if (!decimal.TryParse(query.Sum, NumberStyles.Number, CultureInfo.InvariantCulture, out var sum) || sum <= 0)
                context.AddError(nameof(query.Sum), context.T(string.IsNullOrWhiteSpace(query.Sum) ? "Required" : "InvalidAmount"));
            if (!PaymentOptions(context, new GetPaymentOptionsQuery { OptionsName = "InvoicePaymentOptions" }).Contains(query.PaymentMethod))
                context.AddError(nameof(query.PaymentMethod), context.T("Required"));
            context.ThrowIfInvalid();

            var state = context.State;
            var invoice = new StoreInvoice
            {
                Id = state.NextInvoiceId(),
                AdvertiserId = advertiser.Id,
                Sum = sum,
                PaymentMethod = query.PaymentMethod,
                CreationDate = state.Now
            };
            state.StoreInvoices.Add(invoice);
            return new CreateStoreInvoiceQuery.Response { PaymentMethod = invoice.PaymentMethod, InvoiceId = invoice.Id };
        }

        /// <summary>
        /// Pays an unpaid top-up invoice with the default card; the sum goes to the balance.
        /// </summary>
        public static string AddFundsBySavedCard(ApiContext context, AddFundsBySavedCardCommand command)
        {
            var advertiser = context.RequireAdvertiser();
            var invoice = context.State.StoreInvoices.FirstOrDefault(i => i.Id == command.InvoiceId && i.AdvertiserId == advertiser.Id && !i.IsPaid)
                          ?? throw new ApiException(context.T("InvoiceNotFound"), StatusCodes.Status404NotFound);
            Charge(context, DefaultCard(context, advertiser));
            MarkPaid(context.State, invoice);
            return Amount(advertiser.Balance);
        }

        /// <summary>
        /// Settles the top-up invoice: its sum goes to its advertiser's balance.
        /// </summary>
        public static void MarkPaid(MarketState state, StoreInvoice invoice)
        {
            invoice.IsPaid = true;
            state.FindAdvertiser(invoice.AdvertiserId).Balance += invoice.Sum;
        }

        public static GetRecurentAddFundsInfoQuery.Response RecurentAddFundsInfo(ApiContext context, GetRecurentAddFundsInfoQuery query)
        {
            var advertiser = context.State.FindAdvertiser(Own(context, query.AdvertiserId));
            return new GetRecurentAddFundsInfoQuery.Response
            {
                IsSwitchOnAutoAddFundsEnabled = advertiser.IsSwitchOnAutoAddFundsEnabled,
                AutoAddFundsCardId = advertiser.AutoAddFundsCardId,
                AutoAddFundsAmount = advertiser.AutoAddFundsAmount,
                AutoAddFundsMinimalBalance = advertiser.AutoAddFundsMinimalBalance
            };
        }

        /// <summary>
        /// Switched on, the amount must be positive, the minimal balance not negative and the card
        /// one of the advertiser's.
        /// </summary>
        public static string UpdateRecurentAddFundsInfo(ApiContext context, UpdateRecurentAddFundsInfoCommand command)
        {
            var advertiser = context.State.FindAdvertiser(Own(context, command.AdvertiserId));
            if (command.IsSwitchOnAutoAddFundsEnabled)
            {
                if (command.AutoAddFundsAmount <= 0)
                    context.AddError(nameof(command.AutoAddFundsAmount), context.T("InvalidAmount"));
                if (command.AutoAddFundsMinimalBalance < 0)
                    context.AddError(nameof(command.AutoAddFundsMinimalBalance), context.T("InvalidAmount"));
                if (CardsOf(context, advertiser.Id).All(c => c.Id != command.AutoAddFundsCardId))
                    context.AddError(nameof(command.AutoAddFundsCardId), context.T("CardNotFound"));
            }
            context.ThrowIfInvalid();
            advertiser.IsSwitchOnAutoAddFundsEnabled = command.IsSwitchOnAutoAddFundsEnabled;
            advertiser.AutoAddFundsAmount = command.AutoAddFundsAmount;
            advertiser.AutoAddFundsMinimalBalance = command.AutoAddFundsMinimalBalance;
            advertiser.AutoAddFundsCardId = command.AutoAddFundsCardId;
            return null;
        }

        /// <summary>
        /// The advertiser's top-up invoices, newest first, page Page (from 1) of State.PageSize.
        /// </summary>
        public static PagingResult2<StoreInvoiceVm> Credits(ApiContext context, GetAdvertiserCreditsQuery query)
        {
            var advertiser = context.RequireAdvertiser();
            var state = context.State;
            var invoices = state.StoreInvoices.Where(i => i.AdvertiserId == advertiser.Id).OrderByDescending(i => i.Id).ToList();
            var page = Math.Max(1, query.Page);
            var items = invoices.Skip((page - 1) * state.PageSize).Take(state.PageSize).Select(i => new StoreInvoiceVm
            {
                Id = i.Id,
                CreationDate = i.CreationDate.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
                IsPending = !i.IsPaid,
                Sum = Amount(i.Sum) + " " + state.DefaultCurrency?.Code,
                Status = context.T(i.IsPaid ? "InvoicePaid" : "InvoiceUnpaid")
            }).ToList();
            var from = (page - 1) * state.PageSize + 1;
            return new PagingResult2<StoreInvoiceVm>
            {
                Items = items,
                CurrentPage = page,
                PageSize = state.PageSize,
                TotalCount = invoices.Count,
                From = items.Count > 0 ? from : 0,
                To = items.Count > 0 ? from + items.Count - 1 : 0,
                Max = (invoices.Count + state.PageSize - 1) / state.PageSize,
                HasData = items.Count > 0
            };
        }

        /// <summary>
        /// GET {locale/}Registration/Payment/DownloadInvoice/{id}: the PDF of a top-up invoice of
        /// the session's advertiser (auth cookie); 404 for anyone else.
        /// </summary>
        public static Task InvoicePdfAsync(HttpContext http, MarketState state, string locale, long id)
        {
            byte[] pdf = null;
            lock (state.Sync)
            {
                var context = new ApiContext(http, state, "DownloadInvoice", locale);
                var advertiser = context.CurrentAdvertiser;
                var invoice = state.StoreInvoices.FirstOrDefault(i => i.Id == id && i.AdvertiserId == advertiser?.Id);
                if (invoice != null)
                    pdf = InvoicePdf(context, invoice);
            }
            if (pdf == null)
            {
                http.Response.StatusCode = StatusCodes.Status404NotFound;
                return Task.CompletedTask;
            }
            http.Response.ContentType = "application/pdf";
            return http.Response.Body.WriteAsync(pdf, 0, pdf.Length);
        }

        /// <summary>
        /// The top-up invoice's PDF: its number, date, advertiser, sum, method and state.
        /// </summary>
        public static byte[] InvoicePdf(ApiContext context, StoreInvoice invoice)
        {
            var advertiser = context.State.FindAdvertiser(invoice.AdvertiserId);
            return Pdf(new[]
            {
                context.T("Invoice") + " " + invoice.Id,
                invoice.CreationDate.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
                advertiser.Name,
                advertiser.Email,
                Amount(invoice.Sum) + " " + context.State.DefaultCurrency?.Code,
                invoice.PaymentMethod.ToString(),
                context.T(invoice.IsPaid ? "InvoicePaid" : "InvoiceUnpaid")
            });
        }

        #endregion

        #region Saved cards

        /// <summary>
        /// The signed-in advertiser's cards, numbers masked; none for a visitor.
        /// </summary>
        public static List<CardViewModel> Cards(ApiContext context, GetCardsByAdvertiserIdQuery query) =>
            context.CurrentAdvertiser == null
                ? new List<CardViewModel>()
                : CardsOf(context, query.CurrentAdvertiserId).Select(c => CardItem(c, true)).ToList();

        /// <summary>
        /// The whole card as RsaCrypto-encrypted JSON of a CardViewModel, for its owner to edit.
        /// </summary>
        public static byte[] PrivateCard(ApiContext context, GetPrivateCardByIdSafeQuery query) =>
            new RsaCrypto().Encrypt(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(CardItem(FindCard(context, query.CardId), false))));

        /// <summary>
        /// The bank's add-card page: a form that posts the card to the bank stand-in (/Bank/AddCard)
        /// with a token naming the advertiser.
        /// </summary>
        public static string AddCardForm(ApiContext context, GetAddCardFormQuery query)
        {
            var request = new CardRequest { Token = Guid.NewGuid().ToString("N"), AdvertiserId = context.RequireAdvertiser().Id };
            context.State.CardRequests.Add(request);
            return "<html><body><h1>Askerbank</h1><form method=\"post\" action=\"" + context.SiteUrl + "Bank/AddCard\">" +
                   "<input type=\"hidden\" name=\"Token\" value=\"" + request.Token + "\"/>" +
                   "<input name=\"Number\"/><input name=\"ExpirationDateMonth\"/><input name=\"ExpirationDateYear\"/>" +
                   "<input name=\"CvvCode\"/><input type=\"submit\" value=\"OK\"/></form></body></html>";
        }

        /// <summary>
        /// POST /Bank/AddCard, the bank stand-in behind the add-card page: the card is saved for the
        /// token's advertiser only when the billing stand-ins approve; otherwise declined.
        /// </summary>
        public static async Task BankAddCardAsync(HttpContext http, MarketState state)
        {
            var form = await http.Request.ReadFormAsync().ConfigureAwait(false);
            string page;
            lock (state.Sync)
            {
                var request = state.CardRequests.FirstOrDefault(r => r.Token == form["Token"] && r.CardId == null);
                if (request == null || !state.BillingApproves)
                    page = "Declined";
                else
                {
                    var context = new ApiContext(http, state, "AddCard", null);
                    try
                    {
                        request.CardId = SaveCard(context, request.AdvertiserId, new CardModel
                        {
                            Number = form["Number"],
                            ExpirationDateMonth = form["ExpirationDateMonth"],
                            ExpirationDateYear = form["ExpirationDateYear"],
                            CvvCode = form["CvvCode"]
                        }, "").Id;
                        page = "Card added";
                    }
                    catch (ApiValidationException)
                    {
                        page = "Declined";
                    }
                }
            }
            http.Response.ContentType = "text/html; charset=utf-8";
            await http.Response.WriteAsync("<html><body><h1>Askerbank</h1><p>" + page + "</p></body></html>").ConfigureAwait(false);
        }

        /// <summary>
        /// The card as RsaCrypto-encrypted JSON of a CardModel for the signed-in advertiser.
        /// </summary>
        public static string AddCardSecure(ApiContext context, AddCardSecureCommand command)
        {
            var advertiser = context.RequireAdvertiser();
            CardModel card;
            try
            {
                card = JsonConvert.DeserializeObject<CardModel>(Encoding.UTF8.GetString(new RsaCrypto().Decrypt(command.SafeCardData ?? new byte[0])));
            }
            catch (Exception e) when (e is System.Security.Cryptography.CryptographicException || e is JsonException)
            {
                throw new ApiValidationException(nameof(command.SafeCardData), context.T("CardInvalid"));
            }
            return Saved(SaveCard(context, advertiser.Id, card, ""));
        }

        /// <summary>
        /// New expiry and CVV for the advertiser's card of Card.Number (separators ignored); clears
        /// a failed charge.
        /// </summary>
        public static string UpdateCard(ApiContext context, UpdateCardCommand command)
        {
            var advertiserId = Own(context, command.Card?.AdvertiserId ?? 0);
            ValidateCard(context, command.Card, "Card.");
            var card = CardsOf(context, advertiserId).FirstOrDefault(c => c.Number == Digits(command.Card.Number))
                       ?? throw new ApiException(context.T("CardNotFound"), StatusCodes.Status404NotFound);
            card.ExpirationDateMonth = command.Card.ExpirationDateMonth;
            card.ExpirationDateYear = command.Card.ExpirationDateYear;
            card.CvvCode = command.Card.CvvCode;
            card.IsFailed = false;
            card.FailErrorMessage = null;
            return Saved(card);
        }

        /// <summary>
        /// Removes the card; the automatic top-up and VIP renewal no longer name it.
        /// </summary>
        public static string RemoveCard(ApiContext context, RemoveCardCommand command)
        {
            var card = FindCard(context, command.CardId);
            var advertiser = context.State.FindAdvertiser(card.AdvertiserId);
            context.State.SavedCards.Remove(card);
            if (advertiser.AutoAddFundsCardId == card.Id) advertiser.AutoAddFundsCardId = null;
            if (advertiser.AutoVipRepayCardId == card.Id) advertiser.AutoVipRepayCardId = null;
            return Saved(card);
        }

        /// <summary>
        /// Charges the advertiser's unpaid ad payment Payment.PaymentId to the default card and
        /// settles it (Payments.MarkPaid).
        /// </summary>
        public static string PayByCard(ApiContext context, PayByCardCommand command)
        {
            var advertiser = context.RequireAdvertiser();
            var payment = Payments.UnpaidPayment(context, command.Payment?.PaymentId ?? 0, "Payment.PaymentId");
            Charge(context, DefaultCard(context, advertiser));
            Payments.MarkPaid(context.State, payment);
            return payment.Id.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region VIP

        /// <summary>
        /// Buys Model.Plan with a saved card (Model.AutoVipRepayCardId, else the default one): VIP
        /// is extended by the plan's months and the renewal choice saved.
        /// </summary>
        public static string UpgradeToVip(ApiContext context, UpgradeToVipCommand command)
        {
            var advertiser = context.RequireAdvertiser();
            var model = command.Model ?? new UpgradeToVipModel();
            if (!Enum.IsDefined(typeof(VipPlans), model.Plan))
                context.AddError("Model.Plan", context.T("Required"));
            if (model.PayType != AdPaymentType.SavedCard)
                context.AddError("Model.PayType", context.T("Required"));
            context.ThrowIfInvalid();

            var card = CardsOf(context, advertiser.Id).FirstOrDefault(c => c.Id == model.AutoVipRepayCardId) ?? DefaultCard(context, advertiser);
            Charge(context, card);
            var now = context.State.Now;
            advertiser.IsVip = true;
            advertiser.VipPlan = model.Plan;
            advertiser.VipExpiredDate = (advertiser.VipExpiredDate > now ? advertiser.VipExpiredDate.Value : now).AddMonths((int)model.Plan);
            advertiser.IsSwitchOnAutoVipRepayEnabled = model.IsSwitchOnAutoVipRepayEnabled;
            advertiser.AutoVipRepayCardId = card.Id;
            return null;
        }

        public static GetVipRecurrentPayInfoQuery.Response VipRecurrentPayInfo(ApiContext context, GetVipRecurrentPayInfoQuery query)
        {
            var advertiser = context.State.FindAdvertiser(Own(context, query.AdvertiserId));
            return new GetVipRecurrentPayInfoQuery.Response
            {
                IsSwitchOnAutoVipRepayEnabled = advertiser.IsSwitchOnAutoVipRepayEnabled,
                AutoVipRepayCardId = advertiser.AutoVipRepayCardId,
                VipPlan = advertiser.VipPlan,
                VipExpiredDate = advertiser.VipExpiredDate
            };
        }

        /// <summary>
        /// Switched on, the card must be one of the advertiser's.
        /// </summary>
        public static string UpdateVipRecurrentPayInfo(ApiContext context, UpdateVipRecurrentPayInfoCommand command)
        {
            var advertiser = context.State.FindAdvertiser(Own(context, command.AdvertiserId));
            if (command.IsSwitchOnAutoVipRepayEnabled && CardsOf(context, advertiser.Id).All(c => c.Id != command.AutoVipRepayCardId))
                context.AddError(nameof(command.AutoVipRepayCardId), context.T("CardNotFound"));
            context.ThrowIfInvalid();
            advertiser.IsSwitchOnAutoVipRepayEnabled = command.IsSwitchOnAutoVipRepayEnabled;
            advertiser.AutoVipRepayCardId = command.AutoVipRepayCardId;
            return null;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The signed-in advertiser's id, which the id the app sent must equal (403 otherwise).
        /// </summary>
        private static long Own(ApiContext context, long advertiserId)
        {
            var advertiser = context.RequireAdvertiser();
            if (advertiserId != advertiser.Id)
                throw new ApiException("Forbidden", StatusCodes.Status403Forbidden);
            return advertiser.Id;
        }

        private static IEnumerable<SavedCard> CardsOf(ApiContext context, long advertiserId) =>
            context.State.SavedCards.Where(c => c.AdvertiserId == Own(context, advertiserId)).OrderBy(c => c.Id);

        private static SavedCard FindCard(ApiContext context, long cardId) =>
            context.State.SavedCards.FirstOrDefault(c => c.Id == cardId && c.AdvertiserId == context.RequireAdvertiser().Id)
            ?? throw new ApiException(context.T("CardNotFound"), StatusCodes.Status404NotFound);

        private static SavedCard DefaultCard(ApiContext context, Advertiser advertiser) =>
            CardsOf(context, advertiser.Id).FirstOrDefault(c => c.IsDefault) ?? throw new ApiException(context.T("NoDefaultCard"));

        /// <summary>
        /// The bank stand-in: approves a charge only when the billing stand-ins approve; a declined
        /// card is marked failed and the call answered 500 {Message}.
        /// </summary>
        private static void Charge(ApiContext context, SavedCard card)
        {
            card.IsFailed = !context.State.BillingApproves;
            card.FailErrorMessage = card.IsFailed ? context.T("CardDeclined") : null;
            if (card.IsFailed)
                throw new ApiException(card.FailErrorMessage);
        }

        private static void ValidateCard(ApiContext context, CardModel card, string prefix)
        {
            card ??= new CardModel();
            if (!Regex.IsMatch(Digits(card.Number), CardNumberPattern))
                context.AddError(prefix + nameof(card.Number), context.T("CardInvalid"));
            if (!int.TryParse(card.ExpirationDateMonth, out var month) || month < 1 || month > 12)
                context.AddError(prefix + nameof(card.ExpirationDateMonth), context.T("CardInvalid"));
            if (!int.TryParse(card.ExpirationDateYear, out var year) || year < 0)
                context.AddError(prefix + nameof(card.ExpirationDateYear), context.T("CardInvalid"));
            if (!Regex.IsMatch(card.CvvCode ?? "", "^[0-9]{3,4}$"))
                context.AddError(prefix + nameof(card.CvvCode), context.T("CardInvalid"));
            context.ThrowIfInvalid();
        }

        /// <summary>
        /// Saves the card for the advertiser (the same number again: updated); default when asked
        /// or when it is their first.
        /// </summary>
        private static SavedCard SaveCard(ApiContext context, long advertiserId, CardModel card, string prefix)
        {
            ValidateCard(context, card, prefix);
            var state = context.State;
            var number = Digits(card.Number);
            var saved = state.SavedCards.FirstOrDefault(c => c.AdvertiserId == advertiserId && c.Number == number);
            if (saved == null)
            {
                saved = new SavedCard { Id = state.NextId(state.SavedCards, c => c.Id), AdvertiserId = advertiserId, Number = number };
                state.SavedCards.Add(saved);
            }
            saved.ExpirationDateMonth = card.ExpirationDateMonth;
            saved.ExpirationDateYear = card.ExpirationDateYear;
            saved.CvvCode = card.CvvCode;
            saved.IsFailed = false;
            saved.FailErrorMessage = null;
            if (card.IsDefault || !state.SavedCards.Any(c => c.AdvertiserId == advertiserId && c.IsDefault))
                SetDefault(state, saved);
            return saved;
        }

        private static SavedCard SetDefault(MarketState state, SavedCard card)
        {
            foreach (var other in state.SavedCards.Where(c => c.AdvertiserId == card.AdvertiserId))
                other.IsDefault = other == card;
            return card;
        }

        private static string Saved(SavedCard card) => card.Id.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// The card as the app reads it: the number masked to its last four digits in lists.
        /// </summary>
        private static CardViewModel CardItem(SavedCard card, bool masked) => card == null ? null : new CardViewModel
        {
            Id = card.Id,
            Number = masked ? "**** **** **** " + card.Number.Substring(card.Number.Length - 4) : card.Number,
            ExpirationDateMonth = card.ExpirationDateMonth,
            ExpirationDateYear = card.ExpirationDateYear,
            IsDefault = card.IsDefault,
            IsFailed = card.IsFailed,
            FailErrorMessage = card.FailErrorMessage
        };

        private static string Digits(string number) => new string((number ?? "").Where(char.IsDigit).ToArray());

        private static string Amount(decimal amount) => amount.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// A one-page PDF (Helvetica, Latin-1) with one line of text per entry.
        /// </summary>
        public static byte[] Pdf(IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 12 Tf 16 TL 50 790 Td");
            foreach (var line in lines)
                text.Append(" (").Append((line ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '");
            text.Append(" ET");
            var latin1 = Encoding.Latin1;
            var content = latin1.GetBytes(text.ToString());
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + content.Length + " >>\nstream\n" + latin1.GetString(content) + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(latin1.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return latin1.GetBytes(pdf.ToString());
        }

        #endregion
    }
}
