/*
 * Describes a saved card as it is listed: id, number, expiry, default flag, and whether the card
 * failed, with its error message.
 */
namespace quavelix.Data.Models
{
    public class CardViewModel
    {
        public long Id { get; set; }

        public string Number { get; set; }

        public string ExpirationDateMonth { get; set; }

        public string ExpirationDateYear { get; set; }

        public bool IsDefault { get; set; }

        public bool IsFailed { get; set; }

        public string FailErrorMessage { get; set; }
    }
}
