/*
 * Sync runs the five reference-data update commands in order against a fake site. The site answers
 * every request with a canned JSON body chosen by the last segment of the request path. The tests
 * then run local queries over the tables those commands filled. Any error passed to a command's
 * callback fails the test through onError.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Queries;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// The reference data the start syncs from the server into SQLite, and the local queries that
    /// read it.
    /// </summary>
    public class ReferenceDataTests
    {
        /// <summary>
        /// Bodies are keyed by query name, which matches the last segment of each request path.
        /// </summary>
        private static readonly Dictionary<string, string> Answers = new Dictionary<string, string>
        {
            ["GetSystemSettingsDictionaryQuery"] =
                "{\"CountryCode\":\"355\",\"DefaultLocationId\":\"1\",\"MakeModelCategories\":\"5,7\"}",
            ["GetCurrenciesQuery"] =
                "[{\"Currency\":\"ALL\",\"Display\":\"Lek\"},{\"Currency\":\"EUR\",\"Display\":\"€\",\"Default\":true}]",
            ["GetAllCategoriesTreeQuery"] =
                "[{\"Id\":1,\"Title\":\"Vehicles\",\"NodeLevel\":0},{\"Id\":5,\"Title\":\"Cars\",\"Parent\":1,\"NodeLevel\":1}]",
            ["GetAllCarMakesQuery"] = "[{\"ID\":3,\"Name\":\"Fiat\",\"CategoryId\":5,\"Sequence\":1}]",
            ["GetAllLocationsQuery"] =
                "[{\"Id\":1,\"Name\":\"Albania\"},{\"Id\":2,\"Name\":\"Tirana\",\"ParentId\":1,\"Map\":{\"Altitude\":\"41.33\",\"Longtitude\":\"19.82\",\"Zoom\":\"12\"}}," +
                "{\"Id\":3,\"Name\":\"Durres\",\"ParentId\":1,\"Map\":{\"Altitude\":\"41.32\",\"Longtitude\":\"19.45\",\"Zoom\":\"12\"}}]"
        };

        private static async Task Sync()
        {
            // A path with no entry makes the dictionary lookup throw KeyNotFoundException, so an
            // unexpected request cannot receive an empty body.
            using var site = new TestSite((request, body) =>
                (200, Answers[request.Url.AbsolutePath.Substring(request.Url.AbsolutePath.LastIndexOf('/') + 1)], null));
            void onError(HttpMessageBase.ResponseError error) => Assert.Fail(error.Message);
            await new UpdateBasicSystemSettingCommand().Execute(onError);
            await new UpdateCurrenciesCommand().Execute(onError);
            await new UpdateCategoriesCommand().Execute(onError);
            await new UpdateMakesCommand().Execute(onError);
            await new UpdateLocationsCommand().Execute(onError);
        }

        [Fact]
        public async Task SyncedTablesAnswerTheLocalQueries()
        {
            await Sync();
            // A second sync replaces the rows instead of adding to them.
            await Sync();

            // Breadcrumbs join the parent chain with " / ": category 5 is Cars, its parent 1 is
            // Vehicles, giving "Vehicles / Cars".
            Assert.Equal("Vehicles / Cars", new GetCategoryBreadCrumbsQuery(5).Execute());
            Assert.Equal("Albania / Durres", new GetLocationBreadCrumbsQuery(3).Execute());
            Assert.Equal("Fiat", new GetCarMakeBreadCrumbsQuery(3).Execute());
            // EUR is the currency marked Default true in the synced data.
            Assert.Equal("EUR", new GetLocalDefaultCurrencyQuery().Execute().Currency);
            Assert.Equal("355", new GetLocalCountryCode().Execute());
            // The "5,7" setting string is split into the numbers 5 and 7.
            Assert.Equal(new List<long> { 5, 7 }, new GetLocalMakeModelCategories().Execute());
        }

        [Fact]
        public async Task PositionMapsToTheNearestLocationOnlyWithinTheThreshold()
        {
            await Sync();
            // The point (41.30, 19.80) is nearest location 2 at (41.33, 19.82); the point (41.30,
            // 19.50) is nearest location 3 at (41.32, 19.45). Location 1 has no Map, so it is
            // never the nearest.
            Assert.Equal(2, new FindLocationByPositionQuery(41.30, 19.80).Execute());
            Assert.Equal(3, new FindLocationByPositionQuery(41.30, 19.50).Execute());
            // Far from every known location: the stored default location.
            Assert.Equal(1, new FindLocationByPositionQuery(45.0, 25.0).Execute());
        }
    }
}
