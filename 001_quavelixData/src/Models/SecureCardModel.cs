/*
 * Pairs an integer id with a card model held as raw bytes.
 */
namespace quavelix.Data.Models
{
    public class SecureCardModel
    {
        public byte[] Model { get; set; }

        public int Id { get; set; }
    }
}
