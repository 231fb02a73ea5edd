/*
 * A query that returns one system setting as text, chosen by Name. The constants are the setting
 * names callers pass.
 */
using quavelix.Data.Base;
using Android.Runtime;

namespace quavelix.Data.Queries
{
    [Preserve(AllMembers = true)]
    public class GetSystemSettingQuery : QueryBase<string>
    {
        public const string CountryCode = "CountryCode";
        /// <summary>
        /// The constant's name and the setting name differ here, so pass the constant rather than
        /// typing its name as text.
        /// </summary>
        public const string CarfaxEnabled = "IsCarfaxEnabled";
        public const string TrailingCountryCode = "TrailingCountryCode";
        public const string IsEnabledAutoReplenishBalance = "IsEnabledAutoReplenishBalance";
        public const string IsEnabledAutoRepayVip = "IsEnabledAutoRepayVip";
        public const string IsVipEnabled = "IsVipEnabled";
        public const string StoreVipCurrency = "StoreVipCurrency";
        public const string StoreVipOneMonth = "StoreVipOneMonth";
        public const string StoreVipSixMonths = "StoreVipSixMonths";
        public const string StoreVipTwelveMonths = "StoreVipTwelveMonths";
        public const string PrivateVipOneMonth = "PrivateVipOneMonth";
        public const string PrivateVipSixMonths = "PrivateVipSixMonths";
        public const string PrivateVipTwelveMonths = "PrivateVipTwelveMonths";

        /// <summary>
        /// Set to one of the constants above. Flags and prices also come back as text, so callers
        /// parse them.
        /// </summary>
        public string Name { get; set; }
    }
}
