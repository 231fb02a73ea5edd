// Stand-in of the marketplace web server: an ad's page (details, the swipe pager's next ads,
// Carfax and Mogo financing), saving it, contacting its advertiser and reporting it; and the Mogo
// partner's lead endpoint.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.SharedModels;
using quavelix.Server.Api;
using quavelix.Server.State;
using AdDetail = quavelix.Data.Queries.GetAdIndexQuery.AdDetailContainer;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// jobs.md J5–J8. Saved and visited ads belong to the signed-in advertiser, else to the
    /// visitor (SavedAdsOf). A signed-in sender's message starts (or goes on in) a conversation;
    /// a visitor's is kept as a mail.
    /// </summary>
    public static class Ads
    {
        /// <summary>
        /// The Mogo quote's loan: months and yearly interest.
        /// </summary>
        public const int MogoMonths = 60;

        public const decimal MogoYearRate = 0.12m;

        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private static readonly Regex PhonePattern = new Regex(@"^[\d \.\\,\-\+\/\(\)]{6,60}$");

        public static void Register(HandlerRegistry registry)
        {
            registry.Query<GetAdIndexQuery, AdDetail>(AdIndex);
            registry.Query<GetAppNextItemsSearchQuery, GetAppNextItemsSearchQuery.Response>(NextItems);
            registry.Command<AppSaveOrVisitAdCommand, string>(SaveOrVisit);
            registry.Query<AppIsSavedVisitedAdQuery, bool>((context, query) =>
                SavedAdsOf(context).Any(s => s.AdId == query.AdId && s.IsVisited == !query.IsSaved));
            registry.Command<AppClearVisitedSavedCommand, string>((context, command) =>
            {
                var mine = SavedAdsOf(context).Where(s => s.AdId == command.AdId && s.IsVisited == command.IsVisited).ToList();
                context.State.SavedAds.RemoveAll(mine.Contains);
                return "";
            });
            registry.Query<GenerateAdCarfaxUrlQuery, string>((context, query) =>
                context.SiteUrl + context.UrlLocale + "Carfax/Report/" + FindAd(context, query.AdId, nameof(query.AdId)).Id.ToString(CultureInfo.InvariantCulture));
            registry.Query<GetMogoMonthlyPriceQuery, MogoMonthlyData>(MogoMonthlyPrice);
            registry.Command<AddMogoDataCommand, string>(AddMogoData);
            registry.Query<FindConversationIdQuery, long?>(FindConversationId);
            registry.Command<AppSendMessageCommand, string>(SendMessage);
            registry.Command<SubmitPotentialFraudCommand, string>(SubmitFraud);
        }

        /// <summary>
        /// The published ad (or an unpublished one of the signed-in advertiser); otherwise a
        /// validation error of name.
        /// </summary>
        public static Ad FindAd(ApiContext context, long adId, string name)
        {
            var ad = context.State.Ads.FirstOrDefault(a => a.Id == adId);
            if (ad != null && (ad.IsPublished || ad.AdvertiserId == context.CurrentAdvertiser?.Id))
                return ad;
            throw new ApiValidationException(name, "The ad was not found.");
        }

        /// <summary>
        /// The saved and visited ads of the signed-in advertiser, or of the visitor.
        /// </summary>
        public static IEnumerable<SavedAd> SavedAdsOf(ApiContext context)
        {
            var advertiser = context.CurrentAdvertiser;
            var visitorId = advertiser == null ? context.VisitorId : null;
            return context.State.SavedAds.Where(s => advertiser != null
                ? s.AdvertiserId == advertiser.Id
                : s.AdvertiserId == null && s.VisitorId == visitorId);
        }

        /// <summary>
        /// A text of the app's own resources (option names), in the request's language.
        /// </summary>
        private static string AppText(ApiContext context, string key) =>
            Strings.ResourceManager.GetString(key, CultureInfo.GetCultureInfo(context.Locale)) ?? key;

        private static SimpleMediaModel Media(Ad ad, string guid) => new SimpleMediaModel
        {
            Title = guid,
            Date = ad.CreateDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
            IsVideo = false
        };

        private static string PriceText(ApiContext context, decimal price, string currency)
        {
            var known = context.State.FindCurrency(currency);
            return Listings.PriceText(context, price) + " " + (known != null ? context.T(known.Display) : currency);
        }

        /// <summary>
        /// The ad's page. An unknown ad (or another's unpublished one) answers ErrorCode 404 and
        /// nothing else.
        /// </summary>
        public static AdDetail AdIndex(ApiContext context, GetAdIndexQuery query)
        {
            var state = context.State;
            var ad = state.Ads.FirstOrDefault(a => a.Id == query.AdId);
            if (ad == null || !ad.IsPublished && ad.AdvertiserId != context.CurrentAdvertiser?.Id)
                return new AdDetail { ErrorCode = StatusCodes.Status404NotFound };

            var advertiser = state.FindAdvertiser(ad.AdvertiserId);
            var store = state.StoreOfAdvertiser(ad.AdvertiserId);
            var model = ad.CarModelId.HasValue ? state.FindCarModel(ad.CarModelId.Value) : null;
            var make = state.TopCarMakeId(model?.MakeId ?? ad.CarMakeId);
            // The contact the insert or renewal form gave the ad; the seed's ads have none. A hidden
            // phone is answered as none.
            var contact = ad.Contact;
            var phone = contact?.IsPhoneHidden == true ? null : contact?.Phone ?? advertiser?.Phone;
            var status = advertiser?.ChatStatus ?? ChatStatusType.offline;
            var isCompany = store != null || (advertiser?.IsCompany ?? false);

            return new AdDetail
            {
                Url = context.SiteUrl + context.UrlLocale + "Ad/" + ad.Id.ToString(CultureInfo.InvariantCulture) + "/" + Listings.Slug(ad.Title),
                LocationString = Listings.LocationText(context, ad.LocationId),
                CategoryTitle = context.T(state.FindCategory(ad.CategoryId)?.Title),
                Ad = new AdDetail.AdDetailModel
                {
                    Id = ad.Id,
                    Title = ad.Title,
                    Description = ad.Description,
                    CategoryId = ad.CategoryId,
                    LocationId = ad.LocationId,
                    AdvertiserId = ad.AdvertiserId,
                    AdvertiserName = store?.Name ?? contact?.Name ?? advertiser?.Name,
                    IsStore = store != null,
                    IsCompany = isCompany,
                    TypeString = AppText(context, isCompany ? "Option_AdvertiserType_Company" : "Option_AdvertiserType_Private"),
                    IsPublished = ad.IsPublished,
                    PostedDateTime = Listings.DateText(context, ad.CreateDate),
                    HasPrice = ad.Price.HasValue,
                    AdDisplayPrice = ad.Price.HasValue ? PriceText(context, ad.Price.Value, ad.Currency) : null,
                    AdDisplayOriginalPrice = ad.OldPrice.HasValue ? PriceText(context, ad.OldPrice.Value, ad.Currency) : null,
                    PriceIsLower = ad.Price.HasValue && ad.OldPrice.HasValue && ad.OldPrice.Value > ad.Price.Value,
                    IsRent = (ad.Type & (AdCategoryType.ForRent | AdCategoryType.WantingForRent | AdCategoryType.RoomMate)) != 0,
                    IsBuy = ad.Type == AdCategoryType.ForBuy,
                    PriceFrequency = ad.PriceFrequency.HasValue ? context.T("PriceFrequency_" + ad.PriceFrequency.Value) : null,
                    Images = ad.Images.Select(i => Media(ad, i)).ToList(),
                    ImagePrimary = ad.Images.Select(i => Media(ad, i)).FirstOrDefault(),
                    AdProperties = Listings.PropertyRows(context, ad)
                        .Select(p => new AdDetail.AdDetailModel.AdPropertyVm { PropertyName = p.Title, Value = p.Value }).ToList(),
                    CarMakeId = make,
                    CarGroupId = model?.GroupId,
                    CarModelId = ad.CarModelId,
                    AdCarMake = make.HasValue ? state.FindCarMake(make.Value)?.Name : null,
                    AdCarModel = model?.Name,
                    CarBody = ad.CarBody,
                    CarBodyString = ad.CarBody.HasValue ? AppText(context, "Option_CarBodyType_" + ad.CarBody.Value) : null,
                    CarColor = ad.CarColor,
                    CarColorString = ad.CarColor.HasValue ? AppText(context, "Option_CarColor_" + ad.CarColor.Value) : null,
                    Phone = phone,
                    IsPhoneVisible = !string.IsNullOrEmpty(phone),
                    Email = contact?.Email ?? advertiser?.Email,
                    IsChatOnline = Listings.IsChatOnline(advertiser),
                    ChatStatus = status == ChatStatusType.Undefined ? null : context.T("ChatStatus_" + status),
                    ChatStatusClass = status == ChatStatusType.Undefined ? null : status.ToString()
                },
                Store = store == null ? null : StoreBlock(context, store)
            };
        }

        /// <summary>
        /// The store's slogan, logo and published ads, newest first.
        /// </summary>
        private static AdDetail.AdDetailStoreModel StoreBlock(ApiContext context, Store store)
        {
            var ads = Listings.Sort(context.State, context.State.Ads.Where(a => a.IsPublished && a.AdvertiserId == store.AdvertiserId), null).ToList();
            return new AdDetail.AdDetailStoreModel
            {
                Login = store.Login,
                Slogan = context.T(store.Slogan),
                Logo = store.Logo == null ? null : new SimpleMediaModel { Title = store.Logo, Date = null, IsVideo = false },
                AdsCount = ads.Count,
                Ads = ads.Select(a => new AdDetail.AdDetailStoreModel.AdDetailStoreAdModel
                {
                    IdValue = a.Id,
                    Id = a.Id.ToString(CultureInfo.InvariantCulture),
                    Title = a.Title,
                    Price = a.Price.HasValue ? PriceText(context, a.Price.Value, a.Currency) : null,
                    HasImage = a.Images.Count > 0,
                    ImagePrimary = a.Images.Count == 0 ? null : new AdDetail.AdDetailStoreModel.AdDetailStoreMediaModel
                    {
                        Title = a.Images[0],
                        Date = a.CreateDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                        IsVideo = false
                    }
                }).ToList()
            };
        }

        /// <summary>
        /// The listing's next State.PageSize ads after LastAdId, with the same filters and order;
        /// none when LastAdId is not among them.
        /// </summary>
        public static GetAppNextItemsSearchQuery.Response NextItems(ApiContext context, GetAppNextItemsSearchQuery query)
        {
            var listing = new GetAppListingSearchQuery
            {
                Search = query.Search, CarMakeId = query.CarMakeId, CarGroupId = query.CarGroupId, CarModelId = query.CarModelId,
                Types = query.Types, Prop = query.Prop, CarBody = query.CarBody, CarColor = query.CarColor, IsOnline = query.IsOnline,
                ImagesOnly = query.ImagesOnly, CategoryId = query.CategoryId, LocationId = query.LocationId,
                PriceFrom = query.PriceFrom, PriceTo = query.PriceTo, AdvertiserId = query.AdvertiserId
            };
            var filter = ListingFilter.From(context, listing);
            context.ThrowIfInvalid();

            var state = context.State;
            var shown = Listings.Sort(state, state.Ads.Where(a => a.IsPublished && filter.Matches(state, a)
                && (query.Private == null || Listings.IsPrivateAd(state, a) == query.Private.Value)), query.Sort).ToList();
            var last = shown.FindIndex(a => a.Id == query.LastAdId);
            return new GetAppNextItemsSearchQuery.Response
            {
                ItemsTotal = shown.Count,
                Items = last < 0
                    ? new List<ListingSearchAdVm>()
                    : shown.Skip(last + 1).Take(state.PageSize).Select(a => Listings.ListingItem(context, a)).ToList()
            };
        }

        /// <summary>
        /// Records a visit (IsVisited) or a save of the ad; again, it only renews the date.
        /// </summary>
        public static string SaveOrVisit(ApiContext context, AppSaveOrVisitAdCommand command)
        {
            var ad = FindAd(context, command.AdId, nameof(command.AdId));
            var saved = SavedAdsOf(context).FirstOrDefault(s => s.AdId == ad.Id && s.IsVisited == command.IsVisited);
            if (saved == null)
            {
                var advertiser = context.CurrentAdvertiser;
                context.State.SavedAds.Add(saved = new SavedAd
                {
                    AdId = ad.Id,
                    AdvertiserId = advertiser?.Id,
                    VisitorId = advertiser == null ? context.VisitorId : null,
                    IsVisited = command.IsVisited
                });
            }
            saved.Date = context.State.Now;
            return "";
        }

        /// <summary>
        /// The monthly payment of a MogoMonths loan at MogoYearRate over the ad's price (or Price,
        /// in the default currency, without an ad).
        /// </summary>
        public static MogoMonthlyData MogoMonthlyPrice(ApiContext context, GetMogoMonthlyPriceQuery query)
        {
            var ad = query.AdId.HasValue ? FindAd(context, query.AdId.Value, nameof(query.AdId)) : null;
            var price = ad != null ? ad.Price ?? 0 : query.Price;
            if (price <= 0)
                throw new ApiValidationException(ad != null ? nameof(query.AdId) : nameof(query.Price), "There is no price to finance.");

            var rate = MogoYearRate / 12;
            var monthly = price * rate / (1 - (decimal)Math.Pow(1 + (double)rate, -MogoMonths));
            var now = context.State.Now;
            return new MogoMonthlyData
            {
                Data = new[]
                {
                    new Datum
                    {
                        StartDate = now,
                        Date = now.AddMonths(MogoMonths),
                        Monthly = Math.Round(monthly, 2).ToString(CultureInfo.InvariantCulture),
                        Currency = ad?.Currency ?? context.State.DefaultCurrency?.Code
                    }
                }
            };
        }

        public static string AddMogoData(ApiContext context, AddMogoDataCommand command)
        {
            var ad = FindAd(context, command.AdId, nameof(command.AdId));
            if (string.IsNullOrWhiteSpace(command.ClientName))
                context.AddError(nameof(command.ClientName), "The name is required.");
            if (string.IsNullOrWhiteSpace(command.ClientPhone))
                context.AddError(nameof(command.ClientPhone), "The phone is required.");
            context.ThrowIfInvalid();

            context.State.MogoRequests.Add(new MogoLead
            {
                AdId = ad.Id,
                ClientName = command.ClientName,
                ClientPhone = command.ClientPhone,
                RequestStatus = command.RequestStatus,
                Date = context.State.Now
            });
            return "";
        }

        /// <summary>
        /// The Mogo partner's lead endpoint (POST /Mogo/Leads, JSON MogoModel): 400 without a name
        /// or phone, else the lead is kept and answered 200 {Id}.
        /// </summary>
        public static async Task MogoLeadAsync(HttpContext http, MarketState state)
        {
            MogoModel model;
            using (var reader = new StreamReader(http.Request.Body))
                model = JsonConvert.DeserializeObject<MogoModel>(await reader.ReadToEndAsync().ConfigureAwait(false));
            if (string.IsNullOrWhiteSpace(model?.ClientName) || string.IsNullOrWhiteSpace(model.ClientPhone))
            {
                await ApiEndpoint.WriteAsync(http, StatusCodes.Status400BadRequest, new ApiEndpoint.ErrorAnswer { Message = "ClientName and ClientPhone are required." }).ConfigureAwait(false);
                return;
            }

            int id;
            lock (state.Sync)
            {
                state.MogoLeads.Add(new MogoLead
                {
                    ClientName = model.ClientName,
                    ClientPhone = model.ClientPhone,
                    VehicleSalesUrl = model.VehicleSalesUrl,
                    Date = state.Now
                });
                id = state.MogoLeads.Count;
            }
            await ApiEndpoint.WriteAsync(http, StatusCodes.Status200OK, new { Id = id }).ConfigureAwait(false);
        }

        /// <summary>
        /// GET {locale/}Carfax/Report/{adId}, the vehicle-history report page the Carfax link
        /// (GenerateAdCarfaxUrlQuery) opens: a plain page naming the ad; 404 for an unknown ad.
        /// </summary>
        public static Task CarfaxReportAsync(HttpContext http, MarketState state, long adId)
        {
            string title;
            lock (state.Sync)
                title = state.FindAd(adId)?.Title;
            http.Response.StatusCode = title != null ? StatusCodes.Status200OK : StatusCodes.Status404NotFound;
            http.Response.ContentType = "text/html; charset=utf-8";
            return http.Response.WriteAsync("<html><body><h1>Carfax</h1><p>" + System.Net.WebUtility.HtmlEncode(
                title != null ? "Vehicle history of ad " + adId + ": " + title + ". No records (stand-in)." : "No such ad.") + "</p></body></html>");
        }

        /// <summary>
        /// The conversation WhoSendId started about the ad AdId, or (without an ad) with the
        /// advertiser (store) WhomSendId; null when there is none.
        /// </summary>
        public static long? FindConversationId(ApiContext context, FindConversationIdQuery query)
        {
            var adId = query.AdId ?? 0;
            return context.State.Conversations.FirstOrDefault(c => c.FromAdvertiserId == query.WhoSendId && c.AdId == adId
                && (adId != 0 || c.ToAdvertiserId == query.WhomSendId))?.Id;
        }

        /// <summary>
        /// A message to the advertiser of the ad AdId or of the store StoreId. Name, a valid e-mail
        /// and the text are required, a phone must look like one. A signed-in sender's message goes
        /// into the conversation about the ad (or with the store), started when there is none; a
        /// visitor's is kept as a mail.
        /// </summary>
        public static string SendMessage(ApiContext context, AppSendMessageCommand command)
        {
            var state = context.State;
            long toAdvertiserId = 0;
            if (command.AdId != 0)
                toAdvertiserId = FindAd(context, command.AdId, nameof(command.AdId)).AdvertiserId;
            else
                toAdvertiserId = state.FindStore(command.StoreId)?.AdvertiserId
                                 ?? throw new ApiValidationException(nameof(command.StoreId), "The store was not found.");

            if (string.IsNullOrWhiteSpace(command.VisitorName))
                context.AddError(nameof(command.VisitorName), "The name is required.");
            if (string.IsNullOrWhiteSpace(command.VisitorEmail))
                context.AddError(nameof(command.VisitorEmail), "The e-mail is required.");
            else if (!EmailPattern.IsMatch(command.VisitorEmail.Trim()))
                context.AddError(nameof(command.VisitorEmail), "The e-mail is not valid.");
            if (!string.IsNullOrWhiteSpace(command.VisitorPhone) && !PhonePattern.IsMatch(command.VisitorPhone.Trim()))
                context.AddError(nameof(command.VisitorPhone), "The phone is not valid.");
            if (string.IsNullOrWhiteSpace(command.MessageText))
                context.AddError(nameof(command.MessageText), "The message is required.");
            context.ThrowIfInvalid();

            var sender = context.CurrentAdvertiser;
            if (sender == null)
            {
                state.Mails.Add(new ContactMail
                {
                    Id = state.NextId(state.Mails, m => m.Id),
                    AdId = command.AdId,
                    StoreId = command.AdId != 0 ? 0 : command.StoreId,
                    ToAdvertiserId = toAdvertiserId,
                    Name = command.VisitorName,
                    Email = command.VisitorEmail,
                    Phone = command.VisitorPhone,
                    Text = command.MessageText,
                    Date = state.Now
                });
                return "";
            }

            var conversation = state.Conversations.FirstOrDefault(c => c.FromAdvertiserId == sender.Id && c.AdId == command.AdId
                && c.ToAdvertiserId == toAdvertiserId);
            if (conversation == null)
            {
                state.Conversations.Add(conversation = new Conversation
                {
                    Id = state.NextId(state.Conversations, c => c.Id),
                    AdId = command.AdId,
                    FromAdvertiserId = sender.Id,
                    ToAdvertiserId = toAdvertiserId
                });
            }
            var message = new ChatMessage
            {
                Id = state.NextId(state.Conversations.SelectMany(c => c.Messages), m => m.Id),
                SenderId = sender.Id,
                Text = command.MessageText,
                Date = state.Now
            };
            conversation.Messages.Add(message);
            Chat.Delivered(state, conversation, message);
            return "";
        }

        /// <summary>
        /// Keeps the report; Name, a valid Email and Description are required (AdUrl is free text).
        /// </summary>
        public static string SubmitFraud(ApiContext context, SubmitPotentialFraudCommand command)
        {
            if (string.IsNullOrWhiteSpace(command.Name))
                context.AddError(nameof(command.Name), "The name is required.");
            if (string.IsNullOrWhiteSpace(command.Email))
                context.AddError(nameof(command.Email), "The e-mail is required.");
            else if (!EmailPattern.IsMatch(command.Email.Trim()))
                context.AddError(nameof(command.Email), "The e-mail is not valid.");
            if (string.IsNullOrWhiteSpace(command.Description))
                context.AddError(nameof(command.Description), "The description is required.");
            context.ThrowIfInvalid();

            var state = context.State;
            state.FraudReports.Add(new FraudReport
            {
                Id = state.NextId(state.FraudReports, r => r.Id),
                Name = command.Name,
                Email = command.Email,
                Description = command.Description,
                AdUrl = command.AdUrl,
                Date = state.Now
            });
            return "";
        }
    }
}
