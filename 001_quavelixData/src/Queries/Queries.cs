/*
 * Declares the query messages for the app's data layer. Most types are classes deriving from
 * QueryBase<T>, where T is the result shape, and they hold only input properties and a nested
 * Response model. Only DownloadImageQuery and FindLocationByPositionQuery run logic here: one
 * downloads bytes over HTTP and yields null on any failure, the other picks the nearest stored
 * location or falls back to a default id. GetAppListingSearchQuery.Clone copies search filters
 * onto another instance so a search can be reused. The Preserve(AllMembers = true) attribute tells
 * the Xamarin.Android linker to keep every member of a marked class, so members reached only by
 * reflection or serialization survive linking.
 */
using Android.Runtime;
using quavelix.Data.Base;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Models;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace quavelix.Data.Queries
{
    /// <summary>
    /// Looks up one chat message by MessageId. The response adds the conversation, which side the
    /// message is addressed to, the send time, the text and an optional image reference.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AppGetChatMessageQuery : QueryBase<AppGetChatMessageQuery.Response>
    {
        public long MessageId { get; set; }

        [Preserve(AllMembers = true)]
        public class Response
        {
            public long MessageId { get; set; }
            public long ConversationId { get; set; }
            public ChatConversationUserType Destination { get; set; }
            public DateTime SendDate { get; set; }
            public string Text { get; set; }
            public string ImageGuid { get; set; }
        }
    }

    /// <summary>
    /// Takes no input and yields a single location id as a long.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AppGetDefaultLocationidQuery : QueryBase<long>
    {
    }

    /// <summary>
    /// Carries an ad id and a flag telling whether to check the saved list or the visited list. The
    /// result is a plain bool.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AppIsSavedVisitedAdQuery : QueryBase<bool>
    {
        public long AdId { get; set; }

        public bool IsSaved { get; set; }
    }

    /// <summary>
    /// Wraps a whole listing search as its payload. The response gives an existence flag and,
    /// presumably when it exists, the watch id tied to that search.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AppIsSearchExistQuery : QueryBase<AppIsSearchExistQuery.Response>
    {
        public GetAppListingSearchQuery Query { get; set; }

        [Preserve(AllMembers = true)]
        public class Response
        {
            public long WatchId { get; set; }

            public bool Exist { get; set; }
        }
    }

    /// <summary>
    /// Sum is held as text rather than a number, so any parsing or formatting of the amount happens
    /// wherever it is read. The response echoes the payment method alongside the new invoice id.
    /// </summary>
    public class CreateStoreInvoiceQuery : QueryBase<CreateStoreInvoiceQuery.Response>
    {
        public int StoreId { get; set; }

        public string Sum { get; set; }

        public AdPaymentType PaymentMethod { get; set; }

        public class Response
        {
            public AdPaymentType PaymentMethod { get; set; }

            public long InvoiceId { get; set; }
        }
    }
    /// <summary>
    /// A plain class, not a QueryBase query: the caller runs it directly through Execute.
    /// </summary>
    public class DownloadImageQuery
    {
        public string Url { get; set; }

        /// <summary>
        /// Returns the downloaded body as bytes, or null when the request fails for any reason.
        /// Callers must check for null before using the result.
        /// </summary>
        public async Task<byte[]> Execute()
        {
            // Stays null unless GetByteArrayAsync completes, and that null is what the method
            // returns on failure.
            byte[] data = null;

            // Each call builds its own handler and a fresh CookieContainer, so cookies set by one
            // download never carry over to the next.
            var httpClientHandler = new HttpClientHandler();
            httpClientHandler.CookieContainer = new CookieContainer();
            // Passing true as disposeHandler makes the client dispose the handler too, so the
            // using block releases both.
            using (var client = new HttpClient(httpClientHandler, true))
            {
                try
                {
                    // ConfigureAwait(false) lets the rest of the method run off the caller's
                    // synchronization context. Any exception is swallowed by the empty catch
                    // below, including a non-success status, a network error or a null or
                    // malformed Url. Each of these leaves data as null.
                    data = await client.GetByteArrayAsync(Url).ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
            }
            return data;
        }
    }

    /// <summary>
    /// Every input is nullable, so a lookup can name the two participants, an ad, a visitor email,
    /// or any mix of them. The result is null when no conversation id is returned.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class FindConversationIdQuery : QueryBase<long?>
    {
        public long? WhoSendId { get; set; }
        public long? WhomSendId { get; set; }
        public long? AdId { get; set; }
        public string VisitorEmail { get; set; }
    }
    /// <summary>
    /// Maps a coordinate to a stored location id. The caller builds it with the position and then
    /// calls Execute once.
    /// </summary>
    public class FindLocationByPositionQuery
    {
        /// <summary>
        /// Held in degrees, exactly as passed to the constructor. They are compared directly with
        /// the stored Latitude and Longitude values.
        /// </summary>
        private readonly double _latitude;
        private readonly double _longitude;
        public FindLocationByPositionQuery(double latitude, double longitude)
        {
            _latitude = latitude;
            _longitude = longitude;
        }

        /// <summary>
        /// Returns 0 when no stored location has coordinates. It returns the nearest location's Id
        /// when that location lies within a squared distance of 0.5 square degrees, and otherwise
        /// the default id from GetLocalDefaultLocationId.
        /// </summary>
        public long Execute()
        {
            var locations = new Repository<Locations>().GetAll();
            // Locations with a missing coordinate are dropped first, so Value is safe in the
            // ordering. The sort key is the squared degree difference, which gives the same order
            // as true planar distance without a square root. Latitude and longitude get equal
            // weight, so this is not a distance in kilometres.
            var nearestLocation = locations.Where(r => r.Latitude.HasValue && r.Longitude.HasValue).OrderBy(r => ((r.Latitude.Value - _latitude) * (r.Latitude.Value - _latitude) + (r.Longitude.Value - _longitude) * (r.Longitude.Value - _longitude))).FirstOrDefault();
            if (nearestLocation == null)
                return 0;

            // Recomputes the winner's squared distance for the threshold test. GetValueOrDefault
            // cannot substitute 0 here, because the filter above already required both values.
            double squaredDistance = (nearestLocation.Latitude.GetValueOrDefault() - _latitude) * (nearestLocation.Latitude.GetValueOrDefault() - _latitude) + (nearestLocation.Longitude.GetValueOrDefault() - _longitude) * (nearestLocation.Longitude.GetValueOrDefault() - _longitude);
            // Worked example: the user is at (50.0, 14.0). A location at (50.3, 14.4) gives 0.09 +
            // 0.16 = 0.25, which is below 0.5, so its Id is returned. A nearest location at (50.6,
            // 14.5) gives 0.36 + 0.25 = 0.61, so the default id is used instead. In effect the
            // cutoff radius is about 0.707 degrees.
            if (squaredDistance < 0.5)
                return nearestLocation.Id;
            // Reached when even the nearest location is too far, so a far position never maps onto
            // an arbitrary distant location.
            return new GetLocalDefaultLocationId().Execute();
        }
    }

    public class GenerateAdCarfaxUrlQuery : QueryBase<string>
    {
        public long AdId { get; set; }
    }

    public class GetActiveExternalLoginsSettingQuery : QueryBase<List<ExternalLoginsSettingsVm>>
    {
    }

    /// <summary>
    /// One external login provider entry. It carries both the enum value and a string form of the
    /// provider name, plus Ordinal, presumably for display order, and an Active flag.
    /// </summary>
    public class ExternalLoginsSettingsVm
    {
        public long Id { get; set; }
        public string Icon { get; set; }
        public ProviderLoginServiceEnum ProviderName { get; set; }
        public bool Active { get; set; }
        public int Ordinal { get; set; }
        public string ProviderNameString { get; set; }
    }
    /// <summary>
    /// Either AdId or PaymentId may be left null, and PaymentType says which payment path applies.
    /// In the response, the amounts with and without tax are text while Amount is a decimal.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAdForConfirmQuery : QueryBase<GetAdForConfirmQuery.Response>
    {
        public long? AdId { get; set; }
        public long? PaymentId { get; set; }
        public AdPaymentType PaymentType { get; set; }

        [Preserve(AllMembers = true)]
        public class Response
        {
            public PaymentVm Payment { get; set; }

            public bool NoEmail { get; set; }

            public long Id { get; set; }
            public bool? IsRenew { get; set; }
            public string Email { get; set; }

            public string Phone { get; set; }

            [Preserve(AllMembers = true)]
            public class PaymentVm
            {
                public string Phone { get; set; }
                public string CallGeneratedId { get; set; }
                public decimal Amount { get; set; }
                public PaymentReason Reason { get; set; }
                public string AmountWithTax { get; set; }
                public string TaxAmount { get; set; }
            }
        }
    }

    [Preserve(AllMembers = true)]
    public class GetAdForModifyQuery : QueryBase<AdModifyCommand>
    {
        public long Id { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class GetAdForRenewQuery : QueryBase<RenewAdContainer>
    {
        public long AdId { get; set; }
    }

    /// <summary>
    /// Pairs the ad with the PaymentReason under which it is being reviewed. The result is a
    /// ReviewAdCommand.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAdForReviewQuery : QueryBase<ReviewAdCommand>
    {
        public long AdId { get; set; }
        public PaymentReason Reason { get; set; }
    }
    /// <summary>
    /// The inputs pair a wanted index Idx with an ad whose position is already known. The
    /// response's CurrentId is nullable, so a missing ad at that index comes back as null rather
    /// than 0.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAdIdByIdxQuery : QueryBase<GetAdIdByIdxQuery.Response>
    {
        public int Idx { get; set; }

        public long KnownAdId { get; set; }

        public int KnownAdPosition { get; set; }

        public class Response
        {
            public long? CurrentId { get; set; }

            public int NewPosition { get; set; }
        }
    }

    /// <summary>
    /// Loads the detail page for one ad. The response bundles the ad, its store, location and
    /// category labels, and prev/next navigation. ErrorCode is nullable, so it can be left unset.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAdIndexQuery : QueryBase<GetAdIndexQuery.AdDetailContainer>
    {
        public long AdId { get; set; }

        #region Response

        [Preserve(AllMembers = true)]
        public class AdDetailContainer
        {
            public AdDetailModel Ad { get; set; }
            public string Url { get; set; }
            public AdDetailStoreModel Store { get; set; }
            public string LocationString { get; set; }
            public string CategoryTitle { get; set; }
            public string Category { get; set; }
            public bool IsSubCategory { get; set; }
            public int? ErrorCode { get; set; }

            public AdDetailSearchParams PrevNextData { get; set; }

            #region SubModels

            [Preserve(AllMembers = true)]
            public class AdDetailModel
            {
                public string AdCarModel { get; set; }
                public string AdCarMake { get; set; }
                public long? CarMakeId { get; set; }
                public long? CarModelId { get; set; }
                public long? CarGroupId { get; set; }
                public CarColor? CarColor { get; set; }
                public string CarColorString { get; set; }
                public CarBodyType? CarBody { get; set; }
                public string CarBodyString { get; set; }
                /// <summary>
                /// True only when Video is set and its Date is non-empty. A Video object with an
                /// empty Date counts as no video.
                /// </summary>
                public bool HasVideo { get { return Video != null && !string.IsNullOrEmpty(Video.Date); } }

                public string Title { get; set; }
                /// <summary>
                /// Hard-wired to false regardless of the ad's data.
                /// </summary>
                public bool HideLogoOnImage { get { return false; } }
                public long CategoryId { get; set; }
                public long LocationId { get; set; }
                public string MetaTitle { get; set; }
                public string MetaKeywords { get; set; }

                public string MetaDescription { get; set; }

                /// <summary>
                /// Map Component
                /// </summary>
                [Preserve(AllMembers = true)]
                public class MapComponent
                {
                    /// <summary>
                    /// The setters are protected, so only subclasses can fill these map values.
                    /// Object initializers elsewhere cannot set them.
                    /// </summary>
                    public virtual string MapAltitude { get; protected set; }
                    public virtual string MapLongtitude { get; protected set; }
                    public virtual int? MapZoom { get; protected set; }
                }

                public MapComponent Map { get; set; }
                /// <summary>
                /// Depends only on whether Map is set, not on whether its fields hold values.
                /// </summary>
                public bool HasMap { get { return Map != null; } }

                /// <summary>
                /// Images Component
                /// </summary>

                public SimpleMediaModel ImagePrimary { get; set; }
                public List<SimpleMediaModel> Images { get; set; }
                public SimpleMediaModel Video { get; set; }
                /// <summary>
                /// Images must be assigned before this is read, since Count is accessed without a
                /// null check.
                /// </summary>
                public bool HasAnyImage { get { return Images.Count > 0; } }
                public string AdvertiserName { get; set; }
                public bool IsStore { get; set; }
                public string TypeString { get; set; }
                public string PostedDateTime { get; set; }

                public long Id { get; set; }
                public bool IsRent { get; set; }
                public bool IsBuy { get; set; }
                public string AdDisplayPrice { get; set; }
                public string AdDisplayOriginalPrice { get; set; }
                public bool PriceIsLower { get; set; }
                /// <summary>
                /// AdProperties in AdDetail
                /// </summary>

                [Preserve(AllMembers = true)]
                public class AdPropertyVm
                {
                    public string PropertyName { get; set; }
                    public string Value { get; set; }
                    public string AdditionalText { get; set; }
                    public bool IsPriceReplace { get; set; }
                    public string Currency { get; set; }
                }
                /// <summary>
                /// Each entry pairs a property name with its value and extra text. IsPriceReplace
                /// and Currency let an entry stand in for the price display.
                /// </summary>
                public List<AdPropertyVm>
                    AdProperties
                { get; set; }

                /// <summary>
                /// AdProperties in AdDetail end
                /// </summary>

                public string Description { get; set; }

                public string LinkMore { get; set; }

                public string LinkMoreText { get; set; }

                public string Email { get; set; }

                public bool IsPhoneVisible { get; set; }

                public string Phone { get; set; }

                public bool RenewalEnabled { get; set; }

                public long AdvertiserId { get; set; }

                public bool IsPublished { get; set; }
                public bool HasPrice { get; set; }

                public bool IsCompany { get; set; }
                public string PriceFrequency { get; set; }

                // Chat
                public bool IsChatOnline { get; set; }
                public string ChatStatus { get; set; }
                public string ChatStatusClass { get; set; }
            }

            [Preserve(AllMembers = true)]
            public class AdDetailSearchParams
            {
                /// <summary>
                /// A null PrevId and a PrevId of 0 both read as having no previous ad, because
                /// GetValueOrDefault turns null into 0. The same holds for HasNext below.
                /// </summary>
                public bool HasPrevious
                {
                    get
                    {
                        return PrevId.GetValueOrDefault() != 0;
                    }
                }

                public bool HasNext
                {
                    get
                    {
                        return NextId.GetValueOrDefault() != 0;
                    }
                }

                public long? PrevId { get; set; }
                public string PrevUrl { get; set; }
                public long? NextId { get; set; }
                public string NextUrl { get; set; }
                public string SearchUrl { get; set; }
                public long? CurrentId { get; set; }

                public bool IsStore { get; set; }
                public string StoreLogin { get; set; }

                /// <summary>
                /// TotalCount and Idx place the current ad within the search result it was opened
                /// from.
                /// </summary>
                public int TotalCount { get; set; }

                public int Idx { get; set; }
            }

            [Preserve(AllMembers = true)]
            public class AdDetailStoreModel
            {
                /// <summary>
                /// One static instance shared by every caller. Login is an empty string and Ads is
                /// left null, and any change to it is seen by all other users of Empty.
                /// </summary>
                public static readonly AdDetailStoreModel Empty = new AdDetailStoreModel() { Login = string.Empty };

                /// <summary>
                /// Ads
                /// </summary>
                public List<AdDetailStoreAdModel> Ads { get; set; }
                public int AdsCount { get; set; }

                public SimpleMediaModel Logo { get; set; }

                [Preserve(AllMembers = true)]
                public class AdDetailStoreMediaModel
                {
                    public string Date { get; set; }
                    public string Title { get; set; }
                    public bool IsVideo { get; set; }
                }

                [Preserve(AllMembers = true)]
                public class AdDetailStoreAdModel
                {
                    public bool HasImage { get; set; }

                    public AdDetailStoreMediaModel ImagePrimary { get; set; }

                    public string Title { get; set; }

                    public string Price { get; set; }

                    /// <summary>
                    /// The store ad's id appears twice: Id as text and IdValue as a number. Code
                    /// reading one of them does not update the other.
                    /// </summary>
                    public string Id { get; set; }

                    public long IdValue { get; set; }
                }

                /// <summary>
                /// Store Shop Component
                /// </summary>
                public string Slogan { get; set; }
                public string Login { get; set; }
            }

            #endregion SubModels
        }

        #endregion Response
    }

    [Preserve(AllMembers = true)]
    public class GetAdvertiserAsProfilePageQuery : QueryBase<GetAdvertiserAsProfilePageQuery.Response>
    {
        [Preserve(AllMembers = true)]
        public class Response
        {
            public EditAdvertiserCommand Edit { get; set; }
        }
    }
    /// <summary>
    /// Fetches one page of store invoices. Page selects which page, and the result is wrapped in
    /// PagingResult2.
    /// </summary>
    public class GetAdvertiserCreditsQuery : QueryBase<PagingResult2<StoreInvoiceVm>>
    {
        public int Page { get; set; }
    }

    /// <summary>
    /// One invoice row, formatted for display: the creation date, sum and status are text, not
    /// typed values.
    /// </summary>
    public class StoreInvoiceVm
    {
        public long Id { get; set; }
        public string CreationDate { get; set; }
        public bool IsPending { get; set; }
        public string Sum { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Runs a saved search result by its nullable id, with an optional sort and a page number. It
    /// returns a paged list of listing ads.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAdvertiserSearchResultExecuteQuery : QueryBase<PagingResult2<ListingSearchAdVm>>
    {
        public long? SearchResultId { get; set; }
        public SortBy? Sort { get; set; }
        public int Page { get; set; }
    }

    /// <summary>
    /// SelectedSearchResultId picks which saved search is flagged Selected in the returned list.
    /// ResponseVm is a slimmer id and name pair that implements ISimpleSpinnerItem&lt;long&gt;.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAdvertiserSearchResultsQuery : QueryBase<List<GetAdvertiserSearchResultsQuery.Response>>
    {
        public long? SelectedSearchResultId { get; set; }

        [Preserve(AllMembers = true)]
        public class Response
        {
            public long SearchResultId { get; set; }
            public string Title { get; set; }
            public int Count { get; set; }
            public bool Selected { get; set; }
            public string Location { get; set; }
            public bool HasNew { get; set; }
        }

        public class ResponseVm : ISimpleSpinnerItem<long>
        {
            public long Id { get; set; }
            public string Name { get; set; }
        }
    }
    public class GetAdvertiserTransactionPageQuery : QueryBase<GetAdvertiserTransactionPageQuery.Response>
    {
        public class Response
        {
            public string Balance { get; set; }
        }
    }

    [Preserve(AllMembers = true)]
    public class GetAdWithMediasQuery : QueryBase<List<MediaInput>>
    {
        public long Id { get; set; }

        public bool IsVideo { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class GetAllCarMakesQuery : QueryBase<List<GetAllCarMakesQuery.Response>>
    {
        [Preserve(AllMembers = true)]
        public class Response
        {
            public long ID { get; set; }

            public string Name { get; set; }

            public long? ID_Parent { get; set; }

            public long? CategoryId { get; set; }

            public int Sequence { get; set; }
        }
    }

    [Preserve(AllMembers = true)]
    public class GetAllCategoriesTreeQuery : QueryBase<List<GetAllCategoriesTreeQuery.Response>>
    {
        [Preserve(AllMembers = true)]
        public class Response
        {
            public long Id { get; set; }
            public string Title { get; set; }
            public long? Parent { get; set; }
            public int NodeLevel { get; set; }
            public string AllTitle { get; set; }
        }
    }
    /// <summary>
    /// Map coordinates and zoom are strings here, whereas the ad detail map uses an int? zoom.
    /// Callers must convert as needed.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAllLocationsQuery : QueryBase<List<GetAllLocationsQuery.Response>>
    {
        [Preserve(AllMembers = true)]
        public class Response
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public long? ParentId { get; set; }
            public MapVm Map { get; set; }
            public int? Sequence { get; set; }

            [Preserve(AllMembers = true)]
            public class MapVm
            {
                public string Altitude { get; set; }
                public string Longtitude { get; set; }
                public string Zoom { get; set; }
            }
        }
    }

    /// <summary>
    /// Filters car models by make and category. Each result implements
    /// ISimpleSpinnerItem&lt;long&gt; through Id and Name, and GroupId is nullable for models
    /// without a group.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAppCarModelsByMakeQuery : QueryBase<List<GetAppCarModelsByMakeQuery.Response>>
    {
        public long CarMakeId { get; set; }
        public long Category { get; set; }

        [Preserve(AllMembers = true)]
        public class Response : ISimpleSpinnerItem<long>
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public long MakeId { get; set; }
            public long? GroupId { get; set; }
        }
    }

    [Preserve(AllMembers = true)]
    public class GetAppDataVersionQuery : QueryBase<string>
    {
    }

    /// <summary>
    /// Holds every filter of a listing search plus the page. The response splits the totals into
    /// private and company counts next to the items page.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAppListingSearchQuery : QueryBase<GetAppListingSearchQuery.Response>
    {
        /// <summary>
        /// A public field rather than a property, starting as null. Clone copies it like the
        /// filters.
        /// </summary>
        public string CarModelName = null;

        [Preserve(AllMembers = true)]
        public class Response
        {
            public int Total { get; set; }
            public int Private { get; set; }
            public int Company { get; set; }
            public List<ListingSearchAdVm> Items { get; set; }
            public int ItemsTotal { get; set; }
        }

        public string Search { get; set; }

        public long? CarMakeId { get; set; }

        public long? CarGroupId { get; set; }

        public long? CarModelId { get; set; }

        public AdCategoryType[] Types { get; set; }

        public string[] Prop { get; set; }

        public CarBodyType[] CarBody { get; set; }

        public CarColor[] CarColor { get; set; }

        public bool? Private { get; set; }

        public bool IsOnline { get; set; }

        public bool ImagesOnly { get; set; }

        public SearchDisplayType? Display { get; set; }

        public SortBy? Sort { get; set; }

        public long CategoryId { get; set; }

        public long LocationId { get; set; }

        public string PriceFrom { get; set; }

        public string PriceTo { get; set; }

        public long? AdvertiserId { get; set; }

        public int Page { get; set; }

        /// <summary>
        /// Writes this query's filters onto the instance passed in and returns that same instance,
        /// so a call can be chained. Search, AdvertiserId and Page are not written, so the target
        /// keeps its own values for those three.
        /// </summary>
        public GetAppListingSearchQuery Clone(GetAppListingSearchQuery copy)
        {
            copy.LocationId = this.LocationId;
            // Array filters such as CarBody, CarColor, Prop and Types are assigned by reference,
            // so both queries share the same arrays afterwards. Changing an element through one
            // shows up in the other.
            copy.CarBody = this.CarBody;
            copy.CarColor = this.CarColor;
            copy.CarGroupId = this.CarGroupId;
            copy.CarMakeId = this.CarMakeId;
            copy.CarModelId = this.CarModelId;
            copy.CarModelName = this.CarModelName;
            copy.CategoryId = this.CategoryId;
            copy.Display = this.Display;
            copy.ImagesOnly = this.ImagesOnly;
            copy.IsOnline = this.IsOnline;
            copy.PriceFrom = this.PriceFrom;
            copy.PriceTo = this.PriceTo;
            copy.Private = this.Private;
            copy.Prop = this.Prop;
            copy.Sort = this.Sort;
            copy.Types = this.Types;
            return copy;
        }
    }

    public class GetAppMinDeviceVersionQuery : QueryBase<string>
    {
        public DeviceType DeviceType { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class GetAppMinVersionQuery : QueryBase<int>
    {
    }

    /// <summary>
    /// Has the same filters as GetAppListingSearchQuery, plus LastAdId as the point after which the
    /// next items start. Its response has no per-type totals, and this class has no Clone.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAppNextItemsSearchQuery : QueryBase<GetAppNextItemsSearchQuery.Response>
    {
        public long LastAdId { get; set; }

        public string CarModelName = null;

        [Preserve(AllMembers = true)]
        public class Response
        {
            public List<ListingSearchAdVm> Items { get; set; }
            public int ItemsTotal { get; set; }
        }

        public string Search { get; set; }

        public long? CarMakeId { get; set; }

        public long? CarGroupId { get; set; }

        public long? CarModelId { get; set; }

        public AdCategoryType[] Types { get; set; }

        public string[] Prop { get; set; }

        public CarBodyType[] CarBody { get; set; }

        public CarColor[] CarColor { get; set; }

        public bool? Private { get; set; }

        public bool IsOnline { get; set; }

        public bool ImagesOnly { get; set; }

        public SearchDisplayType? Display { get; set; }

        public SortBy? Sort { get; set; }

        public long CategoryId { get; set; }

        public long LocationId { get; set; }

        public string PriceFrom { get; set; }

        public string PriceTo { get; set; }

        public long? AdvertiserId { get; set; }

        public int Page { get; set; }
    }

    /// <summary>
    /// The response gives the list of ad types allowed for the category. AdTypeValue is nullable,
    /// so it can be empty when no type is preselected.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAppRegistrationAdTypesByCategoryQuery : QueryBase<GetAppRegistrationAdTypesByCategoryQuery.Response>
    {
        public long CategoryId { get; set; }
        public long AdId { get; set; }

        [Preserve(AllMembers = true)]
        public class Response
        {
            public AdCategoryType? AdTypeValue { get; set; }
            public List<AdCategoryType> Types { get; set; }
        }
    }

    /// <summary>
    /// Searches stores by category, location and text. Culture is passed along, and NearLocation
    /// and IsOnline are flags, with Page for paging.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetAppStoresSearchQuery : QueryBase<GetAppStoresSearchQuery.Response>
    {
        public long CategoryId { get; set; }

        public long LocationId { get; set; }

        public string Search { get; set; }

        public string Culture { get; set; }

        public bool NearLocation { get; set; }

        public bool IsOnline { get; set; }

        public int Page { get; set; }

        [Preserve(AllMembers = true)]
        public class Response
        {
            public int TotalCount { get; set; }
            public List<StoreSearchVm> Items { get; set; }
        }
    }
    /// <summary>
    /// Loads a single card by its id.
    /// </summary>
    public class GetCardByIdQuery : QueryBase<CardViewModel>
    {
        public long CardId { get; set; }
    }
    /// <summary>
    /// Lists every card of the given advertiser.
    /// </summary>
    public class GetCardsByAdvertiserIdQuery : QueryBase<List<CardViewModel>>
    {
        public long CurrentAdvertiserId { get; set; }
    }
}
