using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Saves the automatic top-up settings that GetRecurentAddFundsInfoQuery reads: when the
    /// balance falls below AutoAddFundsMinimalBalance, AutoAddFundsAmount is charged to the card.
    /// </summary>
    public class UpdateRecurentAddFundsInfoCommand : CommandBase
    {
        public long AdvertiserId { get; set; }

        public bool IsSwitchOnAutoAddFundsEnabled { get; set; }

        public float AutoAddFundsAmount { get; set; }

        public float AutoAddFundsMinimalBalance { get; set; }

        /// <summary>
        /// Null means no card is chosen.
        /// </summary>
        public long? AutoAddFundsCardId { get; set; }
    }
}
