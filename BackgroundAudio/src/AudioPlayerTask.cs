/*
 * Plays video entries in a background audio task through the background media player, driven by
 * value-set messages from the foreground app and by the system transport controls. A foreground
 * message first updates settings such as the token, API key, client and repeat modes. If it
 * carries a video ID, the handler resolves an entry and passes it to OpenVideo, which resets the
 * retry state before openVideo either plays a finished download or loads stream info and sets a
 * URI source. Media events complete the cycle: MediaOpened promotes the attempted entry and info
 * to the current pair and reports them to the foreground, MediaFailed retries with another
 * page/decrypt combination, and MediaEnded repeats or advances according to the repeat mode. When
 * a playlist helper exists, it supplies the neighbouring entries for next, previous and
 * end-of-track advancing.
 */
using RykenTube;
using myTube;
using UriTester;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Media;
using Windows.Media.Playback;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.System;
using Windows.Storage.Streams;

namespace BackgroundAudio
{
    public sealed partial class AudioPlayerTask : IBackgroundTask
    {
        /// <summary>
        /// Shared by every load attempt; openVideo sets its UseNavigatePage before loading, and
        /// MediaFailed reads it back to retry with the same setting.
        /// </summary>
        RykenTube.VideoInfoLoader loader;
        private BackgroundTaskDeferral deferral = null;
        private string videoId;
        /// <summary>
        /// TimeSpan.MinValue means no seek is pending; MediaOpened applies only a positive value
        /// and then puts the sentinel back.
        /// </summary>
        private TimeSpan seekToOnOpen = TimeSpan.MinValue;
        private SystemMediaTransportControls controls;
        private TransferManager transferManager = null;
        private PlaylistHelper playlistHelper = null;
        private const string Tag = "AudioPlayer";
        /// <summary>
        /// Counts openVideo attempts since the last OpenVideo call, which resets it to 0. The catch
        /// in openVideo stops retrying once it reaches 15, and MediaFailed stops once it passes 15.
        /// </summary>
        private int tries = 0;
        /// <summary>
        /// lastEntry is the entry being attempted, while currentEntry is set only when media
        /// actually opens and is cleared on failure; ReturnEntry reports only currentEntry.
        /// </summary>
        private YouTubeEntry lastEntry = null;
        private YouTubeEntry currentEntry = null;
        /// <summary>
        /// lastInfo mirrors lastEntry for the stream info of the pending attempt, and
        /// successfulInfo is copied from it in MediaOpened.
        /// </summary>
        private YouTubeInfo lastInfo;
        private YouTubeInfo successfulInfo;
        private string accessToken = null;
        /// <summary>
        /// playlistRepeatMode applies while a playlist helper exists and normalRepeatMode applies
        /// otherwise; for normalRepeatMode only RepeatEntry changes behaviour.
        /// </summary>
        private PlaylistRepeatMode playlistRepeatMode = PlaylistRepeatMode.Next;
        private PlaylistRepeatMode normalRepeatMode = PlaylistRepeatMode.None;
        private Random random = new Random();
        /// <summary>
        /// Taken from the foreground's "seed" value, or drawn from 0 to 120 and sent back so both
        /// sides hold the same number.
        /// </summary>
        private int seed = 0;
        /// <summary>
        /// Records whether the latest openVideo was a playlist advance; retries pass it through and
        /// ReturnEntry reports it.
        /// </summary>
        private bool isNextEntry = false;

        private void WriteMemory(object message)
        {
        }

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            myTube.SharedSettings.BackgroundAudioTaskLastStartedAt = DateTimeOffset.Now;
            myTube.Helper.Logged += Helper_Logged;
            WriteMemory("Started background audio task");
            MemoryManager.AppMemoryUsageIncreased += MemoryManager_AppMemoryUsageIncreased;
            loader = new RykenTube.VideoInfoLoader();
            try
            {
                // Any exception here leaves controls null, and every later use of controls checks
                // for null first.
                controls = SystemMediaTransportControls.GetForCurrentView();
            }
            catch { }
            if (controls != null)
            {
                controls.ButtonPressed += controls_ButtonPressed;
                controls.PropertyChanged += controls_PropertyChanged;
            }
            // The deferral keeps the task alive after Run returns, so the media, transport-control
            // and message handlers wired here go on firing.
            deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += taskInstance_Canceled;
            // With AutoPlay off, MediaOpened decides when playback starts, after it has applied
            // any pending seek.
            BackgroundMediaPlayer.Current.AutoPlay = false;
            BackgroundMediaPlayer.Current.MediaOpened += Current_MediaOpened;
            BackgroundMediaPlayer.Current.MediaFailed += Current_MediaFailed;
            BackgroundMediaPlayer.Current.MediaEnded += Current_MediaEnded;
            BackgroundMediaPlayer.MessageReceivedFromForeground += BackgroundMediaPlayer_MessageReceivedFromForeground;
            BackgroundMediaPlayer.Current.Volume = 1;
            WriteMemory("Loading TransferManager");
            // Blocks on .Result so transferManager is loaded before any message can reach
            // openVideo, which calls it unconditionally; openVideo reloads it with true when an
            // entry has transfer info.
            transferManager = TransferManager.Load("TransferManager.xml", false).Result;
            WriteMemory("TransferManager loaded");
            YouTube.HTTPS = true;
            WriteMemory("Constructor completed");
        }

