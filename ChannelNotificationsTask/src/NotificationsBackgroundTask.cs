/*
 * Checks each channel in a stored list for uploads newer than the last one the user was told
 * about, and shows one toast for each channel that has any. Run sets the YouTube client settings,
 * takes a deferral and awaits the shared update routine. The parameterless UpdateNotifications
 * wraps the same routine as a Windows Runtime async action with no deferral. The routine may stop
 * early when notifications are limited to Wi-Fi. It then loads the channel list and reads each
 * channel's uploads feed. Each feed is compared with the last notified video id kept in
 * NotifiedAbout.json, which is saved only if an entry changed.
 */
using myTube;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI.Notifications;
using RykenTube;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Background;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Networking.Connectivity;

namespace ChannelNotificationsTask
{
    public sealed class NotificationsBackgroundTask : IBackgroundTask
    {
        const string Tag = "NotificationsTask";
        /// <summary>
        /// Toasts for 2 up to 9 new videos say "N new videos" and carry a watch-later action. Ten
        /// or more get generic text and no action.
        /// </summary>
        const int HowManyVids = 10;

        /// <summary>
        /// The deferral keeps the background task alive across the awaits and is completed once the
        /// routine returns. The client settings are assigned before YouTube.init is called.
        /// </summary>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            SetStatusSetting("Started");

            YouTube.ClientID = "YOUR_CLIENT_ID";
            YouTube.DeveloperKey = "YOUR_DEVELOPER_KEY";
            YouTube.RedirectUri = "urn:ietf:wg:oauth:2.0:oob";
            YouTube.ClientSecret = "YOUR_CLIENT_SECRET";
            YouTube.APIKey = "YOUR_API_KEY";
            YouTube.init();

            //Thanks https://msdn.microsoft.com/en-us/library/windows/apps/hh452962.aspx
            var deferral = taskInstance.GetDeferral();

            await UpdateNotifications(deferral);
            deferral.Complete();
        }

        /// <summary>
        /// Passes a null deferral, so every deferral?.Complete() call inside the routine does
        /// nothing for this caller.
        /// </summary>
        public static IAsyncAction UpdateNotifications()
        {
            return System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run(token =>
            {
                return UpdateNotifications(null);
            });
        }

