/*
 * A command whose only payload is one CardModel.
 */
using quavelix.Data.Base;
using quavelix.Data.Models;

namespace quavelix.Data.Commands
{
    public class AddCardCommand : CommandBase
    {
        public CardModel Card { get; set; }
    }
}
