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
            ConfigurationManager.Initialise(_assembly.GetManifestResourceStream("quavelix.Data.App.config"));
        }

        public static string Email
        {
            get
            {
                var value = ConfigurationManager.AppSettings["Email"];
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                return String.Empty;
            }
        }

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
    }
}
