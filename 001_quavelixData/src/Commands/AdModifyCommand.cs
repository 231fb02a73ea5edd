/*
 * Carries an edit to one ad, with a result typed as a nullable long. It holds the ad id, an
 * optional edit action and payment type, the extra-feature flags, a price string and a password.
 * Several properties carry IgnoreHttpParameter, which sets them apart from the rest. Two helpers
 * test the flags.
 */
using quavelix.Data.Base;
using quavelix.Data.Queries;
using quavelix.Data.Shared;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Keeps all members from being stripped by the Xamarin Android linker.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class AdModifyCommand : CommandBase<long?>
    {
        public long Id { get; set; }

        public Enums.DoEditSelectAction? DoAction { get; set; }

        public Enums.AdPaymentType? PaymentType { get; set; }

        [IgnoreHttpParameter]
        public bool IsStore { get; set; }

        [IgnoreHttpParameter]
        public long AdvertiserId { get; set; }

        [IgnoreHttpParameter]
        public string Title { get; set; }

        public bool IsGallery { get; set; }

        public bool IsExtLogoAppereal { get; set; }

        public bool IsExtSpecialMarking { get; set; }

        public bool IsExtFirstPositioning { get; set; }

        public bool IsExtAutoUpdate { get; set; }

        public bool IsExtSmsReceiving { get; set; }

        public bool IsExtExclusiveAdvertisement { get; set; }

        public string ModifyPriceValue { get; set; }

        [IgnoreHttpParameter]
        public bool IsAccount { get; set; }

        public string Password { get; set; }

        [IgnoreHttpParameter]
        public bool RememberMe { get; set; }

        [IgnoreHttpParameter]
        public decimal Balance { get; set; }

        /// <summary>
        /// True when IsGallery or any of the six IsExt flags is set.
        /// </summary>
        public bool IsAnyExtra()
        {
            return IsExtAutoUpdate || IsExtExclusiveAdvertisement || IsExtFirstPositioning || IsExtLogoAppereal ||
                IsExtSmsReceiving || IsExtSpecialMarking || IsGallery;
        }

        /// <summary>
        /// Same test without IsGallery, so a command with only IsGallery set gives IsAnyExtra true
        /// but this false.
        /// </summary>
        public bool IsNotPhoneExtra()
        {
            return IsExtAutoUpdate || IsExtExclusiveAdvertisement || IsExtFirstPositioning || IsExtLogoAppereal ||
                IsExtSmsReceiving || IsExtSpecialMarking;
        }
    }
}
