/*
 * Each test opens the Stores list from the drawer, starting from a fresh default store search.
 * OpenStoresListAsync runs an optional change on the server state before the app starts, so seeded
 * ads and the page size are in place for the app's first request. One test pages through a store's
 * ads with a page that fails once and opens the store's map. One filters stores from the right
 * drawer, and one removes a store from the server after the list is shown.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using quavelix.Data.Bindings;
using quavelix.Data.Queries;
using quavelix.Server.Api;
using quavelix.Server.Handlers;
using quavelix.Server.State;
using Xunit;

namespace quavelix.Tests
{
    /// <summary>
    /// J9 and J10: the stores list with its drawer filters, a store's page with its ads and map.
    /// </summary>
    public class StoresJobTests
    {
        private static async Task<AppSession> OpenStoresListAsync(Action<MarketState> change = null)
        {
            // The store search is reset to a new default query, so filters from an earlier test do
            // not carry over.
            StaticPersistance.Instance.StoreListing = new GetAppStoresSearchQuery();
            var session = await AppSession.StartServerAsync();
            change?.Invoke(session.Server.State);
            session.StartApp();
            session.Device.Tap("\"English\"");
            session.Device.Wait();
            session.Device.Drawer("left");
            session.Device.Tap("\"Stores\"");
            return session;
        }

        [Fact]
        public async Task AStoreOfTheListShowsItsAdsPageByPageAndItsMap()
        {
            await using var s = await OpenStoresListAsync(state =>
            {
                // With pages of 10 and eight more ads for advertiser 4, the store shows 11 ads;
                // page 1 holds ten and page 2 the eleventh.
                state.PageSize = 10;
                for (var i = 1; i <= 8; i++)
                    state.Ads.Add(new Ad { Id = 900 + i, Title = "Store car " + i, CategoryId = 3016, LocationId = 2, AdvertiserId = 4, CreateDate = state.Now.AddHours(-i) });
            });

            var list = s.Device.Screen();
            Assert.Contains("title: Stores", list);
            Assert.Contains("Checked cars with warranty 11 ads Tirana Auto Tirana", list);
            Assert.Contains("Prona Durrës", list);

            s.Device.Tap("\"Auto Tirana\"");
            var store = s.Device.Screen();
            Assert.Contains("title: Auto Tirana", store);
            Assert.Contains("http://autotirana.example.al Tirana", store);
            Assert.Contains("Toyota Yaris Hybrid", store);
            // The store's oldest ad is the eleventh, so it is not on page 1.
            Assert.DoesNotContain("Mercedes-Benz E 220d", store);
            Assert.DoesNotContain("Apartament", store);

            // Page 2 holds the store's eleventh ad; a failed page 2 is asked again, page 1 is not loaded again.
            var pages = new List<int>();
            s.Server.Handlers.Query<GetAppListingSearchQuery, GetAppListingSearchQuery.Response>((context, query) =>
            {
                pages.Add(query.Page);
                // Only the first call fails: it asks for page 2, and the retry asks for page 2
                // again. So the recorded pages begin [2, 2], and page 1 is never requested again.
                if (pages.Count == 1)
                    throw new ApiException("Page failed");
                return Listings.Search(context, query);
            });
            s.Device.Scroll("AdsGrid");
            Assert.Contains("Page failed", s.Device.Screen());
            s.Device.Scroll("AdsGrid");
            store = s.Device.Screen();
            Assert.Equal(new[] { 2, 2 }, pages.GetRange(0, 2));
            Assert.Contains("Mercedes-Benz E 220d", store);
            // The seeded ad appears once, so the retry added no duplicate rows.
            Assert.Single(Regex.Matches(store, "Store car 1 "));

            s.Device.Tap("BtnMap");
            // The map tap loads a map URL built from the store's coordinates.
            Assert.Contains("url https://www.google.com/maps?q=41.3275,19.8187", s.Device.Screen());
            // Back from another screen, the map is loaded again.
            s.Device.Drawer("left");
            s.Device.Tap("\"Log in\"");
            s.Device.Back();
            Assert.Contains("url https://www.google.com/maps?q=41.3275,19.8187", s.Device.Screen());

            // The last ad of the list opens too.
            s.Device.Back();
            s.Device.Tap("\"Mercedes-Benz E 220d\"");
            Assert.Contains("title: Mercedes-Benz E 220d", s.Device.Screen());
        }

        [Fact]
        public async Task TheDrawerFiltersTheStoresByNameAndByOnlineOwner()
        {
            await using var s = await OpenStoresListAsync();

            s.Device.Drawer("right");
            // A lowercase filter without the accent still selects only the store whose name ends
            // in "Durrës".
            s.Device.Type("txtAdTitleFilter", "durres");
            s.Device.Tap("btn_store_filter_search");
            var byName = s.Device.Screen();
            Assert.Contains("Prona Durrës", byName);
            Assert.DoesNotContain("Auto Tirana", byName);

            // Only Auto Tirana's owner is online.
            s.Device.Drawer("right");
            // The name filter is cleared, so only the online-owner checkbox narrows the list.
            s.Device.Type("txtAdTitleFilter", "");
            s.Device.Check("cb_online_stores");
            s.Device.Tap("btn_store_filter_search");
            var online = s.Device.Screen();
            Assert.Contains("Auto Tirana", online);
            Assert.DoesNotContain("Prona Durrës", online);
        }

        [Fact]
        public async Task AStoreThatIsGoneShowsTheServerMessageAndGoesHome()
        {
            await using var s = await OpenStoresListAsync();
            // The store is removed after the list was shown, so its row is still there to tap.
            lock (s.Server.State.Sync)
                s.Server.State.Stores.RemoveAll(store => store.Login == "pronadurres");

            s.Device.Tap("\"Prona Durrës\"");
            var screen = s.Device.Screen();
            // The server's not-found message is shown, and the app falls back to the Ads home
            // list.
            Assert.Contains("The store was not found.", screen);
            Assert.Contains("title: Ads", screen);
        }
    }
}
