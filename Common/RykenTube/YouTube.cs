using System;
using System.Net.Http;
using Windows.Web.Http.Filters;

namespace RykenTube
{
    /// <summary>
    /// The library's keys and settings, set by the app before its first request.
    /// </summary>
    public static class YouTube
    {
        public static string ClientID;
        public static string DeveloperKey;
        public static string RedirectUri;
        public static string ClientSecret;
        public static string APIKey;
        public static bool HTTPS;

        /// <summary>
        /// Where the video site is reached, e.g. "http://127.0.0.1:5080/" for the stand-in; null
        /// means the real site, by HTTPS or HTTP.
        /// </summary>
        public static string Host;

        public static string SiteUrl => Host ?? (HTTPS ? "https://" : "http://") + "www.youtube.com/";

        /// <summary>
        /// Makes the filter that the library's Windows web client is built with; null gives a
        /// default filter.
        /// </summary>
        public static Func<IHttpFilter> GetFilterMethod;

        internal static HttpClient WebClient = new HttpClient();

        /// <summary>
        /// Sets up the web client that the library's requests share.
        /// </summary>
        public static void init()
        {
            WebClient = new HttpClient();
        }
    }
}
