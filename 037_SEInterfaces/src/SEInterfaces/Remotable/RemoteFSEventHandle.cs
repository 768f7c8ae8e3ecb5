/*
 * Names the change notifications a remote service raises through RemoteFSEventHandle, such as the
 * document service's RemoteFSEvent; the handler shape matches IRemoteEventListener.UpdateListener,
 * so a listener's method fits the delegate.
 */
namespace SEInterfaces.Remotable
{
    using System.Collections.Generic;

    /// <summary>
    /// The unnumbered run gives DocumentDestroyed 0 through GroupWelcomePeer 31, and DebugInfo
    /// continues at 32, so any member added to that run would collide with it.
    /// </summary>
    public enum RemoteFSEventType
    {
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
        GroupWelcomePeer,
        // names the callers of the other generation use
        DocumentUnCheckOut = DocumentCheckOutCancelled,
        DocumentUndeleted = DocumentUndelete,
        /// <summary>
        /// FOLDER_CREATED and FolderCreated both equal FolderCreatedOrModified, so a handler cannot
        /// tell a creation from a modification by the type alone.
        /// </summary>
        FOLDER_CREATED = FolderCreatedOrModified,
        FolderCreated = FolderCreatedOrModified,
        FOLDER_DELETED = FolderDeleted,
        FOLDER_MOVED = FolderMoved,
        FOLDER_UNDELETED = FolderUndeleted,
        GroupPeerUnRevoked = GroupPeerUnrevoked,
        ReleaseValidated = NewReleaseValidated,
        ROOT_FOLDER_DELETE_LIST = FolderDeleteList,
        ROOT_FOLDER_MOVE_LIST = FolderMoveList,
        ROOT_FOLDER_DESTROYED = FolderDestroyed,
        ROOT_FOLDER_UPDATE = FolderDataChanged,
        // names 036's RemoteGroupService uses
        EMPTY_BIN_GROUP = GroupEmptyBin,
        REFRESH_GROUP = GroupRefresh,
        PEER_LEFT_GROUP = GroupPeerLeaved,
        WELCOME_NEW_PEER = GroupWelcomePeer,
        DELETED_GROUP = GroupDeleted,
        UPDATED_GROUP = GroupStateChanged,
        NEW_PEER_JOIN = GroupPeerJoined,
        /// <summary>
        /// GROUP_CHANGED maps to GroupDataChanged rather than GroupChanged, and UPDATED_GROUP maps
        /// to GroupStateChanged.
        /// </summary>
        GROUP_CHANGED = GroupDataChanged,
        UNREVOKE_PEER_IN_GROUP = GroupPeerUnrevoked,
        REVOKE_PEER_IN_GROUP = GroupPeerRevoked,
        DebugInfo = 32,
        GroupSettingsApplied = 33,
        UrlUpdate = 34
    }

    public delegate void RemoteFSEventHandle(RemoteFSEventType eventType, Dictionary<string, object> args);
}
