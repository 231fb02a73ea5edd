using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Res;

namespace quavelix.Data.Services.VipMonthPaymentService
{
    /// <summary>
    /// Builds the VIP plans from the server's price settings (GetSystemSettingQuery's
    /// PrivateVip* and StoreVip* names). Each setting holds the monthly price of its plan.
    /// </summary>
    public class VipMonthPaymentService : IVipMonthPaymentService
    {
        public Task<List<VipItemModel>> GetVipItemModelsForPrivateUser()
        {
            return GetVipItemModels(GetSystemSettingQuery.PrivateVipOneMonth,
                GetSystemSettingQuery.PrivateVipSixMonths, GetSystemSettingQuery.PrivateVipTwelveMonths);
        }

        public Task<List<VipItemModel>> GetVipItemModelsForStore()
        {
            return GetVipItemModels(GetSystemSettingQuery.StoreVipOneMonth,
                GetSystemSettingQuery.StoreVipSixMonths, GetSystemSettingQuery.StoreVipTwelveMonths);
        }

        /// <summary>
        /// For example "6 month" for SixMonths; empty for a plan outside the three known ones.
        /// </summary>
        public string GetMonthLabel(VipPlans vipPlan)
        {
            switch (vipPlan)
            {
                case VipPlans.OneMonth:
                    return "1 " + Strings.Vip_MonthLabel;
                case VipPlans.SixMonths:
                    return "6 " + Strings.Vip_MonthLabel;
                case VipPlans.TwelveMonths:
                    return "12 " + Strings.Vip_MonthLabel;
            }

            return string.Empty;
        }

        /// <summary>
        /// One model per plan whose price is set, in plan order. Discount is the percentage saved
        /// on the one-month price. Empty when the settings could not be loaded.
        /// </summary>
        private static async Task<List<VipItemModel>> GetVipItemModels(string oneMonth, string sixMonths, string twelveMonths)
        {
            var models = new List<VipItemModel>();
            var result = await new GetSystemSettingsDictionaryQuery { Names = new[] { oneMonth, sixMonths, twelveMonths } }
                .Execute().ConfigureAwait(false);
            if (!result.Success || result.Data == null)
                return models;

            var plans = new[]
            {
                new KeyValuePair<VipPlans, string>(VipPlans.OneMonth, oneMonth),
                new KeyValuePair<VipPlans, string>(VipPlans.SixMonths, sixMonths),
                new KeyValuePair<VipPlans, string>(VipPlans.TwelveMonths, twelveMonths)
            };
            var basePrice = ParsePrice(result.Data, oneMonth);

            foreach (var plan in plans)
            {
                if (!result.Data.TryGetValue(plan.Value, out var price) || string.IsNullOrWhiteSpace(price))
                    continue;

                var monthPrice = ParsePrice(result.Data, plan.Value);
                models.Add(new VipItemModel
                {
                    VipPlan = plan.Key,
                    MonthPrice = price,
                    Discount = basePrice > 0 && monthPrice > 0
                        ? (int)Math.Round((1 - monthPrice / basePrice) * 100)
                        : 0
                });
            }

            return models;
        }

        /// <summary>
        /// 0 when the setting is missing or not a number.
        /// </summary>
        private static decimal ParsePrice(Dictionary<string, string> settings, string name)
        {
            return settings.TryGetValue(name, out var value)
                   && decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var price)
                ? price
                : 0;
        }
    }
}
