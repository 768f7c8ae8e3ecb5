using System;
using System.Collections.Generic;

using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server.TimeBomb;

namespace ZalreTix.Remote.Server
{
    using Com.EltaNex.Common.Global;

    /// <summary>
    /// Type of an event raised by the server.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Sent to clients and plug-ins as an int through PingClient; values are implicit, so add
        /// new values only at the end.
        /// </summary>
        WorkingDirectoryNotFound,
        WrongPassword,
        FireWallBlock,
        StartUpComplete,
        PeerMessageReceived,

        PeerConfMessageReceived,

        GroupMessageReceived,

        PeerDataChanged,
        PeerStateChanged,
        PeerTriggeredStateChanged,
        NetworkChanged,
        ConnectivityChanged,
        PeerMessageDeleted,

        PeerMessageSent,
        PeerDeleted,
        PeerDiscovered,

        FileFragmentReceived,

        PeerAcceptRemote,

        PeerAcceptationRequest,
        PeerCreatedOrModified,
        GroupDiscovered,
        GroupCreated,
        GroupDeleted,

        GroupStateChanged,

        GroupDataChanged,
        GroupPeerJoined,
        GroupLeaved,
        GroupPeerJoinAsked,
        GroupPeerRevoked,
        GroupPeerUnrevoked,
        GroupDelegationChanged,

        FolderCreatedOrModified,

        FolderDataChanged,
        FolderDeleted,
        FolderDestroyed,
        FolderUndeleted,
        FolderMoved,

        DocumentCreatedOrModified,
        DocumentDataChanged,
        DocumentCheckedIn,
        
        DocumentConflictsFound,
        DocumentDeleted,
        ReleaseChanged,
        ReleaseDeleted,
        ReleaseReused,

        DocumentIndexed,

        DocumentUndeleted,
        DocumentCheckedOut,
        DocumentCheckedOutCancelled,
        DocumentMoved,

        UpdateAvailable,
        DocumentDestroyed,

        /// <summary>
        /// Raised when the server is closing.
        /// </summary>
        ServerIsClosing,

        /// <summary>
        /// A user try to disable us and the state is invalid.
        /// </summary>
        InvalidState,

        /// <summary>
        /// Server usage for this machine has expired.
        /// </summary>
        HasExpired,

        /// <summary>
        /// Special event sent on server startup.
        /// </summary>
        StartUpCompleteExpiresIn,

        /// <summary>
        /// Licence events, alongside HasExpired and InvalidState.
        /// </summary>
        LicenseRequired,

        ValidationSuccess,

        /// <summary>
        /// LicenseRejectedMessage holds the matching text.
        /// </summary>
        RelayLicenseRejected,

        ChangedLicenseValidationStatus,
        TimeBombExpired,
        TimeBombInvalidState,
        PersonalLicenseExpired,
        LicenseRejected,
        EVT_USER_TRIAL_NERROR_INSTALL,
        Firewall_Required_For_Wan,
        PasswordRequired,
        SettingsChanged,
        ProgressChanged,
        ProgressEvent,
        IndexNotify,
        ValidationConflictsFound,
        ReceiveMessage,
        PeerConnectivityChanged,
        PeerMessageChanged,
        PeerModified,
        GroupPeerLeaved,
        GroupDiscoverComplete,
        NewClientUpdateAvailable,
        StateChanged,
        Created,
        Deleted,
        Joined,
        Leaved,
        NameChanged,
        MessageReceived,
        DelegationChanged,
        PeerAcceptRequest,
        PeerJoinAsked,
        PeerRevoked,
        PeerRevokeAnnuled,
        UserAcceptationRequest,
        UserAcceptedRemote,
        UserDataChanged,
        UserDeleted,
        UserModified,
        UserStateChanged,
        XConfMessageReceived,
        XDocumentChanged,
        XDocumentCheckedIn,
        XPeerCreationOrbitaryModification,
        AfterConferenceMessageSentOrReceived,
        DiscoverGroup,

