using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace RykenTube
{
    /// <summary>
    /// Loads a video's stream map from its watch page or from the site's video info.
    /// </summary>
    public class VideoInfoLoader
    {
        /// <summary>
        /// Carried into the info, so the foreground can load it the same way.
        /// </summary>
        public bool UseNavigatePage { get; set; }

        public async Task<YouTubeInfo> LoadInfo(string id, bool watchPage, bool decrypt)
        {
            string map;
            if (watchPage)
            {
                var page = await YouTube.WebClient.GetStringAsync(YouTube.SiteUrl + "watch?v=" + Uri.EscapeDataString(id));
                var match = Regex.Match(page, "\"url_encoded_fmt_stream_map\":\"([^\"]*)\"");
                if (!match.Success)
                    throw new FormatException("The watch page lists no streams");
                map = Regex.Unescape(match.Groups[1].Value);
            }
            else
            {
                var info = new URLConstructor("?" + await YouTube.WebClient.GetStringAsync(YouTube.SiteUrl + "get_video_info?video_id=" + Uri.EscapeDataString(id)));
                if (info["status"] != "ok")
                    throw new InvalidOperationException(info["reason"]);
                map = info["url_encoded_fmt_stream_map"];
            }
            return new YouTubeInfo(map, watchPage, decrypt, UseNavigatePage);
        }
    }

    /// <summary>
    /// Looks up one video by its id.
    /// </summary>
    public class YouTubeEntryClient
    {
        public async Task<YouTubeEntry> GetInfo(string id)
        {
            var feed = XElement.Parse(await YouTube.WebClient.GetStringAsync(YouTube.SiteUrl + "feeds/videos.xml?video_id=" + Uri.EscapeDataString(id)));
            return new YouTubeEntry(feed.Element(YouTubeEntry.Atom + "entry"));
        }
    }
}
