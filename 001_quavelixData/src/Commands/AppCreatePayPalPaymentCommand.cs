/*
 * A command carrying a payment id and a payment reason, with a string result.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class AppCreatePayPalPaymentCommand : CommandBase<string>
    {
        public long PaymentId { get; set; }

        public Enums.PaymentReason Reason { get; set; }
    }
}
