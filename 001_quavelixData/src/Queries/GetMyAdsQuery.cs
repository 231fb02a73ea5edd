/*
 * Declares a paged query for ads that returns one page of ad summaries, selected by a page number.
 */
using System.Collections.Generic;
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.SharedModels;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetMyAdsQuery : QueryBase<PagingResult2<GetMyAdsQuery.Response>>
    {
        [Android.Runtime.PreserveAttribute(AllMembers = true)]
        public class Response
        {
            /// <summary>
            /// Id is a long, while IdSeo and TitleSeo are separate text forms carried next to Id
            /// and Title.
            /// </summary>
            public long Id { get; set; }
            public string Title { get; set; }
            public string TitleSeo { get; set; }
            public string FullTitle { get; set; }
            public string Description { get; set; }
            public string ImageDate { get; set; }
            public string ImageTitle { get; set; }
            public bool ImageIsVideo { get; set; }
            public int CountOfViewByAll { get; set; }
            public int ViewOfToday { get; set; }
            public string DateOf { get; set; }
            public int CountOfEmail { get; set; }
            public int CountOfAllPages { get; set; }
            public List<KeyValueVm> Exts { get; set; }
            /// <summary>
            /// HasImage and ManyImages are independent flags that sit next to the single ImageDate,
            /// ImageTitle and ImageIsVideo set for one image.
            /// </summary>
            public bool HasImage { get; set; }
            public bool ManyImages { get; set; }
            public string IdSeo { get; set; }
            public long CategoryId { get; set; }

            /// <summary>
            /// The ad type travels as an enum value next to the numeric CategoryId.
            /// </summary>
            public Enums.AdCategoryType TypeEnum { get; set; }
        }

        /// <summary>
        /// Only input: which page to return; no page size is set here.
        /// </summary>
        public int Page { get; set; }

    }
}
