/*
 * Summary of one bank transfer invoice: its number, the advertiser's name and address, issue and
 * due dates, amount, tax and total, and the path of its PDF. The total is stored, not computed
 * here from amount and tax.
 */
using System;
using Android.Runtime;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class BankTransferInvoiceSummaryVM
    {
        public long InvoiceNumber { get; set; }
        public string AdvertiserName { get; set; }
        public string AdvertiserAddress { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime InvoiceDueDate { get; set; }
        public decimal InvoiceAmount { get; set; }
        public decimal InvoiceTax { get; set; }
        public decimal InvoceTotalAmt { get; set; }
        public string InvoicePdfPath { get; set; }
    }
}
