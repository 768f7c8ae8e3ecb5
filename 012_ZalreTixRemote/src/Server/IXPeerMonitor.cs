/*
 * Answers whether groups and peers are known and whether a peer is connected or available on a
 * given network type, and registers or unregisters a public key on the WAN.
 */
using System;
using ZalreTix.Common.Network;
using Com.EltaNex.Common.Global;

namespace ZalreTix.Remote.Server
{
    public interface IXPeerMonitor
    {
        bool IsKnownGroup(Guid groupId);
        bool IsKnownPeer(Guid peerId);
        bool IsConnected(Guid pid, NetworkType nt);
        bool IsAvailableOn(Guid pid, NetworkType nt);
        bool IsPeerDirectlyConnected(Guid pid);
        /// <summary>
        /// The nullable result gives null as a third answer besides true and false.
        /// </summary>
        bool? IsRegisterOnWeb(Guid id);
        string LastErrorMessage { get; }

        bool RegisterOnWan(string publicKey, string name, string email, string description);
        void UnRegisterOnWan(string publicKey);
    }
}
