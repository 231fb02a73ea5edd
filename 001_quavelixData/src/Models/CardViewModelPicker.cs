/*
 * Defines the picker entry for a saved card, plus CardModelParser, which maps each CardViewModel
 * one to one, in order, into such an entry.
 */
using System.Collections.Generic;

namespace quavelix.Data.Models
{
    public class CardViewModelPicker
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string ExpirationDateMonth { get; set; }

        public string ExpirationDateYear { get; set; }

        public bool IsDefault { get; set; }
    }

    public static class CardModelParser
    {
        /// <summary>
        /// Copies the id, expiry and default flag, and the card's Number becomes the entry's Name.
        /// IsFailed and FailErrorMessage are dropped. An empty list gives an empty list, and a null
        /// list throws at the foreach.
        /// </summary>
        public static List<CardViewModelPicker> GetCardModelForPicker(List<CardViewModel> viewModels)
        {
            List<CardViewModelPicker> models = new List<CardViewModelPicker>();

            foreach (var item in viewModels)
            {
                CardViewModelPicker model = new CardViewModelPicker
                {
                    ExpirationDateMonth = item.ExpirationDateMonth,
                    ExpirationDateYear  = item.ExpirationDateYear,
                    Id                  = item.Id,
                    IsDefault           = item.IsDefault,
                    Name                = item.Number,
                };

                models.Add(model);
            }

            return models;
        }
    }
}
