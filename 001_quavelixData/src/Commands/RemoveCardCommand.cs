/*
 * Carries only the id of the card to remove.
 */
namespace quavelix.Data.Commands
{
    using Base;

    public class RemoveCardCommand : CommandBase
    {
        public long CardId { get; set; }
    }
}
