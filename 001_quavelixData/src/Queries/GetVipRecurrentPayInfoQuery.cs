/*
 * A query, by AdvertiserId, for the VIP auto-renewal state: whether it is on, the card to charge,
 * the plan and the VIP expiry. The nullable members are null when unset.
 */
using System;
using quavelix.Data.Base;
using quavelix.Data.Models;

namespace quavelix.Data.Queries
{
    public class GetVipRecurrentPayInfoQuery : QueryBase<GetVipRecurrentPayInfoQuery.Response>
    {
        public long AdvertiserId { get; set; }

        public class Response
        {
            public bool IsSwitchOnAutoVipRepayEnabled { get; set; }

            public long? AutoVipRepayCardId { get; set; }

            public VipPlans? VipPlan { get; set; }

            public virtual DateTime? VipExpiredDate { get; set; }
        }
    }
}
