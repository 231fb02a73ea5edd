/*
 * Builds a slash-separated location path by following ParentId links from the given location up to
 * the root.
 */
using System.Collections.Generic;
using quavelix.Data.Res;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetLocationBreadCrumbsQuery
    {
        public GetLocationBreadCrumbsQuery(long? locationId)
        {
            LocationId = locationId;
        }

        public long? LocationId { get; set; }
        public string EmptyTitle { get; set; }

        public string Execute()
        {
            var breadcrumbList = new List<string>();

            // Unlike the category version, null is treated like zero here, so both give the
            // placeholder title.
            if (LocationId == null || LocationId == 0)//Empty
                breadcrumbList.Add(EmptyTitle ?? Strings.Fragment_AdsList_Search_Location_All);

            // Each name is inserted at index 0, so a location C under B under A reads "A / B / C".
            // After the walk, LocationId is left null or zero.
            while (LocationId != null && LocationId != 0)
            {
                var location = new Repository<Locations>().Find(r => r.Id == LocationId.Value);
                breadcrumbList.Insert(0, location.Name);
                LocationId = location.ParentId;
            }

            return string.Join(" / ", breadcrumbList);
        }
    }
}
