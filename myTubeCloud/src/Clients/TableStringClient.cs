using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace myTube.Cloud.Clients
{
    /// <summary>
    /// A client communicating with TableString controller
    /// </summary>
    public class TableStringClient : CloudClient
    {
        /// <summary>
        /// New client
        /// </summary>
        public TableStringClient()
            : base("TableString")
        {
            
        }

        /// <summary>
        /// Gets a particular string by ID
        /// </summary>
        /// <param name="id">ID of the string</param>
        /// <returns>The string content</returns>
        public Task<string> GetString(string id)
        {
            // The ID is sent under "stringID" and the stored content comes back as the result.
            return Invoke<string>("GetString", HttpMethod.Get, new Dictionary<string, string>
            {
                {"stringID", id }
            });
        }

        /// <summary>
        /// Adds a string to the table AND OVERWRITES IT IF EXISTING (request is PUT)
        /// </summary>
        /// <param name="id">ID to add the string under</param>
        /// <param name="body">Body of the string to save</param>
        /// <returns>The server's result</returns>
        public Task<bool> AddString(string id, string body)
        {
            // PUT with the body as content and the ID in the query; an existing entry under that
            // ID is replaced, not kept.
            return Invoke<bool>("AddString", HttpMethod.Put, body, new Dictionary<string, string>
            {
                { "stringID", id }
            });
        }
    }
}
