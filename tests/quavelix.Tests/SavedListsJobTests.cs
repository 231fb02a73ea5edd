/*
 * Tests for saved ads and saved searches. Two of them drive the app on a simulated device, signed
 * in as advertiser 1: they save ads and a search through the UI, then list, delete and page them.
 * The third calls the server's HTTP API directly, identifying itself with a visitor cookie. The
 * server's handlers are replaced at run time through Handlers.Query. The replacements record each
 * requested page and throw ApiException on chosen calls before delegating to SavedLists, so the
 * tests can see which pages the app asks for and how it recovers from a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using quavelix.Data.Bindings;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;
using quavelix.Droid.Fragments;
using quavelix.Server;
using quavelix.Server.Api;
using quavelix.Server.Handlers;
using quavelix.Server.State;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J16 and J17: the saved ads and the saved searches with their ads.
    /// </summary>
    public class SavedListsJobTests
    {
        /// <summary>
        /// The app in English on the home list, signed in as Arben (advertiser 1).
        /// </summary>
        private static async Task<AppSession> SignedInAsync()
        {
            // The static persistence and SearchListingFragment.SearchSaved are reset, so a search
            // saved by an earlier test does not carry over.
            StaticPersistance.Reset();
            SearchListingFragment.SearchSaved = false;
            var s = await AppSession.StartServerAsync();
            s.StartApp();
            s.Device.Settle = TimeSpan.FromSeconds(1);
            s.Device.Tap("\"English\"");
            s.LogIn("arben@example.al", "arben123");
            return s;
        }

        [Fact]
        public async Task SavedAdsAndASavedSearchAreListedThenTheSearchIsDeletedAndTheAdsCleared()
        {
            await using var s = await SignedInAsync();
            // Each ad is saved from its details menu and then left with Back, so the second one
            // saved is the most recent.
            foreach (var title in new[] { "Volkswagen Golf 7 1.6 TDI", "Toyota Yaris Hybrid" })
            {
                s.Device.Tap("\"" + title + "\"");
                s.Device.Menu("menu_ad_details_save");
                s.Device.Back();
            }
            s.Device.Drawer("right");
            s.Device.Type("et_search_text", "toyota");
            s.Device.Tap("btn_filter_search");
            // btn_add_watch saves the current "toyota" search as a watch on the server.
            s.Device.Tap("btn_add_watch");

            s.Device.Drawer("left");
            s.Device.Tap("\"Saved ads\"");
            var ads = s.Device.Screen();
            // The most recently saved ad is listed first.
            Assert.Matches(@"\[0\] .*Toyota Yaris Hybrid", ads);
            Assert.Matches(@"\[1\] .*Volkswagen Golf 7 1.6 TDI", ads);

            s.Device.Drawer("left");
            s.Device.Tap("\"Saved searches\"");
            var search = s.Device.Screen();
            // The spinner shows the saved search's text and its count of two matching ads.
            Assert.Contains("spnSearchList  Spinner  \"selected: toyota, 2", search);
            Assert.Matches(@"\[0\] .*Toyota Yaris Hybrid", search);
            Assert.Matches(@"\[1\] .*Toyota Corolla 1.4 D-4D", search);
            // Removing the selected search empties the screen into its no-results layout and
            // deletes the watch on the server.
            s.Device.Menu("actions_remove");
            Assert.Contains("noResultsSwipeRefreshLayout", s.Device.Screen());
            Assert.Empty(s.Server.State.Watches);

            s.Device.Drawer("left");
            s.Device.Tap("\"Saved ads\"");
            // A long tap starts selection and a plain tap adds the second ad, so the title counts
            // 2 selected.
            s.Device.LongTap("\"Toyota Yaris Hybrid\"");
            s.Device.Tap("\"Volkswagen Golf 7 1.6 TDI\"");
            Assert.Contains("title: 2 selected", s.Device.Screen());
            s.Device.Menu("savedads_delete");
            var cleared = s.Device.Screen();
            Assert.Contains("AdsListNoResult", cleared);
            Assert.Contains("title: Saved ads", cleared);
            // After the delete, every saved-ad record left on the server is one marked IsVisited.
            Assert.DoesNotContain(s.Server.State.SavedAds, a => !a.IsVisited);

            // Signed out, the empty list shown again after another screen is asked from page 1.
            s.Device.Drawer("left");
            s.Device.Tap("\"Sign out\"");
            s.Device.Drawer("left");
            s.Device.Tap("\"Saved ads\"");
            var pages = new List<int>();
            // This handler is installed only after the signed-out list has been shown, so it
            // records only the page requested on the way back from the login screen.
            s.Server.Handlers.Query<GetSavedAdsQuery, PagingResult2<ListingSearchAdVm>>((context, query) =>
            {
                pages.Add(query.Page);
                return SavedLists.SavedAds(context, query);
            });
            s.Device.Drawer("left");
            s.Device.Tap("\"Log in\"");
            s.Device.Back();
            Assert.Contains("AdsListNoResult", s.Device.Screen());
            // Only page 1 is requested, once.
            Assert.Equal(new[] { 1 }, pages);
        }

        [Fact]
        public async Task AFailedPageOfASavedSearchOrOfTheSavedAdsIsAskedAgain()
        {
            await using var s = await SignedInAsync();
            lock (s.Server.State.Sync)
                s.Server.State.Watches.Add(new Watch { Id = 1, AdvertiserId = 1, Query = new GetAppListingSearchQuery(), CreateDate = s.Server.State.Now });
            var pages = new List<int>();
            s.Server.Handlers.Query<GetAdvertiserSearchResultExecuteQuery, PagingResult2<ListingSearchAdVm>>((context, query) =>
            {
                pages.Add(query.Page);
                // The handler fails on its 2nd and 4th calls. Call 1 loads page 1. Scrolling makes
                // call 2 for page 2, which fails. Scrolling again makes call 3, which asks for
                // page 2 again and succeeds, giving [1, 2, 2]. The refresh is call 4, which fails.
                if (pages.Count == 2 || pages.Count == 4)
                    throw new ApiException("Page failed");
                return SavedLists.ExecuteSearchResult(context, query);
            });
            var lists = 0;
            s.Server.Handlers.Query<GetAdvertiserSearchResultsQuery, List<GetAdvertiserSearchResultsQuery.Response>>((context, query) =>
            {
                // Only the first request for the list of saved searches fails; opening the screen
                // again succeeds.
                if (++lists == 1)
                    throw new ApiException("List failed");
                return SavedLists.SearchResults(context, query);
            });

            // A failed list, page or refresh hides the progress and the refresh spinner.
            s.Device.Drawer("left");
            s.Device.Tap("\"Saved searches\"");
            var failedList = s.Device.Screen();
            Assert.Contains("List failed", failedList);
            Assert.DoesNotContain("progress_overlay", failedList);
            s.Device.Drawer("left");
            s.Device.Tap("\"Saved searches\"");
            s.Device.Scroll("adsListView");
            var failedPage = s.Device.Screen();
            Assert.Contains("Page failed", failedPage);
            Assert.DoesNotContain("progress_overlay", failedPage);
            s.Device.Scroll("adsListView");
            Assert.Equal(new[] { 1, 2, 2 }, pages);
            // Rows are numbered from 0, so row [24] is the 25th.
            Assert.Contains("[24] ", s.Device.Screen());
            s.Device.Refresh("adsSwipeRefreshLayout");
            var failedRefresh = s.Device.Screen();
            Assert.Contains("Page failed", failedRefresh);
            Assert.DoesNotContain("refreshing", failedRefresh);
            Assert.DoesNotContain("progress_overlay", failedRefresh);

            // A failed page of the saved ads shows no page again, and is asked again.
            lock (s.Server.State.Sync)
                s.Server.State.SavedAds.AddRange(s.Server.State.Ads.Where(a => a.IsPublished)
                    .Select(a => new SavedAd { AdId = a.Id, AdvertiserId = 1, Date = s.Server.State.Now }));
            var savedPages = new List<int>();
            s.Server.Handlers.Query<GetSavedAdsQuery, PagingResult2<ListingSearchAdVm>>((context, query) =>
            {
                savedPages.Add(query.Page);
                if (savedPages.Count == 2)
                    throw new ApiException("Page failed");
                return SavedLists.SavedAds(context, query);
            });
            // Ad rows start with their bracketed index, so counting those lines counts the rows.
            int Rows() => s.Device.Screen().Split('\n').Count(l => l.TrimStart().StartsWith("["));
            s.Device.Drawer("left");
            s.Device.Tap("\"Saved ads\"");
            s.Device.Scroll("AdsListView");
            // The first scroll asks for page 2, which fails, so the list still shows only page 1's
            // 20 rows.
            Assert.Equal(20, Rows());
            s.Device.Scroll("AdsListView");
            // The second scroll asks for page 2 again rather than page 3, and brings the list to
            // 25 rows.
            Assert.Equal(new[] { 1, 2, 2 }, savedPages);
            Assert.Equal(25, Rows());
        }

        /// <summary>
        /// Visitor v1's saves and watches (another visitor's and visits left aside), over HTTP.
        /// </summary>
        [Fact]
        public async Task TheListsHoldOnlyTheRequestersSavesAndWatches()
        {
            await using var server = await MarketServer.StartAsync("http://127.0.0.1:0/");
            var state = server.State;
            lock (state.Sync)
            {
                var now = state.Now;
                // Visitor v1's unvisited saves are 101 (3 h ago), 102 (1 h ago) and 103 (2 h ago).
                // The expected results leave out 104, which is visited, 105, which belongs to v2,
                // and 126.
                state.SavedAds.AddRange(new[]
                {
                    new SavedAd { AdId = 101, VisitorId = "v1", Date = now.AddHours(-3) },
                    new SavedAd { AdId = 102, VisitorId = "v1", Date = now.AddHours(-1) },
                    new SavedAd { AdId = 103, VisitorId = "v1", Date = now.AddHours(-2) },
                    new SavedAd { AdId = 104, VisitorId = "v1", Date = now, IsVisited = true },
                    new SavedAd { AdId = 105, VisitorId = "v2", Date = now },
                    new SavedAd { AdId = 126, VisitorId = "v1", Date = now }
                });
                state.Watches.Add(new Watch { Id = 1, VisitorId = "v1", Query = new GetAppListingSearchQuery { Search = "toyota", CategoryId = 3016 }, CreateDate = now.AddDays(-2) });
                state.Watches.Add(new Watch { Id = 2, VisitorId = "v2", Query = new GetAppListingSearchQuery(), CreateDate = now });
            }
            using var client = new HttpClient { BaseAddress = new Uri(server.Url) };
            // This cookie makes every request come from visitor v1.
            client.DefaultRequestHeaders.Add("Cookie", "PazarVisitor=v1");
            async Task<JToken> Get(string path) => JToken.Parse(await client.GetStringAsync("en/Api/" + path));
            IEnumerable<long> Ids(JToken page) => page["Items"].Select(i => (long)i["Id"]);

            var first = await Get("GetSavedAdsQuery?Page=1&PageSize=2");
            // Saves are listed with the newest first: 102 at −1 h, then 103 at −2 h, and 101 at −3
            // h falls to page 2. TotalCount counts all three.
            Assert.Equal(new long[] { 102, 103 }, Ids(first));
            Assert.Equal(3, (int)first["TotalCount"]);
            Assert.Equal(new long[] { 101 }, Ids(await Get("GetSavedAdsQuery?Page=2&PageSize=2")));

            var watch = Assert.Single(await Get("GetAdvertiserSearchResultsQuery"));
            // The watch's title joins the category breadcrumb and the search text. HasNew is still
            // true because its results have not yet been executed.
            Assert.Equal((1L, "Vehicles / Cars - toyota", 2, true),
                ((long)watch["SearchResultId"], (string)watch["Title"], (int)watch["Count"], (bool)watch["HasNew"]));
            var ads = await Get("GetAdvertiserSearchResultExecuteQuery?SearchResultId=1&Sort=DateDesc&Page=1");
            Assert.Equal(2, Ids(ads).Count());
            // Executing watch 1's search clears its HasNew flag.
            Assert.False((bool)(await Get("GetAdvertiserSearchResultsQuery"))[0]["HasNew"]);

            var another = await client.GetAsync("Api/GetAdvertiserSearchResultExecuteQuery?SearchResultId=2&Page=1");
            // Watch 2 belongs to v2, so asking for its results is rejected with a 400 that names
            // SearchResultId.
            Assert.Equal(HttpStatusCode.BadRequest, another.StatusCode);
            Assert.Contains("\"Name\":\"SearchResultId\"", await another.Content.ReadAsStringAsync());
            // Both deletes report success, but only v1's watch 1 is removed; v2's watch 2 stays.
            foreach (var id in new[] { "2", "1" })
                (await client.PostAsync("Api/DeleteSearchResultCommand", new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("Id", id) }))).EnsureSuccessStatusCode();
            Assert.Equal(2, Assert.Single(state.Watches).Id);
        }
    }
}
