/*
 * One ad in a search result list, with its price, location, chat state, store and image details.
 * The two URL methods fill a GetImageUrlQuery from the ad's own fields and the requested size,
 * then return what Execute gives. They return null when there is no image or no logo. Each call
 * builds a new query; nothing is cached here.
 */
using System.Collections.Generic;
using Android.Runtime;
using quavelix.Data.Queries;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class ListingSearchAdVm
    {
        public string CreateDate { get; set; }
        public string Currency { get; set; }
        public bool HasPrice { get; set; }
        public long Id { get; set; }
        public string ImageDate { get; set; }
        public bool ImageIsVideo { get; set; }
        public string ImageTitle { get; set; }
        public bool IsCompany { get; set; }
        public bool IsNew { get; set; }

        /// <summary>
        /// Ads rent or sale.
        /// </summary>
        public bool IsRent { get; set; }

        public NameWithLink Location { get; set; }
        public string Price { get; set; }
        public string PriceFrequency { get; set; }
        public bool PriceLowered { get; set; }
        public string StoreLogoDate { get; set; }
        public string StoreLogoTitle { get; set; }
        public string Title { get; set; }
        public List<KeyValueVm> Props { get; set; }
        public string AdUrl { get; set; }
        public string ChatStatus { get; set; }
        public bool IsChatOnline { get; set; }
        public string ChatStatusClass { get; set; }

        /// <summary>
        /// True only when ImageTitle has a non-whitespace character, so an ad whose ImageTitle is "
        /// " gets no image URL.
        /// </summary>
        public bool HasImage()
        {
            return !string.IsNullOrWhiteSpace(ImageTitle);
        }

        public string GetImageUrl(int width, int height)
        {
            if (HasImage())
            {
                // The image title goes in as the query's Guid and the ad title as its Title;
                // IsVideo is passed as text, "True" or "False".
                var q = new GetImageUrlQuery
                {
                    Title = this.Title,
                    Date = this.ImageDate,
                    Width = width,
                    Height = height,
                    Guid = ImageTitle,
                    IsVideo = ImageIsVideo.ToString(),
                };
                return q.Execute();
            }
            return null;
        }

        public string GetImageStoreLogoUrl(int width, int height)
        {
            // The check is only that StoreLogoTitle is non-null, so an empty title still builds a
            // query. StoreText is used as the Title, and IsVideo is always "False".
            if (StoreLogoTitle != null)
            {
                var q = new GetImageUrlQuery
                {
                    Title = this.StoreText,
                    Date = this.StoreLogoDate,
                    Width = width,
                    Height = height,
                    Guid = StoreLogoTitle,
                    IsVideo = false.ToString(),
                };
                return q.Execute();
            }
            return null;
        }

        public bool IsSavedAd { get; set; }
        public bool IsAppSavedAdFetched { get; set; }

        public string AdCarfaxUrl { get; set; }

        public bool IsStore { get; set; }
        public string StoreText { get; set; }

        public bool AdIsCarCategory { get; set; }
    }
}
