// Stand-in of the marketplace web server: the records of its in-memory state, in the shapes
// seed.json spells them.
using System;
using System.Collections.Generic;
using quavelix.Data.Enums;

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
    }

    public class Store
    {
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
}
