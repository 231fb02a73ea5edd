// Stand-in of the marketplace web server: the records of its in-memory state, in the shapes
// seed.json spells them.
using System;
using System.Collections.Generic;
using quavelix.Data.Enums;
using quavelix.Data.Queries;

namespace quavelix.Server.State
{
    /// <summary>
    /// A language of the site; the locale path segment is its Value.
    /// </summary>
    public class Culture
    {
        public string Value { get; set; }

        /// <summary>
        /// The language's own name, the same whatever the current language ("Shqip").
        /// </summary>
        public string Display { get; set; }

        /// <summary>
        /// The language of a request without a locale segment.
        /// </summary>
        public bool Default { get; set; }
    }

    public class Currency
    {
        /// <summary>
        /// The currency code, as "ALL" or "EUR".
        /// </summary>
        public string Code { get; set; }

        public LocalText Display { get; set; }

        public bool Default { get; set; }

        /// <summary>
        /// The worth of one unit in the default currency; price filters and price sorting compare
        /// prices converted with it.
        /// </summary>
        public decimal Rate { get; set; } = 1;
    }

    public class Category
    {
        public long Id { get; set; }

        public long? Parent { get; set; }

        public LocalText Title { get; set; }

        public int Sequence { get; set; }

        /// <summary>
        /// The properties an ad of this category carries (its filter rows in the listing drawer).
        /// </summary>
        public List<CategoryProperty> Properties { get; set; } = new List<CategoryProperty>();

        /// <summary>
        /// The types an ad of this category may take when inserted; empty: its parent's (at the top,
        /// ForSale and ForBuy).
        /// </summary>
        public List<AdCategoryType> Types { get; set; } = new List<AdCategoryType>();
    }

    /// <summary>
    /// A category property such as the year of a car or the rooms of a flat.
    /// </summary>
    public class CategoryProperty
    {
        public long Id { get; set; }

        public LocalText Name { get; set; }

        /// <summary>
        /// How the listing filter offers it: Single, FromTo, Radio or Checkbox.
        /// </summary>
        public DisplaySearchTypeEnum DisplayType { get; set; }

        /// <summary>
        /// The choices; empty for a free value (a number or a text).
        /// </summary>
        public List<PropertyItem> Items { get; set; } = new List<PropertyItem>();
    }

    public class PropertyItem
    {
        public string Value { get; set; }

        public LocalText Text { get; set; }
    }

    /// <summary>
    /// A car make, or a model group under a make (ParentId names the make); the models are
    /// CarModel records.
    /// </summary>
    public class CarMake
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public long? ParentId { get; set; }

        /// <summary>
        /// The category whose ads choose among these makes (cars, motorbikes).
        /// </summary>
        public long? CategoryId { get; set; }

