/*
 * Holds one image for upload: its bytes, URI, guid, primary and touched flags, and a next image
 * view.
 */
using Android.Net;
using Android.Widget;
using Java.Lang;

namespace quavelix.Droid.Helpers
{
    class UploadImage : Object
    {
        public byte[] Data { get; set; }
        public bool IsPrimary { get; set; }
        public Uri Uri;
        public string Guid { get; set; }
        public bool Touched = false;
        public ImageView next;
    }
}
