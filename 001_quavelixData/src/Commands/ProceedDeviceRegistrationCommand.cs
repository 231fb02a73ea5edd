/*
 * Sends the stored device token with the device type fixed at construction, but only when a token
 * exists and the user is logged in.
 */
namespace quavelix.Data.Commands
{
    using Enums;
    using Shared;
    using System.Threading.Tasks;

    public class ProceedDeviceRegistrationCommand
    {
        private readonly DeviceType _deviceType;

        public ProceedDeviceRegistrationCommand(DeviceType deviceType)
        {
            _deviceType = deviceType;
        }

        public async Task Execute()
        {
            var deviceToken = CymerioSettings.DeviceToken;

            // A token that is only whitespace counts as missing, so nothing is sent and no error
            // is raised.
            if (string.IsNullOrWhiteSpace(deviceToken)) return;

            if (!CymerioSettings.IsLoggedIn) return;

            var command = new UpdateUserDeviceInfoCommand
            {
                DeviceToken = deviceToken,
                DeviceType = _deviceType
            };

            await command.Execute().ConfigureAwait(false);
        }
    }
}
