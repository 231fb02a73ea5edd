/*
 * Declares listing of VIP plan offers, split between private users and stores, plus a synchronous
 * per-plan month label.
 */
using quavelix.Data.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace quavelix.Data.Services.VipMonthPaymentService
{
    public interface IVipMonthPaymentService
    {
        Task<List<VipItemModel>> GetVipItemModelsForPrivateUser();
        Task<List<VipItemModel>> GetVipItemModelsForStore();

        string GetMonthLabel(VipPlans vipPlan);
    }
}
