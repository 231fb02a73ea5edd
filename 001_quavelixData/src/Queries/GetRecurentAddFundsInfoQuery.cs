/*
 * Declares a query that takes an advertiser id and returns its automatic add-funds settings.
 */
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetRecurentAddFundsInfoQuery : QueryBase<GetRecurentAddFundsInfoQuery.Response>
    {
        public long AdvertiserId { get; set; }

        public class Response
        {
            public bool IsSwitchOnAutoAddFundsEnabled { get; set; }
            public long? AutoAddFundsCardId { get; set; }
            /// <summary>
            /// The amount and the minimal balance are floats, and the card id is nullable, so no
            /// card has to be set.
            /// </summary>
            public float AutoAddFundsAmount { get; set; }
            public float AutoAddFundsMinimalBalance { get; set; }
        }
    }
}
