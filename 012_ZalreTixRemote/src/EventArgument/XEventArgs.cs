using System;
using System.Collections.Generic;
using Com.EltaNex.Common.GroupService;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.EventArgument
{
    /// <summary>
    /// Serializing these arguments also serializes Peer and Tag, so Tag must hold a serializable
    /// object or null.
    /// </summary>
    [Serializable]
    public class XPeerEventArgs : EventArgs
    {
        /// <summary>
        /// The shorter constructors default Creation to false and Tag to null.
        /// </summary>
        public XPeerEventArgs(XPeer peer) : this(peer, false, null) { }
        public XPeerEventArgs(XPeer peer, bool creation) : this(peer, creation, null) { }

        public XPeerEventArgs(XPeer peer, bool creation, object tag)
        {
            Peer = peer;
            Creation = creation;
            Tag = tag;
        }

        public XPeer Peer { get; private set; }
        public bool Creation { get; private set; }
        public object Tag { get; private set; }
    }

    [Serializable]
    public class XConfMessageArgs : EventArgs
    {
        public XConfMessageArgs(Guid fromPeer, Guid toPeer, Guid conferenceId, List<Guid> peers, string message)
        {
            FromPeer = fromPeer;
            ToPeer = toPeer;
            ConferenceId = conferenceId;
            // The list is stored as given, so later changes by the caller show through Peers.
            Peers = peers;
            Message = message;
        }

        public Guid FromPeer { get; private set; }
        public Guid ToPeer { get; private set; }
        public Guid ConferenceId { get; private set; }
        public List<Guid> Peers { get; private set; }
        public string Message { get; private set; }
    }

    [Serializable]
    public class XDocumentEventArgs : EventArgs
    {
        public XDocumentEventArgs(XFolder folder, XDocument document, XPeer peer, string message)
        {
            Folder = folder;
            Document = document;
            Peer = peer;
            Message = message;
        }

        public XFolder Folder { get; private set; }
        public XDocument Document { get; private set; }
        public XPeer Peer { get; private set; }
        public string Message { get; private set; }
    }

    [Serializable]
    public class XDocumentMovedEventArgs : XDocumentEventArgs
    {
        public XDocumentMovedEventArgs(XFolder folder, XFolder destination, XDocument document, XPeer peer, string message)
            : base(folder, document, peer, message)
        {
            Destination = destination;
        }

        public XFolder Destination { get; private set; }
    }

    [Serializable]
    public class XDocumentCheckedInOutArgs : XDocumentEventArgs
    {
        /// <summary>
        /// The base receives a null folder and gets the comment as its Message. Folder is therefore
        /// always null here, and Message always equals Comment.
        /// </summary>
        public XDocumentCheckedInOutArgs(XDocument document, XPeer peer, string comment, Guid previousReleaseId, XRelease release)
            : base(null, document, peer, comment)
        {
            Comment = comment;
            PreviousReleaseId = previousReleaseId;
            Release = release;
        }

        public string Comment { get; private set; }
        public Guid PreviousReleaseId { get; private set; }
        public XRelease Release { get; private set; }
    }

    [Serializable]
    public class XDocumentConflictsFoundArgs : XDocumentEventArgs
    {
        /// <summary>
        /// Folder, Peer and Message inherited from the base are always null for this event; only
        /// Document, Conflicts and Release carry values.
        /// </summary>
        public XDocumentConflictsFoundArgs(XDocument document, IList<XRelease> conflicts, XRelease release)
            : base(null, document, null, null)
        {
            Conflicts = conflicts;
            Release = release;
        }

        public IList<XRelease> Conflicts { get; private set; }
        public XRelease Release { get; private set; }
    }

    [Serializable]
    public class XReleaseChangedArgs : EventArgs
    {
        public XReleaseChangedArgs(XRelease release)
        {
            Release = release;
        }

        public XRelease Release { get; private set; }
    }

    [Serializable]
    public class XReleaseDeletedArgs : XReleaseChangedArgs
    {
        /// <summary>
        /// Adds nothing to its base, so only the type tells a deletion from a change. A handler
        /// that tests for XReleaseChangedArgs also matches this type, so it must test for the
        /// derived type first.
        /// </summary>
        public XReleaseDeletedArgs(XRelease release) : base(release) { }
    }

    [Serializable]
    public class XProgressEventArgs : EventArgs
    {
        public XProgressEventArgs(Guid id, int progress, XDocument document)
        {
            Id = id;
            Progress = progress;
            Document = document;
        }

        /// <summary>The release being received.</summary>
        public Guid Id { get; private set; }
        public int Progress { get; private set; }
        public XDocument Document { get; private set; }
    }

    [Serializable]
    public class XFolderEventArgs : EventArgs
    {
        public XFolderEventArgs(XPeer peer, XFolder folder)
        {
            Peer = peer;
            Folder = folder;
        }

        public XPeer Peer { get; private set; }
        public XFolder Folder { get; private set; }
    }

    [Serializable]
    public class XFolderCreateOrModifiedEventArgs : XFolderEventArgs
    {
        public XFolderCreateOrModifiedEventArgs(XPeer peer, XFolder folder, XFolder parent) : base(peer, folder)
        {
            Parent = parent;
        }

        public XFolder Parent { get; private set; }
    }

    [Serializable]
    public class XGroupEventArgs : EventArgs
    {
        public XGroupEventArgs(XGroup group, XPeer peer, string message, XGroupState state)
        {
            Group = group;
            Peer = peer;
            Message = message;
            State = state;
        }

        public XGroup Group { get; private set; }
        public XPeer Peer { get; private set; }
        public string Message { get; private set; }
        public XGroupState State { get; private set; }
    }

    [Serializable]
    public class XGroupPeerRevokedArgs : EventArgs
    {
        public XGroupPeerRevokedArgs(XGroup group, XPeer peer, XPeer revokedByPeer, string message)
        {
            Group = group;
            Peer = peer;
            RevokedByPeer = revokedByPeer;
            Message = message;
        }

        public XGroup Group { get; private set; }
        public XPeer Peer { get; private set; }
        public XPeer RevokedByPeer { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>A peer asks to join or leave a group (Order), under the request id.</summary>
    [Serializable]
    public class XGroupPeerJoinAsked : EventArgs
    {
        public XGroupPeerJoinAsked(XGroup group, XPeer peer, string message, XGroupAction order, Guid requestId)
        {
            Group = group;
            Peer = peer;
            Message = message;
            Order = order;
            RequestId = requestId;
        }

        public XGroup Group { get; private set; }
        public XPeer Peer { get; private set; }
        public string Message { get; private set; }
        public XGroupAction Order { get; private set; }
        public Guid RequestId { get; private set; }
    }

    [Serializable]
    public class XDelegationChangedArgs : EventArgs
    {
        public XDelegationChangedArgs(ChangeType typeOfChange, XPeer peer, XDelegation delegation, Exception exceptionThrown)
        {
            // ADD maps to Create and REMOVE maps to Delete. Every other value of the group
            // service's ChangeType becomes Unknown.
            ChangeType = typeOfChange == Com.EltaNex.Common.GroupService.ChangeType.ADD ? XChangeType.Create
                : typeOfChange == Com.EltaNex.Common.GroupService.ChangeType.REMOVE ? XChangeType.Delete : XChangeType.Unknown;
            Peer = peer;
            Delegation = delegation;
            ExceptionThrown = exceptionThrown;
        }

        public XChangeType ChangeType { get; private set; }
        public XPeer Peer { get; private set; }
        public XDelegation Delegation { get; private set; }
        public Exception ExceptionThrown { get; private set; }
    }
}