        public int Sequence { get; set; }
    }

    public class CarModel
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public long MakeId { get; set; }

        public long? GroupId { get; set; }
    }

    public class Location
    {
        public long Id { get; set; }

        public long? ParentId { get; set; }

        public LocalText Name { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public string Zoom { get; set; }

        public int? Sequence { get; set; }
    }

    /// <summary>
    /// An account of the site: a private person or a company, possibly owning a store.
    /// </summary>
    public class Advertiser
    {
        public long Id { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// The sign-in password, kept as given (the stand-in has no use for hashing).
        /// </summary>
        public string Password { get; set; }

        public string Name { get; set; }

        public string Phone { get; set; }

        public bool IsCompany { get; set; }

        public string CompanyName { get; set; }

        public bool IsVip { get; set; }

        public long? LocationId { get; set; }

        /// <summary>
        /// The chat presence: Undefined, online, offline or busy.
        /// </summary>
        public ChatStatusType ChatStatus { get; set; } = ChatStatusType.offline;

        public string Address { get; set; }

        public string Zip { get; set; }

        public string Viber { get; set; }

        public string Skype { get; set; }

        public string WhatsApp { get; set; }

        public bool YesIWantInformationAndOffer { get; set; }

        /// <summary>
        /// The code of the confirmation SMS sent at sign-up; null once confirmed (or when none was
        /// sent). The account cannot sign in while it is pending.
        /// </summary>
        public string SmsCode { get; set; }

        /// <summary>
        /// The account's ids at the external sign-in providers, by provider name ("Facebook").
        /// </summary>
        public Dictionary<string, string> ExternalIds { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The push token of the advertiser's device (UpdateUserDeviceInfoCommand).
        /// </summary>
        public string DeviceToken { get; set; }

        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// The advertisers this one has blocked in the chat (BlockChatUserCommand).
        /// </summary>
        public List<long> BlockedUserIds { get; set; } = new List<long>();

        /// <summary>
        /// The account's money (Funds: top-ups add to it), in the default currency.
        /// </summary>
        public decimal Balance { get; set; }

        /// <summary>
        /// The automatic top-up: when the balance falls below AutoAddFundsMinimalBalance,
        /// AutoAddFundsAmount is charged to the card AutoAddFundsCardId.
        /// </summary>
        public bool IsSwitchOnAutoAddFundsEnabled { get; set; }

        public float AutoAddFundsAmount { get; set; }

        public float AutoAddFundsMinimalBalance { get; set; }

        public long? AutoAddFundsCardId { get; set; }

        /// <summary>
        /// The VIP plan bought last and until when VIP lasts (null: never bought).
        /// </summary>
        public quavelix.Data.Models.VipPlans? VipPlan { get; set; }

        public DateTime? VipExpiredDate { get; set; }

        /// <summary>
        /// The automatic VIP renewal charged to the card AutoVipRepayCardId.
        /// </summary>
        public bool IsSwitchOnAutoVipRepayEnabled { get; set; }

        public long? AutoVipRepayCardId { get; set; }
    }

    /// <summary>
    /// An external sign-in service the site offers (a button on the app's sign-in screen).
    /// </summary>
    public class ExternalLogin
    {
        public long Id { get; set; }

        public quavelix.Data.Queries.ProviderLoginServiceEnum Provider { get; set; }

        public bool Active { get; set; }

        public int Ordinal { get; set; }
    }

    public class Store
    {
        /// <summary>
        /// The same as its owner's AdvertiserId (the app sends one for the other).
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The store's address on the site, unique, as "autotirana".
        /// </summary>
        public string Login { get; set; }

        public string Name { get; set; }

        public long AdvertiserId { get; set; }

        public LocalText Slogan { get; set; }

        public LocalText Description { get; set; }

        public long? LocationId { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string Website { get; set; }

        /// <summary>
        /// The guid of the logo image.
        /// </summary>
        public string Logo { get; set; }
    }

    public class Ad
    {
        public long Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public long CategoryId { get; set; }

        public long LocationId { get; set; }

        public long AdvertiserId { get; set; }

        /// <summary>
        /// For sale, for rent, wanted and so on (one flag of AdCategoryType).
        /// </summary>
        public AdCategoryType Type { get; set; } = AdCategoryType.ForSale;

        /// <summary>
        /// Null when the ad shows no price.
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// The earlier price when it has been lowered.
        /// </summary>
        public decimal? OldPrice { get; set; }

        public string Currency { get; set; }

        /// <summary>
        /// Per month, week or day, for rents.
        /// </summary>
        public PriceFrequency? PriceFrequency { get; set; }

        /// <summary>
        /// In seed.json: how long before the server's start the ad was published, so the seed
        /// stays recent whenever it is loaded.
        /// </summary>
        public double CreatedHoursAgo { get; set; }

        /// <summary>
        /// Computed at load from CreatedHoursAgo.
        /// </summary>
        public DateTime CreateDate { get; set; }

        public bool IsPublished { get; set; } = true;

        /// <summary>
        /// The image guids, the first one the primary image.
        /// </summary>
        public List<string> Images { get; set; } = new List<string>();

        public long? CarMakeId { get; set; }

        public long? CarModelId { get; set; }

        public CarBodyType? CarBody { get; set; }

        public CarColor? CarColor { get; set; }

        public List<AdPropertyValue> Props { get; set; } = new List<AdPropertyValue>();

        /// <summary>
        /// The contact shown on the ad as its inserter gave it (CreateAdCommand); null in the seed.
        /// </summary>
        public quavelix.Data.Commands.CreateAdCommand.ChangeAdContactInfoCommand Contact { get; set; }

        /// <summary>
        /// The ad password chosen at review (ReviewAdCommand; the app sends "11111" for an advertiser's ad).
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The paid extras (Gallery, ExtSpecialMarking... flags of PaymentReason).
        /// </summary>
        public PaymentReason Extras { get; set; }

        /// <summary>
        /// How many listing rows have shown the ad (My ads' "shown in lists").
        /// </summary>
        public int ShownInLists { get; set; }
    }

    /// <summary>
    /// One property value of an ad: an item's Value when the property has items, else the value
    /// itself (a number or a text).
    /// </summary>
    public class AdPropertyValue
    {
        public long PropertyId { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// A saved search (watch): the search as the app sent it, kept for the signed-in advertiser
    /// or, without one, for the visitor cookie's id.
    /// </summary>
    public class Watch
    {
        public long Id { get; set; }

        public long? AdvertiserId { get; set; }

        public string VisitorId { get; set; }

        public GetAppListingSearchQuery Query { get; set; }

        public DateTime CreateDate { get; set; }

        /// <summary>
        /// When its ads were last shown (GetAdvertiserSearchResultExecuteQuery); later ads are new.
        /// </summary>
        public DateTime? SeenDate { get; set; }
    }

    /// <summary>
    /// An ad saved (favourite) or visited, kept for the signed-in advertiser or, without one, for
    /// the visitor cookie's id.
    /// </summary>
    public class SavedAd
    {
        public long AdId { get; set; }

        public long? AdvertiserId { get; set; }

        public string VisitorId { get; set; }

        /// <summary>
        /// True for a visit, false for a save.
        /// </summary>
        public bool IsVisited { get; set; }

        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A chat between the advertiser who started it (FromAdvertiserId) and the one contacted
    /// (ToAdvertiserId), about an ad (AdId) or with a store (AdId 0).
    /// </summary>
    public class Conversation
    {
        public long Id { get; set; }

        public long AdId { get; set; }

        public long FromAdvertiserId { get; set; }

        public long ToAdvertiserId { get; set; }

        public List<ChatMessage> Messages { get; set; } = new List<ChatMessage>();

        /// <summary>
        /// The parties who removed it from their list (until a new message comes).
        /// </summary>
        public List<long> HiddenBy { get; set; } = new List<long>();

        /// <summary>
        /// The parties who blocked it; while any has, no message can be sent in it.
        /// </summary>
        public List<long> BlockedBy { get; set; } = new List<long>();
    }

    public class ChatMessage
    {
        public long Id { get; set; }

        public long SenderId { get; set; }

        public string Text { get; set; }

        public DateTime Date { get; set; }

        public bool IsRead { get; set; }

        /// <summary>
        /// The id the sending app gave the message, echoed back so it can clear its "sending" mark.
        /// </summary>
        public string Uid { get; set; }

        public string ImageGuid { get; set; }
    }

    /// <summary>
    /// A message of a visitor's contact form, mailed to the advertiser of the ad or store.
    /// </summary>
    public class ContactMail
    {
        public long Id { get; set; }

        public long AdId { get; set; }

        public long StoreId { get; set; }

        public long ToAdvertiserId { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string Text { get; set; }

        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A report of a suspect ad (SubmitPotentialFraudCommand).
    /// </summary>
    public class FraudReport
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Description { get; set; }

        public string AdUrl { get; set; }

        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A car-finance request: what the Mogo partner's endpoint received (VehicleSalesUrl set) or
    /// what the app reported to the site with AddMogoDataCommand (AdId and RequestStatus set).
    /// </summary>
    public class MogoLead
    {
        public long AdId { get; set; }

        public string ClientName { get; set; }

        public string ClientPhone { get; set; }

        public string VehicleSalesUrl { get; set; }

        public quavelix.Data.Commands.MogoStatusRequest RequestStatus { get; set; }

        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A card an advertiser saved (Funds).
    /// </summary>
    public class SavedCard
    {
        public long Id { get; set; }

        public long AdvertiserId { get; set; }

        /// <summary>
        /// The digits only.
        /// </summary>
        public string Number { get; set; }

        public string ExpirationDateMonth { get; set; }

        public string ExpirationDateYear { get; set; }

        public string CvvCode { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>
        /// Set when the bank declined a charge to it (FailErrorMessage says why); an update clears it.
        /// </summary>
        public bool IsFailed { get; set; }

        public string FailErrorMessage { get; set; }
    }

    /// <summary>
    /// A balance top-up invoice (CreateStoreInvoiceQuery): paid, the sum is added to the balance.
    /// </summary>
    public class StoreInvoice
    {
        public long Id { get; set; }

        public long AdvertiserId { get; set; }

        public decimal Sum { get; set; }

        public AdPaymentType PaymentMethod { get; set; }

        public DateTime CreationDate { get; set; }

        public bool IsPaid { get; set; }
    }

    /// <summary>
    /// One opening of the bank's add-card page (GetAddCardFormQuery): the card sent with Token is
    /// saved for AdvertiserId.
    /// </summary>
    public class CardRequest
    {
        public string Token { get; set; }

        public long AdvertiserId { get; set; }

        /// <summary>
        /// The card saved through it; null while none was.
        /// </summary>
        public long? CardId { get; set; }
    }

    /// <summary>
    /// Something to pay for (an ad's insertion and extras, a renewal...), made when its payment
    /// method is chosen; the billing stand-ins or a bank transfer settle it (Payments.MarkPaid).
    /// </summary>
    public class Payment
    {
        public long Id { get; set; }

        /// <summary>
        /// The ad paid for; 0 when the payment is for no ad.
        /// </summary>
        public long AdId { get; set; }

        /// <summary>
        /// The advertiser who pays; 0 for a guest.
        /// </summary>
        public long AdvertiserId { get; set; }

        public PaymentReason Reason { get; set; }

        public AdPaymentType PaymentType { get; set; }

        /// <summary>
        /// Without tax, in the default currency.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// The code a phone or M-Pesa payer quotes.
        /// </summary>
        public string CallGeneratedId { get; set; }

        public DateTime Date { get; set; }

        public bool IsPaid { get; set; }
    }

    /// <summary>
    /// A bank-transfer invoice of a payment (CreateBankTransferInvoiceCommand or a bank transfer
    /// chosen by an advertiser); its PDF is made from these values.
    /// </summary>
    public class BankInvoice
    {
        public long Id { get; set; }

        public long PaymentId { get; set; }

        public long AdvertiserId { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Address { get; set; }

        public DateTime Date { get; set; }

        public DateTime DueDate { get; set; }

        /// <summary>
        /// Without tax; Tax is added on top.
        /// </summary>
        public decimal Amount { get; set; }

        public decimal Tax { get; set; }

        /// <summary>
        /// What is paid for, one invoice line each.
        /// </summary>
        public List<string> Lines { get; set; } = new List<string>();
    }

    /// <summary>
    /// A file sent to the upload endpoint, kept under the name its answer gave it.
    /// </summary>
    public class Upload
    {
        public string Name { get; set; }

        public byte[] Data { get; set; }

        public DateTime Date { get; set; }
    }
}
