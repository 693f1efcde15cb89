using System;
using System.Collections.Generic;

namespace RykenTube
{
    public enum YouTubeQuality
    {
        Audio128Kbit,
        Quality360p
    }

    /// <summary>
    /// A video's streams, from the site's stream map: comma-separated entries, each
    /// "itag=...&amp;url=...&amp;sig=..." or, for a scrambled signature, "...&amp;s=...". The flags
    /// tell how the map was had, so the same way can be taken again.
    /// </summary>
    public class YouTubeInfo
    {
        private static readonly Dictionary<string, YouTubeQuality> Itags = new Dictionary<string, YouTubeQuality>
        {
            { "140", YouTubeQuality.Audio128Kbit },
            { "18", YouTubeQuality.Quality360p }
        };

        private readonly Dictionary<YouTubeQuality, string> links = new Dictionary<YouTubeQuality, string>();

        /// <summary>
        /// A scrambled signature is put through YouTube.DecipherAlgorithm when decipher is on and
        /// sent as it is otherwise.
        /// </summary>
        public YouTubeInfo(string info, bool watchPage, bool decipher, bool useNavigatePage)
        {
            OriginalString = info;
            WatchPage = watchPage;
            Decipher = decipher;
            UseNavigatePage = useNavigatePage;
            foreach (var stream in info.Split(','))
            {
                var values = new URLConstructor("?" + stream);
                if (values["url"] == null || !Itags.TryGetValue(values["itag"] ?? "", out var quality))
                    continue;
                var signature = values["sig"] ?? (decipher && values["s"] != null ? YouTube.Decipher(values["s"]) : values["s"]);
                links[quality] = values["url"] + (signature == null ? "" : "&signature=" + Uri.EscapeDataString(signature));
            }
        }

        public string OriginalString { get; }
        public bool WatchPage { get; }
        public bool Decipher { get; }
        public bool UseNavigatePage { get; }

        public bool HasQuality(YouTubeQuality quality)
        {
            return links.ContainsKey(quality);
        }

        public string GetLink(YouTubeQuality quality)
        {
            return links[quality];
        }
    }
}
