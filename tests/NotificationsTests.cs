using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using ChannelNotificationsTask;
using myTube;
using RykenTube;
using Windows.Networking.Connectivity;
using Windows.Storage;
using Windows.UI.Notifications;
using Xunit;

namespace Tests
{
    public class NotificationsTests
    {
        readonly StandIn.Server server = StandInServer.Server;
        readonly string one = "UC" + Guid.NewGuid().ToString("N"), two = "UC" + Guid.NewGuid().ToString("N");

        public NotificationsTests()
        {
            YouTube.Host = server.Url;
            // A new folder per test means no NotifiedAbout.json or followed list carries over from
            // earlier tests.
            ApplicationData.Current.LocalFolder = new StorageFolder(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            NetworkInformation.InternetConnectionProfile = new ConnectionProfile();
            // Starts each test with Wi-Fi-only off and a connection profile present; the Wi-Fi
            // test changes both.
            SharedSettings.NotificationsOnlyOnWifi = false;
        }

        void Upload(string channel, int count)
        {
            for (int i = 0; i < count; i++)
                server.AddVideo(channel, "Author " + channel, Guid.NewGuid().ToString("N"), "Video " + i + " of " + channel);
        }

        async Task Follow(params string[] channels)
        {
            var list = new ChannelNotifications();
            foreach (var channel in channels)
                list.AddOrModifyChannel(channel, "name");
            await list.Save(ApplicationData.Current.LocalFolder, "ChannelNotifications.json");
        }

        static async Task<XmlDocument[]> Run()
        {
            // Shown is a static list, so it is cleared first to return only this run's toasts.
            ToastNotifier.Shown.Clear();
            await NotificationsBackgroundTask.UpdateNotifications();
            return ToastNotifier.Shown.Select(t => (XmlDocument)t.Content).ToArray();
        }

        /// <summary>
        /// The second text element holds either the video title or the count line.
        /// </summary>
        static string Text(XmlDocument toast) => toast.SelectNodes("//text")[1].InnerText;

        [Fact]
        public async Task FirstRunStoresBaselinesThenNewUploadsAreToastedOnce()
        {
            Upload(one, 2);
            Upload(two, 2);
            await Follow(one, two);

            // The first run only records baselines: no toasts, and NotifiedAbout.json stores the
            // id of each channel's first listed video.
            Assert.Empty(await Run());
            var notified = await ChannelNotifications.Load(ApplicationData.Current.LocalFolder, "NotifiedAbout.json");
            Assert.Equal(server.Videos.First(v => v.Channel == two).Id, notified.GetName(two));
            Assert.StartsWith("Finished, 0 errors", SharedSettings.NotificationsStatus);

            // Channel one gains one video and channel two gains three, so this run should produce
            // exactly one toast per channel.
            Upload(one, 1);
            Upload(two, 3);
            var toasts = await Run();
            Assert.Equal(2, toasts.Length);
            var newest = server.Videos.First(v => v.Channel == one);
            // A single new video is toasted by title and launches the video page for its id.
            Assert.Equal(newest.Title, Text(toasts[0]));
            Assert.Equal(new TileArgs("myTube.VideoPage", newest.Id, 1).ToString(), toasts[0].DocumentElement.GetAttribute("launch"));
            // Several new videos give a count, and the Watch later action carries every new id,
            // each followed by a comma, in its IDs argument.
            Assert.Equal("3 new videos", Text(toasts[1]));
            var ids = string.Concat(server.Videos.Where(v => v.Channel == two).Take(3).Select(v => v.Id + ","));
            Assert.Equal(ids, new URLConstructor(((XmlElement)toasts[1].SelectSingleNode("//action[@content='Watch later']")).GetAttribute("arguments"))["IDs"]);

            // The previous run moved the baselines, so a run with no new uploads shows nothing.
            Assert.Empty(await Run());
        }

        [Fact]
        public async Task TenOrMoreNewVideosShowSeveralWithoutWatchLater()
        {
            Upload(one, 1);
            await Follow(one);
            await Run();
            Upload(one, 10);
            var toast = Assert.Single(await Run());
            // At ten new videos the count becomes "Several new videos" and the toast has no
            // actions at all.
            Assert.Equal("Several new videos", Text(toast));
            Assert.Empty(toast.SelectNodes("//action"));
        }

        [Fact]
        public async Task StoredIdMissingFromTheFeedCountsEveryEntry()
        {
            Upload(one, 3);
            await Follow(one);
            var notified = new ChannelNotifications();
            // A stored id that the feed no longer lists makes every entry count as new: 3 uploads
            // give "3 new videos".
            notified.AddOrModifyChannel(one, "a video no longer listed");
            await notified.Save(ApplicationData.Current.LocalFolder, "NotifiedAbout.json");
            Assert.Equal("3 new videos", Text(Assert.Single(await Run())));
        }

        [Fact]
        public async Task FailingFeedCountsAnErrorAndTheNextChannelIsStillChecked()
        {
            // Channel one has no uploads; its feed fails and counts as one error, yet channel two
            // is still checked and gets its baseline.
            Upload(two, 1);
            await Follow(one, two);
            await Run();
            Assert.StartsWith("Finished, 1 errors", SharedSettings.NotificationsStatus);
            Assert.True((await ChannelNotifications.Load(ApplicationData.Current.LocalFolder, "NotifiedAbout.json")).ContainsChannel(two));
        }

        [Theory]
        [InlineData(false, "Canceled because there is no internet connection")]
        [InlineData(true, "Canceled because the device is on a mobile connection")]
        public async Task WifiOnlyStopsOnMobileOrNoConnection(bool connected, string status)
        {
            Upload(one, 1);
            await Follow(one);
            SharedSettings.NotificationsOnlyOnWifi = true;
            // With Wi-Fi-only on, a null profile means no connection and a WWAN profile means
            // mobile; either way the task stops before writing NotifiedAbout.json.
            NetworkInformation.InternetConnectionProfile = connected ? new ConnectionProfile { IsWwanConnectionProfile = true } : null;
            await Run();
            Assert.StartsWith(status, SharedSettings.NotificationsStatus);
            Assert.False(File.Exists(Path.Combine(ApplicationData.Current.LocalFolder.Path, "NotifiedAbout.json")));
        }

        [Fact]
        public async Task ChannelNotificationsRules()
        {
            // Loading a file that does not exist gives an empty list rather than an error.
            var list = await ChannelNotifications.Load("absent.json");
            Assert.Empty(list.GetIds());
            // AddOrModifyChannel returns true when it adds a channel or changes its name, and
            // false when the same name is set again.
            Assert.True(list.AddOrModifyChannel("UC1", "a"));
            Assert.False(list.AddOrModifyChannel("UC1", "a"));
            Assert.True(list.AddOrModifyChannel("UC1", "b"));
            await list.Save(ApplicationData.Current.LocalFolder, "list.json");
            var loaded = await ChannelNotifications.Load("list.json");
            Assert.Equal("b", loaded.GetName("UC1"));
            Assert.Null(loaded.GetName("UC2"));
        }

        [Fact]
        public void ArgumentStringsNestAndRoundTrip()
        {
            // The constructor string is escaped into the tile arguments and must rebuild a client
            // whose UserId keeps its space, ampersand and equals sign.
            var con = new RSSUploadsClient { UserId = "UC a&b=c" }.GetTypeConstructor();
            var args = new TileArgs("myTube.ChannelPage?Con=" + Uri.EscapeDataString(con.ToString()));
            Assert.Equal("UC a&b=c", ((RSSUploadsClient)args.Constructor.Construct()).UserId);
            var url = new URLConstructor("WatchLater");
            url["IDs"] = "a,b,";
            // Setting a key again replaces its value rather than appending, and the comma is
            // escaped as %2C.
            url["IDs"] = "c,";
            Assert.Equal("WatchLater?IDs=c%2C", url.ToString());
            Assert.Null(url["missing"]);
            // RemoveUCFromID gives "1" whether or not the id starts with "UC".
            Assert.Equal("UC1", "UC" + UserInfo.RemoveUCFromID("1"));
            Assert.Equal("UC1", "UC" + UserInfo.RemoveUCFromID("UC1"));
        }
    }
}
