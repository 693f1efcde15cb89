/*
 * Drives the background audio task end to end against the local server. Each test starts
 * AudioPlayerTask on its own BackgroundTaskInstance, talks to it only through
 * BackgroundMediaPlayer messages, and checks the replies, the shared MediaPlayer and the transport
 * controls. Videos are added under a fresh channel id, so a channel feed holds only that test's
 * uploads. The helpers wait by polling, and Opened clears the recorded messages, so each later
 * wait sees only what came after. A few tests call the playlist, entry and decipher types
 * directly, without the task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BackgroundAudio;
using RykenTube;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;
using Windows.Media;
using Windows.Media.Playback;
using Windows.Storage;
using Xunit;

namespace Tests
{
    public class AudioTests : IDisposable
    {
        readonly StandIn.Server server = StandInServer.Server;
        readonly BackgroundTaskInstance instance = new BackgroundTaskInstance();
        readonly List<ValueSet> received = new List<ValueSet>();
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string channel = "UC" + Guid.NewGuid().ToString("N");
        static MediaPlayer Player => BackgroundMediaPlayer.Current;

        /// <summary>
        /// Runs before every test. It points the YouTube code at the server and clears any decipher
        /// steps an earlier test set. It also gives the app an empty temp folder of its own as
        /// LocalFolder and drops a stored Shuffle setting, so no state carries over between tests.
        /// </summary>
        public AudioTests()
        {
            YouTube.Host = server.Url;
            YouTube.DecipherAlgorithm = null;
            ApplicationData.Current.LocalFolder = new StorageFolder(folder);
            ApplicationData.Current.LocalSettings.Values.Remove("Shuffle");
            BackgroundMediaPlayer.MessageReceivedFromBackground += Receive;
        }

        public void Dispose()
        {
            BackgroundMediaPlayer.MessageReceivedFromBackground -= Receive;
            instance.Cancel(BackgroundTaskCancellationReason.Terminating);
        }

        /// <summary>
        /// Every access to received takes its lock, because messages are added from this event
        /// while the tests read the list.
        /// </summary>
        void Receive(object sender, MediaPlayerDataReceivedEventArgs e) { lock (received) received.Add(e.Data); }

        void Start() => new AudioPlayerTask().Run(instance);

        /// <summary>
        /// Adds a video to this test's channel under a random id and returns that id. The server
        /// inserts each video at the front, so a later call is newer in the feed.
        /// </summary>
        string Video(string streams = "audio,360p", bool ciphered = false) =>
            server.AddVideo(channel, "Author", Guid.NewGuid().ToString("N"), "Title", streams, ciphered).Id;

        static void Send(params (string key, object value)[] pairs)
        {
            var message = new ValueSet();
            foreach (var (key, value) in pairs)
                message[key] = value;
            BackgroundMediaPlayer.SendMessageToBackground(message);
        }

        /// <summary>
        /// Polls up to 200 times, 50 ms apart (about 10 seconds), then returns the condition's last
        /// value. A caller's Assert.True therefore fails only after that timeout.
        /// </summary>
        static async Task<bool> Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            return condition();
        }

        /// <summary>
        /// Takes the first recorded message that carries the key and removes it, so a second
        /// WaitFor for the same key needs a new message.
        /// </summary>
        async Task<ValueSet> WaitFor(string key)
        {
            ValueSet found = null;
            Assert.True(await Until(() => { lock (received) return (found = received.FirstOrDefault(m => m.ContainsKey(key))) != null; }), "no message with " + key);
            lock (received) received.Remove(found);
            return found;
        }

        /// <summary>
        /// Passes once some message's "entry" parses to a YouTubeEntry with this id and the player
        /// reaches Playing. Clearing received afterwards keeps an old entry from satisfying the
        /// next Opened.
        /// </summary>
        async Task Opened(string id)
        {
            Assert.True(await Until(() => { lock (received) return received.Any(m => m["entry"] is string e && new YouTubeEntry(e).ID == id); }), "not opened: " + id);
            Assert.True(await Until(() => Player.CurrentState == MediaPlayerState.Playing));
            lock (received) received.Clear();
        }

        /// <summary>
        /// With an audio stream the source URL must carry itag 140. With only 360p it falls back to
        /// itag 18, and the qualities message lists what the video has.
        /// </summary>
        [Theory]
        [InlineData("audio,360p", "itag=140", "Audio128Kbit,Quality360p")]
        [InlineData("360p", "itag=18", "Quality360p")]
        public async Task PlaysTheAudioStreamElse360p(string streams, string itag, string qualities)
        {
            Start();
            var id = Video(streams);
            Send(("videoID", id));
            Assert.Equal(qualities, (await WaitFor("qualities"))["qualities"]);
            await Opened(id);
            Assert.Contains(itag, Player.Source);
            Send(("requestEntry", true));
            Assert.Contains("Watch=\"true\"", (string)(await WaitFor("entry"))["infoXML"]);
        }

        /// <summary>
        /// The server gives no video info for a ciphered video, and its watch page shows only the
        /// scrambled s. Such a video plays only when the cipher was sent first, and then infoXML
        /// marks Cipher="true". Without the cipher, or with no streams at all, the success message
        /// carries the given error.
        /// </summary>
        [Theory]
        [InlineData("audio", true, true, null)]
        [InlineData("audio", true, false, "Unable to open this video in the background.")]
        [InlineData("", false, false, "Unable to access the video from YouTube.")]
        public async Task StrategyCycleEndsInSuccessOrAfterFifteenTries(string streams, bool ciphered, bool sendCipher, string error)
        {
            Start();
            if (sendCipher)
                Send(("cipher", server.CipherAlgorithm));
            Send(("videoID", Video(streams, ciphered)));
            var answer = await WaitFor("success");
            Assert.Equal(error, answer["error"]);
            if (error == null)
                Assert.Contains("Cipher=\"true\"", (string)answer["infoXML"]);
        }

        /// <summary>
        /// Writes a file with the given content and a TransferManager.xml in LocalFolder that lists
        /// it as a finished audio download. The entry's original XML goes inside the Transfer
        /// element. Empty content gives a file that cannot play.
        /// </summary>
        async Task<string> Download(string id, string content)
        {
            var file = Path.Combine(folder, "audio.m4a");
            File.WriteAllText(file, content);
            var entry = await new YouTubeEntryClient().GetInfo(id);
            new XElement("Transfers", new XElement("Transfer", new XAttribute("ID", id), new XAttribute("AudioFile", file),
                new XAttribute("AudioState", "Finished"), entry.OriginalString)).Save(Path.Combine(folder, "TransferManager.xml"));
            return file;
        }

        [Fact]
        public async Task FinishedDownloadOpensFromItsFile()
        {
            var id = Video();
            var file = await Download(id, "audio");
            Start();
            Send(("videoID", id), ("filePath", file));
            Assert.Equal(true, (await WaitFor("success"))["success"]);
            Assert.Equal(file, Player.Source);
        }

        /// <summary>
        /// The client message gives the task the channel's uploads as its playlist. After the empty
        /// download fails, the error is reported and the player opens next again.
        /// </summary>
        [Fact]
        public async Task DownloadThatFailsToPlayIsReportedAndThePlaylistMovesOn()
        {
            var next = Video();
            var id = Video();
            var file = await Download(id, "");
            Start();
            Send(("client", new RSSUploadsClient { UserId = channel }.GetTypeConstructor().ToString()), ("videoID", next));
            await Opened(next);
            Send(("videoID", id), ("filePath", file));
            Assert.Equal("Unable to open this video in the background.", (await WaitFor("error"))["error"]);
            await Opened(next);
        }

        /// <summary>
        /// feed is newest first, so feed[0] is the last video added. End of media and next both
        /// move forward, next from feed[2] wraps to feed[0], and Previous from feed[0] wraps back
        /// to feed[2]. Under RepeatEntry, ending at 20 s puts the position back to zero and
        /// playback continues.
        /// </summary>
        [Fact]
        public async Task PlaylistMovesOnAtMediaEndNextPreviousAndRepeats()
        {
            for (int i = 0; i < 3; i++)
                Video();
            var feed = server.Videos.Where(v => v.Channel == channel).Select(v => v.Id).ToArray();
            Start();
            Send(("client", new RSSUploadsClient { UserId = channel }.GetTypeConstructor().ToString()), ("videoID", feed[0]));
            await WaitFor("seed");
            await Opened(feed[0]);
            Player.EndMedia();
            await Opened(feed[1]);
            Send(("next", 1));
            await Opened(feed[2]);
            Send(("next", 1));
            await Opened(feed[0]);
            SystemMediaTransportControls.GetForCurrentView().Press(SystemMediaTransportControlsButton.Previous);
            await Opened(feed[2]);
            Send(("playlistRepeatMode", "RepeatEntry"));
            Player.Position = TimeSpan.FromSeconds(20);
            Player.EndMedia();
            Assert.Equal(TimeSpan.Zero, Player.Position);
            Assert.Equal(MediaPlayerState.Playing, Player.CurrentState);
        }

        /// <summary>
        /// seekToOnOpen moves the first video to 10 s, and Previous there sets the position to
        /// zero. With no playlist client, ending sends "ended". The next video opens at zero, so
        /// the seek is not applied again.
        /// </summary>
        [Fact]
        public async Task SeekAppliesOncePreviousAfterThreeSecondsRestartsAndEndIsReported()
        {
            Start();
            Send(("videoID", Video()), ("seekToOnOpen", 10));
            Assert.True(await Until(() => Player.Position == TimeSpan.FromSeconds(10)));
            SystemMediaTransportControls.GetForCurrentView().Press(SystemMediaTransportControlsButton.Previous);
            Assert.Equal(TimeSpan.Zero, Player.Position);
            Player.EndMedia();
            await WaitFor("ended");
            var second = Video();
            Send(("videoID", second));
            await Opened(second);
            Assert.Equal(TimeSpan.Zero, Player.Position);
        }

        /// <summary>
        /// Five GetEntry(1) calls give five different ids and the sixth repeats the first, so one
        /// shuffled pass covers every entry once.
        /// </summary>
        [Fact]
        public async Task ShuffleVisitsEveryEntryOnceAPass()
        {
            for (int i = 0; i < 5; i++)
                Video();
            var helper = new PlaylistHelper(new RSSUploadsClient { UserId = channel }) { Shuffle = true };
            await helper.Load();
            var seen = Enumerable.Range(0, 5).Select(_ => helper.GetEntry(1).ID).ToList();
            Assert.Equal(5, seen.Distinct().Count());
            Assert.Equal(seen[0], helper.GetEntry(1).ID);
        }

        /// <summary>
        /// An entry rebuilt from its OriginalString keeps id, title, author, thumbnail and text and
        /// needs no refresh. A client's TypeConstructor string constructs an equal client, and an
        /// unknown type name constructs null.
        /// </summary>
        [Fact]
        public async Task EntriesAndConstructorsRoundTrip()
        {
            var entry = await new YouTubeEntryClient().GetInfo(Video());
            var copy = new YouTubeEntry(entry.OriginalString);
            Assert.Equal((entry.ID, entry.Title, entry.AuthorDisplayName, entry.Thumbnail), (copy.ID, copy.Title, copy.AuthorDisplayName, copy.Thumbnail));
            Assert.Equal(entry.OriginalString, copy.OriginalString);
            Assert.False(copy.NeedsRefresh);
            var client = new RSSUploadsClient { UserId = "UCx" };
            Assert.True(client.IsEqualTo((RSSUploadsClient)TypeConstructor.FromString(client.GetTypeConstructor().ToString()).Construct()));
            Assert.False(client.IsEqualTo(new RSSUploadsClient { UserId = "UCy" }));
            Assert.Null(TypeConstructor.FromString("RykenTube.NoSuchClient").Construct());
        }

        /// <summary>
        /// Worked example: the steps "r s1 w2" reverse abcdef to fedcba, drop one character to get
        /// edcba, then swap the first with index 2 to give cdeba. With the third flag true the s
        /// value is deciphered this way; with it false the value is used as is. The itag=999 entry
        /// adds no 360p quality.
        /// </summary>
        [Fact]
        public void DecipherAppliesTheStepsOnlyWhenAsked()
        {
            YouTube.DecipherAlgorithm = "r s1 w2";
            const string map = "itag=140&url=http%3A%2F%2Fx%2Fv%3Fa%3D1&s=abcdef,itag=999&url=http%3A%2F%2Fx%2Fother";
            Assert.Equal("http://x/v?a=1&signature=cdeba", new YouTubeInfo(map, true, true, false).GetLink(YouTubeQuality.Audio128Kbit));
            var plain = new YouTubeInfo(map, true, false, false);
            Assert.Equal("http://x/v?a=1&signature=abcdef", plain.GetLink(YouTubeQuality.Audio128Kbit));
            Assert.False(plain.HasQuality(YouTubeQuality.Quality360p));
        }
    }
}
