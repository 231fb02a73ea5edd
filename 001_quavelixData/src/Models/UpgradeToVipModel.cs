/*
 * Carries a VIP upgrade request: plan, payment type, store flag, whether automatic renewal is on,
 * and the card to charge, which is null when none is chosen.
 */
namespace quavelix.Data.Models
{
    public class UpgradeToVipModel
    {
        public VipPlans Plan { get; set; }

        public Enums.AdPaymentType PayType { get; set; }

        public bool IsStore { get; set; }

        public bool IsSwitchOnAutoVipRepayEnabled { get; set; }

        public long? AutoVipRepayCardId { get; set; }
    }
}
