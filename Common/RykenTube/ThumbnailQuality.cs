namespace RykenTube
{
    /// <summary>
    /// A video thumbnail's size on the site: Low "default" (120x90), Medium "mqdefault" (320x180),
    /// High "hqdefault" (480x360).
    /// </summary>
    public enum ThumbnailQuality
    {
        Low,
        Medium,
        High
    }
}
