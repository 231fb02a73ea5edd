using quavelix.Data.Base;
using quavelix.Data.Models;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Changes a saved card of Card.AdvertiserId. CardModel has no id, so the server finds the
    /// card by its number (separators ignored).
    /// </summary>
    public class UpdateCardCommand : CommandBase
    {
        public CardModel Card { get; set; }
    }
}
