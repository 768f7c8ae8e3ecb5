namespace SEInterfaces.Remotable
{
    using System.Collections.Generic;

    /// <summary>
    /// Kinds of change pushed to listeners; the args dictionary carries the details for each kind.
    /// </summary>
    public enum RemoteFSEventType
    {
        /// <summary>
        /// Destroyed and deleted are separate values from the bin's point of view, so handlers must
        /// not treat them as one.
        /// </summary>
        DocumentDestroyed,
        DocumentCreated,
        DocumentDeleted,
        DocumentUndelete,
        DocumentMoved,
        DocumentChanged,
        DocumentCheckIn,
        ReleaseChanged,
        ReleaseDeleted,
        DocumentCheckOut,
        NewReleaseValidated,
        DocumentCheckOutCancelled,
        FolderMoved,
        FolderUndeleted,
        FolderDeleted,
        FolderCreatedOrModified,
        FolderChanged,
        FolderDataChanged,
        /// <summary>
        /// The list variants report many folders in one event.
        /// </summary>
        FolderDeleteList,
        FolderMoveList,
        FolderDestroyed,
        GroupDataChanged,
        GroupPeerUnrevoked,
        GroupPeerRevoked,
        GroupPeerJoined,
        GroupChanged,
        GroupStateChanged,
        GroupDeleted,
        GroupPeerLeaved,
        GroupRefresh,
        GroupEmptyBin,
        GroupWelcomePeer
    }

    /// <summary>
    /// Delegate behind IRemoteDocumentService.RemoteFSEvent.
    /// </summary>
    public delegate void RemoteFSEventHandle(RemoteFSEventType eventType, Dictionary<string, object> args);
}
