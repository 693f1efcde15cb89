using System;
using System.Linq;
using System.Threading.Tasks;

namespace RykenTube
{
    public enum PlaylistRepeatMode
    {
        None,
        RepeatEntry,
        Next
    }

    /// <summary>
    /// Moves through a client's list from the current entry, in list order or, with Shuffle, in
    /// an order shuffled once.
    /// </summary>
    public class PlaylistHelper
    {
        private static readonly Random random = new Random();
        private YouTubeEntry[] entries = new YouTubeEntry[0];
        private int[] shuffled = new int[0];
        private string currentId;

        public PlaylistHelper(YouTubeClient<YouTubeEntry> client)
        {
            Client = client;
        }

        public YouTubeClient<YouTubeEntry> Client { get; }

        public bool Shuffle { get; set; }

        public async Task Load()
        {
            var list = await Client.GetFeed();
            shuffled = Enumerable.Range(0, list.Length).OrderBy(i => random.Next()).ToArray();
            entries = list;
        }

        public void SetIndexBasedOnID(string id)
        {
            currentId = id;
        }

        /// <summary>
        /// The entry offset places from the current one, wrapping at either end; it becomes the
        /// current one. Null while the list is not loaded.
        /// </summary>
        public YouTubeEntry GetEntry(int offset)
        {
            if (entries.Length == 0)
                return null;
            var order = Shuffle ? shuffled : Enumerable.Range(0, entries.Length).ToArray();
            int position = Array.FindIndex(order, i => entries[i].ID == currentId);
            position = ((position + offset) % order.Length + order.Length) % order.Length;
            var entry = entries[order[position]];
            currentId = entry.ID;
            return entry;
        }
    }
}
