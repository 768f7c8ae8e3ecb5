using System;
using System.Collections.Generic;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.EventArgument
{
    /// <summary>
    /// An instant message sent, received or deleted (the server sends ReceiveMessage, MessageSent, MessageDeleted).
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
    /// A message sent to a whole group.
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
    /// Groups a peer answered to a discovery the client started with SourceId.
    /// </summary>
    [Serializable]
    public class GroupDiscoverEventArgs : EventArgs
    {
        public GroupDiscoverEventArgs(IList<XGroup> groups, Guid fromPeerId, Guid sourceId)
        {
            Groups = groups;
            FromPeerId = fromPeerId;
            SourceId = sourceId;
        }

        public IList<XGroup> Groups { get; private set; }
        public Guid FromPeerId { get; private set; }
        public Guid SourceId { get; private set; }
    }

    /// <summary>
    /// Peers found by a discovery the client started with SourceId.
    /// </summary>
    [Serializable]
    public class PeerDiscoveredEventArgs : EventArgs
    {
        public PeerDiscoveredEventArgs(IList<XPeer> peers, Guid fromPeerId, Guid sourceId)
        {
            Peers = peers;
            FromPeerId = fromPeerId;
            SourceId = sourceId;
        }

        public IList<XPeer> Peers { get; private set; }
        public Guid FromPeerId { get; private set; }
        public Guid SourceId { get; private set; }
    }
}
