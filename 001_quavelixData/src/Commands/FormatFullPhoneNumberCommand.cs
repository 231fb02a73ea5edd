/*
 * Puts a "+" before a phone number when it begins with the local country code, either at once or
 * after its leading zeros are removed; any other number comes back cleaned but otherwise
 * unchanged.
 */
namespace quavelix.Data.Commands
{
    using Queries;
    using System;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class FormatFullPhoneNumberCommand
    {
        public string Phone { get; set; }

        public string Execute()
        {
            var countryCode = new GetLocalCountryCode().Execute();
            countryCode = countryCode ?? "";

            var userPhone = (Phone ?? "").Trim().Replace(" ", "");

            // Without a country code no number can be told international, so none gets a "+".
            if (countryCode.Length == 0)
                return userPhone;

            if (userPhone.StartsWith(countryCode))
            {
                userPhone = string.Format("+{0}", userPhone);
            }
            else
            {
                // With country code "12", " 0012 345 " cleans to "0012345", fails the first test,
                // trims to "12345" and returns "+12345", while "0345" trims to "345" and is
                // returned as "0345".
                var tempPhone = userPhone.TrimStart('0');

                if (tempPhone.StartsWith(countryCode))
                {
                    userPhone = string.Format("+{0}", tempPhone);
                }
            }

            return userPhone;
        }
    }
}
