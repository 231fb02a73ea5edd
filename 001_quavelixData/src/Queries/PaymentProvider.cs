namespace quavelix.Data.Queries
{
    /// <summary>
    /// The active card payment provider (GetPaymentProviderQuery). There is no zero member, so
    /// default(PaymentProvider) names no provider.
    /// </summary>
    public enum PaymentProvider
    {
        Halkbank = 1,
        UPC = 2,
        /// <summary>
        /// Cards are added through the bank's web page, not through the inline form.
        /// </summary>
        Askerbank = 3
    }
}
