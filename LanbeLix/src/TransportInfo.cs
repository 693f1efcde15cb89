/*
 * Pairs a transport state with a transport status.
 */
namespace LanbeLix
{
    public class TransportInfo
    {
        public TransportState State;
        public TransportStatus Status;
    }
}
