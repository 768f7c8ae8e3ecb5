/*
 * Handlers attempt a message on a peer connection and return a bool.
 */
namespace Com.EltaNex.Common.P2P
{
    public interface IP2PMessageHandler
    {
        bool TryHandleMessage(PeerConnection connection);
    }
}
