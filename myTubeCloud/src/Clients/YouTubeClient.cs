using myTube.Cloud.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace myTube.Cloud.Clients
{
    /// <summary>
    /// A client for YouTube related cloud methods
    /// </summary>
    public class YouTubeClient : CloudClient
    {
        /// <summary>
        /// Create the client
        /// </summary>
        public YouTubeClient()
            : base("YouTube")
        {

        }

        /// <summary>
        /// Test communication
        /// </summary>
        /// <returns>The cipher for a fixed test video</returns>
        public async Task<string> GetCipher()
        {
            // Always asks for the same fixed video ID, so it checks the round trip rather than
            // fetching useful data.
            return await Invoke<string>(YouTubeMethodTypes.GetCipher, HttpMethod.Get, new Dictionary<string, string>
            {
                { "videoID", "CevxZvSJLk8" }
            });
        }

        /// <summary>
        /// Gets a cipher
        /// </summary>
        /// <param name="videoID"></param>
        /// <returns></returns>
        public async Task<string> GetCipher(string videoID)
        {
            // Shares the method name constant with the test overload, so both reach the same
            // server path.
            return await Invoke<string>(YouTubeMethodTypes.GetCipher, HttpMethod.Get, new Dictionary<string, string>
            {
                { "videoID", videoID }
            });
        }
    }
}
