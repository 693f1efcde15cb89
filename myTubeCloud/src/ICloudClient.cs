using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;

namespace myTube.Cloud
{
    /// <summary>
    /// Common interface for a cloud client
    /// </summary>
    public interface ICloudClient
    {
        /// <summary>
        /// Invokes a method with the details given
        /// </summary>
        /// <typeparam name="T">The type returned by this call</typeparam>
        /// <param name="path">The path for this method</param>
        /// <param name="method">The HttpMethod for this call</param>
        /// <param name="parameters">The parameters for this call</param>
        /// <returns>The result of the call</returns>
        Task<T> Invoke<T>(string path, HttpMethod method, IDictionary<string, string> parameters);

        /// <summary>
        /// Invokes a method with the details given
        /// </summary>
        /// <typeparam name="T">The type returned by this call</typeparam>
        /// <param name="path">The path for this method</param>
        /// <param name="method">The HttpMethod for this call</param>
        /// <param name="body">The body for this call</param>
        /// <param name="parameters">The parameters for this call</param>
        /// <returns>The result of the call</returns>
        Task<T> Invoke<T>(string path, HttpMethod method, object body, IDictionary<string, string> parameters);

        /// <summary>
        /// Invokes a method with the details given
        /// </summary>
        /// <param name="path">The path for this method</param>
        /// <param name="method">The HttpMethod for this call</param>
        /// <param name="body">The body for this call</param>
        /// <param name="parameters">The parameters for this call</param>
        /// <returns>The result of the call</returns>
        Task<byte[]> InvokeBytes(string path, HttpMethod method, object body, IDictionary<string, string> parameters);
    }

    /// <summary>
    /// Common YouTube method types
    /// </summary>
    public static class YouTubeMethodTypes
    {
        /// <summary>
        /// Common ID for getting the cipher
        /// </summary>
        public const string GetCipher = "GetCipher";
    }
}
