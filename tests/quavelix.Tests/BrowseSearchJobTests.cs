using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quavelix.Data.Bindings;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Droid.Fragments;
using quavelix.Server.Api;
using quavelix.Server.Handlers;
using quavelix.Server.State;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J3 and J4: the home list with the filter drawer and paging, and the watch button.
    /// </summary>
    public class BrowseSearchJobTests
    {
        private static async Task<AppSession> StartAsync()
        {
            StaticPersistance.Reset();
            SearchListingFragment.SearchSaved = false;
            return await AppSession.StartServerAsync();
        }

        /// <summary>
        /// The app on the home list, in English; the device waits longer for quiet, as the
        /// list's pages load in the background.
        /// </summary>
        private static void OpenHome(AppSession session)
        {
            session.StartApp();
            session.Device.Settle = TimeSpan.FromSeconds(1);
            session.Device.Tap("\"English\"");
        }

        /// <summary>
        /// What a sign-in leaves behind: a server session, its cookie and the local state.
        /// </summary>
        private static void SignIn(AppSession session, long advertiserId)
        {
            lock (session.Server.State.Sync)
                session.Server.State.Sessions["browse-test"] = advertiserId;
            PazarSettings.SaveCookies(new Uri(session.Server.Url), new[] { "PazarAdvAuth=browse-test; path=/" });
            PazarSettings.IsLoggedIn = true;
            PazarSettings.AdvertiserId = advertiserId;
        }

        private static int Rows(string screen) => screen.Split('\n').Count(l => l.TrimStart().StartsWith("["));

        [Fact]
        public async Task FilterByTextAndCategoryPagesAndSavesTheSearch()
        {
            await using var s = await StartAsync();
            lock (s.Server.State.Sync)
            {
                var state = s.Server.State;
                for (var i = 1; i <= 21; i++)
                    state.Ads.Add(new Ad { Id = 1000 + i, Title = "Golf " + i, CategoryId = 3016, LocationId = 2, AdvertiserId = 1, CreateDate = state.Now.AddDays(-20 - i) });
                state.Ads.Add(new Ad { Id = 1100, Title = "Golf bag", CategoryId = 4, LocationId = 2, AdvertiserId = 1, CreateDate = state.Now });
            }
            OpenHome(s);

            s.Device.Drawer("right");
            s.Device.Type("et_search_text", "golf");
            s.Device.Tap("spn_filter_category");
            s.Device.Dialog("Vehicles");
            s.Device.Dialog("Cars");
            s.Device.Tap("btn_filter_search");
            s.Device.Scroll("ads_lv");
            var list = s.Device.Screen();
            Assert.Contains("\"Vehicles / Cars in All locations\"", list);
            Assert.Contains("Volkswagen Golf 7 1.6 TDI", list);
            Assert.Contains("Golf 21", list);
            Assert.DoesNotContain("Golf bag", list);
            Assert.DoesNotContain("Toyota", list);
            Assert.Equal(23, Rows(list));
            // Every row is a car, so each shows the Carfax line, rows recycled from the first list included.
            Assert.Equal(23, list.Split('\n').Count(l => l.Contains(Strings.CarfaxListingText)));

            SignIn(s, 1);
            s.Device.Tap("btn_add_watch");
            Assert.Contains("image ic_saved_search_selected", s.Device.Screen());
            var watch = Assert.Single(s.Server.State.Watches);
            Assert.Equal(1, watch.AdvertiserId);
            Assert.Equal(("golf", 3016L), (watch.Query.Search, watch.Query.CategoryId));

            // Back home from the menu: the new list asks the server and shows the search saved.
            SearchListingFragment.SearchSaved = false;
            s.Device.Drawer("left");
            s.Device.Tap("\"" + Strings.Menu_Left_Button_AdsList + "\"");
            Assert.Contains("image ic_saved_search_selected", s.Device.Screen());
            Assert.True(SearchListingFragment.SearchSaved);

            // Each search and Reset asks the server again, after a short list (10 rows or fewer) too.
            s.Device.Drawer("right");
            s.Device.Tap("btn_filter_reset");
            s.Device.Drawer("right");
            s.Device.Type("et_search_text", "bag");
            s.Device.Tap("btn_filter_search");
            Assert.Equal(1, Rows(s.Device.Screen()));
            s.Device.Drawer("right");
            s.Device.Type("et_search_text", "iphone");
            // A parent location can be chosen: the whole of Tirana.
            s.Device.Tap("spn_filter_location");
            s.Device.Dialog("Albania");
            s.Device.Dialog("Tirana");
            s.Device.Dialog("All Tirana");
            s.Device.Tap("btn_filter_search");
            var iphone = s.Device.Screen();
            Assert.Contains("\"All categories in Albania / Tirana\"", iphone);
            Assert.Contains("iPhone 13 128GB", iphone);
            Assert.Equal(1, Rows(iphone));
            s.Device.Drawer("right");
            s.Device.Tap("btn_filter_reset");
            var all = s.Device.Screen();
            Assert.Contains("Golf bag", all);
            Assert.Contains("iPhone 13 128GB", all);

            // A price range chosen with OK stays when a change is cancelled, and OK alone keeps it.
            s.Device.Drawer("right");
            s.Device.Tap("spn_filter_price");
            s.Device.Pick("FromList", 2);
            s.Device.Dialog("OK");
            s.Device.Tap("spn_filter_price");
            s.Device.Pick("FromList", 3);
            s.Device.Dialog("Cancel");
            Assert.Contains("spn_filter_price  Spinner  \"selected: 5,000 ALL - (1 items)\"", s.Device.Screen());
            s.Device.Tap("spn_filter_price");
            s.Device.Dialog("OK");
            Assert.Contains("spn_filter_price  Spinner  \"selected: 5,000 ALL - (1 items)\"", s.Device.Screen());
        }

        [Fact]
        public async Task AFailedPageIsAskedAgainAndAnEmptyPageStopsPaging()
        {
            await using var s = await StartAsync();
            var pages = new List<int>();
            s.Server.Handlers.Query<GetAppListingSearchQuery, GetAppListingSearchQuery.Response>((context, query) =>
            {
                pages.Add(query.Page);
                if (pages.Count == 2 || pages.Count == 5)
                    throw new ApiException("Page failed");
                return Listings.Search(context, query);
            });
            OpenHome(s);
            var first = s.Device.Screen();
            Assert.Contains("Page failed", first);
            Assert.Equal(20, Rows(first));

            s.Device.Scroll("ads_lv");
            s.Device.Scroll("ads_lv");
            Assert.Equal(new[] { 1, 2, 2, 3 }, pages);
            Assert.Equal(25, Rows(s.Device.Screen()));

            // A failed refresh stops its spinner and keeps the list.
            s.Device.Refresh("ads_srl");
            var refreshed = s.Device.Screen();
            Assert.Contains("Page failed", refreshed);
            Assert.DoesNotContain("refreshing", refreshed);
            Assert.Equal(25, Rows(refreshed));
        }

        [Fact]
        public async Task TheWatchButtonSavesOrRemovesByWhatTheServerHas()
        {
            await using var s = await StartAsync();
            OpenHome(s);
            s.Device.Tap("btn_add_watch");
            Assert.Contains(Strings.Menu_Listing_SaveWatch_NotRegistered, s.Device.Screen());

            // A watch of this search exists: the new list shows it saved, a tap removes it.
            lock (s.Server.State.Sync)
                s.Server.State.Watches.Add(new Watch { Id = 7, AdvertiserId = 2, Query = new GetAppListingSearchQuery() });
            SignIn(s, 2);
            s.Device.Drawer("left");
            s.Device.Tap("\"" + Strings.Menu_Left_Button_AdsList + "\"");
            Assert.Contains("image ic_saved_search_selected", s.Device.Screen());
            s.Device.Tap("btn_add_watch");
            Assert.Contains("image ic_saved_search\"", s.Device.Screen());
            Assert.Empty(s.Server.State.Watches);

            // Too many watches: a toast, nothing saved.
            s.Server.State.MaxWatches = 0;
            s.Device.Tap("btn_add_watch");
            var tooMany = s.Device.Screen();
            Assert.Contains(Strings.Menu_Listing_SaveWatch_TooMany, tooMany);
            Assert.Contains("image ic_saved_search\"", tooMany);
            Assert.Empty(s.Server.State.Watches);
        }
    }
}
