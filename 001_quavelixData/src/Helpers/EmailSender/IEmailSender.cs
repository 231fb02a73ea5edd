/*
 * Contract for a service that sends the given email data.
 */
using quavelix.Data.SharedModels;

namespace quavelix.Data.Helpers.EmailSender
{
    public interface IEmailSender
    {
        void SendEmail(EmailData emailData);
    }
}
