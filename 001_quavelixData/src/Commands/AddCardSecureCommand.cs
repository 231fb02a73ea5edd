using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Saves a card for the signed-in user. The card travels as the RSA-encrypted JSON of a
    /// CardModel (RsaCrypto), as ReviewAdCommand.SafeCardData does for guests.
    /// </summary>
    public class AddCardSecureCommand : CommandBase
    {
        public byte[] SafeCardData { get; set; }
    }
}
