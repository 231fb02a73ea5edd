using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Queries;

namespace quavelix.Data.Bindings
{
    /// <summary>
    /// The queries and commands that several screens share for the life of the process.
    /// </summary>
    public class StaticPersistance
    {
        public static StaticPersistance Instance { get; private set; } = new StaticPersistance();

        public static IHttpCaller HttpCallerImpl { get; set; }

        public static float Density { get; set; }

        /// <summary>
        /// Starts every shared query afresh.
        /// </summary>
        public static void Reset()
        {
            Instance = new StaticPersistance();
        }

        public GetAppListingSearchQuery SearchListing { get; set; } = new GetAppListingSearchQuery();

        public GetAppStoresSearchQuery StoreListing { get; set; } = new GetAppStoresSearchQuery();

        /// <summary>
        /// The filter has no zero member, so it starts at All.
        /// </summary>
        public GetChatConversationsQuery ChatConversations { get; set; } =
            new GetChatConversationsQuery { Filter = ChatConversationFilter.All };

        public GetMyAdsQuery MyAds { get; set; } = new GetMyAdsQuery();

        public GetSavedAdsQuery SavedAds { get; set; } = new GetSavedAdsQuery();

        public GetStoreDetailsByLoginQuery StoreDetails { get; set; } = new GetStoreDetailsByLoginQuery();

        public CreateAdCommand CreateAd { get; set; }

        public ReviewAdCommand ReviewAd { get; set; }

        public RenewAdContainer RenewAd { get; set; }
    }
}
