/*
 * Manages the local peer and the known peers: creating, loading, deleting and restoring them,
 * discovery, acceptation requests and responses, profile changes and instant messages.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.Server
{
    public interface IXPeerService
    {
        Guid LocalDbPeerId { get; }
        void CommitLocally(Dto.XPeer peer);
        Dto.XPeer UnDelete(System.Guid peerId);
        bool IsKnownPeer(Guid peerId);
        Dto.XPeer CreatePeer(Guid pid, string name, string email, string description, string publicKey);
        /// <summary>
        /// Unlike the overload above, this one takes no peer id and no public key.
        /// </summary>
        Dto.XPeer CreatePeer(string name, string email, string description);
        void DiscoverPeersOnLan(Guid sid, string pat);
        /// <summary>
        /// LAN discovery returns nothing, while WAN discovery returns the peers found, so the two
        /// cannot be used the same way.
        /// </summary>
        IList<Dto.XPeer> DiscoverPeersOnWan(Guid sid, string pat);
        XInstantMessage LoadMessageById(Guid messageId);
        void ChangeProfileInfo(Guid id, string name, string email, string description, byte[] picture);
        void SendAccepationRequest(Dto.XPeer peer, string message);
        void SendAcceptationResponse(Guid id, bool response, bool force);
        void SaveProfile(string fileName, string password);
        void DeleteLocally(Guid peerId);
        IList<XInstantMessage> GetReceivedMessages(Guid peerId);
        IList<XInstantMessage> GetSentMessages(Guid peerId);
        void DeleteMessage(Guid mid);
        int BelongsToGroups(Guid peerId);
        void SendMessage(Guid pid, string message);
        /// <summary>
        /// This overload sends one message to a list of peer ids together with a cid.
        /// </summary>
        void SendMessage(Guid cid, IList<Guid> pids, string message);
        Dto.XPeer LoadPeerById(Guid pid);
        /// <summary>
        /// The refresh flag is passed as given, and the one-argument form takes none.
        /// </summary>
        Dto.XPeer LoadPeerById(Guid pid, bool refresh);
        IList<Dto.XPeer> GetKnownPeers();
        Dto.XPeer GetLocalPeer();
        bool CheckCertification(Guid pid);
        bool AskForCertification();
    }
}
