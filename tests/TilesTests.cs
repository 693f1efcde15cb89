using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RykenTube;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Windows.System;
using Windows.UI.Notifications;
using Windows.UI.StartScreen;
using Xunit;

namespace Tests
{
    public class TilesTests
    {
        readonly StandIn.Server server = StandInServer.Server;
        readonly string one = "UC" + Guid.NewGuid().ToString("N"), two = "UC" + Guid.NewGuid().ToString("N");

        public TilesTests()
        {
            YouTube.Host = server.Url;
            ApplicationData.Current.LocalFolder = new StorageFolder(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            ApplicationData.Current.RoamingSettings.Values.Clear();
            // 300 MiB is the limit the other tests assume; the render-scale test lowers it.
            MemoryManager.AppMemoryUsageLimit = 300UL * 1048576;
            SecondaryTile.Pinned.Clear();
            TileUpdater.LastUpdates.Clear();
            for (int i = 0; i < 4; i++)
            {
                server.AddVideo(one, "One", Guid.NewGuid().ToString("N"), "One " + i);
                server.AddVideo(two, "Two", Guid.NewGuid().ToString("N"), "Two " + i);
            }
        }

        /// <summary>
        /// Escaped so the constructor string can sit inside a Con query value.
        /// </summary>
        static string Con(string channel) => Uri.EscapeDataString(new RSSUploadsClient { UserId = channel }.GetTypeConstructor().ToString());

        static async Task<string> Run(params string[] tiles)
        {
            foreach (var tile in tiles)
            {
                // Each spec is "tile id|arguments"; without a bar the tile has no arguments.
                var parts = tile.Split('|');
                await new SecondaryTile(parts[0]) { Arguments = parts.Length > 1 ? parts[1] : null }.RequestCreateAsync();
            }
            var instance = new BackgroundTaskInstance();
            ((IBackgroundTask)Activator.CreateInstance(Type.GetType("WindowsPhoneBackgroundTask.TileUpdateTask2, WindowsPhoneBackgroundTask"))).Run(instance);
            // The state is read only after the task completes its deferral.
            await instance.Deferral.Completed;
            return (string)ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"];
        }

        string[] Newest(string channel) => server.Videos.Where(v => v.Channel == channel).Take(3).Select(v => v.Title).ToArray();

        static string[] Titles(string tileId) => TileUpdater.LastUpdates[tileId].Content.SelectNodes("//text").Cast<System.Xml.XmlNode>().Select(n => n.InnerText).ToArray();

        static int[] ImageSize(string tileId)
        {
            var src = TileUpdater.LastUpdates[tileId].Content.SelectSingleNode("//image/@src").Value.Replace("ms-appdata:///local/", "");
            var bmp = File.ReadAllBytes(Path.Combine(ApplicationData.Current.LocalFolder.Path, src));
            // Width and height are read from the BMP header at bytes 18 and 22; the height is
            // stored negative, so it is negated.
            return new[] { BitConverter.ToInt32(bmp, 18), -BitConverter.ToInt32(bmp, 22) };
        }

        [Fact]
        public async Task TypedTilesShowTheirListsNewestTitlesAndImage()
        {
            // Of the four tiles, the unknown channel fails with an HttpRequestException, byArgs
            // takes its channel from its arguments, byId from its own id, and the plain page tile
            // is skipped, giving 2 render tasks and 2 tile updates.
            string unknown = "Typed?Con=" + Con("UCnobody"), byArgs = "Typed?N=1", byId = "Typed?Con=" + Con(two), plain = "myTube.VideoPage?ID=x";
            Assert.Equal("Completed (4 tiles, 2 render tasks)", await Run(unknown, byArgs + "|myTube.ChannelPage?Con=" + Con(one), byId, plain));
            Assert.Equal(Newest(one), Titles(byArgs));
            Assert.Equal(Newest(two), Titles(byId));
            // At the 300 MiB limit the rendered image is 218 by 218 pixels.
            Assert.Equal(new[] { 218, 218 }, ImageSize(byId));
            Assert.Equal(2, TileUpdater.LastUpdates.Count);
            Assert.StartsWith("System.Net.Http.HttpRequestException", (string)ApplicationData.Current.LocalSettings.Values["BackgroundTaskExceptions"]);
        }

        [Theory]
        [InlineData("Typed?Con=TWO|myTube.ChannelPage?Con=ONE", 1)]
        [InlineData("Typed?Con=RykenTube.UserInfo", 0)]
        [InlineData("Typed?Con=RykenTube.Nothing", 0)]
        [InlineData("Other?Con=ONE", 0)]
        public async Task ArgumentsConstructorWinsAndOtherTilesAreSkipped(string tile, int renders)
        {
            // When both the id and the arguments carry a constructor, the arguments win, so the
            // tile shows channel one's titles.
            tile = tile.Replace("ONE", Con(one)).Replace("TWO", Con(two));
            Assert.Equal("Completed (1 tiles, " + renders + " render tasks)", await Run(tile));
            // Skipped tiles and constructors that name no usable client record no exception,
            // leaving the exceptions string empty.
            Assert.Equal("", ApplicationData.Current.LocalSettings.Values["BackgroundTaskExceptions"]);
            if (renders == 1)
                Assert.Equal(Newest(one), Titles(tile.Split('|')[0]));
            else
                Assert.Empty(TileUpdater.LastUpdates);
        }

        [Theory]
        [InlineData("known", "Signed in")]
        [InlineData("unknown", "Not signed in successfully")]
        [InlineData("unreachable", "Sign in failed")]
        [InlineData(null, "Running")]
        public async Task SignInOutcomes(string token, string state)
        {
            if (token != null)
                ApplicationData.Current.RoamingSettings.Values["refreshToken"] = token;
            if (token == "known")
                lock (server.RefreshTokens) server.RefreshTokens.Add(token);
            if (token == "unreachable")
                YouTube.Host = "http://127.0.0.1:1/";
            // seen keeps the task state at the first "Processing tile" log line; lines gathers the
            // whole log so the token can be checked for.
            string seen = null, lines = "";
            EventHandler<string> log = (s, line) => { lines += line + "\n"; seen ??= line.Contains("Processing tile") ? (string)ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"] : null; };
            myTube.Helper.Logged += log;
            try { await Run("Other"); }
            finally { myTube.Helper.Logged -= log; }
            // A known token signs in, an unknown one is refused, an unreachable host fails, and
            // with no token the state is still Running.
            Assert.Equal(state, seen);
            if (token != null)
                Assert.DoesNotContain(token, lines);
        }

        [Theory]
        [InlineData(29, 131)]
        [InlineData(30, 201)]
        [InlineData(40, 218)]
        public async Task RenderScaleFollowsTheMemoryLimit(int megabytes, int size)
        {
            // The image scale follows the limit: 29 MiB gives 131 px, 30 MiB gives 201 px and 40
            // MiB gives 218 px.
            MemoryManager.AppMemoryUsageLimit = (ulong)megabytes * 1048576;
            await Run("Typed?Con=" + Con(one));
            Assert.Equal(new[] { size, size }, ImageSize("Typed?Con=" + Con(one)));
        }
    }
}
