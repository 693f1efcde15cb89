// Plain stand-in for the host's secondary tiles (Windows.UI.StartScreen): pinning keeps the tile
// in this process's list of pinned tiles, which FindAllAsync returns.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.UI.StartScreen
{
    public class SecondaryTile
    {
        /// <summary>The host's pinned tiles, oldest first; a test may clear it.</summary>
        public static readonly List<SecondaryTile> Pinned = new List<SecondaryTile>();

        public SecondaryTile(string tileId) { TileId = tileId; }
        public string TileId { get; set; }
        public string Arguments { get; set; }

        /// <summary>Pins the tile (the host asks no one); a tile of the same id is replaced.</summary>
        public Task<bool> RequestCreateAsync()
        {
            lock (Pinned)
            {
                Pinned.RemoveAll(t => t.TileId == TileId);
                Pinned.Add(this);
            }
            return Task.FromResult(true);
        }

        public static Task<IReadOnlyList<SecondaryTile>> FindAllAsync()
        {
            lock (Pinned)
                return Task.FromResult<IReadOnlyList<SecondaryTile>>(Pinned.ToList());
        }
    }
}