        private void Helper_Logged(object sender, string e)
        {
            // Keeps only the latest log line, stamped with the current time, in shared settings.
            myTube.SharedSettings.LastBackgroundAudioLog = e + $" (at {DateTimeOffset.Now})";
        }

        private void MemoryManager_AppMemoryUsageIncreased(object sender, object e)
        {
            WriteMemory("Memory increased");
            // Forces a collection on each memory-increase notification; the open paths below
            // collect for the same reason.
            GC.Collect();
        }

        void controls_PropertyChanged(SystemMediaTransportControls sender, SystemMediaTransportControlsPropertyChangedEventArgs args)
        {

        }

        async void Current_MediaEnded(MediaPlayer sender, object args)
        {
            WriteMemory("Media ended");
            if (playlistHelper != null)
            {
                myTube.Helper.Write(Tag, $"MediaEnded with playlist repeat mode {playlistRepeatMode}");
                // None stops at the end, RepeatEntry rewinds and plays the same source again, and
                // Next advances one entry.
                switch (playlistRepeatMode)
                {
                    case PlaylistRepeatMode.None:
                        break;
                    case PlaylistRepeatMode.RepeatEntry:
                        BackgroundMediaPlayer.Current.Position = TimeSpan.Zero;
                        BackgroundMediaPlayer.Current.Play();
                        break;
                    case PlaylistRepeatMode.Next:
                        // Reads the Shuffle setting before GetEntry(1) so the choice of the next
                        // entry follows the current shuffle state; if GetEntry returns null,
                        // nothing further is opened.
                        setShuffle();
                        var entry = playlistHelper.GetEntry(1);
                        if (entry != null)
                            await OpenVideo(entry, isNextPlaylistEntry: true);
                        break;
                }
            }
            else
            {
                myTube.Helper.Write(Tag, $"MediaEnded with normal repeat mode {normalRepeatMode}");
                switch (normalRepeatMode)
                {
                    // Covers None and Next when there is no playlist; the foreground is told
                    // playback ended.
                    default:
                        var success = new ValueSet { { "ended", true } };
                        BackgroundMediaPlayer.SendMessageToForeground(success);
                        break;
                    case PlaylistRepeatMode.RepeatEntry:
                        BackgroundMediaPlayer.Current.Position = TimeSpan.Zero;
                        BackgroundMediaPlayer.Current.Play();
                        break;
                }
            }
        }

