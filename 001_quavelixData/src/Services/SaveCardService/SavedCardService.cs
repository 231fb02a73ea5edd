using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Security;
using quavelix.Data.Services.IServiceResponse;

namespace quavelix.Data.Services.SaveCardService
{
    /// <summary>
    /// Stored-card calls to the server in the user's session. Errors are not passed on: the bool
    /// results report success, and only AddFundsBySavedCard returns the server's message.
    /// </summary>
    public class SavedCardService : ISavedCardService
    {
        /// <summary>
        /// Sends the card RSA-encrypted, so its number never travels as plain text.
        /// </summary>
        public async Task<bool> AddCardSecureAsync(CardModelVM cardModel)
        {
            var json = JsonConvert.SerializeObject(cardModel.Model);
            var command = new AddCardSecureCommand { SafeCardData = new RsaCrypto().Encrypt(Encoding.UTF8.GetBytes(json)) };
            var result = await command.Execute().ConfigureAwait(false);
            return result.Success;
        }

        public async Task<bool> AddCardAsync(CardModelVM cardModel)
        {
            var result = await new AddCardCommand { Card = cardModel.Model }.Execute().ConfigureAwait(false);
            return result.Success;
        }

        public async Task<bool> UpdateCardAsync(CardModel cardModel)
        {
            var result = await new UpdateCardCommand { Card = cardModel }.Execute().ConfigureAwait(false);
            return result.Success;
        }

        /// <summary>
        /// The bank's add-card page as HTML; empty when it could not be loaded.
        /// </summary>
        public async Task<string> AddCardAsync()
        {
            var result = await new GetAddCardFormQuery().Execute().ConfigureAwait(false);
            return result.Success ? result.Data ?? string.Empty : string.Empty;
        }

        public async Task RemoveCardAsync(long cardId)
        {
            await new RemoveCardCommand { CardId = cardId }.Execute().ConfigureAwait(false);
        }

        public async Task<bool> SetCardAsDefaultAsync(long cardId)
        {
            var result = await new SetDefaultCardCommand { CardId = cardId }.Execute().ConfigureAwait(false);
            return result.Success;
        }

        /// <summary>
        /// Not supported: a card alone names no payment to make. Saved-card payments go through
        /// PayByCardAsync.
        /// </summary>
        public Task<bool> PayBySavedCardAsync(CardModel cardModel)
        {
            throw new NotSupportedException("A card alone names no payment; use PayByCardAsync.");
        }

        /// <summary>
        /// Charges the ad payment to the default saved card.
        /// </summary>
        public async Task<bool> PayByCardAsync(CardPayment paymentData, AdPaymentType adPaymentType)
        {
            var result = await new PayByCardCommand { Payment = paymentData, PaymentType = adPaymentType }
                .Execute().ConfigureAwait(false);
            return result.Success;
        }

        /// <summary>
        /// Pays the top-up invoice with the default saved card; on failure IsError is set and
        /// Message holds the server's reason.
        /// </summary>
        public async Task<IServiceResponse<string>> AddFundsBySavedCard(long invoiceId)
        {
            string message = null;
            var result = await new AddFundsBySavedCardCommand { InvoiceId = invoiceId }
                .Execute(error => message = error.Message).ConfigureAwait(false);
            return new ServiceResponse<string>
            {
                IsError = !result.Success,
                Data = result.Data,
                Message = message
            };
        }

        public async Task<bool> UpgrateToVip(UpgradeToVipModel model)
        {
            var result = await new UpgradeToVipCommand { Model = model }.Execute().ConfigureAwait(false);
            return result.Success;
        }
    }
}
