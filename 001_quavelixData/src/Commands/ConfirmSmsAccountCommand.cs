/*
 * A command pairing a code with the mobile number it was sent to.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    public class ConfirmSmsAccountCommand : CommandBase
    {
        public string Code { get; set; }

        public string MobileNumber { get; set; }
    }
}
