/*
 * One store in store search results, with its advertiser, category, location, logo and chat state.
 * GetImageUrl turns the logo fields into a URL through GetImageUrlQuery. It caches each result per
 * width and height, so repeated calls for one size run the query once.
 */
using System.Collections.Generic;
using Android.Runtime;
using quavelix.Data.Queries;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class StoreSearchVm
    {
        public int AdsCount { get; set; }
        public long AdvertiserId { get; set; }
        public NameWithLink Category { get; set; }
        public bool HasImage { get; set; }
        public NameWithLink Location { get; set; }
        public string Login { get; set; }
        public string LogoDate { get; set; }
        public string LogoTitle { get; set; }
        public string Name { get; set; }
        public string NameSeo { get; set; }
        public string ResponseItemId { get; set; }
        public string Slogan { get; set; }
        public string CleanName { get; set; }
        public string ChatStatusClass { get; set; }
        public string ChatStatus { get; set; }
        public bool IsChatOnline { get; set; }

        /// <summary>
        /// Keyed by "width_height", so 120 by 80 gives "120_80". The cache lives as long as the
        /// instance and is never cleared, so changing the logo fields later leaves old URLs in
        /// place.
        /// </summary>
        private readonly Dictionary<string, string> _imageUrls = new Dictionary<string, string>();

        public string GetImageUrl(int width, int height)
        {
            var key = width + "_" + height;
            if (HasImage)
            {
                if (!_imageUrls.ContainsKey(key))
                {
                    var q = new GetImageUrlQuery
                    {
                        Title = NameSeo,
                        Guid = LogoTitle,
                        Width = width,
                        Height = height,
                        IsVideo = false.ToString(),
                        Date = LogoDate
                    };
                    // A null result from Execute is cached like any other and returned on later
                    // calls.
                    var result = q.Execute();
                    _imageUrls.Add(key, result);
                }
                return _imageUrls[key];
            }
            return null;
        }
    }
}
