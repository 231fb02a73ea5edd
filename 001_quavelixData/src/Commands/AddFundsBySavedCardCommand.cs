using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    /// <summary>
    /// Pays the balance top-up invoice InvoiceId (from CreateStoreInvoiceQuery) with the signed-in
    /// user's default saved card.
    /// </summary>
    public class AddFundsBySavedCardCommand : CommandBase
    {
        public long InvoiceId { get; set; }
    }
}
