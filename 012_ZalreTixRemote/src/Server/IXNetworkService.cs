/*
 * Gives one network manager per NetworkType, an ordered and replaceable list of network
 * interfaces, and calls to force a reconnect or refresh connection state.
 */
using System.Collections.Generic;
using ZalreTix.Common.Network;
using Com.EltaNex.Common.Global;

namespace ZalreTix.Remote.Server
{
    public interface IXNetworkService
    {
        void ForceReconnectTo(NetworkType nt);
        INetworkManager GetNetworkManager(NetworkType nt);
        IList<XNetworkInterface> OrderedNetworkInterface { get; set; }
        void RefreshConnectionsState();
        string LastErrorMessage { get;}
    }
}
