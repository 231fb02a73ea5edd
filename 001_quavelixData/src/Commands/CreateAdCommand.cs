/*
 * Gathers everything needed to create an ad into one object made of nested parts: car details,
 * category, contact info, description, location, price, properties and media. It derives from
 * CommandBase with long as type argument and keeps its own Id beside the parts. The constructor
 * fills six of the eight parts with empty instances, so callers can set their fields at once,
 * while the price and properties parts stay null until assigned. RenewAdContainer reuses the
 * nested description, price and media types.
 */
namespace quavelix.Data.Commands
{
    using Base;
    using Enums;
    using Shared;
    using SharedModels;
    using System.Collections.Generic;

    /// <summary>
    /// Preserve with AllMembers keeps the Xamarin Android linker from stripping members, so
    /// properties reached only by reflection still exist at run time.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class CreateAdCommand : CommandBase<long>
    {
        public CreateAdCommand()
        {
            // Without these instances, a write such as ChangeAdCarCmd.CarMakeId on a fresh command
            // would throw NullReferenceException.
            ChangeAdCarCmd = new ChangeAdCarCommand();
            ChangeAdCategoryCmd = new ChangeAdCategoryCommand();
            ChangeAdContactInfoCmd = new ChangeAdContactInfoCommand();
            ChangeAdDescriptionCmd = new ChangeAdDescriptionCommand();
            ChangeAdLocationCmd = new ChangeAdLocationCommand();
            ChangeAdMediaCmd = new ChangeAdMediaCommand();
        }

        public long Id { get; set; }
        public ChangeAdCarCommand ChangeAdCarCmd { get; set; }
        public ChangeAdLocationCommand ChangeAdLocationCmd { get; set; }
        public ChangeAdCategoryCommand ChangeAdCategoryCmd { get; set; }
        public ChangeAdDescriptionCommand ChangeAdDescriptionCmd { get; set; }
        public ChangeAdContactInfoCommand ChangeAdContactInfoCmd { get; set; }
        /// <summary>
        /// The constructor does not create this part, so it is null until a caller assigns it; the
        /// same holds for ChangeAdPropertiesCmd.
        /// </summary>
        public ChangeAdPriceCommand ChangeAdPriceCmd { get; set; }
        public ChangeAdPropertiesCommand ChangeAdPropertiesCmd { get; set; }
        public ChangeAdMediaCommand ChangeAdMediaCmd { get; set; }

        [Android.Runtime.Preserve(AllMembers = true)]
        public class ChangeAdCarCommand
        {
            /// <summary>
            /// Every value here is nullable or a string, so an unset field can be told apart from
            /// zero or the first enum member.
            /// </summary>
            public long? CarMakeId { get; set; }
            public long? CarModelId { get; set; }
            public string CarModelValue { get; set; }
            public CarBodyType? CarBody { get; set; }
            public CarColor? CarColor { get; set; }
            /// <summary>
            /// A category id can also be set in ChangeAdCategoryCommand and in
            /// ChangeAdPropertiesCommand, and nothing in this class keeps the three in step.
            /// </summary>
            public long? CategoryId { get; set; }
        }

        [Android.Runtime.Preserve(AllMembers = true)]
        public class ChangeAdCategoryCommand
        {
            public long? CategoryId { get; set; }
        }

        [Android.Runtime.Preserve(AllMembers = true)]
        public class ChangeAdDescriptionCommand
        {
            public string Title { get; set; }
            public string Description { get; set; }
        }

        [Android.Runtime.Preserve(AllMembers = true)]
        public class ChangeAdContactInfoCommand
        {
            public string Email { get; set; }
            public bool IsCompany { get; set; }
            public bool IsPhoneHidden { get; set; }
            public string LinkMore { get; set; }
            public string LinkMoreText { get; set; }
            public string Name { get; set; }
            public string Phone { get; set; }
            public string Skype { get; set; }
            public string Viber { get; set; }
            public string WhatsApp { get; set; }
        }

        [Android.Runtime.Preserve(AllMembers = true)]
        public class ChangeAdPriceCommand
        {
            /// <summary>
            /// The explicit backing field changes nothing: Currency reads and writes it exactly as
            /// an auto-property would.
            /// </summary>
            private string _currency;

            public string Value { get; set; }
            public string Currency
            {
                get { return _currency; }
                set { _currency = value; }
            }
            public PriceFrequency? PriceFrequency { get; set; }
        }

        [Android.Runtime.Preserve(AllMembers = true)]
        public class ChangeAdPropertiesCommand
        {
            public Ad_PropertyInput[] AdProperties { get; set; }
            public AdCategoryType TypeEnum { get; set; }
            public long? CategoryId { get; set; }

            [Android.Runtime.Preserve(AllMembers = true)]
            public class Ad_PropertyInput
            {
                /// <summary>
                /// ID and ID_Property are nullable numbers, but ID_PropertyValue is held as a
                /// string.
                /// </summary>
                public long? ID { get; set; }
                public long? ID_Property { get; set; }
                public string Value { get; set; }
                public string ID_PropertyValue { get; set; }
                public string Currency { get; set; }
            }
        }

        [Android.Runtime.Preserve(AllMembers = true)]
        public class ChangeAdMediaCommand
        {
            /// <summary>
            /// Images starts null because this class has no constructor, and Id here is separate
            /// from the outer CreateAdCommand.Id.
            /// </summary>
            public List<MediaInput> Images { get; set; }
            public MediaInput Video { get; set; }
            public long Id { get; set; }
        }
    }
}
