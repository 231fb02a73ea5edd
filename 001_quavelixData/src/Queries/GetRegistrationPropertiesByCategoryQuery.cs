/*
 * Declares a query that takes a category id as text and an ad id. It returns the ad type and the
 * list of editable properties with their values.
 */
using System.Collections.Generic;
using quavelix.Data.Base;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetRegistrationPropertiesByCategoryQuery : QueryBase<GetRegistrationPropertiesByCategoryQuery.Response>
    {
        [Android.Runtime.PreserveAttribute(AllMembers = true)]
        public class Response
        {
            public Enums.AdCategoryType AdType { get; set; }
            public List<Property> Properties { get; set; }
            /// <summary>
            /// AdType is non-nullable while AdTypeValue may be null, so two separate ad type values
            /// travel together.
            /// </summary>
            public Enums.AdCategoryType? AdTypeValue { get; set; }
            public long CategoryId { get; set; }


            [Android.Runtime.PreserveAttribute(AllMembers = true)]
            public class Property
            {
                /// <summary>
                /// Each property carries its drop-down items, its current Value and an optional
                /// Currency text.
                /// </summary>
                public List<DropDownExSelectListItem> Items { get; set; }
                public long PropertyId { get; set; }
                public string PropertyName { get; set; }
                public string AdditionalText { get; set; }
                public Enums.DisplayTypeEnum DisplayType { get; set; }
                public string Value { get; set; }
                public string Currency { get; set; }
                /// <summary>
                /// MaxLength is nullable, and ValidationEnum sets the kind of validation for the
                /// property.
                /// </summary>
                public int? MaxLength { get; set; }
                public Enums.PropertyValidationEnum ValidationEnum { get; set; }
            }
        }

        /// <summary>
        /// CategoryId is text here, while the result returns it as a long.
        /// </summary>
        public string CategoryId { get; set; }
        public long AdId { get; set; }


        
    }
}
