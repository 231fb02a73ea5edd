/*
 * Enumerations shared by the data models and screens: ad categories, payment types and reasons,
 * advertiser kinds, car attributes, chat filters, actions and statuses, display and search modes,
 * and sort orders. Some carry [Flags] with doubling numbers, so values can be OR-ed together and
 * tested bit by bit; the rest are single choices. Most members are given explicit numbers, so the
 * integer behind a name stays the same when members are added or moved.
 */
using System;

namespace quavelix.Data.Enums
{
        /// <summary>
        /// Bit values combine: ForSale | ForRent is 1 + 8 = 9, and 4 is left unassigned. All is 0,
        /// with no bit set, so HasFlag(All) returns true for every value, while value == All holds
        /// only when no bit is set.
        /// </summary>
        [Flags]
        public enum AdCategoryType
        {
            ForSale = 1,
            ForBuy = 2,
            ForRent = 8,
            WantingForRent = 16,
            WorkIsWanted = 32,
            WorkIsGiven = 64,
            All = 0,

            /// <summary>
            /// Category types the insert screen checks for; the server numbers are not known, so
            /// they take unused bits.
            /// </summary>
            Car = 128,
            Motorbike_Scooter = 256,
            RoomMate = 512
        }

        /// <summary>
        /// Although marked [Flags], the numbers from Card onward count up by one, so each value
        /// names a single type: Card | Phone gives 3, which is Balance. Call, PaycoDebitCard and
        /// MobileDeviceOperator share the numbers 2, 7 and 8.
        /// </summary>
        [Flags]
        public enum AdPaymentType
        {
            /// <summary>
            /// The app's other names of the site's Phone, PayNet and MPesa payments. They come first,
            /// so that a value's ToString (its icon and text) gives the site's name.
            /// </summary>
            Call = Phone,
            PaycoDebitCard = PayNet,
            MobileDeviceOperator = MPesa,
            None = 0,
            Card = 1,
            Phone = 2,
            Balance = 3,
            PayPal = 4,
            BankTransfer = 5,
            SMS = 6,
            PayNet = 7,
            MPesa = 8,
            SavedCard = 9,

            /// <summary>
            /// Types the payment screens handle; the server numbers are not known, so they
            /// continue the sequence.
            /// </summary>
            BankTransferAccount = 10,
            /// <summary>
            /// The sequence skips 11 to 13, which no member uses.
            /// </summary>
            FreeModify = 14,
            KapidaOdeme = 15,
            PhonePayNow = 16,
            PhonePayNowForegin = 17,
            WebMoney = 18,
            IqPay = 19,
            Cash = 20,
            Invoice = 21,
            Bonus = 22,
            BalanceByDeposit = 23,
            BalanceByCampaign = 24,
            BalanceByBonusCampaign = 25,
            BalanceByFreeCampaign = 26,
            BalanceByAdminIncrease = 27,
            BalanceByReturnedAdsRunningTimeRemaining = 28,
        }

        /// <summary>
        /// All is 0, the value of an AdvertiserType field that was never set.
        /// </summary>
        public enum AdvertiserType
        {
            All = 0,
            Private = 1,
            Company = 2
        }

        /// <summary>
        /// The numbers double like bit flags, but without [Flags] a combined value prints as its
        /// number: Sedan | Coupe, which is 18, prints "18".
        /// </summary>
        public enum CarBodyType
        {
            Smallcar = 1,
            Sedan = 2,
            Hatchback = 4,
            Universal = 8,
            Coupe = 16,
            Cabriolet = 32,
            SUV = 64,
            FamilyBus = 128
        }

        /// <summary>
        /// White to Blue double from 1 to 128; Silver to Pink then count on from 129 to 135, so
        /// those seven are not single bits.
        /// </summary>
        public enum CarColor
        {
            White = 1,
            Gray = 2,
            Black = 4,
            Brown = 8,
            Red = 16,
            Yellow = 32,
            Green = 64,
            Blue = 128,
            Silver = 129,
            Beige = 130,
            Orange = 131,
            Gold = 132,
            Purple = 133,
            Burgundy = 134,
            Pink = 135,
        }

        public enum ChatConversationFilter
        {
            All = 1,
            Unreaded = 2,
            Online = 3,
            ContactedAds = 4,
            MyAds = 5,
            Blocked = 6,
            Store = 7,
        }

