/*
 * Charges a card sale through PaymentRequestHelper and reports success as a bool. Only an approved
 * response counts: it triggers a mail with the serialized response to the configured recipient and
 * returns true. A failed request and a declined one both return false.
 */
using System;
using System.Threading.Tasks;
using quavelix.Data.Helpers.PaymentRequestHelper;
using quavelix.Data.Helpers.EmailSender;
using quavelix.Data.SharedModels;
namespace quavelix.Data.Helpers.PaymentService
{
    public sealed class PaymentService : IPaymentService
    {
        const string ApprovedLabel = "Approved";

        private IEmailSender _emailSender;

        public PaymentService()
        {
            _emailSender = new EmailSender.EmailSender();
        }

        public async Task<bool> PaymentTransactionSale(CC5Request requestModel)
        {
            var paymentResponce = await PaymentRequestHelper.PaymentRequestHelper.Post(requestModel).ConfigureAwait(false);

            // The comparison with "Approved" is exact and case-sensitive. A null response comes
            // from a transport or parse failure.
            if (paymentResponce != null && paymentResponce.Response == ApprovedLabel)
            {
                EmailData emailData = new EmailData
                {
                    EmailTo      = SettingsHelper.EmailTo,
                    EmailSubject = SettingsHelper.EmailSubject,
                    Content      = XmlHelper.Serialize<CC5Response>(paymentResponce).ToString()
                };

                // SendEmail swallows its own errors, so a failed mail still returns true.
                _emailSender.SendEmail(emailData);

                return true;
            }

            return false;
        }
    }
}
