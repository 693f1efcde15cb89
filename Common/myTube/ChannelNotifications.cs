using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Storage;

namespace myTube
{
    /// <summary>
    /// Channel id -> name pairs kept as a JSON object in a file; NotifiedAbout.json uses the name
    /// for the newest video id already announced.
    /// </summary>
    public class ChannelNotifications
    {
        private Dictionary<string, string> channels = new Dictionary<string, string>();

        /// <summary>
        /// Loads from the app's local folder.
        /// </summary>
        public static Task<ChannelNotifications> Load(string name)
        {
            return Load(ApplicationData.Current.LocalFolder, name);
        }

        /// <summary>
        /// An absent file loads empty.
        /// </summary>
        public static async Task<ChannelNotifications> Load(StorageFolder folder, string name)
        {
            var notifications = new ChannelNotifications();
            var path = Path.Combine(folder.Path, name);
            if (File.Exists(path))
                notifications.channels = JsonSerializer.Deserialize<Dictionary<string, string>>(await File.ReadAllTextAsync(path));
            return notifications;
        }

        public Task Save(StorageFolder folder, string name)
        {
            return File.WriteAllTextAsync(Path.Combine(folder.Path, name), JsonSerializer.Serialize(channels));
        }

        public string[] GetIds()
        {
            return channels.Keys.ToArray();
        }

        public bool ContainsChannel(string id)
        {
            return channels.ContainsKey(id);
        }

        public string GetName(string id)
        {
            return channels.TryGetValue(id, out var name) ? name : null;
        }

        /// <summary>
        /// Returns whether anything changed: false when the channel already has that name.
        /// </summary>
        public bool AddOrModifyChannel(string id, string name)
        {
            if (channels.TryGetValue(id, out var old) && old == name)
                return false;
            channels[id] = name;
            return true;
        }
    }
}
