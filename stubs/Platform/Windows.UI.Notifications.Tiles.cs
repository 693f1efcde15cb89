// Plain stand-in for the host's tile updates (Windows.UI.Notifications): the updater records the
// last update sent to each tile, so a run can print it.
using System.Collections.Generic;

namespace Windows.UI.Notifications
{
    public class TileNotification
    {
        public TileNotification(Windows.Data.Xml.Dom.XmlDocument content) { Content = content; }
        public Windows.Data.Xml.Dom.XmlDocument Content { get; }
    }

    public static class TileUpdateManager
    {
        public static TileUpdater CreateTileUpdaterForSecondaryTile(string tileId) { return new TileUpdater(tileId); }
    }

    public class TileUpdater
    {
        /// <summary>Tile id -> the last update it got in this process.</summary>
        public static readonly Dictionary<string, TileNotification> LastUpdates = new Dictionary<string, TileNotification>();
        readonly string tileId;
        internal TileUpdater(string tileId) { this.tileId = tileId; }
        public void Update(TileNotification notification) { lock (LastUpdates) LastUpdates[tileId] = notification; }
    }
}
