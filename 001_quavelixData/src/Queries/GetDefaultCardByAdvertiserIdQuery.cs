/*
 * Declares a query that takes an advertiser id and returns a CardViewModel.
 */
using quavelix.Data.Base;
using quavelix.Data.Models;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetDefaultCardByAdvertiserIdQuery : QueryBase<CardViewModel>
    {
        public long CurrentAdvertiserId { get; set; }
    }
}
