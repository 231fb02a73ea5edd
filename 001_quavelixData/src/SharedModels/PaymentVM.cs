/*
 * Card entry form data: holder name, number, expiry month and year as integers, CVV, and a choice
 * to remember the card.
 */
namespace quavelix.Data.SharedModels
{
    public class PaymentVM
    {
        public string Name { get; set; }
        public string CardNumber { get; set; }
        public int ExpireMonth { get; set; }
        public int ExpireYear { get; set; }
        public string CvvCode { get; set; }
        public bool RememberMe { get; set; }
    }
}
