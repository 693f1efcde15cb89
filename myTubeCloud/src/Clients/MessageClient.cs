using myTube.Cloud.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace myTube.Cloud.Clients
{
    /// <summary>
    /// A client for TelvimexCloud messages
    /// </summary>
    public class MessageClient : TelvimexCloudClient
    {
        /// <summary>
        /// Create the client
        /// </summary>
        public MessageClient()
            : base("MessageService")
        {

        }

        /// <summary>
        /// Test communication
        /// </summary>
        /// <returns>The server's response</returns>
        public async Task<Message> TestString()
        {
            // Sends no parameters, so the call carries only the path and the GET method; the reply
            // is read straight into a Message.
            return await Invoke<Message>("DoWork", HttpMethod.Get, null);
        }

        /// <summary>
        /// Gets messages THAT ARE AFTER THE GIVEN DATE
        /// </summary>
        /// <param name="messageDate">Time of the latest message we have to ensure more messages are ahead of it</param>
        /// <param name="howMany">How many messages to retrieve</param>
        /// <param name="userMode">The users userMode (username or userID)</param>
        /// <param name="version">Our current myTube version</param>
        /// <returns></returns>
        public async Task<Message[]> GetMessagesAfter(long messageDate, int howMany, UserMode userMode, Version version)
        {
            return await Invoke<Message[]>("GetMessagesAfter", HttpMethod.Get, new Dictionary<string, string>
            {
                { "messageDate", messageDate.ToString() },
                { "howMany", howMany.ToString() },
                { "userMode", userMode.ToString() },
                { "version", version.ToString() }
            });
        }

        /// <summary>
        /// Gets the top N recent messages
        /// </summary>
        /// <param name="howMany">how many messages to grab</param>
        /// <returns></returns>
        public async Task<Message[]> GetRecent(int howMany)
        {
            // The server key is "maxMessages", not "howMany", so renaming the parameter must not
            // change this key. The trailing true is passed on every call that sends a parameter
            // dictionary this way.
            return await Invoke<Message[]>("GetRecent", HttpMethod.Get, new Dictionary<string, string>
            {
                { "maxMessages", howMany.ToString() }
            }, true);
        }

        /// <summary>
        /// Adds a message to the cloud server
        /// </summary>
        /// <param name="m">Message to add, DateCreated and Date will be overridden</param>
        /// <returns>ID of the text message</returns>
        public Task<string> AddMessage(Message m)
        {
            // The whole Message goes as the POST body instead of as query parameters, so its
            // serialized fields form the request.
            return Invoke<string>("AddMessage", HttpMethod.Post, m);
        }


        /// <summary>
        /// Deletes a message from the cloud server with the given ID
        /// </summary>
        /// <param name="Id">ID, guid, of the message to be deleted</param>
        /// <returns>True if it was deleted</returns>
        public Task<bool> Delete(string Id)
        {
            // Deleting uses POST with the ID as the "messageID" query value rather than
            // HttpMethod.Delete.
            return Invoke<bool>("Delete", HttpMethod.Post, new Dictionary<string, string>
                {
                    { "messageID", Id }
                }, true);
        }

        /// <summary>
        /// Edits a message
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public Task<Message> EditMessageContent(Message m)
        {
            // The full Message goes as the body and the server's edited copy is returned, which
            // may differ from what was sent.
            return Invoke<Message>("EditMessageContent", HttpMethod.Post, m);
        }
    }
}
