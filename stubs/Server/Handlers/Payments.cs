// Stand-in of the marketplace web server: payments (the options, the confirmation's values, PayPal,
// bank-transfer invoices and their PDF) and the billing stand-ins the app reaches outside the API:
// the card payment page, the PayPal page and the CC5 card gateway (App.config's PaymentApiUrl).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Helpers;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;
using quavelix.Server.Api;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// jobs.md J12, J26, J28, J29. A Payment is made when a payment method is chosen (NewPayment)
    /// and settled by MarkPaid. The billing stand-ins (card page, PayPal page, CC5 gateway)
    /// decline unless MarketState.BillingApproves is set (by a test). Settings: TaxRate (percent),
    /// PaymentPhone (the number phone payers call), SMSPaymentType, InvoiceDueDays; the options
    /// are Funds.PaymentOptions' (setting PaymentOptions).
    /// </summary>
    public static class Payments
    {
        public static void Register(HandlerRegistry registry)
        {
            registry.Query<GetSMSPaymentType, SMSType>((context, query) =>
                Enum.TryParse<SMSType>(context.State.Setting("SMSPaymentType"), out var type) ? type : SMSType.Fortumo);
            registry.Query<GetDisplayPriceWithTaxQuery, string>(DisplayPriceWithTax);
            registry.Query<GetAdForConfirmQuery, GetAdForConfirmQuery.Response>(AdForConfirm);
            // The VIP screen sends no payment and no plan: a new unpaid VIP payment without an amount.
            registry.Command<AppCreatePayPalPaymentCommand, string>((context, command) =>
                context.SiteUrl + context.UrlLocale + "Registration/PayPal/Start/"
                + (command.Reason == PaymentReason.Vip && command.PaymentId == 0
                    ? NewPayment(context.State, 0, context.RequireAdvertiser().Id, PaymentReason.Vip, AdPaymentType.PayPal, 0)
                    : UnpaidPayment(context, command.PaymentId, nameof(command.PaymentId))).Id.ToString(CultureInfo.InvariantCulture));
            registry.Command<CreateBankTransferInvoiceCommand, long?>(CreateBankTransferInvoice);
        }

        /// <summary>
        /// The pages outside the API: the card payment page, the PayPal page, the invoice PDF and
        /// the CC5 gateway.
        /// </summary>
        public static void MapPages(WebApplication app, MarketState state)
        {
            foreach (var prefix in new[] { "", "/{locale}" })
            {
                // Ad 0: a top-up (Add funds), PaymentId its invoice.
                app.MapGet(prefix + "/Registration/Payment/AppStart/{adId}", (HttpContext http, long adId) =>
                    PageAsync(http, state, "PaymentId", "Registration/Payment/Result/", "Registration/Payment/Fail/", adId == 0));
                foreach (var outcome in new[] { "Result", "Fail", "ResultSuccessed" })
                    app.MapGet(prefix + "/Registration/Payment/" + outcome + "/{paymentId}", (HttpContext http, long paymentId) =>
                        HtmlAsync(http, "Payment " + paymentId + ": " + outcome));
                app.MapGet(prefix + "/Registration/PayPal/Start/{paymentId}", (HttpContext http, long paymentId) =>
                    PageAsync(http, state, null, "Registration/Payment/ResultSuccessed/", "Ad/Review/"));
                app.MapGet(prefix + "/Ad/Review/{adId}", (HttpContext http, long adId) =>
                    HtmlAsync(http, "Ad " + adId + ": the payment was not made."));
                app.MapGet(prefix + "/Registration/BankTransfer/DownloadInvoicePdf/{invoiceId}", (HttpContext http, long invoiceId) =>
                    InvoicePdfAsync(http, state, invoiceId));
            }
            app.MapPost("/fim/api", (HttpContext http) => GatewayAsync(http, state));
        }

        /// <summary>
        /// A new unpaid payment.
        /// </summary>
        public static Payment NewPayment(MarketState state, long adId, long advertiserId, PaymentReason reason, AdPaymentType type, decimal amount)
        {
            var payment = new Payment
            {
                Id = state.NextId(state.Payments, p => p.Id),
                AdId = adId,
                AdvertiserId = advertiserId,
                Reason = reason,
                PaymentType = type,
                Amount = amount,
                Date = state.Now
            };
            payment.CallGeneratedId = adId.ToString(CultureInfo.InvariantCulture) + payment.Id.ToString("D3", CultureInfo.InvariantCulture);
            state.Payments.Add(payment);
            return payment;
        }

        /// <summary>
        /// Settles the payment: its ad is published with the extras paid for.
        /// </summary>
        public static void MarkPaid(MarketState state, Payment payment)
        {
            payment.IsPaid = true;
            var ad = state.FindAd(payment.AdId);
            if (ad != null)
            {
                ad.IsPublished = true;
                ad.Extras |= payment.Reason & AdInsert.Extras.Aggregate((PaymentReason)0, (all, e) => all | e.Flag);
            }
        }

        /// <summary>
        /// The requester's unpaid payment (a guest's: any guest's); otherwise a validation error of
        /// name.
        /// </summary>
        public static Payment UnpaidPayment(ApiContext context, long paymentId, string name)
        {
            var payment = context.State.Payments.FirstOrDefault(p => p.Id == paymentId);
            if (payment == null || payment.IsPaid || payment.AdvertiserId != (context.CurrentAdvertiser?.Id ?? 0))
                throw new ApiValidationException(name, "The payment was not found.");
            return payment;
        }

        public static decimal TaxOf(MarketState state, decimal amount) =>
            Math.Round(amount * state.SettingAsLong("TaxRate") / 100m, 2);

        /// <summary>
        /// An amount of the default currency as the site writes it ("1 200 Lekë").
        /// </summary>
        public static string PriceText(ApiContext context, decimal amount) =>
            Listings.PriceText(context, amount) + " " + context.T(context.State.DefaultCurrency?.Display);

        /// <summary>
        /// The price with the tax added, as text.
        /// </summary>
        public static string DisplayPriceWithTax(ApiContext context, GetDisplayPriceWithTaxQuery query)
        {
            if (!decimal.TryParse(query.Price, NumberStyles.Number, CultureInfo.InvariantCulture, out var price))
                throw new ApiValidationException(nameof(query.Price), "The price is not a number.");
            return PriceText(context, price + TaxOf(context.State, price));
        }

        /// <summary>
        /// What a payer by phone, e-wallet or M-Pesa needs: the number to call, the code, the
        /// amounts, the ad's e-mail.
        /// </summary>
        public static GetAdForConfirmQuery.Response AdForConfirm(ApiContext context, GetAdForConfirmQuery query)
        {
            var payment = UnpaidPayment(context, query.PaymentId.GetValueOrDefault(), nameof(query.PaymentId));
            if (query.AdId.HasValue && query.AdId != payment.AdId)
                throw new ApiValidationException(nameof(query.AdId), "The payment is not of this ad.");
            var ad = context.State.FindAd(payment.AdId);
            var advertiser = context.State.FindAdvertiser(payment.AdvertiserId);
            var tax = TaxOf(context.State, payment.Amount);
            var email = advertiser?.Email ?? ad?.Contact?.Email;
            return new GetAdForConfirmQuery.Response
            {
                Id = payment.AdId,
                IsRenew = payment.Reason.HasFlag(PaymentReason.Renew),
                Email = email,
                NoEmail = string.IsNullOrWhiteSpace(email),
                Phone = ad?.Contact?.Phone ?? advertiser?.Phone,
                Payment = new GetAdForConfirmQuery.Response.PaymentVm
                {
                    Phone = context.State.Setting("PaymentPhone"),
                    CallGeneratedId = payment.CallGeneratedId,
                    Amount = payment.Amount,
                    Reason = payment.Reason,
                    TaxAmount = PriceText(context, tax),
                    AmountWithTax = PriceText(context, payment.Amount + tax)
                }
            };
        }

        /// <summary>
        /// The invoice of the ad's unpaid bank-transfer payment for a guest or new advertiser
        /// (first and last name required); answers its number.
        /// </summary>
        public static long? CreateBankTransferInvoice(ApiContext context, CreateBankTransferInvoiceCommand command)
        {
            var ad = AdInsert.OwnAd(context, command.AdId, nameof(command.AdId));
            if (string.IsNullOrWhiteSpace(command.FirstName))
                context.AddError(nameof(command.FirstName), "The FirstName field is required.");
            if (string.IsNullOrWhiteSpace(command.LastName))
                context.AddError(nameof(command.LastName), "The LastName field is required.");
            var payment = context.State.Payments.LastOrDefault(p => p.AdId == ad.Id && !p.IsPaid && p.PaymentType == AdPaymentType.BankTransfer);
            if (payment == null)
                context.AddError(nameof(command.AdId), "The ad has no bank transfer to pay.");
            context.ThrowIfInvalid();
            return NewInvoice(context.State, payment, command.FirstName.Trim() + " " + command.LastName.Trim(), command.Email, null).Id;
        }

        /// <summary>
        /// A bank-transfer invoice of the payment, with the tax of TaxRate, due in InvoiceDueDays.
        /// </summary>
        public static BankInvoice NewInvoice(MarketState state, Payment payment, string name, string email, string address)
        {
            var ad = state.FindAd(payment.AdId);
            var invoice = new BankInvoice
            {
                Id = state.NextInvoiceId(),
                PaymentId = payment.Id,
                AdvertiserId = payment.AdvertiserId,
                Name = name,
                Email = email,
                Address = address,
                Date = state.Now,
                DueDate = state.Now.AddDays(state.SettingAsLong("InvoiceDueDays")),
                Amount = payment.Amount,
                Tax = TaxOf(state, payment.Amount),
                Lines = { ad != null ? "Ad " + ad.Id + ": " + ad.Title : "Payment " + payment.Id, "Reason: " + payment.Reason }
            };
            state.BankInvoices.Add(invoice);
            return invoice;
        }

        public static BankTransferInvoiceSummaryVM Summary(BankInvoice invoice) => new BankTransferInvoiceSummaryVM
        {
            InvoiceNumber = invoice.Id,
            AdvertiserName = invoice.Name,
            AdvertiserAddress = invoice.Address,
            InvoiceDate = invoice.Date,
            InvoiceDueDate = invoice.DueDate,
            InvoiceAmount = invoice.Amount,
            InvoiceTax = invoice.Tax,
            InvoceTotalAmt = invoice.Amount + invoice.Tax,
            InvoicePdfPath = "Registration/BankTransfer/DownloadInvoicePdf/" + invoice.Id.ToString(CultureInfo.InvariantCulture)
        };

        /// <summary>
        /// The invoice's lines, as its PDF shows them.
        /// </summary>
        public static List<string> InvoiceText(BankInvoice invoice)
        {
            string Amount(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
            var lines = new List<string>
            {
                "Invoice " + invoice.Id,
                "Date: " + invoice.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                "Due: " + invoice.DueDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                "To: " + invoice.Name
            };
            if (!string.IsNullOrWhiteSpace(invoice.Email)) lines.Add(invoice.Email);
            if (!string.IsNullOrWhiteSpace(invoice.Address)) lines.Add(invoice.Address);
            lines.AddRange(invoice.Lines);
            lines.Add("Amount: " + Amount(invoice.Amount));
            lines.Add("Tax: " + Amount(invoice.Tax));
            lines.Add("Total: " + Amount(invoice.Amount + invoice.Tax));
            return lines;
        }

        /// <summary>
        /// The PDF of the bank invoice or top-up invoice of the number (no session needed: the app
        /// downloads it without cookies); 404 for an unknown invoice.
        /// </summary>
        public static Task InvoicePdfAsync(HttpContext http, MarketState state, long invoiceId)
        {
            byte[] pdf = null;
            lock (state.Sync)
            {
                var invoice = state.BankInvoices.FirstOrDefault(i => i.Id == invoiceId);
                var topUp = state.StoreInvoices.FirstOrDefault(i => i.Id == invoiceId);
                if (invoice != null)
                    pdf = Funds.Pdf(InvoiceText(invoice));
                else if (topUp != null)
                    pdf = Funds.InvoicePdf(new ApiContext(http, state, "DownloadInvoicePdf", http.Request.RouteValues["locale"] as string), topUp);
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
        /// A billing page: the payment of the URL's last segment (or of the query value idName) is
        /// settled and the page goes on to paid + id when the billing stand-ins approve; otherwise
        /// it goes on to failed + its ad id (card page: the payment id). For a top-up the id is
        /// the top-up invoice's, settled by Funds.MarkPaid.
        /// </summary>
        private static Task PageAsync(HttpContext http, MarketState state, string idName, string paid, string failed, bool topUp = false)
        {
            var path = http.Request.Path.Value ?? "";
            var idText = idName != null ? http.Request.Query[idName].ToString() : path.Substring(path.LastIndexOf('/') + 1);
            long.TryParse(idText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var paymentId);
            var locale = path.StartsWith("/Registration", StringComparison.OrdinalIgnoreCase) ? "" : path.Substring(1, path.IndexOf('/', 1));
            string next;
            lock (state.Sync)
            {
                var payment = topUp ? null : state.Payments.FirstOrDefault(p => p.Id == paymentId && !p.IsPaid);
                var invoice = topUp ? state.StoreInvoices.FirstOrDefault(i => i.Id == paymentId && !i.IsPaid) : null;
                if ((payment != null || invoice != null) && state.BillingApproves)
                {
                    if (invoice != null)
                        Funds.MarkPaid(state, invoice);
                    else
                        MarkPaid(state, payment);
                    next = paid + paymentId;
                }
                else
                    next = failed + (idName != null ? paymentId : payment?.AdId ?? 0);
            }
            http.Response.Redirect("/" + locale + next);
            return Task.CompletedTask;
        }

        private static Task HtmlAsync(HttpContext http, string text)
        {
            http.Response.ContentType = "text/html; charset=utf-8";
            return http.Response.WriteAsync("<html><body><p>" + System.Net.WebUtility.HtmlEncode(text) + "</p></body></html>");
        }

        /// <summary>
        /// The CC5 gateway: an XML CC5Request of a sale, OrderId the payment's id. Approved (and
        /// the payment settled) only when the billing stand-ins approve; otherwise Declined.
        /// </summary>
        public static async Task GatewayAsync(HttpContext http, MarketState state)
        {
            string body;
            using (var reader = new StreamReader(http.Request.Body, Encoding.UTF8))
                body = await reader.ReadToEndAsync().ConfigureAwait(false);
            CC5Request request = null;
            try
            {
                request = XmlHelper.Deserialize<CC5Request>(body);
            }
            catch (InvalidOperationException)
            {
            }

            var response = new CC5Response { OrderId = request?.OrderId, Response = "Declined", ProcReturnCode = "05", ErrMsg = "Declined." };
            lock (state.Sync)
            {
                long.TryParse(request?.OrderId, NumberStyles.Integer, CultureInfo.InvariantCulture, out var paymentId);
                var payment = state.Payments.FirstOrDefault(p => p.Id == paymentId && !p.IsPaid);
                if (request == null || string.IsNullOrWhiteSpace(request.Number))
                {
                    response.Response = "Error";
                    response.ProcReturnCode = "99";
                    response.ErrMsg = "No card number.";
                }
                else if (payment != null && state.BillingApproves)
                {
                    MarkPaid(state, payment);
                    response = new CC5Response
                    {
                        OrderId = request.OrderId,
                        Response = "Approved",
                        ProcReturnCode = "00",
                        AuthCode = payment.Id.ToString("D6", CultureInfo.InvariantCulture),
                        TransId = payment.CallGeneratedId,
                        HostRefNum = payment.CallGeneratedId
                    };
                }
            }
            http.Response.ContentType = "application/xml; charset=utf-8";
            await http.Response.WriteAsync(XmlHelper.Serialize(response)).ConfigureAwait(false);
        }
    }
}