        /// <summary>
        /// Names the server (017), the clients (011, 015) and the plug-ins (014) use beside the
        /// ones above; these thirteen are other spellings of events above (the server tells its
        /// start, a trial ending soon or ended, its closing by the last four).
        /// </summary>
        WrongPassWord = WrongPassword,
        FireWallBlocked = FireWallBlock,
        StartUpCompleted = StartUpComplete,
        Document_ConflictsFound = DocumentConflictsFound,
        Document_Indexed = DocumentIndexed,
        Document_Moved = DocumentMoved,
        DocumentCheckOutCancelled = DocumentCheckedOutCancelled,
        DocumentCreated = DocumentCreatedOrModified,
        XDelegationChanged = GroupDelegationChanged,
        ServerStarted = StartUpComplete,
        VersionExpiresSoon = StartUpCompleteExpiresIn,
        VersionExpired = HasExpired,
        ClientStopping = ServerIsClosing,
        // the newer monitoring pane's name of the network change the server tells (a relay state, a monitor error)
        ConnectivityError = NetworkChanged,
        // the server's name of a peer's change of state (online or not), the pane's PeerStateChanged
        PeerOnlineStatusChanged = PeerStateChanged,
    }

    /// <summary>
    /// FireWall Service.
    /// </summary>
    /// <example>
    /// <code>
    /// fireWallService.UnBlock();
    /// </code>
    /// </example>
    public interface IFireWallService
    {
        /// <summary>
        /// Checks if the server is not blocked by a firewall software. 
        /// </summary>
        /// <value>
        /// True, if no firewall is blocking outputs..
        /// </value>
        bool PathThrough{ get;}

        /// <summary>
        /// Removes the path from a firewall software that blocks outputs.
        /// </summary>
        void UnBlock(object state);
    }

    /// <summary>
    /// Summary description for XIRemoteServer.
    /// </summary>
    public interface IRemoteServer : IDisposable
    {
        /// <summary>
        /// Contract served through remoting; every member is a cross-process call.
        /// </summary>
        IXAppConfigManager AppConfigManager { get;  }

        IXNetworkService XNetworkService { get; }

        IXPeerMonitor XPeerMonitor { get; }

        IXPeerService PeerService { get; }

        IXGroupService GroupService{ get; }
        
        IXLicenseService LicenseService { get; }
        
        IXSearchClient SearchClient { get; }

        /// <summary>
        /// Reports transfer progress.
        /// </summary>
        IXFileTransfertService FileTransfertService { get; }
        
        /// <summary>
        /// General facts about the server's own data.
        /// </summary>
        IXData DataService { get; }

        IXUpdateService UpdateService { get; }

        /// <summary>
        /// UnRegisters the specified client id.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        void UnRegister(Guid clientId);


        /// <summary>
        /// Registers the specified client.
        /// </summary>
        /// <param name="client">The client.</param>
        void Register(RemoteClientObserver client);

        /// <summary>
        /// Registers the specified url.
        /// </summary>
        /// <param name="url">The URL.</param>
        void Register(string url);

        /// <summary>
        /// Gets the clients.
        /// </summary>
        /// <value>The clients.</value>
        IList<RemoteClientObserver> Clients { get;}

        /// <summary>
        /// Gets the permission service.
        /// </summary>
        /// <value>The permission service.</value>
        IXPermissionService PermissionService { get; }

        /// <summary>
        /// Gets the folder service.
        /// </summary>
        /// <value>The folder service.</value>
        IXFolderService FolderService { get; }

        /// <summary>
        /// Gets the date time manager.
        /// </summary>
        /// <value>The date time manager.</value>
        IXTimeBombManager TimeBombManager { get; }

        /// <summary>
        /// Gets the document service.
        /// </summary>
        /// <value>The document service.</value>
        IXDocumentService DocumentService { get; }

        /// <summary>
        /// Merge configuration.
        /// </summary>
        IMergeConfigManager MergeConfigManager { get; }

        /// <summary>
        /// The path selector
        /// </summary>
        IXPathSelector PathSelecor { get; }

        /// <summary>
        /// Unlock the storage with the specified password.
        /// </summary>
        /// <param name="password"></param>
        void ProposeStoragePassword(string password);

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop();

        /// <summary>
        /// Starts the database.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        void StartDatabase(string folderPath);

        /// <summary>
        /// Restores the profile.
        /// </summary>
        /// <param name="peer">The peer.</param>
        /// <param name="sePath">The se path.</param>
        /// <param name="password">The password.</param>
        void RestoreProfile(XPeer peer, string sePath, string password);

        /// <summary>
        /// Reads a peer profile from a file, using the password.
        /// </summary>
        XPeer LoadProfileFromFile(string profilePath, string password);

        /// <summary>
        /// Releases server resources; separate from Stop.
        /// </summary>
        void FreeResources();

        /// <summary>
        /// Creates the database.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="email">The email.</param>
        /// <param name="description">The description.</param>
        /// <param name="dataPath">The data path.</param>
        /// <param name="password">The password.</param>
        /// <param name="registerWan">if set to <c>true</c> [register wan].</param>
        string CreateDatabase(string name, string email, string description, string dataPath, string password, bool registerWan, bool certify);

        /// <summary>
        /// Pings this instance.
        /// </summary>
        void Ping();

        /// <summary>
        /// Text for a rejected licence.
        /// </summary>
        string LicenseRejectedMessage { get; }

        /// <summary>
        /// Traces the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">The args.</param>
        void TraceMessage(string message, params string[] args);

        /// <summary>
        /// Continues after a pause.
        /// </summary>
        void Continue();
    }
}
