// Plain stand-in for the host's media playback (Windows.Media, Windows.Media.Playback): no sound is
// played. Opening a URI requests it for real (a success status opens it, any other fails it), a file
// opens if it exists and is not empty; the media ends when the host says so (EndMedia), and the
// transport controls' buttons are pressed by the host (Press). Messages between foreground and
// background are delivered at once, in order.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;

namespace Windows.Media
{
    public enum MediaPlaybackStatus { Closed, Playing, Paused }
    public enum MediaPlaybackType { Unknown, Music }
    public enum SystemMediaTransportControlsButton { Play, Pause, Next, Previous }

    public class MusicDisplayProperties
    {
        public string Artist { get; set; }
        public string Title { get; set; }
    }

    public class SystemMediaTransportControlsDisplayUpdater
    {
        public MediaPlaybackType Type { get; set; }
        public MusicDisplayProperties MusicProperties { get; } = new MusicDisplayProperties();
        /// <summary>
        /// Update does nothing here; on Windows it pushes the Type and MusicProperties set on the
        /// updater to the system's media controls.
        /// </summary>
        public void Update() { }
    }

    public class SystemMediaTransportControlsButtonPressedEventArgs
    {
        public SystemMediaTransportControlsButton Button { get; internal set; }
    }

    public class SystemMediaTransportControlsPropertyChangedEventArgs { }

    public class SystemMediaTransportControls
    {
        static readonly SystemMediaTransportControls current = new SystemMediaTransportControls();
        public static SystemMediaTransportControls GetForCurrentView() { return current; }

        public bool IsEnabled { get; set; }
        public bool IsPlayEnabled { get; set; }
        public bool IsPauseEnabled { get; set; }
        public bool IsNextEnabled { get; set; }
        public bool IsPreviousEnabled { get; set; }
        public MediaPlaybackStatus PlaybackStatus { get; set; }
        public SystemMediaTransportControlsDisplayUpdater DisplayUpdater { get; } = new SystemMediaTransportControlsDisplayUpdater();
        public event TypedEventHandler<SystemMediaTransportControls, SystemMediaTransportControlsButtonPressedEventArgs> ButtonPressed;
        /// <summary>
        /// PropertyChanged is never raised by this stub, unlike Windows, which raises it when the
        /// sound level changes.
        /// </summary>
        public event TypedEventHandler<SystemMediaTransportControls, SystemMediaTransportControlsPropertyChangedEventArgs> PropertyChanged;

        /// <summary>The host's part: the user pressed a button.</summary>
        public void Press(SystemMediaTransportControlsButton button)
        {
            ButtonPressed?.Invoke(this, new SystemMediaTransportControlsButtonPressedEventArgs { Button = button });
        }
    }
}

namespace Windows.Media.Playback
{
    public enum MediaPlayerState { Closed, Opening, Playing, Paused, Stopped }

    public class MediaPlayerFailedEventArgs
    {
        public MediaPlayerFailedEventArgs(string message) { ErrorMessage = message; ExtendedErrorCode = new Exception(message); }
        public string ErrorMessage { get; }
        public Exception ExtendedErrorCode { get; }
    }

    public class MediaPlayerDataReceivedEventArgs
    {
        public MediaPlayerDataReceivedEventArgs(ValueSet data) { Data = data; }
        public ValueSet Data { get; }
    }

    public sealed class MediaPlayer
    {
        static readonly HttpClient http = new HttpClient();

        public bool AutoPlay { get; set; } = true;
        public double Volume { get; set; } = 1;
        public double PlaybackRate { get; set; } = 1;
        public TimeSpan Position { get; set; }
        public MediaPlayerState CurrentState { get; private set; }

        /// <summary>What was set last: a stream's URI or a file's path.</summary>
        public string Source { get; private set; }

        public event TypedEventHandler<MediaPlayer, object> MediaOpened;
        public event TypedEventHandler<MediaPlayer, object> MediaEnded;
        public event TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs> MediaFailed;

        public void SetUriSource(Uri uri)
        {
            Open(uri.OriginalString, async () =>
            {
                using (var response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead))
                    return response.IsSuccessStatusCode ? null : "The stream answered " + (int)response.StatusCode;
            });
        }

        public void SetFileSource(StorageFile file)
        {
            Open(file.Path, () => Task.FromResult(!File.Exists(file.Path) ? "No such file" : new FileInfo(file.Path).Length == 0 ? "Not a media file" : null));
        }

        void Open(string source, Func<Task<string>> open)
        {
            Source = source;
            Position = TimeSpan.Zero;
            CurrentState = MediaPlayerState.Opening;
            Task.Run(async () =>
            {
                string error;
                try { error = await open(); }
                catch (Exception e) { error = e.Message; }
                if (Source != source)
                    return;
                if (error != null)
                {
                    CurrentState = MediaPlayerState.Closed;
                    MediaFailed?.Invoke(this, new MediaPlayerFailedEventArgs(error));
                    return;
                }
                CurrentState = AutoPlay ? MediaPlayerState.Playing : MediaPlayerState.Paused;
                MediaOpened?.Invoke(this, null);
            });
        }

        /// <summary>
        /// Play and Pause only set CurrentState here and raise no event, while Windows' MediaPlayer
        /// also starts or pauses playback and raises CurrentStateChanged.
        /// </summary>
        public void Play() { CurrentState = MediaPlayerState.Playing; }
        public void Pause() { CurrentState = MediaPlayerState.Paused; }

        /// <summary>The host's part: the open media has played to its end.</summary>
        public void EndMedia()
        {
            CurrentState = MediaPlayerState.Stopped;
            MediaEnded?.Invoke(this, null);
        }
    }

    public static class BackgroundMediaPlayer
    {
        public static MediaPlayer Current { get; } = new MediaPlayer();
        public static event EventHandler<MediaPlayerDataReceivedEventArgs> MessageReceivedFromForeground;
        public static event EventHandler<MediaPlayerDataReceivedEventArgs> MessageReceivedFromBackground;

        public static void SendMessageToForeground(ValueSet message)
        {
            // Handlers run synchronously inside the send call here, on the sender's thread; on
            // Windows the message crosses between the foreground and background processes.
            MessageReceivedFromBackground?.Invoke(null, new MediaPlayerDataReceivedEventArgs(message));
        }

        public static void SendMessageToBackground(ValueSet message)
        {
            MessageReceivedFromForeground?.Invoke(null, new MediaPlayerDataReceivedEventArgs(message));
        }
    }
}
