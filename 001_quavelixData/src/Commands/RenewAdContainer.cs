/*
 * Holds the data for renewing an existing ad: editable parts reused from CreateAdCommand's nested
 * types, a contact part of its own, and display values such as category, location and car names
 * kept as plain strings. It has no constructor, so every part and collection stays null until
 * assigned.
 */
namespace quavelix.Data.Commands
{
    using Base;
    using Queries;
    using Shared;
    using SharedModels;
    using System.Collections.Generic;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class RenewAdContainer : CommandBase
    {
        public CreateAdCommand.ChangeAdDescriptionCommand ChangeAdDescriptionCmd { get; set; }
        /// <summary>
        /// RenewChangeAdContactInfoCmd differs from CreateAdCommand.ChangeAdContactInfoCommand by
        /// carrying an Id and two extra phone fields, and it is itself a CommandBase.
        /// </summary>
        public RenewChangeAdContactInfoCmd ChangeAdContactInfoCmd { get; set; }
        public ChangeAdLocationCommand ChangeAdLocationCmd { get; set; }
        public CreateAdCommand.ChangeAdPriceCommand ChangeAdPriceCmd { get; set; }
        public CreateAdCommand.ChangeAdMediaCommand ChangeAdMediaCmd { get; set; }
        public long Id { get; set; }
        /// <summary>
        /// Images and Video here are separate from ChangeAdMediaCmd: an array and a string rather
        /// than a list and a MediaInput, and nothing in this class keeps them in step.
        /// </summary>
        public MediaInput[] Images { get; set; }
        public string Video { get; set; }
        public int ImageCount { get; set; }
        public string Category { get; set; }
        public string Location { get; set; }
        public string AdType { get; set; }
        public string CarMake { get; set; }
        public string CarModel { get; set; }
        public string CarBody { get; set; }
        public string CarColor { get; set; }
        public bool ShowPrice { get; set; }
        public bool ShowProps { get; set; }
        public bool PriceLowerable { get; set; }
        public List<GetAdIndexQuery.AdDetailContainer.AdDetailModel.AdPropertyVm> Properties { get; set; }
        public long CategoryId { get; set; }
        public string CurrencyDisplay { get; set; }

        [Android.Runtime.Preserve(AllMembers = true)]
        public class RenewChangeAdContactInfoCmd : CommandBase
        {
            public string Email { get; set; }
            public long Id { get; set; }
            public bool IsCompany { get; set; }
            public bool IsPhoneHidden { get; set; }
            public string LinkMore { get; set; }
            public string LinkMoreText { get; set; }
            public string Name { get; set; }
            public string Phone { get; set; }
            public string PhoneSecond { get; set; }
            public string PhoneThird { get; set; }
            public string Skype { get; set; }
            public string Viber { get; set; }
            public string WhatsApp { get; set; }
        }
    }
}
