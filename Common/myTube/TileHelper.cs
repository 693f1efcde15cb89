using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Xml.Linq;
using RykenTube;
using Windows.Storage;
using Windows.UI.Notifications;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;

namespace myTube
{
    public enum PlatformType
    {
        WindowsPhone
    }

    /// <summary>
    /// Live tiles that show a video list. A tile's id is a URLConstructor string; a tile showing a
    /// list has base "Typed" and, in "Con" (or in its arguments' "Con"), the list client's
    /// TypeConstructor: "Typed?Con=RykenTube.RSSUploadsClient%3FUserId%3DUC...".
    /// </summary>
    public static class TileHelper
    {
        /// <summary>
        /// The size of a tile's element before the render callback scales it.
        /// </summary>
        public const int TileSize = 336;

        /// <summary>
        /// How many of the list's newest videos a tile shows.
        /// </summary>
        public const int VideoCount = 3;

        static readonly string[] thumbnailNames = { "default", "mqdefault", "hqdefault" };

        public static PlatformType Platform { get; set; }

        public static URLConstructor CreateTileUrlFromID(string tileId)
        {
            return new URLConstructor(tileId);
        }

        /// <summary>
        /// Loads the constructor's list, builds the tile's element (titles and thumbnails at the
        /// quality), has render draw it, saves the pixels as a bitmap in the local folder and sends
        /// the tile an update with the titles and that image. inBackground: the caller is a
        /// background task, so the list comes through the library's Windows web client (made with
        /// YouTube.GetFilterMethod). fromCache: whether a cached list would do; none is kept, so
        /// the list is always loaded.
        /// </summary>
        public static async Task UpdateSecondaryTile(TypeConstructor constructor, Func<FrameworkElement, RenderTargetBitmap, Task<RenderTargetBitmap>> render,
            bool inBackground, string tileId, Action writeMemory, bool fromCache, ThumbnailQuality quality)
        {
            var client = (VideoListClient)constructor.Construct();
            if (inBackground)
                client.UseWindowsWebClient();
            var entries = (await client.GetFeed()).Take(VideoCount).ToArray();
            writeMemory();

            var panel = new StackPanel { Width = TileSize, Height = TileSize };
            foreach (var entry in entries)
            {
                if (entry.Thumbnail != null)
                    panel.Children.Add(new Image { Source = new BitmapImage(new Uri(entry.Thumbnail.Substring(0, entry.Thumbnail.LastIndexOf('/') + 1) + thumbnailNames[(int)quality] + ".jpg")) });
                panel.Children.Add(new TextBlock { Text = entry.Title });
            }
            var bitmap = await render(panel, new RenderTargetBitmap());

            var file = "Tile_" + string.Concat(tileId.Select(c => char.IsLetterOrDigit(c) ? c : '_')) + ".bmp";
            await File.WriteAllBytesAsync(Path.Combine(ApplicationData.Current.LocalFolder.Path, file),
                Bitmap(bitmap.PixelWidth, bitmap.PixelHeight, (await bitmap.GetPixelsAsync()).ToArray()));
            writeMemory();

            var tile = new XElement("tile", new XElement("visual", new XElement("binding", new XAttribute("template", "TileSquare310x310ImageAndText"),
                new XElement("image", new XAttribute("src", "ms-appdata:///local/" + file)),
                entries.Select(e => new XElement("text", e.Title)))));
            var xml = new Windows.Data.Xml.Dom.XmlDocument();
            xml.LoadXml(tile.ToString());
            TileUpdateManager.CreateTileUpdaterForSecondaryTile(tileId).Update(new TileNotification(xml));
        }

        /// <summary>
        /// A 32-bit BMP file of BGRA pixels, rows top-down (hence the negative height).
        /// </summary>
        static byte[] Bitmap(int width, int height, byte[] pixels)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write((ushort)0x4D42);
            w.Write(54 + pixels.Length);
            w.Write(0);
            w.Write(54);
            w.Write(40);
            w.Write(width);
            w.Write(-height);
            w.Write((ushort)1);
            w.Write((ushort)32);
            w.Write(0);
            w.Write(pixels.Length);
            w.Write(2835);
            w.Write(2835);
            w.Write(0L);
            w.Write(pixels);
            return stream.ToArray();
        }
    }
}