        void Current_MediaFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args)
        {
            GC.Collect();
            currentEntry = null;
            WriteMemory("Media failed with error " + args.ExtendedErrorCode);
            // The retry below rotates (watch, decipher) as true/true to true/false to false/false
            // and back to true/true, matching openVideo's catch. It calls openVideo directly, so
            // tries keeps counting across media failures.
            if (tries <= 15 && lastInfo != null)
            {
                // lastInfo is set only after LoadInfo or the info string succeeds. Downloaded
                // files return before it is set, so a failure on a local file has no strategy to
                // retry and is reported below.
                if (lastInfo.WatchPage && lastInfo.Decipher)
                {
                    openVideo(lastEntry, true, false, null, loader.UseNavigatePage, isNextEntry);
                }
                else if (lastInfo.WatchPage && !lastInfo.Decipher)
                {
                    openVideo(lastEntry, false, false, null, loader.UseNavigatePage, isNextEntry);
                }
                else if (!lastInfo.WatchPage)
                {
                    openVideo(lastEntry, true, true, null, loader.UseNavigatePage, isNextEntry);
                }
            }
            else
            {
                // Once retries are exhausted or there is no info to retry, the foreground gets an
                // error, and a playlist moves on to the next entry through OpenVideo, which starts
                // a fresh retry count.
                ValueSet message = new ValueSet() { { "success", false }, { "error", "Unable to open this video in the background." } };
                BackgroundMediaPlayer.SendMessageToForeground(message);
                if (playlistHelper != null)
                {
                    var entry = playlistHelper.GetEntry(1);
                    if (entry != null)
                    {
                        // isNextPlaylistEntry is left at its default, so isNextEntry becomes false
                        // for this advance.
                        OpenVideo(entry);
                    }
                }
            }
        }
        async void Current_MediaOpened(MediaPlayer sender, object args)
        {
            GC.Collect();
            if (controls != null)
            {
                controls.IsEnabled = true;
                controls.IsPauseEnabled = true;
                controls.IsPlayEnabled = true;
                controls.DisplayUpdater.Update();
            }
            BackgroundMediaPlayer.Current.PlaybackRate = 1;
            WriteMemory("Media opened");
            // Only now does the attempted entry become current, so ReturnEntry never reports an
            // entry that failed to open.
            currentEntry = lastEntry;
            successfulInfo = lastInfo;
            GC.Collect();
            WriteMemory("Sending success value to foreground");
            GC.Collect();
            WriteMemory("Sent success value to foreground");
            // Sends the entry with success set to true; this also covers the success message for
            // streamed sources.
            ReturnEntry(true);
            if (successfulInfo != null)
            {
                // Lists every quality the opened info has as enum names joined by commas, for
                // example "Audio128Kbit,Quality360p" when only those two are present.
                var qValues = Enum.GetValues(typeof(YouTubeQuality)).Cast<YouTubeQuality>().Where(qq => hasQuality(qq));
                var qString = String.Join(",", qValues);
                var qVs = new ValueSet() { { "qualities", qString } };
                BackgroundMediaPlayer.SendMessageToForeground(qVs);
            }
            // A seek of zero is never applied, since only positive values pass; an earlier request
            // for 90 seconds starts playback at 1:30.
            if (seekToOnOpen > TimeSpan.Zero)
            {
                BackgroundMediaPlayer.Current.Position = seekToOnOpen;
                seekToOnOpen = TimeSpan.MinValue;
            }
            BackgroundMediaPlayer.Current.Play();
            setShuffle();
        }

        void controls_ButtonPressed(SystemMediaTransportControls sender, SystemMediaTransportControlsButtonPressedEventArgs args)
        {
            switch (args.Button)
            {
                case SystemMediaTransportControlsButton.Pause:
                    BackgroundMediaPlayer.Current.Pause();
                    break;
                case SystemMediaTransportControlsButton.Play:
                    BackgroundMediaPlayer.Current.Play();
                    break;
                case SystemMediaTransportControlsButton.Next:
                    if (playlistHelper != null)
                    {
                        setShuffle();
                        next(1);
                    }
                    break;
                case SystemMediaTransportControlsButton.Previous:
                    // Beyond three seconds in, Previous restarts the current entry; at 2 seconds
                    // it goes back one playlist entry instead, and does nothing without a
                    // playlist.
                    if (BackgroundMediaPlayer.Current.Position > TimeSpan.FromSeconds(3))
                        BackgroundMediaPlayer.Current.Position = TimeSpan.FromSeconds(0);
                    else
                    {
                        if (playlistHelper != null)
                        {
                            setShuffle();
                            next(-1);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Pauses the current media before opening the neighbour, so the old source does not keep
        /// playing while the new one loads; the offset may be any integer the caller supplies.
        /// </summary>
        private void next(int offset)
        {
            if (playlistHelper == null) return;
            var entry = playlistHelper.GetEntry(offset);
            if (entry != null)
            {
                BackgroundMediaPlayer.Current.Pause();
                OpenVideo(entry, isNextPlaylistEntry: true);
            }
        }
        /// <summary>
        /// A missing "Shuffle" setting leaves shuffle off; a stored value is cast directly to bool.
        /// </summary>
        private void setShuffle()
        {
            if (playlistHelper != null)
            {
                bool shuffle = false;
                var value = ApplicationData.Current.LocalSettings.Values["Shuffle"];
                if (value != null)
                {
                    shuffle = (bool)value;
                }
                playlistHelper.Shuffle = shuffle;
            }
        }

        void Current_CurrentStateChanged(MediaPlayer sender, object args)
        {
            WriteMemory($"State changed: {sender.CurrentState}");
        }
        /// <summary>
        /// Keys are handled in a fixed order, and the settings keys take effect even when the
        /// message carries no videoID.
        /// </summary>
        private async void BackgroundMediaPlayer_MessageReceivedFromForeground(object sender, MediaPlayerDataReceivedEventArgs e)
        {
            WriteMemory("Message received from foreground");
            if (e.Data.ContainsKey("next"))
            {
                int offset = (int)e.Data["next"];
                next(offset);
            }
            if (e.Data.ContainsKey("shuffleChanged"))
            {
                setShuffle();
            }
            if (e.Data.ContainsKey("accessToken"))
            {
                var at = (string)e.Data["accessToken"];
                if (at != null)
                {
                    accessToken = at;
                }
            }
            if (e.Data.ContainsKey("key"))
            {
                var key = (string)e.Data["key"];
                if (key != null)
                {
                    YouTube.APIKey = key;
                }
            }
            if (e.Data.ContainsKey("client") && e.Data["client"] != null)
            {
                if (e.Data.ContainsKey("seed") && e.Data["seed"] != null)
                    seed = (int)e.Data["seed"];
                else
                {
                    seed = random.Next(0, 121);
                    var seedV = new ValueSet() { { "seed", seed } };
                    BackgroundMediaPlayer.SendMessageToForeground(seedV);
                }
                // The client is rebuilt from its type-constructor string; a result that is not a
                // YouTubeClient of YouTubeEntry clears the playlist helper.
                var newClient = RykenTube.TypeConstructor.FromString((string)e.Data["client"]).Construct() as RykenTube.YouTubeClient<YouTubeEntry>;
                if (newClient != null)
                {
                    newClient.UseWindowsWebClient();
                    // An equal client keeps the existing helper, so its loaded list and current
                    // index survive repeated messages.
                    if (playlistHelper == null || !newClient.IsEqualTo(playlistHelper.Client))
                    {
                        playlistHelper = new RykenTube.PlaylistHelper(newClient);
                        playlistHelper.Load();
                    }
                }
                else
                    playlistHelper = null;
            }
            if (e.Data.ContainsKey("playlistRepeatMode"))
            {
                // Enum.Parse expects a member name as a string, such as "RepeatEntry".
                playlistRepeatMode = (PlaylistRepeatMode)Enum.Parse(typeof(PlaylistRepeatMode), e.Data["playlistRepeatMode"] as string);
            }
            if (e.Data.ContainsKey("normalRepeatMode"))
            {
                normalRepeatMode = (PlaylistRepeatMode)Enum.Parse(typeof(PlaylistRepeatMode), e.Data["normalRepeatMode"] as string);
            }
            if (e.Data.ContainsKey("cipher") && e.Data["cipher"] != null)
            {
                YouTube.DecipherAlgorithm = e.Data["cipher"] as string;
            }
            // Answers the request without a success key, and only when an entry has actually
            // opened.
            if (e.Data.ContainsKey("requestEntry") && currentEntry != null)
            {
                ReturnEntry();
            }
            // A message without videoID only updates settings.
            if (!e.Data.ContainsKey("videoID"))
            {
                GC.Collect();
                return;
            }
            videoId = (string)e.Data["videoID"];
            myTube.Helper.Write(Tag, "Received request to open video " + videoId);
            try
            {
                // The seek value is in whole seconds and is applied later in MediaOpened.
                if (e.Data.ContainsKey("seekToOnOpen") && e.Data["seekToOnOpen"] is int)
                {
                    var timeToSeek = (int)e.Data["seekToOnOpen"];
                    seekToOnOpen = TimeSpan.FromSeconds(timeToSeek);
                }
                // Aligns the playlist index with the requested video so that next and previous are
                // relative to it.
                if (playlistHelper != null)
                    playlistHelper.SetIndexBasedOnID(videoId);
                bool play = true;
                if (e.Data.ContainsKey("play") && e.Data["play"] is bool)
                {
                    play = (bool)e.Data["play"];
                }
                YouTubeEntry entry = null;
                // A downloaded video's entry is rebuilt from the string stored by the transfer
                // manager; if that fails, entry stays null and the lookups below are tried.
                if (e.Data.ContainsKey("filePath"))
                {
                    try
                    {
                        var s = await transferManager.GetVideoString(videoId);
                        entry = new YouTubeEntry(s);
                    } catch { }
                }
                if (entry == null)
                {
                    try
                    {
                        string s;
                        // An entry string from the foreground is used as given; otherwise the
                        // entry is fetched by ID, and a failure is reported with its own error
                        // text.
                        if (e.Data.ContainsKey("entry"))
                        {
                            s = (string)e.Data["entry"];
                            entry = new YouTubeEntry(s);
                            s = null;
                        }
                        else
                        {
                            entry = await new YouTubeEntryClient().GetInfo(videoId);
                        }
                    }
                    catch
                    {
                        ValueSet message = new ValueSet() { { "success", false }, { "error", "Unable to retrieve info about the video." } };
                        BackgroundMediaPlayer.SendMessageToForeground(message);
                    }
                }
                // When play is false, the entry is resolved but nothing is opened.
                if (play && entry != null)
                {
					// Defaults to the watch page without deciphering or the navigate page; each
					// flag is overridden only if the message carries it.
					bool watch = true;
					bool decipher = false;
					bool nPage = false;
					string info = null;
					if (e.Data.ContainsKey("watch"))
					{
						watch = (bool)e.Data["watch"];
					}
					if (e.Data.ContainsKey("decipher"))
					{
						decipher = (bool)e.Data["decipher"];
					}
					if (e.Data.ContainsKey("useNavigatePage"))
					{
						nPage = (bool)e.Data["useNavigatePage"];
					}
					if (e.Data.ContainsKey("info")) {
						info = (string)e.Data["info"];
					}
					await OpenVideo(entry, watch, decipher, info, nPage);
                }
                entry = null;
            }
            catch
            {
                ValueSet message = new ValueSet() { { "success", false } };
                BackgroundMediaPlayer.SendMessageToForeground(message);
            }
            GC.Collect();
        }
        /// <summary>
        /// Sends only when both currentEntry and successfulInfo are set, which first happens in
        /// MediaOpened. The requestEntry path passes no successVal, so the success key is omitted.
        /// </summary>
        void ReturnEntry(bool? successVal = null)
        {
            if (currentEntry != null && successfulInfo != null)
            {
                WriteMemory("Returning current entry");
                // Packs the info string as the element value, with the three load flags beside it,
                // so the foreground can rebuild the same info.
                var xml = new System.Xml.Linq.XElement("YouTubeInfo");
                xml.Value = successfulInfo.OriginalString;
                xml.SetBool("Watch", successfulInfo.WatchPage);
                xml.SetBool("Cipher", successfulInfo.Decipher);
                xml.SetBool("NavigatePage", successfulInfo.UseNavigatePage);

                var message =
                    new ValueSet()
                    {
                        { "entry", currentEntry.OriginalString },
                        { "infoXML", xml.ToString() },
                        { "needsRefresh", currentEntry.NeedsRefresh },
                        { "isNextEntry", isNextEntry }
                    };
                // The client is added only when it yields a type constructor, letting the
                // foreground recreate the same playlist source.
                if (currentEntry.Client != null)
                {
                    var typec = currentEntry.Client.GetTypeConstructor();
                    if (typec != null)
                        message.Add("client", typec.ToString());
                }
                if (successVal.HasValue)
                {
                    message.Add("success", successVal.Value);
                }
                message.Add("playlistButtons", playlistHelper != null);
                BackgroundMediaPlayer.SendMessageToForeground(message);
            }
        }
        /// <summary>
        /// Reads successfulInfo without a null check; its only caller runs after MediaOpened has
        /// checked it.
        /// </summary>
        bool hasQuality(YouTubeQuality q) { return successfulInfo.HasQuality(q); }

        /// <summary>
        /// Entry point for a fresh open: it updates the transport controls, then clears tries,
        /// lastEntry and lastInfo so the retry cycle and failure handling start clean.
        /// </summary>
        private async Task OpenVideo(YouTubeEntry entry, bool watchPage = true, bool decrypt = false, string infoString = null, bool useNavigatePage = false, bool isNextPlaylistEntry = false)
        {
            if (controls != null)
            {
                controls.PlaybackStatus = MediaPlaybackStatus.Playing;
                controls.DisplayUpdater.Type = MediaPlaybackType.Music;
                controls.DisplayUpdater.MusicProperties.Artist = entry.AuthorDisplayName;
                controls.DisplayUpdater.MusicProperties.Title = entry.Title;
                // Next is enabled only with a playlist, while Previous is always enabled because
                // it can also restart the current entry.
                controls.IsNextEnabled = playlistHelper != null;
                controls.IsPreviousEnabled = true;
                controls.DisplayUpdater.Update();
            }
            tries = 0;
            lastEntry = null;
            lastInfo = null;
            await openVideo(entry, watchPage, decrypt, infoString, useNavigatePage, isNextPlaylistEntry);
        }

        private async Task openVideo(YouTubeEntry entry, bool watchPage, bool decrypt, string infoString, bool useNavigatePage, bool isNextPlaylistEntry)
        {
            // Set on every attempt, including retries, which pass the value through unchanged.
            isNextEntry = isNextPlaylistEntry;
            WriteMemory("Opening video " + entry.ID);
            tries++;
            lastEntry = entry;
            // A downloaded entry returns before lastInfo is set, so MediaFailed cannot retry it.
            if (transferManager.HasTransferInfo(entry))
            {
                // Reloads the manager with true, keeping the old instance if the load returns
                // null.
                var manager = await TransferManager.Load("TransferManager.xml", true);
                if (manager != null)
                {
                    transferManager = manager;
                    GC.Collect();
                }
                var info = transferManager.GetTransferInfo(entry);
                var audioState = await transferManager.GetTransferState(entry, TransferType.Audio);
                var videoState = await transferManager.GetTransferState(entry, TransferType.Video);
                // Prefers a finished audio download, then a finished video download; filePath
                // stays null when neither is finished.
                var filePath = audioState == TransferManager.State.Finished ? info.AudioFilePath.OriginalString : videoState == TransferManager.State.Finished ? info.VideoFilePath.OriginalString : null;
                try
                {
                    var file = await StorageFile.GetFileFromPathAsync(filePath);
                    BackgroundMediaPlayer.Current.SetFileSource(file);
                    ValueSet success = new ValueSet() { { "success", true } };
                    BackgroundMediaPlayer.SendMessageToForeground(success);
                }
                catch
                {
                    ValueSet message = new ValueSet() { { "success", false }, { "error", "Unable to open the downloaded file." } };
                    BackgroundMediaPlayer.SendMessageToForeground(message);
                }
                info = null;
                return;
            }
			try
			{
                GC.Collect();
				loader.UseNavigatePage = useNavigatePage;
				WriteMemory("Creating info");
				YouTubeInfo info;
				// Only the first attempt can use a supplied info string; every retry passes null
				// and loads the info again.
				if (infoString == null)
                    info = await loader.LoadInfo(entry.ID, watchPage, decrypt);
				else
				{
					info = new YouTubeInfo(infoString, watchPage, decrypt, useNavigatePage);
				}
				infoString = null;
				// Recorded before the source is set, so MediaFailed knows which combination failed
				// and which to try next.
				lastInfo = info;
                GC.Collect();
                WriteMemory("Info created");
				// Prefers the 128 kbit audio stream and falls back to 360p; if neither exists, the
				// thrown exception sends control to the retry logic below.
				if (info.HasQuality(YouTubeQuality.Audio128Kbit))
				{
					WriteMemory("Loading audio stream");
					BackgroundMediaPlayer.Current.SetUriSource(info.GetLink(YouTubeQuality.Audio128Kbit).ToUri());
				}
				else if (info.HasQuality(YouTubeQuality.Quality360p))
				{
					WriteMemory("Loading 360p stream, as this video has no audio stream");
					BackgroundMediaPlayer.Current.SetUriSource(info.GetLink(YouTubeQuality.Quality360p).ToUri());
				}
				else {
					throw new Exception("Testception");
				}
			}
			catch
			{
                // Gives up at 15 attempts; otherwise it tries the next (watch, decrypt)
                // combination in the rotation shared with MediaFailed.
                if (tries >= 15)
                {
                    ValueSet message = new ValueSet() { { "success", false }, { "error", "Unable to access the video from YouTube." } };
                    BackgroundMediaPlayer.SendMessageToForeground(message);
                }
				else if (watchPage && decrypt)
				{
					openVideo(lastEntry, true, false, null, useNavigatePage, isNextPlaylistEntry);
				}
				else if (watchPage && !decrypt)
				{
					openVideo(lastEntry, false, false, null, useNavigatePage, isNextPlaylistEntry);
				}
				else if (!watchPage)
				{
					openVideo(lastEntry, true, true, null, useNavigatePage, isNextPlaylistEntry);
				}
			}
        }
    }
}
