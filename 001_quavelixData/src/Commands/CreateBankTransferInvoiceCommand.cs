/*
 * Holds the ad id and payer details for a bank transfer invoice, and its base takes a nullable
 * long as type argument.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class CreateBankTransferInvoiceCommand : CommandBase<long?>
    {
        public long AdId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public bool IsNewAdvertiser { get; set; }
    }
}
