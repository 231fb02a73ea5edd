/*
 * Holds a payment card's number, expiry month and year as text, CVV, owner advertiser id, the
 * fields and flags for each card gateway, and a default flag.
 */
namespace quavelix.Data.Models
{
    public class CardModel
    {
        public string Number { get; set; }

        public string ExpirationDateMonth { get; set; }

        public string ExpirationDateYear { get; set; }

        public string CvvCode { get; set; }

        public long AdvertiserId { get; set; }

        //Halkbank
        public string HalkbankSafeKey { get; set; }

        //UPC
        public string UPCToken { get; set; }

        public string UpcOrderId { get; set; }

        public bool IsUpc { get; set; }

        public bool IsHalkBank { get; set; }

        public bool IsDefault { get; set; }
    }
}
