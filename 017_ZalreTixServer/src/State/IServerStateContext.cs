using System;
using System.Collections;
using ZalreTix.Remote.Server;
using ZalreTix.Remote.EndPoint;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote;

namespace ZalreTix.Server.State
{
    public interface IServerStateContext
    {        
		/// <summary>
		/// XPermissionService reads this flag to decide whether to accept calls. While it is false,
		/// every call throws RemoteAccessNoReady.
		/// </summary>
		bool RemoteAccessEnabled
		{
			get;
		}

        bool AlreadyRunning
        {
            get;
            set;
        }

        /// <summary>
        /// Lets the host react to states that need input from the user.
        /// </summary>
        event EventHandler<UserActionRequiredArgs> UserActionRequired;
        event EventHandler<WanRegisteringFailedArgs> WanRegisteringFailed;

        /// <summary>
        /// Start the Database
        /// </summary>
        void StartDatabase(string folderPath);

        /// <summary>
        /// Create the database
        /// </summary>
        /// <param name="name"></param>
        /// <param name="email"></param>
        /// <param name="password"></param>
        void CreateDatabase(string name, string email, string description, string dataPath, string password, bool registerWan, bool certify);        

        /// <summary>
        /// Proposes the password to core (to retrieve file encryption key)
        /// </summary>
        /// <param name="password">The local peer password</param>
        void ProposePassword(string password);

        /// <summary>
        /// Is informations right
        /// </summary>
        bool BlockByFireWall
        {
            get;
        }
        /// <summary>
        /// State Info
        /// </summary>
        Hashtable StateInfo
        {
            get;
        }
        /// <summary>
        /// The local directory of file system
        /// </summary>
        string WorkingDirectory
        {
            get;
        }

        string RepositoryDirectory
        {
            get;
        }

        string IncommingDirectory
        {
            get;
        }

        string HistoryDirectory
        {
            get;
        }

        string NotificationsDirectory
        {
            get;
        }


        /// <summary>
        /// The temporary directory of local filesystem
        /// </summary>
        string TemporaryDirectory
        {
            get;
        }

        /// <summary>
        /// The string of connection
        /// </summary>
        string ConnectionString
        {
            get;
        }
        /// <summary>
        /// The path of application
        /// </summary>
        string ApplicationPath
        {
            get;
        }
        /// <summary>
        /// Configuration of server
        /// </summary>
        IServerEndPoint EndPoint
        {
            // The setters are used to wire the server components after the context is constructed.
            set;
            get;
        }

        /// <summary>
        /// Remoting Server
        /// </summary>
        RemoteServer RemoteServer
        {
            get;
            set;
        }
        /// <summary>
        /// Core Server
        /// </summary>
        ICoreServer CoreServer
        {
            // Must be set before services that read it in their constructor, such as
            // XSearchClient, are created.
            set;
            get;
        }

        /// <summary>
        /// Firewall manager
        /// </summary>
        FireWallManager FireWall { get; }

        string LicenseRejectedMessage
        {
            get;
            set;
        }

        /// <summary>
        ///     Handle the event and transit to the new state
        /// </summary>
        /// <param name="transition"></param>
        void OnEvent(Transition transition);

        /// <summary>
        ///     Start to the basement                        
        /// </summary>
        void Start();

        /// <summary>
        /// User Connect
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        void UserConnect(Guid id, string name);

        /// <summary>
        /// Create Event Handlers
        /// </summary>
        event EventHandler CreateEventHandlers;

        #region Restore
        /// <summary>
        /// Profile restore is a two-step sequence: RestoreProfile starts it and Continue resumes
        /// after the step that needs the user.
        /// </summary>
        void RestoreProfile(XPeer peer, string sePath, string password);
        void Continue();
        #endregion
    }
}
