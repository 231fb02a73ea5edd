/*
 * Plain holder for an ad's id, title, link and whether it has images.
 */
namespace quavelix.Data.SharedModels
{
    public class AdData
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public bool HasImages { get; set; }
        public string Url { get; set; }
    }
}
