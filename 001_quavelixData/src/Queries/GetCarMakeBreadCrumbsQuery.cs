using System.Collections.Generic;
using System.Linq;
using quavelix.Data.Base;
using quavelix.Data.Res;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetCarMakeBreadCrumbsQuery
    {
        /// <summary>
        /// The make chain is walked upward from MakeId. An empty prefix is used when none is given.
        /// </summary>
        public GetCarMakeBreadCrumbsQuery(long? makeId, string options = null, string prefix = null)
        {
            MakeId = makeId;
            Options = options;
            Prefix = prefix ?? "";
        }

        public long? MakeId { get; set; }
        public string Options { get; set; }
        public string Prefix { get; set; }

        public string Execute()
        {
            var breadcrumbList = new List<string>();

            // Null and 0 both mean "no make", so the caller's Options text or the localized "all"
            // label is returned without a prefix.
            if (MakeId == null || MakeId == 0)
            {
                return Options ?? Strings.Options_All;
            }

            // Each step inserts at the front, so the result reads root first. Example: parent A
            // with child B gives "A / B". A row missing from the table leaves make null and
            // throws, and a ParentId cycle never ends. The loop also overwrites MakeId, so a
            // second Execute returns the empty-case text.
            while (MakeId != null && MakeId != 0)
            {
                var make = new Repository<CarMakes>().Find(r => r.Id == MakeId.Value);
                breadcrumbList.Insert(0, make.Name);
                MakeId = make.ParentId;
            }

            return Prefix + string.Join(" / ", breadcrumbList);
        }

    }
}
