using System;

namespace ZalreTix.Common.Network
{
    /// <summary>
    /// The relay network's manager as the server reports it to its clients: a snapshot of the
    /// relay's state and whether the relay connection runs.
    /// </summary>
    [Serializable]
    public class XRelayManager : INetworkManager
    {
        public XRelayManager(RelayServer relayServer, bool isRunning)
        {
            RelayServer = relayServer;
            IsRunning = isRunning;
        }

        public RelayServer RelayServer { get; private set; }

        public bool IsRunning { get; private set; }
    }
}
