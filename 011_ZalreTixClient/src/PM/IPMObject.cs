using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote.Dto;
using System.Drawing;
using ZalreTix.Remote;

namespace ZalreTix.Client.PM
{
    /// <summary>
    /// PM business object
    /// </summary>
    public interface IPMObject : IDisposable
    {
        /// <summary>
        /// a flag whether the object is a folder
        /// </summary>
        bool IsFolder { get; }
        /// <summary>
        /// triggered when the object must be reloaded
        /// </summary>
        event EventHandler Reload;
        /// <summary>
        /// the parent's id
        /// </summary>
        Guid ParentId { get; }
        /// <summary>
        /// the object's color
        /// </summary>
        Color ForeColor { get; }
        /// <summary>
        /// the object's font style
        /// </summary>
        FontStyle FontStyle { get; }
        /// <summary>
        /// flag for the font of the object
        /// </summary>
        bool FontStyleIsChangeable { get; }
        /// <summary>
        /// rename
        /// </summary>
        /// <param name="newName">new name</param>
        /// <returns>false if the new name is not suitable</returns>
        bool Rename(string newName);
        /// <summary>
        /// update the object
        /// </summary>
        /// <param name="style">update style</param>
        void Update(PMObjectUpdateStyle style);
        /// <summary>
        /// true if deleted
        /// </summary>
        bool IsDeleted { get; }
        /// <summary>
        /// grouping types for the list
        /// </summary>
        IEnumerable<string> GetListGroupingTypes();
        /// <summary>
        /// flag for grouping
        /// </summary>
        bool UseListGrouping { get; }
        /// <summary>
        /// object description
        /// </summary>
        string Description { get; }
        /// <summary>
        /// the remote object
        /// </summary>
        IXObject Object { get; }
        /// <summary>
        /// support a "can do" attribute/function
        /// </summary>
        /// <param name="attribute">attribute to be proof</param>
        /// <returns>true if the attribute is true</returns>
        bool SupportAttribute(SEItemAttribute attribute);
        /// <summary>
        /// displayed name
        /// </summary>
        string Name { get; }
        /// <summary>
        /// real name
        /// </summary>
        string RealName { get; }
        /// <summary>
        /// Execute a verb/command for the object
        /// </summary>
        /// <param name="verb">the verb</param>
        /// <param name="nodes">selected objects</param>
        /// <param name="state">verb arguments</param>
        void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state);
        /// <summary>
        /// context menus
        /// </summary>
        IList<PMMenu> GetContextMenus(IList<IPMObject> objects);
        /// <summary>
        /// dynamic menus
        /// </summary>
        IList<PMMenu> GetDynamicMenus(IList<IPMObject> objects);
        /// <summary>
        /// icon information
        /// </summary>
        PMIconInfo IconInfo { get; }
        /// <summary>
        /// true if the object can be deleted
        /// </summary>
        bool CanDelete { get; }
        /// <summary>
        /// true if locked
        /// </summary>
        bool IsLocked { get; }
        /// <summary>
        /// tooltip text
        /// </summary>
        string InfoTip { get; }
        /// <summary>
        /// the object's id
        /// </summary>
        Guid Id { get; }
        /// <summary>
        /// The flag for browsing the object
        /// </summary>
        bool Browsable { get; }
        /// <summary>
        /// grouping name
        /// </summary>
        string ListGroupName { get; }
        /// <summary>
        /// full path
        /// </summary>
        string FullPath { get; }
        /// <summary>
        /// maximum name length
        /// </summary>
        int MaximumNameSize { get; }
        /// <summary>
        /// unique key
        /// </summary>
        string Key { get; }
        /// <summary>
        /// the related item node
        /// </summary>
        IUpdatable ItemNode { get; set; }
        /// <summary>
        /// the group's id
        /// </summary>
        Guid GroupId { get; }
        /// <summary>
        /// user data
        /// </summary>
        object Tag { get; set; }
    }

    /// <summary>
    /// PM contact type
    /// </summary>
    public interface IPMPeer : IPMObject, IDisposable
    {
        /// <summary>
        /// peer public key
        /// </summary>
        string PublicKey { get; }
        /// <summary>
        /// peer email
        /// </summary>
        string Email { get; }
        /// <summary>
        /// true if certified user
        /// </summary>
        bool IsCertified { get; }
        /// <summary>
        /// peer profile for panel
        /// </summary>
        IProfileInfoPanel InfoPanel { get; }

        /// <summary>
        /// Characteristics of the peer as held by the remote object.
        /// </summary>
        XPeerCharacteristics Characteristics { get; }
    }

    /// <summary>
    /// panel to View user profile
    /// </summary>
    public interface IProfileInfoPanel
    {
        /// <summary>
        /// Panel title
        /// </summary>
        string Title { get; }
        /// <summary>
        /// Icon name for panel
        /// </summary>
        string ImageName { get; }
        /// <summary>
        /// Show or hide user name field
        /// </summary>
        bool UserName { get; }
        /// <summary>
        /// Show or hide user description field
        /// </summary>
        bool Description { get; }
        /// <summary>
        /// Show or hide the buttun to backup use profile
        /// </summary>
        bool BackUpProfile { get; }
        /// <summary>
        /// Show or hide the buttun to modify use profile
        /// </summary>
        bool ModifyProfile { get; }
        /// <summary>
        /// Show or hide the buttun to renew acceptance request
        /// </summary>
        bool RenewAcceptationRequest { get; }
        /// <summary>
        /// Show or hide the buttun to accpet or refuse the contact
        /// </summary>
        bool AcceptOrRefuseContact { get; }
        /// <summary>
        /// The time bomb message
        /// </summary>
        string TimeBombMessage { get; }
        /// <summary>
        /// the peer configuration
        /// </summary>
        bool WorkingDirectory { get; }
        /// <summary>
        /// the peer configuration
        /// </summary>
        bool WanRegistered { get; }
        /// <summary>
        /// the peer configuration
        /// </summary>
        bool LanRegistered { get; }
        /// <summary>
        /// Show or hide the buttun to add to my contact list
        /// </summary>
        bool AddToMyContacts { get; set;}
        /// <summary>
        /// Show or hide the buttun to cancel the refused action
        /// </summary>
        bool CancelRefuse { get; set; }
    }

    /// <summary>
    /// Icon name, these names don't represent the icon file names
    /// </summary>
    public enum IconName
    {
        /// <summary>
        /// none
        /// </summary>
        None = 1,
        /// <summary>
        /// user normal icon : blue head picture
        /// </summary>
        UserNormal,
        /// <summary>
        /// grey head picture
        /// </summary>
        UserNormalOffline,
        /// <summary>
        /// question mark
        /// </summary>
        UserAcceptionRequest,
        /// <summary>
        /// question mark down blue head
        /// </summary>
        UserAcceptionPending,
        /// <summary>
        /// group normal icon : blue group
        /// </summary>
        GroupNormal,
        /// <summary>
        /// group icon with lock
        /// </summary>
        GroupConfidential,
        /// <summary>
        /// group icon with office
        /// </summary>
        GroupModerated,
        /// <summary>
        /// Red X icon
        /// </summary>
        GroupDeleted,
        /// <summary>
        /// grey group
        /// </summary>
        GroupNormalDeleted,
        /// <summary>
        /// grey group with office
        /// </summary>
        GroupModerateDeleted,
        /// <summary>
        /// grey lock
        /// </summary>
        GroupConfidentialDeleted,
        /// <summary>
        /// question mark
        /// </summary>
        Question,
        /// <summary>
        /// lock
        /// </summary>
        Lock,
        /// <summary>
        /// message
        /// </summary>
        Messages,
        /// <summary>
        /// closed message
        /// </summary>
        MessageClosed,
        /// <summary>
        /// closed folder
        /// </summary>
        GroupContent,
        /// <summary>
        /// folder
        /// </summary>
        Groups,
        /// <summary>
        /// bullet with red cross
        /// </summary>
        BulletDelete,
        /// <summary>
        /// white point with (1)
        /// </summary>
        InfoUser,
        /// <summary>
        /// Blue head with red hat
        /// </summary>
        UserDelegate,
        /// <summary>
        /// grey Blue head with red hat
        /// </summary>
        UserDelegateOffline,
        /// <summary>
        /// Blue head with office  caohat
        /// </summary>
        UserModerator,
        /// <summary>
        /// grey lue head with office  caohat
        /// </summary>
        UserModeratorOffline,
        /// <summary>
        /// grey Blue head with red hat and red cross
        /// </summary>
        UserDelegateRefused,
        /// <summary>
        /// grey Blue head with office hat and red cross
        /// </summary>
        ModeratorRefused,
        /// <summary>
        /// grey blue head  and red cross
        /// </summary>
        UserRefused,
        /// <summary>
        /// profile
        /// </summary>
        Profile,
        /// <summary>
        /// closed folder
        /// </summary>
        Folder,
        /// <summary>
        /// back citera
        /// </summary>
        BackFolder,
        /// <summary>
        /// red point check out other pp
        /// </summary>
        ConflictCheckOut,
        /// <summary>
        /// red point
        /// </summary>
        ConflictComming,
        /// <summary>
        /// check out
        /// </summary>
        FileCheckout,
        /// <summary>
        /// File icon for a synchronized document.
        /// </summary>
        FileSync,
        /// <summary>
        /// File icon for a document that is synchronized and deleted.
        /// </summary>
        FileSyncAndDeleted,
        /// <summary>
        /// File icon for a document in conflict.
        /// </summary>
        FileInConflict,
        /// <summary>
        /// File icon for a deleted document.
        /// </summary>
        FileDeleted,
        /// <summary>
        /// Plain file icon.
        /// </summary>
        File,
        /// <summary>
        /// User icon for a contact refused by the other side.
        /// </summary>
        UserRefuseRemote,
        /// <summary>
        /// User icon for a contact refused locally.
        /// </summary>
        UserRefuse,
        /// <summary>
        /// Icon for a validated conflict.
        /// </summary>
        ConflictValidated,
        /// <summary>
        /// Icon for a validated release.
        /// </summary>
        ReleaseValidated,
        /// <summary>
        /// Icon for a merged release that is in conflict.
        /// </summary>
        MergedInConflict,
        /// <summary>
        /// Icon for a release in quarantine.
        /// </summary>
        ReleaseQuarantine,
        /// <summary>
        /// Icon for a merged release.
        /// </summary>
        ReleaseMerged,
        /// <summary>
        /// Icon for the recycle bin root.
        /// </summary>
        RecycleBin,
        /// <summary>
        /// The names the members and releases use for the icons above.
        /// </summary>
        User = UserNormal, UserOnline = UserNormal, UserOffline = UserNormalOffline,
        Moderator = UserModerator, ModeratorDisconnected = UserModeratorOffline, UserDelegateDisconnected = UserDelegateOffline,
        ValidatedRelease = ReleaseValidated, CheckedOutRelease = FileCheckout,
        /// <summary>
        /// The names the Explorer extension (015) uses: its group icons and document overlays.
        /// No state of the client gives the file-sum overlay.
        /// </summary>
        GroupDeletedNormal = GroupNormalDeleted, GroupDeletedModerated = GroupModerateDeleted,
        GroupDeletedConfidential = GroupConfidentialDeleted, GroupUnknown = Question, GroupLocked = Lock,
        check_out = FileCheckout, synchro = FileSync, sync_deleted = FileDeleted, sync_del_definitifly = FileSyncAndDeleted,
        conflict_synchro_open = FileInConflict, synchro_process = ConflictComming, synchro_conflict = ConflictCheckOut,
        sync_updated = ReleaseValidated, sync_valideted_conflict = MergedInConflict, sync_deleted_quarantine = ReleaseQuarantine,
        synchro_draft = ReleaseMerged, sync_update_file_sum,
    }

    /// <summary>
    /// OpeningOptions enum
    /// </summary>
    [Flags]
    public enum OpeningOptions : int
    {
        /// <summary>
        /// unknown 
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// readonly
        /// </summary>
        ReadOnly = 1 << 0,
        /// <summary>
        /// readwrite
        /// </summary>
        ReadWrite = 1 << 1,
        /// <summary>
        /// open by
        /// </summary>
        OpenWith = 1 << 2,
        /// <summary>
        /// open form disk
        /// </summary>
        OpenLastComplete = 1 << 3
    }

    /// <summary>
    /// Cross application command 
    /// </summary>
    public enum PMMenuVerb : int
    {
        /// <summary>
        /// None Verb
        /// </summary>
        None,
        /// <summary>
        /// Refresh Verb
        /// </summary>
        Refresh,
        /// <summary>
        /// New group Verb
        /// </summary>
        NewGroup,
        /// <summary>
        /// sort Verb
        /// </summary>
        Sort,
        /// <summary>
        /// Find groups Verb
        /// </summary>
        FindGroups,
        /// <summary>
        /// Find users Verb
        /// </summary>
        FindUsers,
        /// <summary>
        /// Conference Verb
        /// </summary>
        Conference,
        /// <summary>
        /// Show check out files Verb
        /// </summary>
        ShowCheckOutFiles,
        /// <summary>
        /// Configuration Verb
        /// </summary>
        Configuration,
        /// <summary>
        /// Notifications Verb
        /// </summary>
        Notifications,
        /// <summary>
        /// Notifications log Verb
        /// </summary>
        NotificationsLog,
        /// <summary>
        /// Transfert in progress Verb
        /// </summary>
        TransfertInProgress,
        /// <summary>
        /// Monitoring Verb
        /// </summary>
        Monitoring,
        /// <summary>
        /// Bug report Verb
        /// </summary>
        BugReport,
        /// <summary>
        /// Send message to contact Verb
        /// </summary>
        SendMsgToContact,
        /// <summary>
        /// Answer message Verb
        /// </summary>
        AnswerMessage,
        /// <summary>
        /// Group properties Verb
        /// </summary>
        GroupProperties,
        /// <summary>
        /// Join group Verb
        /// </summary>
        JoinGroup,
        /// <summary>
        /// Leave group Verb
        /// </summary>
        LeaveGroup,
        /// <summary>
        /// Delegate moderation Verb
        /// </summary>
        DelegateModeration,
        /// <summary>
        /// Archive Verb
        /// </summary>
        Archive,
        /// <summary>
        /// message Verb
        /// </summary>
        SendMsgToGroup,
        /// <summary>
        /// new folder Verb
        /// </summary>
        NewFolder,
        /// <summary>
        /// add files Verb
        /// </summary>
        AddFiles,
        /// <summary>
        /// Paste Verb
        /// </summary>
        Paste,
        /// <summary>
        /// File properties Verb
        /// </summary>
        FileProperties,
        /// <summary>
        /// Open readonly Verb
        /// </summary>
        OpenFileReadOnly,
        /// <summary>
        /// file checkout Verb
        /// </summary>
        FileCheckOut,
        /// <summary>
        /// Print Verb
        /// </summary>
        Print,
        /// <summary>
        /// File history Verb
        /// </summary>
        FileHistory,
        /// <summary>
        /// File open with Verb
        /// </summary>
        FileOpenWith,
        /// <summary>
        /// Merge conflict releases Verb
        /// </summary>
        MergeConflictReleases,
        /// <summary>
        /// Send sequest to synchronize documennt Verb
        /// </summary>
        SynchronizeDocuments,
        /// <summary>
        /// Synchronize Document Verb
        /// </summary>
        ForczalreTixhronization,
        /// <summary>
        /// Synchronize Folder Verb
        /// </summary>
        ForceFolderSynchronization,
        /// <summary>
        /// Undo checkout Verb
        /// </summary>
        UndoCheckOut,
        /// <summary>
        /// Comment release Verb
        /// </summary>
        CommentRelease,
        /// <summary>
        /// validate release Verb
        /// </summary>
        ValidateRelease,
        /// <summary>
        /// Merge a release Verb
        /// </summary>
        MergeSelectedRelease,
        /// <summary>
        /// Empty bin Verb
        /// </summary>
        EmptyBin,
        /// <summary>
        /// Revoke user Verb
        /// </summary>
        RevokeUser,
        /// <summary>
        /// New Item Verb
        /// </summary>
        NewItem,
        /// <summary>
        /// Destroy Verb
        /// </summary>
        Destroy,
        /// <summary>
        /// Undelete Verb
        /// </summary>
        Undelete,
        /// <summary>
        /// Send to Verb
        /// </summary>
        SendTo,
        /// <summary>
        /// Mark as read Verb
        /// </summary>
        MarkAsRead,
        /// <summary>
        /// Find file Verb
        /// </summary>
        FindFiles,
        /// <summary>
        /// Search releases Verb
        /// </summary>
        SearchReleases,
        /// <summary>
        /// Add to search index Verb
        /// </summary>
        AddToIndex,
        /// <summary>
        /// Remove from search index Verb
        /// </summary>
        RemoveFromIndex,
        /// <summary>
        /// Renew acceptation request
        /// </summary>
        RenewAcceptanceRequest,
        /// <summary>
        /// Add the user to my contact list
        /// </summary>
        AddToMyContacts,
        /// <summary>
        /// Save profile
        /// </summary>
        SaveProfile,
        /// <summary>
        /// Send accepation a response
        /// </summary>
        SendAcceptationResponse,
        /// <summary>
        /// delete
        /// </summary>
        Delete,
        /// <summary>
        /// confirm joining a group
        /// </summary>
        ConfirmJoinGroup,
        /// <summary>
        /// rollback the joining a group
        /// this functionality is provided to protect the group content, because the group content will replay the group state
        /// to keep the value in memory, we need to destroy it
        /// </summary>
        RollbackJoinGroup,
        /// <summary>
        /// The Explorer extension's (015) own items: remove a history or check-out node from the view.
        /// </summary>
        DelCheckOut, HistoryRemove, EXTERNAL_DELETE,
        /// <summary>
        /// The names the Explorer extension (015) uses for destroying items of the recycle bin.
        /// </summary>
        PrivateDelete = Destroy, DeletePermamentlyMultivaluedVerb = Destroy,
    }

    /// <summary>
    /// Update the PMObject from local memory or remote connection
    /// </summary>
    [Flags]
    public enum PMObjectUpdateStyle : int
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// populate
        /// </summary>
        populate = 0x0001,
        /// <summary>
        /// selectTreeNode
        /// </summary>
        selectTreeNode = 0x0002,
        /// <summary>
        /// The names 009's window reads.
        /// </summary>
        UpdateChildren = populate, SetCurrent = selectTreeNode
    }

    /// <summary>
    /// SEItemNodeType enumeration
    /// </summary>
    public enum SEItemNodeType
    {
        /// <summary>
        /// contact
        /// </summary>
        Contact,
        /// <summary>
        /// contacts
        /// </summary>
        Contacts,
        /// <summary>
        /// document
        /// </summary>
        Document,
        /// <summary>
        /// folder
        /// </summary>
        Folder,
        /// <summary>
        /// GroupContent
        /// </summary>
        GroupContent,
        /// <summary>
        /// member
        /// </summary>
        Member,
        /// <summary>
        /// Members
        /// </summary>
        Members,
        /// <summary>
        /// Group
        /// </summary>
        Group,
        /// <summary>
        /// Message
        /// </summary>
        Message,
        /// <summary>
        /// Messages
        /// </summary>
        Messages,
        /// <summary>
        /// MessagesReceived
        /// </summary>
        MessagesReceived,
        /// <summary>
        /// MessagesSent
        /// </summary>
        MessagesSent,
        /// <summary>
        /// NotSyncDocuments
        /// </summary>
        NotSyncDocuments,
        /// <summary>
        /// Profile
        /// </summary>
        Profile,
        /// <summary>
        /// Release
        /// </summary>
        Release,
        /// <summary>
        /// WorkingGroups
        /// </summary>
        WorkingGroups,

        /// <summary>
        /// root for trash
        /// </summary>
        RecycleBin,
        /// <summary>
        /// inner nodes for trash
        /// </summary>
        TrashFile,
        /// <summary>
        /// inner nodes for trash
        /// </summary>
        TrashDirectory,

        /// <summary>
        /// simple text
        /// </summary>
        SimpleText,

        /// <summary>
        /// HistoryRoot
        /// </summary>
        History,
        /// <summary>
        /// Checkout files group
        /// </summary>
        CheckOutFiles,
         /// <summary>
        /// NotSyncDocuments
        /// </summary>
        NotSyncDocument,


        /// <summary>
        /// Node that shows an information message.
        /// </summary>
        InfoMessage,
        /// <summary>
        /// A group's members offered for picking, and peers found by a search.
        /// </summary>
        PickingList, Peers,
        /// <summary>
        /// The names the Explorer extension (015) writes and reads its nodes under.
        /// </summary>
        FILE = Document, FolderType = Folder, GroupNode = Group, MessageNode = Message,
        NotZalreTixDocument = NotSyncDocument, Proj2home = RecycleBin, TrashDocument = TrashFile,
        TrashDocumentType = TrashFile, TrashFolderType = TrashDirectory, DocumentVersion = History,
        CHECK_OUTS = CheckOutFiles, CheckOutsType = CheckOutFiles,
        /// <summary>
        /// The names 009's window uses.
        /// </summary>
        TrashBin = RecycleBin, WorkingGroupRoot = WorkingGroups, MessageRoot = Messages, ContactRoot = Contacts,
        SentMessages = MessagesSent, ReceivedMessages = MessagesReceived, CheckOutDocument = CheckOutFiles, Working = Members,
    }
}
