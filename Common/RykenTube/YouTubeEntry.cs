using System.Linq;
using System.Xml.Linq;

namespace RykenTube
{
    /// <summary>
    /// One video, read from the site's Atom entry; OriginalString is that entry, so an entry
    /// sent as a string comes back the same.
    /// </summary>
    public class YouTubeEntry
    {
        internal static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        internal static readonly XNamespace Yt = "http://www.youtube.com/xml/schemas/2015";
        internal static readonly XNamespace Media = "http://search.yahoo.com/mrss/";

        public YouTubeEntry(string entry)
            : this(XElement.Parse(entry))
        {
        }

        internal YouTubeEntry(XElement entry)
        {
            OriginalString = entry.ToString(SaveOptions.DisableFormatting);
            ID = entry.Element(Yt + "videoId")?.Value;
            Title = entry.Element(Atom + "title")?.Value;
            AuthorDisplayName = entry.Element(Atom + "author")?.Element(Atom + "name")?.Value;
            Thumbnail = entry.Descendants(Media + "thumbnail").FirstOrDefault()?.Attribute("url")?.Value;
        }

        public string ID { get; }
        public string Title { get; }
        public string AuthorDisplayName { get; }
        public string Thumbnail { get; }
        public string OriginalString { get; }

        /// <summary>
        /// True when the entry lacks what a lookup would give it.
        /// </summary>
        public bool NeedsRefresh => Title == null || AuthorDisplayName == null;

        /// <summary>
        /// The client whose list this entry came from, if any.
        /// </summary>
        public YouTubeClient<YouTubeEntry> Client { get; internal set; }
    }
}
