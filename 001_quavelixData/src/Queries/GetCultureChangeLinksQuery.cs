/*
 * Declares a parameterless query that returns culture entries, each with a value, a display text
 * and a selected flag.
 */
using System.Collections.Generic;
using quavelix.Data.Base;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetCultureChangeLinksQuery : QueryBase<List<GetCultureChangeLinksQuery.Response>>
    {
        [Android.Runtime.PreserveAttribute(AllMembers = true)]
        public class Response
        {
            /// <summary>
            /// CultureValue and CultureDisplay keep the value apart from the text shown.
            /// </summary>
            public string CultureValue { get; set; }
            public string CultureDisplay { get; set; }
            public bool Selected { get; set; }
        }
    }
}
