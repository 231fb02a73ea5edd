using quavelix.Data.Base;
using quavelix.Data.Enums;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Registers the device's push token for the signed-in user.
    /// </summary>
    public class UpdateUserDeviceInfoCommand : CommandBase
    {
        public string DeviceToken { get; set; }

        public DeviceType DeviceType { get; set; }
    }
}
