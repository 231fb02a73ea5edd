/*
 * Describes an ad review step: which paid extras are chosen, how payment is made, and card or
 * password data, plus many display values about the ad and the price and availability of each
 * extra. Members from AdPrice down are marked IgnoreHttpParameter, which sets them apart from the
 * selection and payment fields above them. IsAnyExtra and IsNotPhoneExtra summarise the selection
 * flags, and the base takes the nested Response as its type argument.
 */
namespace quavelix.Data.Commands
{
    using Base;
    using Enums;
    using Extensions;
    using Queries;
    using Shared;
    using SharedModels;
    using System.Collections.Generic;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class ReviewAdCommand : CommandBase<ReviewAdCommand.Response>
    {
        /// <summary>
        /// The seven IsExt and IsGallery flags below are read by IsAnyExtra and IsNotPhoneExtra,
        /// but IsStore is read by neither.
        /// </summary>
        public long Id { get; set; }
        public bool IsExtAutoUpdate { get; set; }
        public bool IsExtExclusiveAdvertisement { get; set; }
        public bool IsExtFirstPositioning { get; set; }
        public bool IsExtLogoAppereal { get; set; }
        public bool IsExtSpecialMarking { get; set; }
        public bool IsExtSmsReceiving { get; set; }
        public bool IsGallery { get; set; }
        public bool IsStore { get; set; }
        /// <summary>
        /// PaymentType and Reason travel in the request and come back in Response under the same
        /// names and types.
        /// </summary>
        public AdPaymentType PaymentType { get; set; }
        public string Password { get; set; }
        public string Repassword { get; set; }
        public PaymentReason Reason { get; set; }

        /// <summary>
        /// Card number, expiry and security code are kept as raw strings, SafeCardData holds bytes
        /// beside them, and nothing here converts between the two forms.
        /// </summary>
        public string CardNumber { get; set; }
        public string ExpirationDate { get; set; }
        public string SecurityCode { get; set; }
        public byte[] SafeCardData { get; set; }

        [IgnoreHttpParameter]
        public decimal AdPrice { get; set; }

        [IgnoreHttpParameter]
        public string AdType { get; set; }

        [IgnoreHttpParameter]
        public long AdvertiserId { get; set; }

        [IgnoreHttpParameter]
        public decimal Balance { get; set; }

        [IgnoreHttpParameter]
        public string CarBody { get; set; }

        [IgnoreHttpParameter]
        public string CarColor { get; set; }

        [IgnoreHttpParameter]
        public string CarMake { get; set; }

        [IgnoreHttpParameter]
        public string CarModel { get; set; }

        [IgnoreHttpParameter]
        public string Category { get; set; }

        [IgnoreHttpParameter]
        public string Description { get; set; }

        [IgnoreHttpParameter]
        public string Email { get; set; }

        /// <summary>
        /// ExtAnyAvailable and ExtAnyNotPhoneAvailable are plain settable flags; nothing here
        /// derives them from the per-extra availability flags, unlike the two methods that compute
        /// their answer from the selection flags.
        /// </summary>
        [IgnoreHttpParameter]
        public bool ExtAnyAvailable { get; set; }

        [IgnoreHttpParameter]
        public bool ExtAnyNotPhoneAvailable { get; set; }

        [IgnoreHttpParameter]
        public bool ExtAutoUpdateAvailable { get; set; }

        [IgnoreHttpParameter]
        public bool ExtExclusiveAdvertisementAvailable { get; set; }

        [IgnoreHttpParameter]
        public bool ExtFirstPositioningAvailable { get; set; }

        [IgnoreHttpParameter]
        public bool ExtGalleryAvailable { get; set; }

        [IgnoreHttpParameter]
        public bool ExtLogoAvailable { get; set; }

        /// <summary>
        /// Each of the seven extras has a string price and a decimal value in separate members,
        /// such as ExtPriceAutoUpdate and ExtPriceAutoUpdateValue, and nothing here keeps a pair
        /// consistent.
        /// </summary>
        [IgnoreHttpParameter]
        public string ExtPriceAutoUpdate { get; set; }

        [IgnoreHttpParameter]
        public string ExtPriceSmsReceiving { get; set; }

        [IgnoreHttpParameter]
        public decimal ExtPriceSmsReceivingValue { get; set; }

        [IgnoreHttpParameter]
        public decimal ExtPriceAutoUpdateValue { get; set; }

        [IgnoreHttpParameter]
        public string ExtPriceExclusiveAdvertisement { get; set; }

        [IgnoreHttpParameter]
        public decimal ExtPriceExclusiveAdvertisementValue { get; set; }

        [IgnoreHttpParameter]
        public string ExtPriceFirstPositioning { get; set; }

        [IgnoreHttpParameter]
        public decimal ExtPriceFirstPositioningValue { get; set; }

        [IgnoreHttpParameter]
        public string ExtPriceGallery { get; set; }

        [IgnoreHttpParameter]
        public decimal ExtPriceGalleryValue { get; set; }

        [IgnoreHttpParameter]
        public string ExtPriceLogoAppereal { get; set; }

        [IgnoreHttpParameter]
        public decimal ExtPriceLogoApperealValue { get; set; }

        [IgnoreHttpParameter]
        public string ExtPriceSpecialMarking { get; set; }

        [IgnoreHttpParameter]
        public decimal ExtPriceSpecialMarkingValue { get; set; }

        [IgnoreHttpParameter]
        public bool ExtSmsReceivingAvailable { get; set; }

        [IgnoreHttpParameter]
        public bool ExtSpecialMarkingAvailable { get; set; }

        /// <summary>
        /// Images and Video use SimpleMediaModel, unlike the MediaInput types in CreateAdCommand.
        /// </summary>
        [IgnoreHttpParameter]
        public List<SimpleMediaModel> Images { get; set; }

        [IgnoreHttpParameter]
        public bool IsAccount { get; set; }

        [IgnoreHttpParameter]
        public bool IsCompany { get; set; }

        [IgnoreHttpParameter]
        public bool IsPhoneHidden { get; set; }

        [IgnoreHttpParameter]
        public bool IsRenew { get; set; }

        [IgnoreHttpParameter]
        public string LinkMore { get; set; }

        [IgnoreHttpParameter]
        public string LinkMoreText { get; set; }

        [IgnoreHttpParameter]
        public string Location { get; set; }

        [IgnoreHttpParameter]
        public bool ManyImages { get; set; }

        [IgnoreHttpParameter]
        public string Name { get; set; }

        [IgnoreHttpParameter]
        public string Phone { get; set; }

        [IgnoreHttpParameter]
        public string Price { get; set; }

        [IgnoreHttpParameter]
        public string PriceFrequency { get; set; }

        [IgnoreHttpParameter]
        public string PrimaryImageDate { get; set; }

        [IgnoreHttpParameter]
        public string PrimaryImageIsVideo { get; set; }

        [IgnoreHttpParameter]
        public string PrimaryImageTitle { get; set; }

        [IgnoreHttpParameter]
        public List<GetAdIndexQuery.AdDetailContainer.AdDetailModel.AdPropertyVm> Properties { get; set; }

        [IgnoreHttpParameter]
        public bool ShowGallery { get; set; }

        [IgnoreHttpParameter]
        public bool ShowPrice { get; set; }
        [IgnoreHttpParameter]
        public string Title { get; set; }

        [IgnoreHttpParameter]
        public SimpleMediaModel Video { get; set; }

        /// <summary>
        /// True when any of the seven selection flags is set, IsGallery included; the Available
        /// flags are not consulted, so with only IsGallery set this returns true while
        /// IsNotPhoneExtra returns false.
        /// </summary>
        public bool IsAnyExtra()
        {
            return IsExtAutoUpdate ||
                   IsExtExclusiveAdvertisement ||
                   IsExtFirstPositioning ||
                   IsExtLogoAppereal ||
                   IsExtSmsReceiving ||
                   IsExtSpecialMarking ||
                   IsGallery;
        }

        /// <summary>
        /// Same test as IsAnyExtra without IsGallery, so the two answers differ exactly when
        /// IsGallery is the only one of the seven flags that is set.
        /// </summary>
        public bool IsNotPhoneExtra()
        {
            return IsExtAutoUpdate ||
                   IsExtExclusiveAdvertisement ||
                   IsExtFirstPositioning ||
                   IsExtLogoAppereal ||
                   IsExtSmsReceiving ||
                   IsExtSpecialMarking;
        }

        /// <summary>
        /// Result returned by the command: whether there is an advertiser and its id, the payment
        /// type, id and reason, a bank transfer invoice summary, and IsPaid.
        /// </summary>
        [Android.Runtime.Preserve(AllMembers = true)]
        public class Response
        {
            public bool HasAdvertiser { get; set; }

            public long AdvertiserId { get; set; }

            public AdPaymentType PaymentType { get; set; }

            public long PaymentId { get; set; }

            public PaymentReason Reason { get; set; }

            public BankTransferInvoiceSummaryVM InvoiceResult { get; set; }

            public bool IsPaid { get; set; }
        }
    }
}
