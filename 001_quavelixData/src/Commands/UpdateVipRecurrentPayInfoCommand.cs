using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Saves the automatic VIP renewal settings that GetVipRecurrentPayInfoQuery reads.
    /// </summary>
    public class UpdateVipRecurrentPayInfoCommand : CommandBase
    {
        public long AdvertiserId { get; set; }

        public bool IsSwitchOnAutoVipRepayEnabled { get; set; }

        /// <summary>
        /// Null means no card is chosen.
        /// </summary>
        public long? AutoVipRepayCardId { get; set; }
    }
}
