using System;
using Com.DrareNor.Network.Message;

namespace Com.EltaNex.Common.MessageProcessor
{
    /// <summary>
    /// The multicast handler only brings the multicast remoting calls of the LAN into the
    /// NetworksManager (Process); it sends nothing itself (NetworkUsage.Limited): Send and
    /// SendToGroup answer false, so the NetworksManager hands the message to its other networks.
    /// </summary>
    public partial class MulticastNetHandler
    {
        public bool CheckActivity()
        {
            return m_nc.IsConnected;
        }

        public bool Send(Guid pid, INetMessage msg)
        {
            return false;
        }

        public bool SendToGroup(Guid gid, INetMessage msg)
        {
            return false;
        }
    }
}
