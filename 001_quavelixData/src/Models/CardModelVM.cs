/*
 * Wraps one CardModel in a Model property for view binding.
 */
namespace quavelix.Data.Models
{
    public class CardModelVM
    {
        public CardModel Model { get; set; }
    }
}
