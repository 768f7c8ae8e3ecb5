/*
 * Lets remote callers act on the peer networking layer through the static PeerMonitor and
 * NetworkConfiguration state. It can force a relay reconnect, take a snapshot of relay status,
 * read or set the order of network interfaces, and report the last error. Only NetworkType.Relay
 * is handled: ForceReconnectTo ignores other types, and GetNetworkManager throws
 * NotSupportedException for them.
 */
namespace ZalreTix.Server
{
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using Com.EltaNex.Common.Global;
    using Com.EltaNex.Common.Network;
    using ZalreTix.Common.Network;
    using ZalreTix.Remote.Server;
    using ZalreTix.Server.State;

    class XNetworkService : XBaseService, IXNetworkService
    {
        public XNetworkService(IServerStateContext context)
            : base(context)
        { }

        public void ForceReconnectTo(NetworkType nt)
        {
            switch (nt)
            {
                case NetworkType.Relay:
                    PeerMonitor.RelayManager.ForceReconnect();
                    break;

                default:
                    break;
            }
        }

        public INetworkManager GetNetworkManager(NetworkType nt)
        {
            switch (nt)
            {
                case NetworkType.Relay:
                    IRelayManager m = PeerMonitor.RelayManager;

                    Com.EltaNex.Common.Global.RelayServer svr = PeerMonitor.RelayState.RelayServer;
                    // With no relay server known, an empty RelayServer is used, but it still
                    // carries the current message, state and next time below.
                    ZalreTix.Common.Network.RelayServer state = svr != null ?
                        new ZalreTix.Common.Network.RelayServer(svr.IP, svr.Port, svr.Name) :
                        new ZalreTix.Common.Network.RelayServer();

                    state.Message = PeerMonitor.RelayState.Message;
                    state.State = PeerMonitor.RelayState.State;
                    state.NextTime = PeerMonitor.RelayState.NextTime;

                    // The result is built from values read at this moment plus the running flag,
                    // not from the manager object itself.
                    XRelayManager xm = new XRelayManager(state, m.IsRunning);

                    return xm;

                default:
                    throw new System.NotSupportedException();
            }
        }

        public IList<XNetworkInterface> OrderedNetworkInterface
        {
            get
            {
                List<NetworkInterface> configIntfsList = new List<NetworkInterface>();
                foreach (NetworkInterface intf in NetworkConfiguration.InterfacesList)
                {
                    configIntfsList.Add(intf); //No Copy
                }

                // OrderNetworkInt arranges this list, and the loop below reads it afterwards, so
                // the returned wrappers follow that order.
                NetworkConfiguration.OrderNetworkInt(configIntfsList);

                List<XNetworkInterface> list = new List<XNetworkInterface>();
                foreach (NetworkInterface n in configIntfsList)
                {
                    list.Add(XNetworkInterface.CreateFromNetworkInterface(n));
                }
                return list;
            }
            set
            {
                // A null list is ignored. Otherwise only each interface's Id is passed on, in list
                // order, so the given order sets the active interface order.
                if (value == null)
                    return;

                string[] ids = new string[value.Count];
                for (int i = 0; i < value.Count; ++i)
                    ids[i] = value[i].Id;

                NetworkConfiguration.OrderActiveNetworkInt(ids);
            }
        }

        public void RefreshConnectionsState()
        {
            PeerMonitor.RefreshConnectionsState();
        }

        public string LastErrorMessage
        {
            get
            {
                // Returns an empty string rather than null when no error is recorded.
                return PeerMonitor.LastError != null ?
                    PeerMonitor.LastError.Message : string.Empty;
            }
        }
    }
}
