// Stand-in of the marketplace web server: inserting an ad (the form's data, the photo upload, the
// ad itself) and its review (extras, ad password and the payment method chosen).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;
using quavelix.Server.Api;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// jobs.md J11 and J12. A new ad belongs to the signed-in advertiser (AdvertiserId 0 for a
    /// guest) and stays unpublished until its payment is settled (Payments.MarkPaid), or at once
    /// when nothing is to pay. Prices come from the settings AdPrice and ExtPrice{Extra}, in the
    /// default currency; an extra without its setting is not offered.
    /// </summary>
    public static class AdInsert
    {
        private static readonly Regex PhonePattern = new Regex(@"^[\d \.\\,\-\+\/\(\)]{6,60}$");

        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// The extras of the review: the flag in PaymentReason, the setting of its price.
        /// </summary>
        public static readonly (PaymentReason Flag, string Setting)[] Extras =
        {
            (PaymentReason.Gallery, "ExtPriceGallery"),
            (PaymentReason.ExtAutoUpdate, "ExtPriceAutoUpdate"),
            (PaymentReason.ExtLogoAppearal, "ExtPriceLogoAppereal"),
            (PaymentReason.ExtSpecialMarking, "ExtPriceSpecialMarking"),
            (PaymentReason.ExtSmsReceiving, "ExtPriceSmsReceiving"),
            (PaymentReason.ExtFirstPositioning, "ExtPriceFirstPositioning"),
            (PaymentReason.ExclusiveAdvertisement, "ExtPriceExclusiveAdvertisement"),
        };

        public static void Register(HandlerRegistry registry)
        {
            registry.Query<GetCreateAdCommandQuery, CreateAdCommand>(CreateAdCommandOf);
            registry.Query<GetAppRegistrationAdTypesByCategoryQuery, GetAppRegistrationAdTypesByCategoryQuery.Response>((context, query) =>
                new GetAppRegistrationAdTypesByCategoryQuery.Response { Types = TypesOf(context.State, query.CategoryId) });
            registry.Query<GetRegistrationPropertiesByCategoryQuery, GetRegistrationPropertiesByCategoryQuery.Response>(RegistrationProperties);
            registry.Query<GetImageCountByCategoryQuery, int>((context, query) => (int)context.State.SettingAsLong("ImageCount"));
            registry.Query<GetAdWithMediasQuery, List<MediaInput>>(AdMedias);
            registry.Command<CreateAdCommand, long>(CreateAd);
            registry.Query<GetAdForReviewQuery, ReviewAdCommand>(AdForReview);
            registry.Command<ReviewAdCommand, ReviewAdCommand.Response>(ReviewAd);
        }

        /// <summary>
        /// The upload endpoint, {locale/}Api/UploadFileCommand (a multipart part "Blob").
        /// </summary>
        public static void MapUpload(WebApplication app, MarketState state)
        {
            app.MapPost("/Api/UploadFileCommand", (HttpContext http) => UploadAsync(http, state));
            app.MapPost("/{locale}/Api/UploadFileCommand", (HttpContext http) => UploadAsync(http, state));
        }

        /// <summary>
        /// Keeps the file under a new guid and answers its name, in FileUploadResponse's shape; an
        /// empty or missing file answers error 1 and no files.
        /// </summary>
        public static async Task UploadAsync(HttpContext http, MarketState state)
        {
            var values = await RequestValues.ReadAsync(http.Request).ConfigureAwait(false);
            var answer = new FileUploadResponse { files = new List<FileUploadResponse.UploadFileInfo>() };
            if (!values.Files.TryGetValue("Blob", out var data) || data.Length == 0)
                answer.error = 1;
            else
            {
                var name = Guid.NewGuid().ToString();
                lock (state.Sync)
                    state.Uploads.Add(new Upload { Name = name, Data = data, Date = state.Now });
                var url = http.Request.Scheme + "://" + http.Request.Host + "/Image/" + name + "/null/false/false/" + name + ".jpeg";
                answer.files.Add(new FileUploadResponse.UploadFileInfo
                {
                    name = name,
                    size = data.Length,
                    type = "image/jpeg",
                    url = url,
                    thumbnail_url = url,
                    delete_type = "DELETE",
                    delete_url = url
                });
            }
            await ApiEndpoint.WriteAsync(http, StatusCodes.Status200OK, answer).ConfigureAwait(false);
        }

        /// <summary>
        /// The ad of the requester (a guest's ad: any guest's); otherwise a validation error of name.
        /// </summary>
        public static Ad OwnAd(ApiContext context, long adId, string name)
        {
            var ad = context.State.FindAd(adId);
            if (ad == null || ad.AdvertiserId != (context.CurrentAdvertiser?.Id ?? 0))
                throw new ApiValidationException(name, "The ad was not found.");
            return ad;
        }

        /// <summary>
        /// The category's insert types, else its nearest ancestor's, else ForSale and ForBuy.
        /// </summary>
        public static List<AdCategoryType> TypesOf(MarketState state, long categoryId)
        {
            var withTypes = state.CategoryPath(categoryId).AsEnumerable().Reverse().FirstOrDefault(c => c.Types.Count > 0);
            return withTypes?.Types.ToList() ?? new List<AdCategoryType> { AdCategoryType.ForSale, AdCategoryType.ForBuy };
        }

        /// <summary>
        /// The form's values: those of the requester's ad, or (Id 0) a new ad with the signed-in
        /// advertiser's contact and location.
        /// </summary>
        public static CreateAdCommand CreateAdCommandOf(ApiContext context, GetCreateAdCommandQuery query)
        {
            var command = new CreateAdCommand
            {
                ChangeAdPriceCmd = new CreateAdCommand.ChangeAdPriceCommand(),
                ChangeAdPropertiesCmd = new CreateAdCommand.ChangeAdPropertiesCommand()
            };
            if (query.Id == 0)
            {
                var advertiser = context.CurrentAdvertiser;
                if (advertiser != null)
                {
                    command.ChangeAdContactInfoCmd = new CreateAdCommand.ChangeAdContactInfoCommand
                    {
                        Name = advertiser.Name,
                        Email = advertiser.Email,
                        Phone = advertiser.Phone,
                        Viber = advertiser.Viber,
                        Skype = advertiser.Skype,
                        WhatsApp = advertiser.WhatsApp,
                        IsCompany = advertiser.IsCompany
                    };
                    command.ChangeAdLocationCmd.LocationId = advertiser.LocationId;
                }
                return command;
            }

            var ad = OwnAd(context, query.Id, nameof(query.Id));
            command.Id = ad.Id;
            command.ChangeAdCategoryCmd.CategoryId = ad.CategoryId;
            command.ChangeAdLocationCmd.LocationId = ad.LocationId;
            command.ChangeAdDescriptionCmd = new CreateAdCommand.ChangeAdDescriptionCommand { Title = ad.Title, Description = ad.Description };
            command.ChangeAdPriceCmd.Value = ad.Price?.ToString(CultureInfo.InvariantCulture);
            command.ChangeAdPriceCmd.Currency = ad.Currency;
            command.ChangeAdPriceCmd.PriceFrequency = ad.PriceFrequency;
            command.ChangeAdPropertiesCmd.TypeEnum = ad.Type;
            command.ChangeAdPropertiesCmd.CategoryId = ad.CategoryId;
            command.ChangeAdCarCmd = new CreateAdCommand.ChangeAdCarCommand
            {
                CarMakeId = ad.CarMakeId,
                CarModelId = ad.CarModelId,
                CarBody = ad.CarBody,
                CarColor = ad.CarColor,
                CategoryId = ad.CategoryId
            };
            if (ad.Contact != null)
                command.ChangeAdContactInfoCmd = ad.Contact;
            return command;
        }

        /// <summary>
        /// The properties to fill: the category's and its ancestors' (as RegistrationProperty
        /// spells them), with the ad's values when AdId is given.
        /// </summary>
        public static GetRegistrationPropertiesByCategoryQuery.Response RegistrationProperties(ApiContext context, GetRegistrationPropertiesByCategoryQuery query)
        {
            if (!long.TryParse(query.CategoryId, NumberStyles.Integer, CultureInfo.InvariantCulture, out var categoryId)
                || context.State.FindCategory(categoryId) == null)
                throw new ApiValidationException(nameof(query.CategoryId), "The category was not found.");
            var ad = query.AdId != 0 ? OwnAd(context, query.AdId, nameof(query.AdId)) : null;

            return new GetRegistrationPropertiesByCategoryQuery.Response
            {
                CategoryId = categoryId,
                AdType = ad?.Type ?? TypesOf(context.State, categoryId).First(),
                AdTypeValue = ad?.Type,
                Properties = context.State.PropertiesOf(categoryId).Select(p =>
                {
                    var value = ad?.Props.FirstOrDefault(v => v.PropertyId == p.Id)?.Value;
                    return new GetRegistrationPropertiesByCategoryQuery.Response.Property
                    {
                        PropertyId = p.Id,
                        PropertyName = context.T(p.Name),
                        DisplayType = p.Items.Count == 0 ? DisplayTypeEnum.textbox
                            : IsCheckboxList(p) ? DisplayTypeEnum.checkboxlist : DisplayTypeEnum.dropdown,
                        ValidationEnum = p.Items.Count == 0 ? PropertyValidationEnum.numeric : PropertyValidationEnum.required,
                        Value = value,
                        Items = p.Items.Select(i => new DropDownExSelectListItem
                        {
                            Text = context.T(i.Text),
                            Value = i.Value,
                            Selected = i.Value == value
                        }).ToList()
                    };
                }).ToList()
            };
        }

        /// <summary>
        /// A property the insert form offers as a check-box list: one with items, shown as check boxes.
        /// </summary>
        private static bool IsCheckboxList(CategoryProperty property) =>
            property.Items.Count > 0 && property.DisplayType == DisplaySearchTypeEnum.Checkbox;

        /// <summary>
        /// The photos of the requester's ad, the first primary; none for Id 0 or videos.
        /// </summary>
        public static List<MediaInput> AdMedias(ApiContext context, GetAdWithMediasQuery query)
        {
            if (query.Id == 0 || query.IsVideo)
                return new List<MediaInput>();
            var ad = OwnAd(context, query.Id, nameof(query.Id));
            return ad.Images.Select((guid, index) => new MediaInput
            {
                Title = guid,
                DateString = ad.CreateDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                IsPrimary = index == 0,
                Index = index
            }).ToList();
        }

        /// <summary>
        /// Checks each part of the form (ModelStates named by their dotted paths), then saves the
        /// ad: new (unpublished) for Id 0, else the requester's ad. Answers the ad's id.
        /// </summary>
        public static long CreateAd(ApiContext context, CreateAdCommand command)
        {
            var state = context.State;
            var advertiser = context.CurrentAdvertiser;
            var existing = command.Id != 0 ? OwnAd(context, command.Id, nameof(command.Id)) : null;

            var categoryId = command.ChangeAdCategoryCmd?.CategoryId;
            var category = categoryId.HasValue ? state.FindCategory(categoryId.Value) : null;
            if (category == null)
                context.AddError("ChangeAdCategoryCmd.CategoryId", "Choose a category.");
            var locationId = command.ChangeAdLocationCmd?.LocationId;
            if (!locationId.HasValue || state.FindLocation(locationId.Value) == null)
                context.AddError("ChangeAdLocationCmd.LocationId", "Choose a location.");

            var description = command.ChangeAdDescriptionCmd;
            Required(context, "ChangeAdDescriptionCmd.Title", description?.Title);
            Required(context, "ChangeAdDescriptionCmd.Description", description?.Description);

            var contact = command.ChangeAdContactInfoCmd ?? new CreateAdCommand.ChangeAdContactInfoCommand();
            Required(context, "ChangeAdContactInfoCmd.Name", contact.Name);
            if (Required(context, "ChangeAdContactInfoCmd.Phone", contact.Phone) && !PhonePattern.IsMatch(contact.Phone.Trim()))
                context.AddError("ChangeAdContactInfoCmd.Phone", "The Phone field is not a valid phone number.");
            if (advertiser == null)
                Required(context, "ChangeAdContactInfoCmd.Email", contact.Email);
            if (!string.IsNullOrWhiteSpace(contact.Email) && !EmailPattern.IsMatch(contact.Email.Trim()))
                context.AddError("ChangeAdContactInfoCmd.Email", "The Email field is not a valid e-mail address.");

            decimal? price = null;
            var priceCommand = command.ChangeAdPriceCmd;
            if (!string.IsNullOrWhiteSpace(priceCommand?.Value))
            {
                if (decimal.TryParse(priceCommand.Value.Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) && value >= 0)
                    price = value;
                else
                    context.AddError("ChangeAdPriceCmd.Value", "The price is not a number.");
                if (state.FindCurrency(priceCommand.Currency) == null)
                    context.AddError("ChangeAdPriceCmd.Currency", "Choose a currency.");
            }

            var type = command.ChangeAdPropertiesCmd?.TypeEnum ?? AdCategoryType.All;
            var car = command.ChangeAdCarCmd ?? new CreateAdCommand.ChangeAdCarCommand();
            if (category != null)
            {
                var types = TypesOf(state, category.Id);
                if (type == AdCategoryType.All)
                    type = types.First();
                else if (!types.Contains(type))
                    context.AddError("ChangeAdPropertiesCmd.TypeEnum", "The type does not fit the category.");

                var hasMakes = state.CarMakes.Any(m => m.CategoryId == category.Id);
                if (hasMakes && (type == AdCategoryType.Car || type == AdCategoryType.Motorbike_Scooter))
                {
                    var make = car.CarMakeId.HasValue ? state.FindCarMake(car.CarMakeId.Value) : null;
                    if (make == null || make.CategoryId != category.Id)
                        context.AddError("ChangeAdCarCmd.CarMakeId", "Choose a make.");
                    else if (car.CarModelId.HasValue
                             && state.TopCarMakeId(state.FindCarModel(car.CarModelId.Value)?.MakeId) != state.TopCarMakeId(make.Id))
                        context.AddError("ChangeAdCarCmd.CarModelId", "The model is not of this make.");
                }
                else
                    car = new CreateAdCommand.ChangeAdCarCommand();

                var properties = state.PropertiesOf(category.Id);
                var inputs = command.ChangeAdPropertiesCmd?.AdProperties ?? new CreateAdCommand.ChangeAdPropertiesCommand.Ad_PropertyInput[0];
                for (var i = 0; i < inputs.Length; i++)
                    if (!properties.Any(p => p.Id == inputs[i].ID_Property))
                        context.AddError("ChangeAdPropertiesCmd.AdProperties[" + i + "].ID_Property", "The property does not fit the category.");
            }

            var images = command.ChangeAdMediaCmd?.Images ?? new List<MediaInput>();
            for (var i = 0; i < images.Count; i++)
                if (!state.Uploads.Any(u => u.Name == images[i].Title) && existing?.Images.Contains(images[i].Title) != true)
                    context.AddError("ChangeAdMediaCmd.Images[" + i + "].Title", "The photo was not uploaded.");

            context.ThrowIfInvalid();

            var ad = existing;
            if (ad == null)
            {
                ad = new Ad
                {
                    Id = state.NextAdId(),
                    AdvertiserId = advertiser?.Id ?? 0,
                    CreateDate = state.Now,
                    IsPublished = false
                };
                state.Ads.Add(ad);
            }
            ad.Title = description.Title.Trim();
            ad.Description = description.Description.Trim();
            ad.CategoryId = category.Id;
            ad.LocationId = locationId.Value;
            ad.Type = type;
            ad.Price = price;
            ad.Currency = price.HasValue ? state.FindCurrency(priceCommand.Currency).Code : null;
            ad.PriceFrequency = priceCommand?.PriceFrequency;
            ad.CarMakeId = car.CarMakeId;
            ad.CarModelId = car.CarModelId;
            ad.CarBody = car.CarBody;
            ad.CarColor = car.CarColor;
            var checkboxes = state.PropertiesOf(category.Id).Where(IsCheckboxList).Select(p => p.Id).ToList();
            ad.Props = (command.ChangeAdPropertiesCmd?.AdProperties ?? new CreateAdCommand.ChangeAdPropertiesCommand.Ad_PropertyInput[0])
                .Where(p => !string.IsNullOrWhiteSpace(p.ID_PropertyValue ?? p.Value))
                // A check-box list sends each of its items with "True" or "False" as the Value: the ticked ones are kept.
                .Where(p => !checkboxes.Contains(p.ID_Property.Value) || string.Equals(p.Value, bool.TrueString, StringComparison.OrdinalIgnoreCase))
                .Select(p => new AdPropertyValue { PropertyId = p.ID_Property.Value, Value = p.ID_PropertyValue ?? p.Value })
                .ToList();
            ad.Images = images.OrderByDescending(m => m.IsPrimary == true).Select(m => m.Title).ToList();
            ad.Contact = contact;
            return ad.Id;
        }

        /// <summary>
        /// The review of the requester's ad: the extras offered with their prices, the insertion
        /// price, the balance and the ad's texts.
        /// </summary>
        public static ReviewAdCommand AdForReview(ApiContext context, GetAdForReviewQuery query)
        {
            var state = context.State;
            var ad = OwnAd(context, query.AdId, nameof(query.AdId));
            var advertiser = context.CurrentAdvertiser;
            var isStore = advertiser != null && state.StoreOfAdvertiser(advertiser.Id) != null;
            string Price(PaymentReason flag) => Payments.PriceText(context, ExtraPrice(state, flag) ?? 0);
            decimal Value(PaymentReason flag) => ExtraPrice(state, flag) ?? 0;
            bool Available(PaymentReason flag) => ExtraPrice(state, flag).HasValue;

            return new ReviewAdCommand
            {
                Id = ad.Id,
                Reason = query.Reason,
                IsRenew = query.Reason.HasFlag(PaymentReason.Renew),
                IsStore = isStore,
                IsAccount = advertiser != null,
                AdvertiserId = advertiser?.Id ?? 0,
                Balance = advertiser?.Balance ?? 0,
                AdPrice = state.SettingAsLong("AdPrice"),
                Email = advertiser?.Email ?? ad.Contact?.Email,
                Name = ad.Contact?.Name,
                Phone = ad.Contact?.Phone,
                Title = ad.Title,
                Description = ad.Description,
                Category = context.T(state.FindCategory(ad.CategoryId)?.Title),
                Location = Listings.LocationText(context, ad.LocationId),
                Price = ad.Price.HasValue ? Listings.PriceText(context, ad.Price.Value) + " " + ad.Currency : null,
                ShowPrice = ad.Price.HasValue,
                PrimaryImageTitle = ad.Images.FirstOrDefault(),
                ExtGalleryAvailable = Available(PaymentReason.Gallery),
                ExtAutoUpdateAvailable = Available(PaymentReason.ExtAutoUpdate),
                ExtLogoAvailable = isStore && Available(PaymentReason.ExtLogoAppearal),
                ExtSpecialMarkingAvailable = Available(PaymentReason.ExtSpecialMarking),
                ExtSmsReceivingAvailable = Available(PaymentReason.ExtSmsReceiving),
                ExtFirstPositioningAvailable = Available(PaymentReason.ExtFirstPositioning),
                ExtExclusiveAdvertisementAvailable = Available(PaymentReason.ExclusiveAdvertisement),
                ExtPriceGallery = Price(PaymentReason.Gallery),
                ExtPriceGalleryValue = Value(PaymentReason.Gallery),
                ExtPriceAutoUpdate = Price(PaymentReason.ExtAutoUpdate),
                ExtPriceAutoUpdateValue = Value(PaymentReason.ExtAutoUpdate),
                ExtPriceLogoAppereal = Price(PaymentReason.ExtLogoAppearal),
                ExtPriceLogoApperealValue = Value(PaymentReason.ExtLogoAppearal),
                ExtPriceSpecialMarking = Price(PaymentReason.ExtSpecialMarking),
                ExtPriceSpecialMarkingValue = Value(PaymentReason.ExtSpecialMarking),
                ExtPriceSmsReceiving = Price(PaymentReason.ExtSmsReceiving),
                ExtPriceSmsReceivingValue = Value(PaymentReason.ExtSmsReceiving),
                ExtPriceFirstPositioning = Price(PaymentReason.ExtFirstPositioning),
                ExtPriceFirstPositioningValue = Value(PaymentReason.ExtFirstPositioning),
                ExtPriceExclusiveAdvertisement = Price(PaymentReason.ExclusiveAdvertisement),
                ExtPriceExclusiveAdvertisementValue = Value(PaymentReason.ExclusiveAdvertisement),
                IsGallery = ad.Extras.HasFlag(PaymentReason.Gallery),
                IsExtAutoUpdate = ad.Extras.HasFlag(PaymentReason.ExtAutoUpdate),
                IsExtLogoAppereal = ad.Extras.HasFlag(PaymentReason.ExtLogoAppearal),
                IsExtSpecialMarking = ad.Extras.HasFlag(PaymentReason.ExtSpecialMarking),
                IsExtSmsReceiving = ad.Extras.HasFlag(PaymentReason.ExtSmsReceiving),
                IsExtFirstPositioning = ad.Extras.HasFlag(PaymentReason.ExtFirstPositioning)
            };
        }

        /// <summary>
        /// The price of an extra from its setting; null when the extra is not offered.
        /// </summary>
        public static decimal? ExtraPrice(MarketState state, PaymentReason flag)
        {
            var setting = state.Setting(Extras.First(e => e.Flag == flag).Setting);
            return decimal.TryParse(setting, NumberStyles.Number, CultureInfo.InvariantCulture, out var price) ? price : (decimal?)null;
        }

        /// <summary>
        /// Takes the extras, the ad password (a guest's: required, typed twice) and the payment
        /// method. Nothing to pay publishes the ad; Balance pays from the advertiser's balance;
        /// any other method makes a payment the ad waits for (a bank transfer of an advertiser
        /// gets its invoice at once, BankTransferAccount).
        /// </summary>
        public static ReviewAdCommand.Response ReviewAd(ApiContext context, ReviewAdCommand command)
        {
            var state = context.State;
            var ad = OwnAd(context, command.Id, nameof(command.Id));
            var advertiser = context.CurrentAdvertiser;
            if (advertiser == null && Required(context, nameof(command.Password), command.Password) && command.Repassword != command.Password)
                context.AddError(nameof(command.Repassword), "The passwords do not match.");

            var chosen = new Dictionary<PaymentReason, bool>
            {
                [PaymentReason.Gallery] = command.IsGallery,
                [PaymentReason.ExtAutoUpdate] = command.IsExtAutoUpdate,
                [PaymentReason.ExtLogoAppearal] = command.IsExtLogoAppereal,
                [PaymentReason.ExtSpecialMarking] = command.IsExtSpecialMarking,
                [PaymentReason.ExtSmsReceiving] = command.IsExtSmsReceiving,
                [PaymentReason.ExtFirstPositioning] = command.IsExtFirstPositioning,
                [PaymentReason.ExclusiveAdvertisement] = command.IsExtExclusiveAdvertisement
            };
            var extras = (PaymentReason)0;
            decimal amount = state.SettingAsLong("AdPrice");
            foreach (var extra in chosen.Where(c => c.Value))
            {
                var extraPrice = ExtraPrice(state, extra.Key);
                if (!extraPrice.HasValue)
                    context.AddError("Is" + extra.Key, "This extra is not offered.");
                amount += extraPrice ?? 0;
                extras |= extra.Key;
            }
            var reason = (command.Reason == 0 ? PaymentReason.Create : command.Reason) | extras;
            if (command.PaymentType == AdPaymentType.Balance && amount > 0 && (advertiser?.Balance ?? 0) < amount)
                context.AddError(nameof(command.PaymentType), "The balance is too low.");
            context.ThrowIfInvalid();

            ad.Password = command.Password;
            var payment = Payments.NewPayment(state, ad.Id, advertiser?.Id ?? 0, reason, command.PaymentType, amount);
            var response = new ReviewAdCommand.Response
            {
                HasAdvertiser = advertiser != null,
                AdvertiserId = advertiser?.Id ?? 0,
                PaymentType = command.PaymentType,
                PaymentId = payment.Id,
                Reason = reason
            };
            if (amount <= 0 || command.PaymentType == AdPaymentType.Balance)
            {
                if (advertiser != null)
                    advertiser.Balance -= amount;
                Payments.MarkPaid(state, payment);
                response.IsPaid = true;
            }
            else if (command.PaymentType == AdPaymentType.BankTransfer)
            {
                response.PaymentType = AdPaymentType.BankTransferAccount;
                if (advertiser != null)
                    response.InvoiceResult = Payments.Summary(Payments.NewInvoice(state, payment, advertiser.Name, advertiser.Email, advertiser.Address));
            }
            return response;
        }

        private static bool Required(ApiContext context, string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                return true;
            context.AddError(name, "The " + name.Substring(name.LastIndexOf('.') + 1) + " field is required.");
            return false;
        }
    }
}
