/*
 * Builds a slash-separated category path by following Parent links from the given category up to
 * the root.
 */
using System.Collections.Generic;
using quavelix.Data.Res;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetCategoryBreadCrumbsQuery
    {
        public GetCategoryBreadCrumbsQuery(long? categoryId)
        {
            CategoryId = categoryId;
        }

        public long? CategoryId { get; set; }
        public string EmptyTitle { get; set; }

        public string Execute()
        {
            var breadcrumbList = new List<string>();

            // Only zero gets the placeholder title; a null id skips both this step and the loop,
            // so the result is an empty string.
            if (CategoryId == 0) //Empty
                breadcrumbList.Add(EmptyTitle ?? Strings.Fragment_AdsList_Search_Category_All);

            // Each pass inserts the title at the front and replaces CategoryId with the parent, so
            // the walk ends at a null or zero parent.
            while (CategoryId != null && CategoryId != 0)
            {
                var category = new Repository<Categories>().Find(r => r.Id == CategoryId.Value);
                breadcrumbList.Insert(0, category.Title);
                CategoryId = category.Parent;
            }

            return string.Join(" / ", breadcrumbList);
        }
    }
}
