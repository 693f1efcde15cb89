using System;
using System.Collections.Generic;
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
        /// How scrambled stream signatures are put right: space-separated steps, "r" reverses,
        /// "sN" drops the first N characters, "wN" swaps the first character with the one at N
        /// (modulo the length). Null leaves a signature as it is.
        /// </summary>
        public static string DecipherAlgorithm;

        internal static string Decipher(string signature)
        {
            var chars = new List<char>(signature);
            foreach (var step in (DecipherAlgorithm ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int n = step.Length > 1 ? int.Parse(step.Substring(1)) : 0;
                if (step[0] == 'r')
                    chars.Reverse();
                else if (step[0] == 's')
                    chars.RemoveRange(0, Math.Min(n, chars.Count));
                else if (step[0] == 'w' && chars.Count > 0)
                {
                    var first = chars[0];
                    chars[0] = chars[n % chars.Count];
                    chars[n % chars.Count] = first;
                }
            }
            return new string(chars.ToArray());
        }

        /// <summary>
        /// Sets up the web client that the library's requests share.
        /// </summary>
        public static void init()
        {
            WebClient = new HttpClient();
        }

        /// <summary>
        /// The sign-in service's token address: under Host when that is set, else the real one.
        /// </summary>
        public static string TokenUrl => Host != null ? Host + "o/oauth2/token" : "https://accounts.google.com/o/oauth2/token";

        /// <summary>
        /// Trades the account's refresh token for an access token, which the library's web client
        /// then sends with its requests; null when the service refuses the token.
        /// </summary>
        public static async System.Threading.Tasks.Task<UserInfo> RefreshSignIn(string refreshToken)
        {
            var response = await WebClient.PostAsync(TokenUrl, new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
            {
                ["client_id"] = ClientID,
                ["client_secret"] = ClientSecret,
                ["refresh_token"] = refreshToken,
                ["grant_type"] = "refresh_token"
            }));
            if (!response.IsSuccessStatusCode)
                return null;
            var json = System.Text.Json.JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            var info = new UserInfo { AccessToken = json.RootElement.GetProperty("access_token").GetString() };
            WebClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", info.AccessToken);
            return info;
        }
    }
}
