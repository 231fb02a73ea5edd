using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Makes CardId the signed-in user's default card.
    /// </summary>
    public class SetDefaultCardCommand : CommandBase
    {
        public long CardId { get; set; }
    }
}
