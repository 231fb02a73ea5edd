using System.Threading.Tasks;
using quavelix.Data.SharedModels;

namespace quavelix.Data.Helpers.PaymentService
{
    public interface IPaymentService
    {
        /// <summary>
        /// Runs a sale through the CC5 gateway; true when it is approved.
        /// </summary>
        Task<bool> PaymentTransactionSale(CC5Request requestModel);
    }
}
