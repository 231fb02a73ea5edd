using quavelix.Data.Base;
using quavelix.Data.Enums;
using quavelix.Data.Models;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Charges the payment Payment.PaymentId of ad Payment.AdId to the signed-in user's default
    /// saved card, with no payment page.
    /// </summary>
    public class PayByCardCommand : CommandBase
    {
        public CardPayment Payment { get; set; }

        public AdPaymentType PaymentType { get; set; }
    }
}
