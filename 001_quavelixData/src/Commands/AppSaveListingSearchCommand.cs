/*
 * A command that wraps a listing search query and an optional IsNew flag, and returns the nested
 * Response.
 */
using quavelix.Data.Base;
using quavelix.Data.Queries;

namespace quavelix.Data.Commands
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class AppSaveListingSearchCommand : CommandBase<AppSaveListingSearchCommand.Response>
    {
        public GetAppListingSearchQuery Query { get; set; }

        public bool? IsNew { get; set; }

        /// <summary>
        /// Result holding a watch id and two flags, TooMany and Authorized, preserved by its own
        /// attribute.
        /// </summary>
        [Android.Runtime.Preserve(AllMembers = true)]
        public class Response
        {
            public long WatchId { get; set; }

            public bool TooMany { get; set; }

            public bool Authorized { get; set; }
        }
    }
}
