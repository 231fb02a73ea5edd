/*
 * Carries a search id together with an advertiser id, both plain non-nullable longs.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class DeleteVisitorSearchResultBySearchResultIdCommand : CommandBase
    {
        public long SearchId { get; set; }
        public long AdvertiserId { get; set; }
    }
}
