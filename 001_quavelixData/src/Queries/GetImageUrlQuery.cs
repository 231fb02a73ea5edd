/*
 * Builds an image URL under the site root from an image's title, date, guid, optional size and
 * video flag, with the title URL-encoded as the file name.
 */
using quavelix.Data.Extensions;
using quavelix.Data.SharedModels;

namespace quavelix.Data.Queries
{
    public class GetImageUrlQuery
    {
        public string Title { get; set; }
        public string Date { get; set; }
        public string Guid { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public string IsVideo { get; set; }
        public bool NoLogo { get; set; }

        public GetImageUrlQuery()
        {
        }

        public GetImageUrlQuery(SimpleMediaModel media)
        {
            Title = media.Title;
            Date = media.Date;
            // Both media constructors fill Guid from Title, so the first path segment and the file
            // name come from the same value.
            Guid = media.Title;
            IsVideo = media.IsVideo.ToString();
        }

        public GetImageUrlQuery(MediaInput media)
        {
            Title = media.Title;
            Date = media.DateString;
            Guid = media.Title;
            IsVideo = media.IsVideo.ToString();

        }

        public string Execute()
        {
            
            // A blank date becomes the literal text "null", so the path keeps the same number of
            // segments.
            Date = string.IsNullOrWhiteSpace(Date) ? "null" : Date;

            // The size segments are added only when both Width and Height are set. For example,
            // Width 200 and Height 150 give guid/date/false/video/200/150; otherwise the path has
            // four segments.
            var parts = Width != null && Height != null ? new[] {Guid, Date, "false", IsVideo?? "false", Width.GetValueOrDefault(80).ToString(), Height.GetValueOrDefault(60).ToString()} : new[] {Guid, Date, "false", IsVideo ?? "false" };
            return $@"{Helpers.SettingsHelper.SiteUrl}Image/{parts.AsString("/")}/{(string.IsNullOrWhiteSpace(Title) ? "noname" : Title.UrlEncode())}.jpeg?noLogo=true";
        }

    }
}
