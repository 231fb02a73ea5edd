// Stand-in of the marketplace web server: its in-memory state, seeded from seed.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace quavelix.Server.State
{
    /// <summary>
    /// Everything the server knows. Loaded from seed.json at start and then changed only by the
    /// handlers; a synchronous handler runs under Sync, so handlers read and write it freely.
    /// Tests may read and change it too (under Sync while the server runs).
    /// </summary>
    public class MarketState
    {
        public const string SeedFileName = "seed.json";

        /// <summary>
        /// Taken by the endpoint around every synchronous handler.
        /// </summary>
        [JsonIgnore]
        public object Sync { get; } = new object();

        /// <summary>
        /// The clock the answers are computed with (dates shown, "new" badges).
        /// </summary>
        [JsonIgnore]
        public Func<DateTime> Clock { get; set; } = () => DateTime.Now;

        [JsonIgnore]
        public DateTime Now => Clock();

        public List<Culture> Cultures { get; set; } = new List<Culture>();

        /// <summary>
        /// The lowest app versionCode still served; an older app is asked to update.
        /// </summary>
        public int MinAppVersion { get; set; } = 1;

        /// <summary>
        /// Changes when the reference data changes; the app then drops its local tables.
        /// </summary>
        public string DataVersion { get; set; } = "1";

        /// <summary>
        /// The listing's page size (the app sends only the page number).
        /// </summary>
        public int PageSize { get; set; } = 20;

        /// <summary>
        /// How long an ad counts as new.
        /// </summary>
        public double NewAdHours { get; set; } = 24;

        public Dictionary<string, string> SystemSettings { get; set; } =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Short texts of the answers per language (day names, chat states, price frequencies).
        /// </summary>
        public Dictionary<string, LocalText> Texts { get; set; } =
            new Dictionary<string, LocalText>(StringComparer.OrdinalIgnoreCase);

        public List<Currency> Currencies { get; set; } = new List<Currency>();

        public List<Category> Categories { get; set; } = new List<Category>();

        public List<CarMake> CarMakes { get; set; } = new List<CarMake>();

        public List<CarModel> CarModels { get; set; } = new List<CarModel>();

        public List<Location> Locations { get; set; } = new List<Location>();

        public List<Advertiser> Advertisers { get; set; } = new List<Advertiser>();

        public List<Store> Stores { get; set; } = new List<Store>();

        public List<Ad> Ads { get; set; } = new List<Ad>();

        /// <summary>
        /// The external sign-in services (GetActiveExternalLoginsSettingQuery answers the active ones).
        /// </summary>
        public List<ExternalLogin> ExternalLogins { get; set; } = new List<ExternalLogin>();

        /// <summary>
        /// The saved searches, of advertisers and of visitors.
        /// </summary>
        public List<Watch> Watches { get; set; } = new List<Watch>();

        /// <summary>
        /// The saved and visited ads, of advertisers and of visitors.
        /// </summary>
        public List<SavedAd> SavedAds { get; set; } = new List<SavedAd>();

        public List<Conversation> Conversations { get; set; } = new List<Conversation>();

        /// <summary>
        /// The visitors' contact-form messages (a signed-in sender's message starts a conversation instead).
        /// </summary>
        public List<ContactMail> Mails { get; set; } = new List<ContactMail>();

        public List<FraudReport> FraudReports { get; set; } = new List<FraudReport>();

        /// <summary>
        /// The leads the Mogo partner's stand-in endpoint received.
        /// </summary>
        public List<MogoLead> MogoLeads { get; set; } = new List<MogoLead>();

        /// <summary>
        /// The car-finance requests the app reported with AddMogoDataCommand.
        /// </summary>
        public List<MogoLead> MogoRequests { get; set; } = new List<MogoLead>();

        public List<SavedCard> SavedCards { get; set; } = new List<SavedCard>();

        public List<StoreInvoice> StoreInvoices { get; set; } = new List<StoreInvoice>();

        /// <summary>
        /// The openings of the bank's add-card page.
        /// </summary>
        public List<CardRequest> CardRequests { get; set; } = new List<CardRequest>();

        /// <summary>
        /// The payments asked for (ad insertion and extras...), paid or not.
        /// </summary>
        public List<Payment> Payments { get; set; } = new List<Payment>();

        public List<BankInvoice> BankInvoices { get; set; } = new List<BankInvoice>();

        /// <summary>
        /// The files the upload endpoint kept (ad photos).
        /// </summary>
        public List<Upload> Uploads { get; set; } = new List<Upload>();

        /// <summary>
        /// The card and PayPal pages and the CC5 gateway decline every payment unless a test sets this.
        /// </summary>
        public bool BillingApproves { get; set; }

        /// <summary>
        /// How many saved searches one advertiser or visitor may keep.
        /// </summary>
        public int MaxWatches { get; set; } = 10;

        /// <summary>
        /// The signed-in sessions: auth cookie value to advertiser id.
        /// </summary>
        public Dictionary<string, long> Sessions { get; } = new Dictionary<string, long>();

        #region Loading

        /// <summary>
        /// Reads the seed: the given file, else seed.json beside the server's assembly, else the
        /// copy embedded in it.
        /// </summary>
        public static MarketState Load(string seedPath = null)
        {
            string json;
            if (seedPath != null)
                json = File.ReadAllText(seedPath);
            else
            {
                var besides = new[]
                {
                    Path.Combine(AppContext.BaseDirectory, SeedFileName),
                    Path.Combine(Path.GetDirectoryName(typeof(MarketState).Assembly.Location) ?? "", SeedFileName)
                }.FirstOrDefault(File.Exists);
                json = besides != null ? File.ReadAllText(besides) : ReadEmbeddedSeed();
            }
            return FromJson(json);
        }

        public static MarketState FromJson(string json)
        {
            var state = JsonConvert.DeserializeObject<MarketState>(json);
            state.SystemSettings = new Dictionary<string, string>(state.SystemSettings, StringComparer.OrdinalIgnoreCase);
            state.Texts = new Dictionary<string, LocalText>(state.Texts, StringComparer.OrdinalIgnoreCase);
            var now = state.Now;
            foreach (var ad in state.Ads)
            {
                if (ad.CreateDate == default)
                    ad.CreateDate = now.AddHours(-ad.CreatedHoursAgo);
                if (ad.Currency == null && ad.Price.HasValue)
                    ad.Currency = state.DefaultCurrency?.Code;
            }
            return state;
        }

        private static string ReadEmbeddedSeed()
        {
            using var stream = typeof(MarketState).Assembly.GetManifestResourceStream("quavelix.Server." + SeedFileName)
                               ?? throw new FileNotFoundException("No " + SeedFileName + " beside the server nor embedded in it.");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        #endregion

        #region Lookups

        [JsonIgnore]
        public Culture DefaultCulture => Cultures.FirstOrDefault(c => c.Default) ?? Cultures.FirstOrDefault();

        [JsonIgnore]
        public string DefaultLocale => DefaultCulture?.Value ?? "sq";

        /// <summary>
        /// The known culture named by a locale segment, or null.
        /// </summary>
        public Culture FindCulture(string locale) =>
            locale == null ? null : Cultures.FirstOrDefault(c => string.Equals(c.Value, locale, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// A text of Texts in the locale; the key itself when the seed lacks it.
        /// </summary>
        public string Text(string key, string locale) =>
            Texts.TryGetValue(key, out var text) ? text.Get(locale, DefaultLocale) ?? key : key;

        public string Text(LocalText text, string locale) => text?.Get(locale, DefaultLocale);

        [JsonIgnore]
        public Currency DefaultCurrency => Currencies.FirstOrDefault(c => c.Default) ?? Currencies.FirstOrDefault();

        public Currency FindCurrency(string code) =>
            Currencies.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The amount in the default currency.
        /// </summary>
        public decimal ToDefaultCurrency(decimal amount, string currency) => amount * (FindCurrency(currency)?.Rate ?? 1);

        public string Setting(string name) => SystemSettings.TryGetValue(name, out var value) ? value : null;

        public bool SettingIsTrue(string name) => string.Equals(Setting(name), "true", StringComparison.OrdinalIgnoreCase);

        public long SettingAsLong(string name) =>
            long.TryParse(Setting(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;

        public Category FindCategory(long id) => Categories.FirstOrDefault(c => c.Id == id);

        public Location FindLocation(long id) => Locations.FirstOrDefault(l => l.Id == id);

        public CarMake FindCarMake(long id) => CarMakes.FirstOrDefault(m => m.Id == id);

        public CarModel FindCarModel(long id) => CarModels.FirstOrDefault(m => m.Id == id);

        public Advertiser FindAdvertiser(long id) => Advertisers.FirstOrDefault(a => a.Id == id);

        public Store FindStore(long id) => Stores.FirstOrDefault(s => s.Id == id);

        public Store StoreOfAdvertiser(long advertiserId) => Stores.FirstOrDefault(s => s.AdvertiserId == advertiserId);

        public Ad FindAd(long id) => Ads.FirstOrDefault(a => a.Id == id);

        /// <summary>
        /// The category and every category below it.
        /// </summary>
        public HashSet<long> CategorySubtree(long id) => Subtree(id, Categories, c => c.Id, c => c.Parent);

        /// <summary>
        /// The location and every location below it.
        /// </summary>
        public HashSet<long> LocationSubtree(long id) => Subtree(id, Locations, l => l.Id, l => l.ParentId);

        /// <summary>
        /// The category with its ancestors, root first.
        /// </summary>
        public List<Category> CategoryPath(long id) => Ancestry(id, FindCategory, c => c.Parent);

        /// <summary>
        /// The location with its ancestors, root first.
        /// </summary>
        public List<Location> LocationPath(long id) => Ancestry(id, FindLocation, l => l.ParentId);

        /// <summary>
        /// The depth of a category: 0 for a top category.
        /// </summary>
        public int CategoryLevel(long id) => Math.Max(0, CategoryPath(id).Count - 1);

        /// <summary>
        /// The make of a model group or a make itself: the top of the CarMakes chain.
        /// </summary>
        public long? TopCarMakeId(long? id)
        {
            var path = id == null ? new List<CarMake>() : Ancestry(id.Value, FindCarMake, m => m.ParentId);
            return path.FirstOrDefault()?.Id;
        }

        /// <summary>
        /// The properties of the category and of its ancestors, nearest first.
        /// </summary>
        public List<CategoryProperty> PropertiesOf(long categoryId) =>
            CategoryPath(categoryId).AsEnumerable().Reverse().SelectMany(c => c.Properties).ToList();

        public long NextId<T>(IEnumerable<T> items, Func<T, long> id) => items.Select(id).DefaultIfEmpty(0).Max() + 1;

        private long _lastAdId;

        /// <summary>
        /// The next ad id: one never used, even when the ad with the highest id was deleted.
        /// </summary>
        public long NextAdId() => _lastAdId = Math.Max(_lastAdId + 1, NextId(Ads, a => a.Id));

        /// <summary>
        /// The next invoice number: ad bank invoices and top-up invoices take theirs from one
        /// sequence, so one number names one invoice.
        /// </summary>
        public long NextInvoiceId() => NextId(BankInvoices.Select(i => i.Id).Concat(StoreInvoices.Select(i => i.Id)), id => id);

        private static HashSet<long> Subtree<T>(long id, List<T> items, Func<T, long> getId, Func<T, long?> getParent)
        {
            var ids = new HashSet<long> { id };
            bool grew;
            do
            {
                grew = false;
                foreach (var item in items)
                {
                    var parent = getParent(item);
                    if (parent.HasValue && ids.Contains(parent.Value) && ids.Add(getId(item)))
                        grew = true;
                }
            } while (grew);
            return ids;
        }

        private static List<T> Ancestry<T>(long id, Func<long, T> find, Func<T, long?> getParent) where T : class
        {
            var path = new List<T>();
            var item = find(id);
            // The bound stops a cycle in a hand-edited seed.
            while (item != null && path.Count < 32)
            {
                path.Insert(0, item);
                var parent = getParent(item);
                item = parent.HasValue ? find(parent.Value) : null;
            }
            return path;
        }

        #endregion
    }
}
