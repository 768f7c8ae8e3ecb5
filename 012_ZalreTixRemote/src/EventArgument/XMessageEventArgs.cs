using System;
using System.Collections.Generic;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.EventArgument
{
    /// <summary>
    /// An instant message sent or received by a peer, as the server sends it to its clients.
    /// </summary>
    [Serializable]
    public class PeerMessageReceivedArgs : EventArgs
    {
        public PeerMessageReceivedArgs(Guid id, Guid from, string content, DateTime dateReceive)
        {
            Id = id;
            From = from;
            Content = content;
            DateReceive = dateReceive;
        }

        public Guid Id { get; private set; }

        public Guid From { get; private set; }

        public string Content { get; private set; }

        public DateTime DateReceive { get; private set; }
    }

    /// <summary>
    /// A message posted to a group.
    /// </summary>
    [Serializable]
    public class GroupMessageReceivedArgs : PeerMessageReceivedArgs
    {
        public GroupMessageReceivedArgs(Guid id, Guid from, string content, DateTime dateReceive, Guid groupId)
            : base(id, from, content, dateReceive)
        {
            GroupId = groupId;
        }

        public Guid GroupId { get; private set; }
    }

    /// <summary>
    /// The peers a discovery session (sid) found, for the peer that asked (pid).
    /// </summary>
    [Serializable]
    public class PeerDiscoveredEventArgs : EventArgs
    {
        public PeerDiscoveredEventArgs(List<XPeer> peers, Guid peerId, Guid sessionId)
        {
            Peers = peers;
            PeerId = peerId;
            SessionId = sessionId;
        }

        public List<XPeer> Peers { get; private set; }

        public Guid PeerId { get; private set; }

        public Guid SessionId { get; private set; }
    }

    /// <summary>
    /// The groups a discovery session (sid) found, for the peer that asked (pid).
    /// </summary>
    [Serializable]
    public class GroupDiscoverEventArgs : EventArgs
    {
        public GroupDiscoverEventArgs(List<XGroup> groups, Guid peerId, Guid sessionId)
        {
            Groups = groups;
            PeerId = peerId;
            SessionId = sessionId;
        }

        public List<XGroup> Groups { get; private set; }

        public Guid PeerId { get; private set; }

        public Guid SessionId { get; private set; }
    }
}
