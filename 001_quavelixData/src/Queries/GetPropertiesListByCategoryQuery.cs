/*
 * Declares a query that takes a category id as text and returns a list of properties, each with
 * its drop-down items.
 */
using System.Collections.Generic;
using quavelix.Data.Base;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetPropertiesListByCategoryQuery : QueryBase<List<GetPropertiesListByCategoryQuery.Response>>
    {
        [Android.Runtime.PreserveAttribute(AllMembers = true)]
        public class Response
        {
            public string PropertyId { get; set; }
            public string Optional { get; set; }
            public string AdditionalText { get; set; }
            public string OptionalFrom { get; set; }
            public string OptionalTo { get; set; }
            /// <summary>
            /// DisplayType uses DisplaySearchTypeEnum, unlike the DisplayTypeEnum used in the
            /// registration properties query.
            /// </summary>
            public Enums.DisplaySearchTypeEnum DisplayType { get; set; }
            /// <summary>
            /// Three item arrays, plus the Optional, OptionalFrom and OptionalTo texts, let a
            /// property hold either single-value items or from and to lists.
            /// </summary>
            public DropDownExSelectListItem[] Items { get; set; }
            public DropDownExSelectListItem[] ItemsFrom { get; set; }
            public DropDownExSelectListItem[] ItemsTo { get; set; }

        }

        public string CategoryId { get; set; }
    }
}