        public enum ChatConversationUserType
        {
            Owner = 1,
            Contact = 2,
        }

        public enum ChatListAction
        {
            BlockChat = 1,
            UnblockChat = 2,
            BlockAdvertiser = 3,
            UnblockAdvertiser = 4,
            Remove = 5,
        }

        public enum ChatStatusType
        {
            Undefined = 0, // no status given
            online = 1, //Bağlı
            offline = 2, //Bağlı Değil
            busy = 3, //Meşgul
            StatusVisited = 4, // the ad was visited; server number not known
        }

        public enum ClientNotificationType
        {
            OnlineUpdate = 1,
            MessageUpdate = 2,
            StatusUpdate = 3,
            UnreadedUpdate = 4,
            ContactListUpdate = 5,
            UpdateAll = 6,
            UpdateSoundSetting = 7,
            WrittingMessage = 8,
            MessageDelivered = 9,
            Blocked = 10,
            UnBlocked = 11,
        }

        public enum DeviceType
        {
            iOS = 1,
            Android = 2
        }

        public enum DisplaySearchTypeEnum
        {
            None = 0,
            Single = 1,
            FromTo = 2,
            Radio = 3,
            Checkbox = 4
        }

        public enum DisplayTypeEnum
        {
            dropdown = 1,
            checkboxlist = 2,
            textbox = 3,
            radiobutton = 4,
            pricereplace = 5
        }

        public enum DoEditSelectAction
        {
            Delete = 1,
            Renew = 2,
            ExtraOptions = 3,
            Renewal = 4
        }

        /// <summary>
        /// No numbers are given, so the members count from Facebook = 0 to Apple = 6, and inserting
        /// one shifts every later value.
        /// </summary>
        public enum ExternalLoginProviders
        {
            Facebook,
            Twitter,
            LinkedIn,
            Google,
            Yahoo,
            Microsoft,
            Apple
        }

        public enum GenderEnum
        {
            Undefined = 0,
            Male = 1,
            Female = 2
        }

        public enum ImageAction
        {
            SetPrimary = 0,
            Change = 1,
            Remove = 2,
        }

        public enum ImageTakeOrPickAction
        {
            TakeShot = 0,
            PickFromGallery = 1,
        }

        /// <summary>
        /// Combined reasons: CreateAndGallery is 1 | 4 = 5 and RenewAndGallery is 2 | 4 = 6, so
        /// HasFlag(Gallery) is true for both.
        /// </summary>
        [Flags]
        public enum PaymentReason
        {
            Create = 1,
            Renew = 2,
            Gallery = 4,
            Extra = 8,
            CreateAndGallery = Create | Gallery,
            RenewAndGallery = Renew | Gallery,

            /// <summary>
            /// Each extra option takes one bit, 16 through 128, and ExtSmsReceiving takes 256.
            /// </summary>
            ExtLogoAppearal = 16,
            ExtSpecialMarking = 32,
            ExtFirstPositioning = 64,
            ExtAutoUpdate = 128,

            /// <summary>
            /// Neither 500 nor 228 is a power of two, so each stands for several bits at once, and
            /// HasFlag with either is true only when all of those bits are set.
            /// </summary>
            ExclusiveStoreAdvertisement = 500,
            ExclusiveAdvertisement = 228,

            ExtSmsReceiving = 256,

            /// <summary>
            /// Reasons outside the ad flags; they take the next free bits, so no combination of the
            /// members above equals them.
            /// </summary>
            Vip = 512,
            AdaVakift = 1024,
        }

        public enum PriceFrequency
        {
            Monthly = 1,
            Weekly = 2,
            Daily = 3
        }

        public enum PropertyValidationEnum : short
        {
            required = 3,
            numeric = 4,
            square = 5
        }

        public enum RedirectPage
        {
            None = 0,
            AddFunds = 1,
            PayAd = 2,
            PayForVip = 3
        }

        public enum SearchDisplayType
        {
            Pictures = 0,
            List = 1
        }

        public enum SMSType
        {
            Fortumo = 0,
            Smpp = 1
        }

        /// <summary>
        /// default(SortBy) is 0, which matches neither order.
        /// </summary>
        public enum SortBy
        {
            PriceAsc = 3,
            DateDesc = 2
        }
}
