/*
 * Sends a plain email from the configured account through the configured SMTP host, on port 587
 * with SSL, using the account's address and password as credentials. The settings are read into
 * fields once, when an instance is made. Any failure goes to TaskExt.ReportError and is not
 * thrown, so a caller can't tell a sent mail from a failed one.
 */
using System;
using quavelix.Data.Extensions;
using quavelix.Data.SharedModels;
using System.Net;
using System.Net.Mail;
using quavelix.Data.Helpers;

namespace quavelix.Data.Helpers.EmailSender
{
    public class EmailSender : IEmailSender
    {
        /// <summary>
        /// Field initializers run at construction, so SettingsHelper.InitAppSettings must already
        /// have run or these fields start empty. An empty address makes MailAddress throw, which
        /// lands in the catch.
        /// </summary>
        String Email = SettingsHelper.Email;

        String Password = SettingsHelper.Password;

        String smtpServerHost = SettingsHelper.SmtpHost;

        public EmailSender()
        {
        }

        public void SendEmail(EmailData emailData)
        {
            try
            {
                MailMessage mail       = new MailMessage();
                SmtpClient  SmtpServer = new SmtpClient(smtpServerHost);

                mail.From = new MailAddress(Email);
                mail.To.Add(emailData.EmailTo);
                mail.Subject = emailData.EmailSubject;
                mail.Body    = emailData.Content;

                SmtpServer.Port                  = 587;
                SmtpServer.Host                  = smtpServerHost;
                SmtpServer.EnableSsl             = true;
                SmtpServer.UseDefaultCredentials = false;
                SmtpServer.Credentials           = new System.Net.NetworkCredential(Email, Password);

                SmtpServer.Send(mail);
            }
            catch (Exception ex)
            {
                // The mail is not sent: the failure is reported, not passed off as sent.
                TaskExt.ReportError(ex);
            }
        }
    }
}
