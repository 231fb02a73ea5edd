// Stand-in of the marketplace web server: the advertiser's own ads (My ads), deleting and quickly
// renewing one, and changing one before its renewal.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.SharedModels;
using quavelix.Server.Api;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// jobs.md J13–J15. An account's ad (posted by an advertiser) is changed only by its signed-in
    /// owner; an ad posted without an account only with its ad password. The app sends the password
    /// AES-encrypted with the key and salt it holds (PasswordKey, PasswordSalt). The renewal form
    /// reads and changes the requester's ad (AdInsert.OwnAd); its review and payment are AdInsert's.
    /// </summary>
    public static class MyAds
    {
        /// <summary>
        /// The key password and the salt of EditAdFragment's CryptoHelper.EncryptAes: PBKDF2
        /// (HMAC-SHA1, 1000 rounds) gives a 32-byte key for AES-CBC with PKCS7 and a zero IV; Base64.
        /// </summary>
        public const string PasswordKey = "<encryption-password>";

        private static readonly byte[] PasswordSalt = new byte[15];

        /// <summary>
        /// What the app sends as the password of an account's ad; there the owner is the check.
        /// </summary>
        public const string AccountAdPassword = "mobqweqwe";

        /// <summary>
        /// The system setting with the price of a quick renewal in the default currency; 0 or none:
        /// free.
        /// </summary>
        public const string QuickRenewalPriceSetting = "QuickRenewalPrice";

        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static void Register(HandlerRegistry registry)
        {
            registry.Query<GetMyAdsQuery, PagingResult2<GetMyAdsQuery.Response>>(MyAdsPage);
            registry.Query<GetAdForModifyQuery, AdModifyCommand>(AdForModify);
            registry.Command<AdModifyCommand, long?>(Modify);
            registry.Query<GetAdForRenewQuery, RenewAdContainer>(AdForRenew);
            registry.Command<RenewAdContainer, string>(Renew);
        }

        /// <summary>
        /// The ad; an unknown one is a validation error of name.
        /// </summary>
        private static Ad FindAd(ApiContext context, long id, string name) =>
            context.State.FindAd(id) ?? throw new ApiValidationException(name, "The ad was not found.");

        /// <summary>
        /// Posted by an advertiser's account (not by a visitor with an ad password).
        /// </summary>
        private static bool IsAccountAd(MarketState state, Ad ad) => state.FindAdvertiser(ad.AdvertiserId) != null;

        public static decimal QuickRenewalPrice(MarketState state) =>
            decimal.TryParse(state.Setting(QuickRenewalPriceSetting), NumberStyles.Number, CultureInfo.InvariantCulture, out var price) ? price : 0;

        /// <summary>
        /// FreeModify renews the ad at once when the quick renewal costs nothing. Otherwise a
        /// payment of the price (reason Renew) is made: Balance pays it from the balance and renews
        /// the ad; a bank transfer of an account's ad answers its invoice's id, any other method the
        /// payment's id.
        /// </summary>
        private static long? QuickRenewal(ApiContext context, Ad ad, AdPaymentType type)
        {
            var state = context.State;
            var advertiser = context.CurrentAdvertiser;
            var price = QuickRenewalPrice(state);
            if (type == AdPaymentType.FreeModify && price > 0)
                context.AddError("PaymentType", "The quick renewal of this ad is not free.");
            else if (type == AdPaymentType.None)
                context.AddError("PaymentType", "Select a payment method.");
            else if (type == AdPaymentType.Balance && (advertiser?.Balance ?? 0) < price)
                context.AddError("PaymentType", "The balance is too low.");
            context.ThrowIfInvalid();

            if (type == AdPaymentType.FreeModify)
            {
                ad.CreateDate = state.Now;
                ad.IsPublished = true;
                return null;
            }
            var payment = Payments.NewPayment(state, ad.Id, advertiser?.Id ?? 0, PaymentReason.Renew, type, price);
            if (type == AdPaymentType.Balance)
            {
                advertiser.Balance -= price;
                Payments.MarkPaid(state, payment);
                ad.CreateDate = state.Now;
                return payment.Id;
            }
            if (type == AdPaymentType.BankTransfer && advertiser != null)
                return Payments.NewInvoice(state, payment, advertiser.Name, advertiser.Email, advertiser.Address).Id;
            return payment.Id;
        }

        /// <summary>
        /// The text EditAdFragment encrypted; null when it does not decrypt with the app's key.
        /// </summary>
        public static string DecryptPassword(string encrypted)
        {
            try
            {
                using var aes = Aes.Create();
                aes.Key = Rfc2898DeriveBytes.Pbkdf2(PasswordKey, PasswordSalt, 1000, HashAlgorithmName.SHA1, 32);
                aes.IV = new byte[16];
                var bytes = aes.DecryptCbc(Convert.FromBase64String(encrypted ?? ""), aes.IV, PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(bytes);
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Page Page (from 1) of State.PageSize of the signed-in advertiser's ads, published or not,
        /// newest first; a visitor has none. The counts: visits, mails and listing rows shown.
        /// </summary>
        public static PagingResult2<GetMyAdsQuery.Response> MyAdsPage(ApiContext context, GetMyAdsQuery query)
        {
            var state = context.State;
            var advertiser = context.CurrentAdvertiser;
            var ads = advertiser == null
                ? new List<Ad>()
                : state.Ads.Where(a => a.AdvertiserId == advertiser.Id).OrderByDescending(a => a.CreateDate).ThenByDescending(a => a.Id).ToList();

            var page = Math.Max(1, query.Page);
            var size = state.PageSize;
            var items = ads.Skip((page - 1) * size).Take(size).Select(a => new GetMyAdsQuery.Response
            {
                Id = a.Id,
                Title = a.Title,
                TitleSeo = Listings.Slug(a.Title),
                Description = a.Description,
                ImageTitle = a.Images.FirstOrDefault(),
                ImageDate = a.Images.Count > 0 ? a.CreateDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : null,
                ImageIsVideo = false,
                HasImage = a.Images.Count > 0,
                ManyImages = a.Images.Count > 1,
                DateOf = Listings.DateText(context, a.CreateDate),
                CountOfViewByAll = state.SavedAds.Count(s => s.AdId == a.Id && s.IsVisited),
                CountOfEmail = state.Mails.Count(m => m.AdId == a.Id),
                CountOfAllPages = a.ShownInLists,
                CategoryId = a.CategoryId,
                TypeEnum = a.Type
            }).ToList();

            return new PagingResult2<GetMyAdsQuery.Response>
            {
                Items = items,
                CurrentPage = page,
                PageSize = size,
                TotalCount = ads.Count,
                From = items.Count > 0 ? (page - 1) * size + 1 : 0,
                To = items.Count > 0 ? (page - 1) * size + items.Count : 0,
                Max = (ads.Count + size - 1) / size,
                HasData = ads.Count > 0
            };
        }

        /// <summary>
        /// The ad as the edit screen needs it: its owner, whether it is an account's, the price of a
        /// quick renewal and the requester's balance.
        /// </summary>
        public static AdModifyCommand AdForModify(ApiContext context, GetAdForModifyQuery query)
        {
            var state = context.State;
            var ad = FindAd(context, query.Id, nameof(query.Id));
            return new AdModifyCommand
            {
                Id = ad.Id,
                Title = ad.Title,
                AdvertiserId = ad.AdvertiserId,
                IsAccount = IsAccountAd(state, ad),
                IsStore = state.StoreOfAdvertiser(ad.AdvertiserId) != null,
                ModifyPriceValue = QuickRenewalPrice(state).ToString(CultureInfo.InvariantCulture),
                Balance = context.CurrentAdvertiser?.Balance ?? 0
            };
        }

        /// <summary>
        /// An account's ad needs its owner signed in, another ad its ad password (ModelState
        /// Password). Delete removes the ad; Renew only checks (the change follows with
        /// GetAdForRenewQuery and RenewAdContainer); Renewal is the quick renewal (QuickRenewal).
        /// </summary>
        public static long? Modify(ApiContext context, AdModifyCommand command)
        {
            var state = context.State;
            var ad = FindAd(context, command.Id, nameof(command.Id));
            var password = DecryptPassword(command.Password);
            if (IsAccountAd(state, ad))
            {
                if (context.CurrentAdvertiser?.Id != ad.AdvertiserId || password != AccountAdPassword)
                    context.AddError(nameof(command.Password), "This ad belongs to another account.");
            }
            else if (string.IsNullOrEmpty(password) || password != ad.Password)
                context.AddError(nameof(command.Password), "The ad password is wrong.");
            context.ThrowIfInvalid();

            switch (command.DoAction)
            {
                case DoEditSelectAction.Delete:
                    state.Ads.Remove(ad);
                    state.SavedAds.RemoveAll(s => s.AdId == ad.Id);
                    return null;
                case DoEditSelectAction.Renew:
                    return null;
                case DoEditSelectAction.Renewal:
                    return QuickRenewal(context, ad, command.PaymentType ?? AdPaymentType.None);
                default:
                    throw new ApiValidationException(nameof(command.DoAction), "Select an action.");
            }
        }

        private static string AppText(ApiContext context, string key) =>
            Strings.ResourceManager.GetString(key, CultureInfo.GetCultureInfo(context.Locale)) ?? key;

        /// <summary>
        /// The ad's texts, price, contact and photos for the renewal form; category, type and
        /// location as display texts.
        /// </summary>
        public static RenewAdContainer AdForRenew(ApiContext context, GetAdForRenewQuery query)
        {
            var state = context.State;
            var ad = AdInsert.OwnAd(context, query.AdId, nameof(query.AdId));
            var advertiser = state.FindAdvertiser(ad.AdvertiserId);
            var model = ad.CarModelId.HasValue ? state.FindCarModel(ad.CarModelId.Value) : null;
            var make = state.TopCarMakeId(model?.MakeId ?? ad.CarMakeId);
            var currency = state.FindCurrency(ad.Currency);
            var contact = ad.Contact;
            var images = ad.Images.Select((guid, i) => new MediaInput
            {
                Title = guid,
                IsPrimary = i == 0,
                Index = i,
                DateString = ad.CreateDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture)
            }).ToList();

            return new RenewAdContainer
            {
                Id = ad.Id,
                CategoryId = ad.CategoryId,
                Category = context.T(state.FindCategory(ad.CategoryId)?.Title),
                Location = Listings.LocationText(context, ad.LocationId),
                AdType = AppText(context, "Option_AdCategoryType_" + ad.Type),
                CarMake = make.HasValue ? state.FindCarMake(make.Value)?.Name : null,
                CarModel = model?.Name,
                CarBody = ad.CarBody.HasValue ? AppText(context, "Option_CarBodyType_" + ad.CarBody.Value) : null,
                CarColor = ad.CarColor.HasValue ? AppText(context, "Option_CarColor_" + ad.CarColor.Value) : null,
                ShowPrice = ad.Price.HasValue,
                CurrencyDisplay = currency != null ? context.T(currency.Display) : ad.Currency,
                Images = images.ToArray(),
                ImageCount = images.Count,
                ChangeAdDescriptionCmd = new CreateAdCommand.ChangeAdDescriptionCommand { Title = ad.Title, Description = ad.Description },
                ChangeAdPriceCmd = new CreateAdCommand.ChangeAdPriceCommand
                {
                    Value = ad.Price?.ToString(CultureInfo.InvariantCulture),
                    Currency = ad.Currency ?? state.DefaultCurrency?.Code,
                    PriceFrequency = ad.PriceFrequency
                },
                ChangeAdContactInfoCmd = new RenewAdContainer.RenewChangeAdContactInfoCmd
                {
                    Id = ad.Id,
                    Name = contact?.Name ?? advertiser?.Name,
                    Email = contact?.Email ?? advertiser?.Email,
                    Phone = contact?.Phone ?? advertiser?.Phone,
                    Skype = contact?.Skype ?? advertiser?.Skype,
                    Viber = contact?.Viber ?? advertiser?.Viber,
                    WhatsApp = contact?.WhatsApp ?? advertiser?.WhatsApp,
                    IsPhoneHidden = contact?.IsPhoneHidden ?? false,
                    IsCompany = contact?.IsCompany ?? advertiser?.IsCompany ?? false
                },
                ChangeAdLocationCmd = new ChangeAdLocationCommand { LocationId = ad.LocationId },
                ChangeAdMediaCmd = new CreateAdCommand.ChangeAdMediaCommand { Id = ad.Id, Images = images }
            };
        }

        /// <summary>
        /// Keeps the renewal form's title, description, price, contact and photos (the primary
        /// photo first). Title, description, the contact's name and e-mail are required, the e-mail
        /// and the price must be valid; errors are named by the command path.
        /// </summary>
        public static string Renew(ApiContext context, RenewAdContainer command)
        {
            var ad = AdInsert.OwnAd(context, command.Id, nameof(command.Id));
            var description = command.ChangeAdDescriptionCmd ?? new CreateAdCommand.ChangeAdDescriptionCommand();
            var contact = command.ChangeAdContactInfoCmd ?? new RenewAdContainer.RenewChangeAdContactInfoCmd();
            var priceText = command.ChangeAdPriceCmd?.Value;
            decimal price = 0;

            if (string.IsNullOrWhiteSpace(description.Title))
                context.AddError("ChangeAdDescriptionCmd.Title", "The title is required.");
            if (string.IsNullOrWhiteSpace(description.Description))
                context.AddError("ChangeAdDescriptionCmd.Description", "The description is required.");
            if (string.IsNullOrWhiteSpace(contact.Name))
                context.AddError("ChangeAdContactInfoCmd.Name", "The name is required.");
            if (string.IsNullOrWhiteSpace(contact.Email))
                context.AddError("ChangeAdContactInfoCmd.Email", "The e-mail is required.");
            else if (!EmailPattern.IsMatch(contact.Email.Trim()))
                context.AddError("ChangeAdContactInfoCmd.Email", "The e-mail is not valid.");
            if (!string.IsNullOrWhiteSpace(priceText)
                && (!decimal.TryParse(priceText, NumberStyles.Number, CultureInfo.InvariantCulture, out price) || price < 0))
                context.AddError("ChangeAdPriceCmd.Value", "The price is not valid.");
            context.ThrowIfInvalid();

            ad.Title = description.Title.Trim();
            ad.Description = description.Description.Trim();
            ad.Price = string.IsNullOrWhiteSpace(priceText) ? (decimal?)null : price;
            ad.Contact = new CreateAdCommand.ChangeAdContactInfoCommand
            {
                Name = contact.Name,
                Email = contact.Email,
                Phone = contact.Phone,
                Skype = contact.Skype,
                Viber = contact.Viber,
                WhatsApp = contact.WhatsApp,
                IsPhoneHidden = contact.IsPhoneHidden,
                IsCompany = contact.IsCompany
            };
            var images = command.ChangeAdMediaCmd?.Images;
            if (images != null)
                ad.Images = images.Where(i => !string.IsNullOrEmpty(i.Title))
                    .OrderByDescending(i => i.IsPrimary ?? false).Select(i => i.Title).ToList();
            return "";
        }
    }
}
