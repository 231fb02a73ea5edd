using quavelix.Data.Base;
using quavelix.Data.Models;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Buys the VIP plan Model.Plan for the signed-in user, paid as Model.PayType, and saves the
    /// automatic renewal choice.
    /// </summary>
    public class UpgradeToVipCommand : CommandBase
    {
        public UpgradeToVipModel Model { get; set; }
    }
}
