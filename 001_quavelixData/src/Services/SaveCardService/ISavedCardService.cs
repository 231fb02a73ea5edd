/*
 * Declares asynchronous operations for storing, updating, removing and charging a user's payment
 * cards, with cards addressed by long ids; most members return a bool result.
 */
using quavelix.Data.Models;
using quavelix.Data.Services.IServiceResponse;
using System.Threading.Tasks;

namespace quavelix.Data.Services.SaveCardService
{
    public interface ISavedCardService
    {
        Task<bool> AddCardSecureAsync(CardModelVM cardModel);
        Task<bool> AddCardAsync(CardModelVM cardModel);
        Task<bool> UpdateCardAsync(CardModel cardModel);
        Task<string> AddCardAsync();
        Task RemoveCardAsync(long cardId);
        Task<bool> SetCardAsDefaultAsync(long cardId);
        Task<bool> PayBySavedCardAsync(CardModel cardModel);
        Task<bool> PayByCardAsync(CardPayment paymentData, Enums.AdPaymentType adPaymentType);
        /// <summary>
        /// Unlike the other members, takes an invoice id and wraps its string result in an
        /// IServiceResponse.
        /// </summary>
        Task<IServiceResponse<string>> AddFundsBySavedCard(long invoiceId);
    }
}
