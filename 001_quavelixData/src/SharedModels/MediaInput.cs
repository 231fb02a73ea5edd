/*
 * Describes one picture or video of an ad: its id, title and kind, pixel size, creation date and
 * its text form, rotation and position. It also carries deleted, primary and invalid-size flags;
 * IsPrimary is nullable, so unset differs from false.
 */
using Android.Runtime;
using System;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class MediaInput  
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public bool IsVideo { get; set; }
        public bool IsFlash { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public DateTime? CreateDt { get; set; }
        public bool Deleted { get; set; }
        public string DateString { get; set; }
        public bool? IsPrimary { get; set; }
        public int Rotate { get; set; }
        public int Index { get; set; }
        public bool InvalidSize { get; set; }
        public string SizeString { get; set; }
    }
}
