/*
 * Enumerates transport states and statuses and three DLNA service interfaces.
 */
namespace LanbeLix
{
    public enum TransportState { None, Playing, Stopped }
    public enum TransportStatus { OK }
    public enum DLNAInterface
    {
        RenderingControl,
        ConnectionManager,
        AVTransport
    }
}
