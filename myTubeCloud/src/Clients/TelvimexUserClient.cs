using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace myTube.Cloud.Clients
{
    /// <summary>
    /// A client for TelvimexCloud users
    /// </summary>
    public class TelvimexUserClient : TelvimexCloudClient
    {
        /// <summary>
        /// Create the client
        /// </summary>
        public TelvimexUserClient()
            : base("UserService")
        {

        }

        /// <summary>
        /// Gets a new Telvimex User, with any settings at their defaults.
        /// </summary>
        /// <returns></returns>
        public Task<TelvimexUser> CreateNewUser()
        {
            // Uses the same overload as MessageClient.TestString, with no parameters, so the
            // server picks all defaults.
            return Invoke<TelvimexUser>("CreateNewUser", HttpMethod.Post);
        }

        /// <summary>
        /// Creates a new user with the given name.
        /// </summary>
        /// <param name="UserName">Name of the new user</param>
        /// <returns></returns>
        public Task<TelvimexUser> CreateNewUser(string UserName)
        {
            // The overload with a name goes to a different server method, "CreateNewUserWithName".
            return Invoke<TelvimexUser>("CreateNewUserWithName", HttpMethod.Post, new Dictionary<string, string>
            {
                { "name", UserName }
            }, true);
        }

        /// <summary>
        /// Logs the user into the cloud server. This essentially just makes the server aware
        /// user is online.
        /// </summary>
        /// <param name="userId">ID of the user to login</param>
        /// <returns></returns>
        public Task<TelvimexUser> Login(string userId)
        {
            // A GET that still marks the user as online on the server, so it is not free of side
            // effects.
            return Invoke<TelvimexUser>("Login", HttpMethod.Get, new Dictionary<string, string>
            {
                { "userId", userId }
            }, true);
        }
        
        /// <summary>
        /// Sets the user mode for the given user ID
        /// </summary>
        /// <param name="userId">ID of the user</param>
        /// <param name="userMode">username, or clientID</param>
        /// <returns></returns>
        public async Task<bool> SetUserMode(string userId, string userMode)
        {
            // Awaited only to pass the result through; behaves like the other methods that return
            // the task directly.
            return await Invoke<bool>("SetUserMode", HttpMethod.Post, new Dictionary<string, string>
            {
                { "userId", userId },
                { "userMode", userMode }
            }, true);
        }

        /// <summary>
        /// Gets the amount of active users given how far to go back to find them
        /// </summary>
        /// <param name="daysOld"></param>
        /// <returns></returns>
        public Task<int> ActiveUsers(double daysOld)
        {
            // daysOld is a double, so part days such as 0.5 are allowed; its text is the same in
            // every culture.
            return Invoke<int>("ActiveUsers", HttpMethod.Get, new Dictionary<string, string>
            {
                { "daysOld", daysOld.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            }, true);
        }

        /// <summary>
        /// Gets multiple counts of active users in one HTTP call
        /// </summary>
        /// <param name="daysOld"></param>
        /// <returns></returns>
        public Task<int[]> ActiveUsersBatch(params double[] daysOld)
        {
            // The params array becomes the POST body, and the counts come back in the same order,
            // so ActiveUsersBatch(1, 7, 30) gives three counts.
            return Invoke<int[]>("ActiveUsersBatch", HttpMethod.Post, daysOld, null, true);
        }

        /// <summary>
        /// Gets multiple counts of inactive users in one HTTP call
        /// </summary>
        /// <param name="daysOld"></param>
        /// <returns></returns>
        public Task<int[]> InactiveUsersBatch(params double[] daysOld)
        {
            // Same form as ActiveUsersBatch, but counts users inactive for each span.
            return Invoke<int[]>("InactiveUsersBatch", HttpMethod.Post, daysOld, null, true);
        }

        /// <summary>
        /// Deletes all users who were inactive longer than the given number of days old.
        /// 
        /// Careful when using this.
        /// </summary>
        /// <param name="daysOld"></param>
        /// <returns></returns>
        public Task<int> DeleteOldUsers(double daysOld)
        {
            // The only call here using HTTP DELETE; removed users are gone on the server, and the
            // count deleted is returned.
            return Invoke<int>("DeleteOldUsers", HttpMethod.Delete, new Dictionary<string, string>
            {
                { "daysOld", daysOld.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            }, true);
        }
        
        /// <summary>
        /// Changes the user's name, auto returns them too
        /// </summary>
        /// <param name="userId">Id of the user ot change name for</param>
        /// <param name="name">Name to switch to name to</param>
        /// <returns></returns>
        public Task<TelvimexUser> ChangeName(string userId, string name)
        {
            // Returns the updated user, so callers need no separate fetch.
            return Invoke<TelvimexUser>("ChangeName", HttpMethod.Post, new Dictionary<string, string>
            {
                { "userId", userId },
                { "name", name }
            });
        }
    }
}
