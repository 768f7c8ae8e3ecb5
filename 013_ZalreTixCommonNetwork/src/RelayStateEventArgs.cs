using System;
using Com.EltaNex.Common.Global;

namespace ZalreTix.Common.Network
{
    /// <summary>
    /// The relay's state as the newer client shows it (the monitoring pane): the relay server as
    /// the server reports it, with its message and next try.
    /// </summary>
    public class RelayStateEventArgs : EventArgs
    {
        public RelayStateEventArgs(RelayServer relayServer, RelayState state)
        {
            RelayServer = relayServer;
            State = state;
        }

        public RelayServer RelayServer { get; private set; }

        public RelayState State { get; private set; }
    }
}
