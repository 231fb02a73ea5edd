/*
 * Holds a client's name and phone and the URL of a vehicle sale listing.
 */
namespace quavelix.Data.Models
{
    public class MogoModel
    {
        public string ClientName { get; set; }

        public string ClientPhone { get; set; }

        public string VehicleSalesUrl { get; set; }
    }
}
