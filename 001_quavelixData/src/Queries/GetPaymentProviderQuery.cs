/*
 * Declares a parameterless query whose result is a PaymentProvider value.
 */
using quavelix.Data.Base;
using quavelix.Data.Tables;


namespace quavelix.Data.Queries
{
    public class GetPaymentProviderQuery : QueryBase<PaymentProvider>
    {
    }
}