        static async Task UpdateNotifications(BackgroundTaskDeferral deferral)
        {
            ChannelNotifications notifications;
            int errors = 0;
            try
            {
                //Don't run if on a phone or metered internet connection
                var internetcon = NetworkInformation.GetInternetConnectionProfile();
                // These checks sit in a try with an empty catch. An exception while reading the
                // profile lets the update go ahead as if the connection were allowed.
                if (SharedSettings.NotificationsOnlyOnWifi)
                {
                    if (internetcon == null)
                    {
                        SetStatusSetting("Canceled because there is no internet connection");
                        deferral?.Complete();
                        return;
                    }
                    if (internetcon.IsWwanConnectionProfile)
                    {
                        SetStatusSetting("Canceled because the device is on a mobile connection");
                        deferral?.Complete();
                        return;
                    }
                }
            }
            catch { }
            notifications = await ChannelNotifications.Load("ChannelNotifications.json");
            SetStatusSetting("Loaded notifications");

            string[] ids;
            try
            {
                // If the ids can't be read, the run ends with an error status and no channel is
                // checked.
                ids = notifications.GetIds();
            }
            catch
            {
                SetStatusSetting("Error getting ids.");
                deferral?.Complete();
                return;
            }
            SetStatusSetting("Found " + ids.Length + " channels to check for");
            // With no channels the routine finishes at once, before the NotifiedAbout file is ever
            // opened.
            if (ids.Length == 0)
            {
                SetStatusSetting("Finished, " + errors + " errors");
                return;
            }

            bool save = false;
            ChannelNotifications notifiedAbout = null;
            // The load is started without await so it runs while the first feed downloads. It is
            // awaited once, at the first channel whose feed has entries.
            var loadingNotifiedAbout = ChannelNotifications.Load(ApplicationData.Current.LocalFolder, "NotifiedAbout.json");

            int channelsChecked = 0; //How many channels have we checked?
            ToastNotifier notifier = null;

            YouTubeEntry[] feed;

            //Create the client object that we use for getting the rss feed
            var client = new RSSUploadsClient();
            client.RefreshInternally = false;

            //Check every channel for new videos
            foreach (string id in ids)
            {
                feed = null;
                SetStatusSetting("Loading videos for channel number " + (channelsChecked + 1));

                // A blank ID is skipped; the later channels are still checked.
                if (string.IsNullOrWhiteSpace(id))
                {
                    channelsChecked++;
                    continue;
                }

                //Let the client know the new id we are using
                client.UserId = "UC" + UserInfo.RemoveUCFromID(id);

                try
                {
                    // A feed that throws counts as one error, and the loop moves on to the next
                    // channel.
                    feed = await client.GetFeed();
                }
                catch
                {
                    SetStatusSetting("Error processing channel number " + (channelsChecked + 1));
                    channelsChecked++;
                    errors++;
                    continue;
                }

                //Check if we found any videos, if not move on to the next channel
                if (feed == null || feed.Length == 0)
                {
                    channelsChecked++;
                    continue;
                }
                SetStatusSetting("Creating toast for channel number " + (channelsChecked + 1));
                //Let them know if there were any new videos from this channel

                //Thought about using the username instead of id here but that requires an extra api call per channel that otherwise wouldn't be needed
                string channelId = "UC" + UserInfo.RemoveUCFromID(id);

                // The display name comes from the first feed entry and falls back to "Channel"
                // when it is null.
                string name = feed[0].AuthorDisplayName;
                if (name == null)
                    name = "Channel";
                
                //Check how many new vids there are, or if this is the first time we found out about the channel
                int newVideos = 0;
                if (notifiedAbout == null)
                    notifiedAbout = await loadingNotifiedAbout;
                // Entries are counted from index 0 until the stored id or a null id is reached. If
                // the stored id is feed[3].ID, newVideos is 3. If it is absent from the feed,
                // every entry counts.
                if (notifiedAbout.ContainsChannel(channelId))
                {
                    //Now find out how many we have already been notified about
                    string lastid = notifiedAbout.GetName(channelId);
                    for (int i = 0; i < feed.Length; i++)
                    {
                        if (feed[i].ID == null || feed[i].ID == lastid)
                            break;

                        newVideos++;
                    }
                }
                else
                {
                    //Since it was the first time don't inform the user that there are new vids
                    if (feed.Length > 0)
                        if (notifiedAbout.AddOrModifyChannel(channelId, feed[0].ID))
                            save = true;
                    newVideos = 0;
                }

                if (newVideos > 0)
                {
                    // Builds a comma-separated list with a trailing comma, e.g. "a,b,c," for three
                    // new videos.
                    string newIds = "";
                    for (int i = 0; i < newVideos && i < feed.Length; i++)
                    {
                        newIds += feed[i].ID + ",";
                    }

                    // An entry with no id or title ends the whole routine here. The remaining
                    // channels, the save and the final status are skipped.
                    if (feed[0].ID == null || feed[0].Title == null)
                    {
                        deferral?.Complete();
                        return;
                    }
                    // The newest id becomes the marker, so these videos are not counted again on
                    // the next run. The file is saved only when this reports a change.
                    if (notifiedAbout.AddOrModifyChannel(channelId, feed[0].ID))
                        save = true;

                    // The toast body opens the video when there is exactly one new upload, and the
                    // channel page otherwise.
                    TileArgs channelArgs = new TileArgs("myTube.ChannelPage", channelId, 1);
                    TileArgs vidArgs = new TileArgs("myTube.VideoPage", feed[0].ID, 1);
                    URLConstructor watchlaterArgs = new URLConstructor("WatchLater");
                    watchlaterArgs["IDs"] = newIds;
                    ToastAction watchnow = new ToastAction("Watch now", vidArgs.ToString(), ToastActivationType.Foreground);
                    // Watch later is activated in the background and carries every new id, not
                    // only the first.
                    ToastAction watchlater = new ToastAction("Watch later", watchlaterArgs, ToastActivationType.Background);
                   
                    ToastNotification toast;
                    
                    if (newVideos == 1)
                        toast = ToastHelper.CreateToast(feed[0].Thumbnail, name, feed[0].Title, vidArgs, watchlater);
                    else if (newVideos < HowManyVids)
                        toast = ToastHelper.CreateToast(feed[0].Thumbnail, name, newVideos + " new videos", channelArgs, watchlater);
                    else
                        toast = ToastHelper.CreateToast(feed[0].Thumbnail, name, "Several new videos", channelArgs);
                    
                    // The notifier is created at the first toast and reused for the later
                    // channels.
                    if (notifier == null)
                        notifier = ToastNotificationManager.CreateToastNotifier();
                    notifier.Show(toast);
                }

                channelId = null;
                name = null;

                channelsChecked++;

                feed = null;
            }
            ids = null;
            // save is true only when AddOrModifyChannel returned true for at least one channel, so
            // an unchanged list is not rewritten.
            if (save)
            {
                await notifiedAbout.Save(ApplicationData.Current.LocalFolder, "NotifiedAbout.json");
            }
            notifiedAbout = null;
            loadingNotifiedAbout = null;
            notifier = null;
            client = null;
            SetStatusSetting("Finished, " + errors + " errors");
        }

        static void SetStatusSetting(string status)
        {
            // Each status is stored with the current local time appended, e.g. "Loaded
            // notifications (at ...)".
            SharedSettings.NotificationsStatus = status + " (at " + DateTimeOffset.Now.ToString() + ")";
        }
    }
}
