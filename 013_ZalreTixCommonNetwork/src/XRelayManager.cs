using System;
using System.Security.Cryptography.X509Certificates;
using Com.EltaNex.Common.Global;
using MonoTorrent.BEncoding;

namespace ZalreTix.Common.Network
{
    /// <summary>
    /// The relay network's manager as the server reports it to its clients: a snapshot of the
    /// relay's state and whether the relay connection runs. Read as the relay manager by the
    /// monitoring pane; the relay itself runs in the server (a reconnection is asked through the
    /// network service), so the snapshot drives nothing.
    /// </summary>
    [Serializable]
    public class XRelayManager : INetworkManager, IRelayManager
    {
        public XRelayManager(RelayServer relayServer, bool isRunning)
        {
            RelayServer = relayServer;
            IsRunning = isRunning;
        }

        public RelayServer RelayServer { get; private set; }

        public bool IsRunning { get; private set; }

        public bool IsConnected { get { return RelayServer.State == RelayState.Connected; } }

        public DateTime NextConnectionRetry { get { return DateTime.Now.AddSeconds(RelayServer.NextTime); } }

        X509Certificate2 IRelayManager.Certificate { get { return null; } }

        event EventHandler<MonitorErrorArgs> IRelayManager.ConnectionError { add { } remove { } }

        void IRelayManager.ForceReconnect() { throw new NotSupportedException(); }

        void IRelayManager.UpdateRelayConnection(Com.EltaNex.Common.Global.RelayServer relay) { throw new NotSupportedException(); }

        bool IRelayManager.CheckConnectivity() { throw new NotSupportedException(); }

        IBEncodedValue IRelayManager.AskToMeetingPoint(string req, int timeOut) { throw new NotSupportedException(); }
    }
}
