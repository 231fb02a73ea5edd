/*
 * Pages through ad detail fragments, one AdDetailFragment per AdData entry, and fetches more ads
 * that continue the current search. A caller runs PopulateNextAds, which sets IsLoading and
 * queries with the last held ad as the cursor plus the filters from
 * StaticPersistance.Instance.SearchListing. The caller then passes the result to AddItems, which
 * appends pages and clears IsLoading. Fragments are built on demand from the shared Items list,
 * and SaveState trims the saved fragment states to the last three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using AndroidX.Fragment.App;
using quavelix.Data.Bindings;
using quavelix.Data.Queries;
using quavelix.Data.SharedModels;
using quavelix.Droid.Fragments;

namespace quavelix.Droid.Helpers
{
    public class AdDetailsFragmentPagerAdapter : FragmentStatePagerAdapter
    {
        public AdDetailsFragmentPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public AdDetailsFragmentPagerAdapter(FragmentManager fm) : base(fm) { }

        /// <summary>
        /// Set by PopulateNextAds and reset only by AddItems; ClearItems leaves it as it is.
        /// </summary>
        public bool IsLoading = false;

        public async Task<List<AdData>> PopulateNextAds()
        {
            IsLoading = true;

            // Items must hold at least one ad, because the Id of its last entry is the cursor for
            // the next batch.
            var lastItem = Items[Items.Count - 1];

            var search = StaticPersistance.Instance.SearchListing;

            var q = new GetAppNextItemsSearchQuery()
            {
                LastAdId = lastItem.Id,
                LocationId = search.LocationId,
                CategoryId = search.CategoryId,
                CarBody = search.CarBody,
                CarColor = search.CarColor,
                CarGroupId = search.CarGroupId,
                CarMakeId = search.CarMakeId,
                CarModelId = search.CarModelId,
                Display = search.Display,
                ImagesOnly = search.ImagesOnly,
                IsOnline = search.IsOnline,
                PriceFrom = search.PriceFrom,
                PriceTo = search.PriceTo,
                Private = search.Private,
                Prop = search.Prop,
                Search = search.Search,
                Sort = search.Sort,
                Types = search.Types,
                AdvertiserId = search.AdvertiserId
            };

            // After this await the rest of the method may run off the UI thread; it only maps data
            // and touches no views.
            var result = await q.Execute().ConfigureAwait(false);

            // A failed query yields null rather than an empty list, so callers must check the
            // result before handing it to AddItems.
            if (result.Success)
            {
                // Each result becomes an AdData whose Url is the front-end base with trailing
                // slashes removed, followed by AdUrl as given.
                return result.Data.Items.Select((r) => new AdData()
                {
                    Id = r.Id,
                    Title = r.Title,
                    HasImages = r.HasImage(),
                    Url = Constants.FRONTEND_URL.TrimEnd('/') + r.AdUrl
                }).ToList();
            }
            return null;
        }

        public void AddItems(IEnumerable<AdData> addItems)
        {
            Items.AddRange(addItems);
            NotifyDataSetChanged();
            IsLoading = false;
        }

        public void ClearItems()
        {
            Items.Clear();
            NotifyDataSetChanged();
        }

        readonly List<AdData> Items = new List<AdData>();

        public override int Count => Items.Count;

        /// <summary>
        /// Every page is reported as unchanged, so existing fragments stay in place when
        /// NotifyDataSetChanged runs and appending only adds pages at the new positions.
        /// </summary>
        public override int GetItemPosition(Java.Lang.Object @object)
        {
            return PositionUnchanged;
        }

        public override Fragment GetItem(int position)
        {
            var adData = Items[position];
            // A new fragment is made on each call; the base adapter calls this only when it holds
            // no fragment for the position, and it applies any saved state to the result.
            return new AdDetailFragment(adData);
        }

        public override IParcelable SaveState()
        {
            var bundle = (Bundle)base.SaveState();

            if (bundle != null)
            {
                var fragments = bundle.GetParcelableArray("states");
                if (fragments != null)
                {
                    // Only the last three saved states survive: with 7 entries maxLength is 3 and
                    // the copy starts at index 4, keeping entries 4 to 6; with 2 entries both are
                    // kept.
                    var maxLength = fragments.Length > 3 ? 3 : fragments.Length;
                    var states = new IParcelable[maxLength];
                    Array.Copy(fragments, fragments.Length - states.Length, states, 0, states.Length);

                    bundle.PutParcelableArray("states", states);
                }
            }
            else
            {
                // With no base state an empty bundle is returned instead of null.
                bundle = new Bundle();
            }

            return bundle;
        }
    }
}
