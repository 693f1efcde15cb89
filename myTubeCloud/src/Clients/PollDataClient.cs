using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace myTube.Cloud.Clients
{
    /// <summary>
    /// A client for TelvimexCloud polls
    /// </summary>
    public class PollDataClient : TelvimexCloudClient
    {
        /// <summary>
        /// Create the client
        /// </summary>
        public PollDataClient()
            : base("PollService")
        {

        }

        /// <summary>
        /// Gets a reference to the poll on the server
        /// </summary>
        /// <param name="pollDataId">ID of the poll on the server</param>
        /// <returns></returns>
        public Task<PollData> GetPoll(string pollDataId)
        {
            // The server names this key "id", while the other poll calls use "pollId".
            return Invoke<PollData>("GetPoll", HttpMethod.Get, new Dictionary<string, string>
            {
                { "id", pollDataId }
            }, true);
        }

        /// <summary>
        /// Adds a brand new poll to the server
        /// </summary>
        /// <param name="poll">A poll that needs to be added to the server</param>
        /// <returns></returns>
        public Task<PollData> AddPoll(PollData poll)
        {
            // The poll goes as the body with null parameters; the returned PollData is the
            // server's copy, so use it rather than the local object afterward.
            return Invoke<PollData>("AddPoll", HttpMethod.Post, poll, null, true);
        }

        /// <summary>
        /// Casts a vote for the poll from the user, OVERWRITES past votes
        /// </summary>
        /// <param name="pollDataId">ID of the poll, MUST BE VALID</param>
        /// <param name="userId">Id of the user</param>
        /// <param name="pollIndex">Choice made, must be valid</param>
        /// <returns>The server's result of the vote</returns>
        public Task<int> Vote(string pollDataId, string userId, int pollIndex)
        {
            // The choice is sent as the "index" string; a bad poll ID or index is not checked here
            // and reaches the server as given.
            return Invoke<int>("Vote", HttpMethod.Post, new Dictionary<string, string>
            {
                { "pollId", pollDataId },
                { "userId", userId },
                { "index", pollIndex.ToString() }
            }, true);
        }

        /// <summary>
        /// Grabs the index of the vote the user made on the poll, returns -1 if there is
        /// no record of the user voting
        /// </summary>
        /// <param name="pollDataId">ID of the poll, MUST BE VALID</param>
        /// <param name="userId">ID of the user, MUST BE VALID</param>
        /// <returns>The index of the option the user voted for, -1 otherwise</returns>
        public Task<int> UserVotedOnPoll(string pollDataId, string userId)
        {
            // A result of -1 means no vote is recorded, so any real vote index is 0 or more.
            return Invoke<int>("GetUserVoteIndex", HttpMethod.Get, new Dictionary<string, string>
            {
                { "pollId", pollDataId },
                { "userId", userId }
            }, true);
        }

        /// <summary>
        /// Deletes all polls (AND the votes for coresponding polls) for polls older than
        /// the given number of days old.
        /// </summary>
        /// <param name="daysOld"></param>
        /// <returns></returns>
        public Task<int> ClearOldPolls(double daysOld)
        {
            // Formatted in the invariant culture, so 1.5 is sent as "1.5" on every device.
            return Invoke<int>("ClearOldPolls", HttpMethod.Post, new Dictionary<string, string>
            {
                { "daysOld", daysOld.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            }, true);
        }
    }
}
