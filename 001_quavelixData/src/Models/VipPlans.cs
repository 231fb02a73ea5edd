namespace quavelix.Data.Models
{
    /// <summary>
    /// VIP subscription lengths. Each value is the number of months, so default(VipPlans), which
    /// is 0, names no plan.
    /// </summary>
    public enum VipPlans
    {
        OneMonth = 1,
        SixMonths = 6,
        TwelveMonths = 12
    }
}
