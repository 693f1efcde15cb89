using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace RykenTube
{
    /// <summary>
    /// A channel's uploads, newest first, from the site's Atom feed.
    /// </summary>
    public class RSSUploadsClient : VideoListClient
    {
        /// <summary>
        /// The channel id, "UC...".
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Whether the client may refresh its list by itself; GetFeed always asks the site.
        /// </summary>
        public bool RefreshInternally { get; set; } = true;

        public override async Task<YouTubeEntry[]> GetFeed()
        {
            var feed = XElement.Parse(await GetString(YouTube.SiteUrl + "feeds/videos.xml?channel_id=" + System.Uri.EscapeDataString(UserId)));
            return feed.Elements(YouTubeEntry.Atom + "entry").Select(e => new YouTubeEntry(e) { Client = this }).ToArray();
        }
    }
}
