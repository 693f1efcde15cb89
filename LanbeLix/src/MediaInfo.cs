/*
 * Data record for one media item: identifier, location, title and MIME type.
 */
using System;

namespace LanbeLix
{
    public class MediaInfo
    {
        public string Id { get; set; }
        public Uri Uri { get; set; }
        public string Title { get; set; }
        public string MIME { get; set; }
    }
}
