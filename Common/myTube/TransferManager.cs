/*
 * Keeps a download list per XML file in the app's local folder and answers whether a video has a
 * transfer, what entry string it stores and what state its audio or video file is in. Load parses
 * the file into a dictionary keyed by video ID. It also caches the manager by full path, so later
 * loads without reload share one instance. Every lookup reads only that dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using RykenTube;
using Windows.Storage;

namespace myTube
{
    public enum TransferType
    {
        Audio,
        Video
    }

    /// <summary>
    /// The app's downloads, read from an XML file in the local folder:
    /// &lt;Transfers&gt;&lt;Transfer ID="videoId" AudioFile="path" AudioState="Finished"
    /// VideoFile="path" VideoState="None"&gt;entry string&lt;/Transfer&gt;...&lt;/Transfers&gt;.
    /// </summary>
    public class TransferManager
    {
        public enum State
        {
            None,
            Downloading,
            Finished
        }

        public class TransferInfo
        {
            public string VideoString;
            public Uri AudioFilePath, VideoFilePath;
            public State AudioState, VideoState;
        }

        /// <summary>
        /// Managers by full file path; a Load with reload replaces the entry, but instances handed
        /// out earlier keep their old dictionary.
        /// </summary>
        private static readonly Dictionary<string, TransferManager> loaded = new Dictionary<string, TransferManager>();
        private readonly Dictionary<string, TransferInfo> transfers = new Dictionary<string, TransferInfo>();

        /// <summary>
        /// Without reload, a manager already read from that file is reused. An absent file gives
        /// an empty manager.
        /// </summary>
        public static async Task<TransferManager> Load(string name, bool reload)
        {
            var path = Path.Combine(ApplicationData.Current.LocalFolder.Path, name);
            if (!reload && loaded.TryGetValue(path, out var manager))
                return manager;
            manager = new TransferManager();
            // Each Transfer element sets its ID's entry, so a repeated ID keeps the last one; a
            // missing AudioState or VideoState reads as None, and a state name that is not in
            // State makes Enum.Parse throw.
            if (File.Exists(path))
                foreach (var transfer in XElement.Parse(await File.ReadAllTextAsync(path)).Elements("Transfer"))
                    manager.transfers[(string)transfer.Attribute("ID")] = new TransferInfo
                    {
                        VideoString = transfer.Value,
                        AudioFilePath = FilePath((string)transfer.Attribute("AudioFile")),
                        VideoFilePath = FilePath((string)transfer.Attribute("VideoFile")),
                        AudioState = Enum.Parse<State>((string)transfer.Attribute("AudioState") ?? "None"),
                        VideoState = Enum.Parse<State>((string)transfer.Attribute("VideoState") ?? "None")
                    };
            return loaded[path] = manager;
        }

        private static Uri FilePath(string path)
        {
            // An empty or absent attribute gives no path; otherwise the string is kept as written,
            // so OriginalString gives it back unchanged for File.Exists.
            return string.IsNullOrEmpty(path) ? null : new Uri(path, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Like GetTransferInfo and GetTransferState, this throws KeyNotFoundException for an ID
        /// that is not in the file; HasTransferInfo tells beforehand.
        /// </summary>
        public Task<string> GetVideoString(string videoId)
        {
            return Task.FromResult(transfers[videoId].VideoString);
        }

        public bool HasTransferInfo(YouTubeEntry entry)
        {
            return transfers.ContainsKey(entry.ID);
        }

        public TransferInfo GetTransferInfo(YouTubeEntry entry)
        {
            return transfers[entry.ID];
        }

        /// <summary>
        /// A transfer reads as finished only while its file is there.
        /// </summary>
        public Task<State> GetTransferState(YouTubeEntry entry, TransferType type)
        {
            var info = transfers[entry.ID];
            var state = type == TransferType.Audio ? info.AudioState : info.VideoState;
            var file = type == TransferType.Audio ? info.AudioFilePath : info.VideoFilePath;
            // For example, AudioState Finished with an AudioFile that has been deleted reads as
            // None, while Downloading and None are returned as stored.
            if (state == State.Finished && (file == null || !File.Exists(file.OriginalString)))
                state = State.None;
            return Task.FromResult(state);
        }
    }
}
