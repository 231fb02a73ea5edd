/*
 * Reads named settings from the App.config embedded in this assembly, through PCLAppConfig's
 * ConfigurationManager. InitAppSettings loads that resource and must run before any property is
 * read. Each property looks its key up again on every read. It returns String.Empty when the key
 * is missing or blank, so callers get empty text, never null, and must treat empty as unset.
 */
using System;
using System.Reflection;
using PCLAppConfig;

namespace quavelix.Data.Helpers
{
    public static class SettingsHelper
    {
        public static void InitAppSettings()
        {
            Assembly _assembly = typeof(SettingsHelper).GetTypeInfo().Assembly;
            // The resource name is the default namespace plus the file name. If the file is
            // renamed or not embedded, GetManifestResourceStream returns null.
            ConfigurationManager.Initialise(_assembly.GetManifestResourceStream("quavelix.Data.App.config"));
        }

        /// <summary>
        /// EmailSender uses this as both the sender address and the SMTP user name.
        /// </summary>
        public static string Email
        {
            get
            {
                var value = ConfigurationManager.AppSettings["Email"];
                // Whitespace-only values count as missing too, so "  " comes back as empty text.
                // Every property below follows the same rule.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Read from the key EmailPassword, not Password. EmailSender uses it as the SMTP password.
        /// </summary>
        public static string Password
        {
            get
            {
                var value = ConfigurationManager.AppSettings["EmailPassword"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Recipient of the mail that PaymentService sends after an approved payment.
        /// </summary>
        public static string EmailTo
        {
            get
            {
                var value = ConfigurationManager.AppSettings["EmailTo"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Subject line of that same mail.
        /// </summary>
        public static string EmailSubject
        {
            get
            {
                var value = ConfigurationManager.AppSettings["EmailSubject"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        public static string PaymentApiName
        {
            get
            {
                var value = ConfigurationManager.AppSettings["PaymentApiName"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        public static string PaymentApiClientId
        {
            get
            {
                var value = ConfigurationManager.AppSettings["PaymentApiClientId"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        public static string PaymentApiPassword
        {
            get
            {
                var value = ConfigurationManager.AppSettings["PaymentApiPassword"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        public static string PaymentApiType
        {
            get
            {
                var value = ConfigurationManager.AppSettings["PaymentApiType"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// The site's base URL with its trailing slash: API, pages, chat hub and images.
        /// </summary>
        public static string SiteUrl
        {
            get
            {
                // ChatHubClient builds the hub connection and its cookie Uri from this value, and
                // new Uri throws on empty text.
                var value = ConfigurationManager.AppSettings["SiteUrl"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// PaymentRequestHelper posts payment XML here. An empty value makes that post fail, which
        /// is reported and answered with null.
        /// </summary>
        public static string PaymentApiUrl
        {
            get
            {
                var value = ConfigurationManager.AppSettings["PaymentApiUrl"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// EmailSender passes this to SmtpClient as the host.
        /// </summary>
        public static string SmtpHost
        {
            get
            {
                var value = ConfigurationManager.AppSettings["SmtpHost"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// The RSA private key (PEM) of RsaCrypto. Line breaks inside the App.config value are
        /// read as spaces, which the PEM reader accepts.
        /// </summary>
        public static string RsaKey
        {
            get
            {
                var value = ConfigurationManager.AppSettings["RsaKey"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// The Mogo car-finance partner's endpoint for new leads.
        /// </summary>
        public static string MogoApiUrl
        {
            get
            {
                var value = ConfigurationManager.AppSettings["MogoApiUrl"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// The PayNet e-wallet site that PaymentInfoFragment opens (http://e-wallet.mk).
        /// </summary>
        public static string EwalletUrl
        {
            get
            {
                var value = ConfigurationManager.AppSettings["EwalletUrl"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }
    }
}
