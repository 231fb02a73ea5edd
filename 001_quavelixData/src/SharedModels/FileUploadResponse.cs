/*
 * Shape of an upload reply: a top-level error number and a list of files. Each file carries its
 * name, byte size, pixel width and height, type, folder, file and thumbnail URLs, a per-file error
 * text, and the type and URL used to delete it.
 */
using System.Collections.Generic;
using Android.Runtime;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class FileUploadResponse
    {
        [Preserve(AllMembers = true)]
        public class UploadFileInfo
        {
            public string name { get; set; }
            public long size { get; set; }
            public int width { get; set; }
            public int height { get; set; }
            public string type { get; set; }
            public string dir { get; set; }
            public string url { get; set; }
            public string thumbnail_url { get; set; }
            public string error { get; set; }
            public string delete_type { get; set; }
            public string delete_url { get; set; }
        }

        public int error { get; set; }
        public List<UploadFileInfo> files { get; set; }
    }
}
