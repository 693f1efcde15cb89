using myTube;
using Windows.ApplicationModel.Background;
using Windows.Media.Playback;
using Windows.System;

namespace BackgroundAudio
{
    public sealed partial class AudioPlayerTask
    {
        /// <summary>
        /// The host is ending the task: stop listening to the player, the controls and the
        /// foreground, and let the host know the work is done.
        /// </summary>
        private void taskInstance_Canceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            if (controls != null)
            {
                controls.ButtonPressed -= controls_ButtonPressed;
                controls.PropertyChanged -= controls_PropertyChanged;
            }
            BackgroundMediaPlayer.Current.MediaOpened -= Current_MediaOpened;
            BackgroundMediaPlayer.Current.MediaFailed -= Current_MediaFailed;
            BackgroundMediaPlayer.Current.MediaEnded -= Current_MediaEnded;
            BackgroundMediaPlayer.MessageReceivedFromForeground -= BackgroundMediaPlayer_MessageReceivedFromForeground;
            MemoryManager.AppMemoryUsageIncreased -= MemoryManager_AppMemoryUsageIncreased;
            Helper.Logged -= Helper_Logged;
            deferral?.Complete();
        }
    }
}
