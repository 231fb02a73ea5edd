/*
 * Describes a VIP plan offer with its monthly price as text and a discount number.
 */
namespace quavelix.Data.Models
{
    public class VipItemModel
    {
        public VipPlans VipPlan { get; set; }

        public string MonthPrice { get; set; }

        public int Discount { get; set; }
    }
}
