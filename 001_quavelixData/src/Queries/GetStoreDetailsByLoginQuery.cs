/*
 * Declares a query that looks up a store by its login text. It returns the store's profile,
 * contact details, images and map details.
 */
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Services;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetStoreDetailsByLoginQuery : QueryBase<GetStoreDetailsByLoginQuery.Response>
    {
        [Android.Runtime.PreserveAttribute(AllMembers = true)]
        public class Response
        {
            public string Address { get; set; }
            public long AdToReplace { get; set; }
            public string Category { get; set; }
            public string CompanyDescription { get; set; }
            public string Email { get; set; }
            public bool HasImageDescription { get; set; }
            public bool HasImageLogo { get; set; }
            public bool HasMap { get; set; }
            /// <summary>
            /// An HTTP status code travels inside the result body as a plain int.
            /// </summary>
            public int HttpCode { get; set; }
            public long Id { get; set; }
            /// <summary>
            /// The description image and the logo image each come as a date and title pair, with
            /// the HasImageDescription and HasImageLogo flags alongside.
            /// </summary>
            public string ImageDescriptionDate { get; set; }
            public string ImageDescriptionTitle { get; set; }
            public string ImageLogoDate { get; set; }
            public string ImageLogoTitle { get; set; }
            public string Location { get; set; }
            public string Login { get; set; }
            /// <summary>
            /// The map position is kept as two strings, with an int zoom and a HasMap flag beside
            /// them.
            /// </summary>
            public string MapAltitude { get; set; }
            public string MapLongitude { get; set; }
            public int MapZoom { get; set; }
            public string Name { get; set; }
            public bool NoStore { get; set; }
            public string Phone { get; set; }
            public string SiteLink { get; set; }
            public string SiteName { get; set; }
            public string Skype { get; set; }
            public string Slogan { get; set; }
            public string Viber { get; set; }
            public string WhatsApp { get; set; }
            public bool IsChatOnline { get; set; }
            /// <summary>
            /// Chat state comes as a bool, a status text and a style class name.
            /// </summary>
            public string ChatStatus { get; set; }
            public string ChatStatusClass { get; set; }
            public DescriptionInfo Info { get; set; }
        }

        /// <summary>
        /// Sole input: the store login to look up.
        /// </summary>
        public string Login { get; set; }
    }
}
