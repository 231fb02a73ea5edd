/*
 * Ties an ad id to a payment id, with an SMS type as text.
 */
namespace quavelix.Data.Models
{
    public class CardPayment
    {
        public long AdId { get; set; }

        public long PaymentId { get; set; }

        public string TypeSms { get; set; }
    }
}
