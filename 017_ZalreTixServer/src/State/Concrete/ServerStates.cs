using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using ZalreTix.Remote;
using ZalreTix.Remote.EndPoint;
using ZalreTix.Remote.Plugin;
using ZalreTix.Remote.Server;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.PeerService;

namespace ZalreTix.Server.State.Concrete
{
    /// <summary>
    /// Represents the state where the server is published.
    /// </summary>
    class BeginState : ServerState
    {
        static readonly BeginState instance = new BeginState();

        public static ServerState Instance { get { return instance; } }

        public override ServerStateType StateType
        {
            get { return ServerStateType.Begin; }
        }

        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            Trace("Before registering the server");
            ((ServerStateContext)context).ApplicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            EndPointFactory factory = EndPointFactory.CreateFactory(EndPointType.Remoting);
            IServerEndPoint endPoint = factory.CreateServerEndPoint();
            endPoint.Publish(context.RemoteServer, "Server");
            context.EndPoint = endPoint;

            Trace("Server registered");
            context.OnEvent(new Transition(TransitionName.Registered));
        }
    }

    /// <summary>
    /// Represents the state where the storage is opened.
    /// </summary>
    class ConnectingStorage : ServerState
    {
        static readonly ConnectingStorage instance = new ConnectingStorage();

        int numberOfTries;

        private ConnectingStorage() { }

        public static ConnectingStorage Instance { get { return instance; } }

        public override ServerStateType StateType
        {
            get { return ServerStateType.ConnectingStorage; }
        }

        public override void UserConnect(Guid id, string name, IServerStateContext context)
        {
            if (!context.FireWall.IsUnBlocked && !context.FireWall.PassThrough)
                OnUserActionRequired(new UserActionRequiredArgs(Guid.Empty, EventType.FireWallBlocked));
            else
                base.UserConnect(id, name, context);
        }

        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            if (!context.FireWall.IsUnBlocked && !context.FireWall.PassThrough)
            {
                context.OnEvent(new Transition(TransitionName.FireWallBlocked));
                return;
            }

            try
            {
                numberOfTries++;

                string password = string.Empty;
                if (transition.Name == TransitionName.ProfilePassword)
                    password = transition.Parameters.GetValue("profile_password") as string;

                ZalreTix.Server.Persist.Storage storage = ZalreTix.Server.Persist.Storage.Get();
                storage.InitializeBeforeUse(context.ConnectionString, password);
                Trace("Storage initialized");

                if (!Com.EltaNex.Common.Configuration.AConfigStorage.IsInitialized)
                {
                    Com.EltaNex.Common.Configuration.AConfigStorage.Init(new string[] { "DB" });
                    Com.EltaNex.Common.Configuration.Initializer.Init(Com.EltaNex.Common.Configuration.AConfigStorage.Get());
                }

                Com.EltaNex.Common.Global.Data.IncomingDirectoryPath = context.IncommingDirectory;
                if (!Directory.Exists(Com.EltaNex.Common.Global.Data.IncomingDirectoryPath))
                {
                    DirectoryInfo incoming = Directory.CreateDirectory(Com.EltaNex.Common.Global.Data.IncomingDirectoryPath);
                    incoming.Attributes |= FileAttributes.Hidden;
                }

                Trace("Connecting and init storage OK");
                context.OnEvent(new Transition(TransitionName.OK));
            }
            catch (Exception e)
            {
                if (e is WrongPassword || e is CryptographicException)
                {
                    if (transition.Name == TransitionName.OK)
                    {
                        context.OnEvent(new Transition(TransitionName.WrongPassword));
                    }
                    else
                    {
                        if (numberOfTries > 2)
                            Thread.Sleep(5000);
                        context.OnEvent(new Transition(TransitionName.WrongPassword));
                    }
                }
                else
                {
                    OnAbort(context, e);
                }
            }
        }
    }

    /// <summary>
    /// Represents the state where the content repository is prepared.
    /// </summary>
    class ContentManagerInitState : ServerState
    {
        static readonly ContentManagerInitState instance = new ContentManagerInitState();

        public static ServerState Instance { get { return instance; } }

        public override ServerStateType StateType
        {
            get { return ServerStateType.ContentManagerInit; }
        }

        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            try
            {
                Trace("BEGIN");
                DirectoryInfo repository = new DirectoryInfo(context.RepositoryDirectory);
                if (!repository.Exists)
                {
                    repository.Create();
                    repository = new DirectoryInfo(context.RepositoryDirectory);
                }

                if ((repository.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    repository.Attributes |= FileAttributes.Hidden;

                DbManager.ContentSavePath = context.RepositoryDirectory;
                context.OnEvent(new Transition(TransitionName.OK));
            }
            catch (Exception e)
            {
                OnAbort(context, e);
            }
        }
    }

    /// <summary>
    /// Represents a new instance of the server.
    /// </summary>
    public class NewState : ServerState
    {
        static readonly NewState instance = new NewState();

        public static ServerState Instance { get { return instance; } }

        public override ServerStateType StateType
        {
            get { return ServerStateType.New; }
        }

        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            Trace("New instance");
            bool alreadyRunning = Windows.SingleInstanceHelper.IsAlreadyRunning("Srv");
            context.AlreadyRunning = alreadyRunning;
            context.OnEvent(alreadyRunning ? new Transition(TransitionName.AlreadyRunning) : new Transition(TransitionName.OK));
        }
    }

    /// <summary>
    /// Represents the state where the components and the local peer are initialized.
    /// </summary>
    class SEComponentInitState : ServerState
    {
        static readonly SEComponentInitState instance = new SEComponentInitState();

        public static ServerState Instance { get { return instance; } }

        public override ServerStateType StateType
        {
            get { return ServerStateType.SEComponentInit; }
        }

        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            try
            {
                Trace("Start of SE Components Init");
                Com.EltaNex.Common.Global.Data.LoopBack = false;
                Com.EltaNex.Common.Global.Data.Sniff = false;
                Com.EltaNex.Common.Global.Data.DebugMode = true;
                Com.EltaNex.Common.Global.Data.SyncGap = 40000;

                if (!Directory.Exists(context.HistoryDirectory))
                    Directory.CreateDirectory(context.HistoryDirectory);

                CleanUpIncomingDirectory(Com.EltaNex.Common.Global.Data.IncomingDirectoryPath);

                InitVSS(context);

                IPeer peer = context.StateInfo["peer"] as IPeer;
                if (peer != null)
                {
                    peer.CommitLocally();
                    PeerServiceSingleton.Get().Local = peer;

                    bool wanRegistration = (bool)context.StateInfo["wan_reg"];
                    if (wanRegistration)
                    {
                        try
                        {
                            Com.EltaNex.Common.Global.PeerMonitor.RegisterOnWAN(peer.Name, peer.Email, peer.Description, peer.PublicKey);
                        }
                        catch
                        {
                            OnWanRegistrationFailed(new WanRegisteringFailedArgs(Com.EltaNex.Common.Global.PeerMonitor.LastError == null ? "" : Com.EltaNex.Common.Global.PeerMonitor.LastError.Message));
                        }
                    }

                    if (!string.IsNullOrEmpty(peer.Email) && context.StateInfo.ContainsKey("peer_certif") && (bool)context.StateInfo["peer_certif"])
                    {
                        try
                        {
                            Com.EltaNex.Common.Global.PeerMonitor.CertifyMe(peer.Name, peer.Email);
                        }
                        catch (Exception ex)
                        {
                            Trace(ex.ToString());
                        }
                    }

                    peer.AskFullSync();
                }
                else
                {
                    peer = PeerServiceSingleton.Get().Local;
                    if (peer == null)
                    {
                        Trace("Peer not found in database");
                        DbManager.FreeResources();
                        try
                        {
                            File.Move(Path.Combine(context.WorkingDirectory, "SEDB.sdf"), Path.Combine(context.WorkingDirectory, "SEDB_back.sdf"));
                        }
                        catch
                        {
                        }
                        context.StateInfo["se_path"] = string.Empty;
                        context.OnEvent(new Transition(TransitionName.PeerNotFound));
                        return;
                    }
                }

                Trace("SE components initialized");
            }
            catch (Exception e)
            {
                OnAbort(context, e);
            }
        }

        /// <summary>
        /// Removes the partial downloads left in the incoming directory.
        /// </summary>
        static void CleanUpIncomingDirectory(string incomingDirPath)
        {
            if (incomingDirPath == null)
                return;
            if (!Directory.Exists(incomingDirPath))
                return;

            string[] files = Directory.GetFiles(incomingDirPath);
            foreach (string file in files)
            {
                string extension = Path.GetExtension(file);
                if (extension == ".fresume")
                    Com.EltaNex.Common.ToolBox.FileHelper.SecureFileDelete(file);
                else if (extension == ".dse")
                    Com.EltaNex.Common.ToolBox.FileHelper.SecureFileDelete(file);
            }
        }
    }

    /// <summary>
    /// Represents the running server.
    /// </summary>
    public class StartedState : ServerState
    {
        static readonly StartedState instance = new StartedState();

        public static ServerState Instance { get { return instance; } }

        public override bool RemoteAccessEnabled { get { return true; } }

        public override ServerStateType StateType
        {
            get { return ServerStateType.Started; }
        }

        public override void UserConnect(Guid id, string name, IServerStateContext context)
        {
            bool isValid;
            UserActionRequiredArgs args = ValidateState(context, out isValid);
            args.ClientId = id;
            OnUserActionRequired(args);
        }

        UserActionRequiredArgs ValidateState(IServerStateContext context, out bool isValid)
        {
            isValid = true;
            UserActionRequiredArgs args;
            Com.EltaNex.Common.Configuration.IConfigStorage config = Com.EltaNex.Common.Configuration.AConfigStorage.Get();
            try
            {
                if (!string.IsNullOrEmpty(ZalreTix.Server.License.BlockHelper.Message))
                {
                    context.LicenseRejectedMessage = ZalreTix.Server.License.BlockHelper.Message;
                    context.CoreServer.VirtualSpaceService.StopNetworking();
                    return new UserActionRequiredArgs(Guid.Empty, EventType.LicenseRejected);
                }

                context.RemoteServer.TimeBombManager.SaveLastDate();
                context.RemoteServer.TimeBombManager.Check();

                if (context.RemoteServer.TimeBombManager.HasInvalidState)
                {
                    args = new UserActionRequiredArgs(Guid.Empty, EventType.InvalidState);
                    Trace(" ---------------------- ZalreTix is in Invalid State");
                    isValid = false;
                }
                else if (context.RemoteServer.TimeBombManager.HasExpired)
                {
                    args = new UserActionRequiredArgs(Guid.Empty, EventType.VersionExpired);
                    isValid = false;
                }
                else if (context.RemoteServer.TimeBombManager.IsVersionExpiresIn(context.RemoteServer.TimeBombManager.ExpirationsDays))
                {
                    args = new UserActionRequiredArgs(Guid.Empty, EventType.VersionExpiresSoon);
                }
                else
                {
                    args = new UserActionRequiredArgs(Guid.Empty, EventType.ServerStarted);
                }
            }
            catch (Exception e)
            {
                isValid = false;
                args = new UserActionRequiredArgs(Guid.Empty, EventType.InvalidState);
                Trace(" ---------------------- ZalreTix is in Invalid State : " + e);
            }
            return args;
        }

        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            Trace("STATE = started state");
            bool isValid;
            UserActionRequiredArgs args = ValidateState(context, out isValid);

            if (args.UserAction == EventType.ServerStarted || args.UserAction == EventType.VersionExpiresSoon)
            {
                if (PluginsManager.InitAllPlugins())
                    PluginsManager.LoadAllPlugins(context.RemoteServer);

                try
                {
                    string currVersion = context.RemoteServer.UpdateService.LastUpdateInfo.CurrentVersion;
                    Trace(" ---------------------- ZalreTix (" + currVersion + ") is started");

                    string dbVersion = DbConfig.GetValue("APP_VERSION");
                    if (currVersion != null && string.Compare(dbVersion, currVersion) < 0)
                    {
                        System.Diagnostics.Trace.WriteLine("Launch Update to (" + currVersion + ")");
                        Thread updateThread = new Thread(new ParameterizedThreadStart(delegate(object ctxt)
                        {
                            try
                            {
                                UpdateAction(ctxt as IServerStateContext, currVersion);
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.WriteLine("Exception ex: " + ex);
                            }
                        })) { IsBackground = true };
                        updateThread.Start(context);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Exception UPDATE: " + ex);
                }
            }

            if (isValid)
            {
                Trace("Start networking");
                StartNetworking(context);
                context.RemoteServer.TimeBombManager.StartBombing();
            }

            OnUserActionRequired(args);
        }

        /// <summary>
        /// Starts the peer monitor and the networking as the desktop program does: the monitor
        /// announces the local peer, on which the synchronization takes its relay and starts; once
        /// started, a peer newly monitored is dialled. Then the search engine.
        /// </summary>
        public static void StartNetworking(IServerStateContext context)
        {
            Com.EltaNex.Common.Global.PeerMonitor.Start();
            context.CoreServer.VirtualSpaceService.StartNetworking();
            // then, as the desktop program does once networking runs, the search index in the working folder and its indexing queue
            ((SEInterfaces.SearchEngine.ISearchInitializable)Com.EltaNex.Common.CalneDex.SearchEngine.SearchClientFactory.Intance).Initialize(Path.Combine(context.WorkingDirectory, "index"));
            Com.EltaNex.Common.CalneDex.SearchEngine.SearchClientFactory.Intance.Activate(context.CoreServer.PeerService, context.CoreServer.DocumentService);
            Com.EltaNex.Common.Global.Data.State = Com.EltaNex.Common.Global.Data.SEState.Started;
        }

        void UpdateAction(IServerStateContext state, string currVersion)
        {
            if (state == null)
                return;

            string dbVersion = DbConfig.GetValue("APP_VERSION");
            if (currVersion == null || string.Compare(dbVersion, currVersion) < 0)
            {
                try
                {
                    DbConfig.SetValue("APP_VERSION", currVersion);
                    System.Diagnostics.Trace.WriteLine("Update Process End successfully");
                }
                catch (Exception exUpd)
                {
                    System.Diagnostics.Trace.WriteLine("Update Process Failed: " + exUpd);
                }
            }
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class StoppingState : ServerState
    {
        static readonly ServerState instance = new StoppingState();

        #region Constructors

        private StoppingState() { }

        #endregion Constructors

        #region Singleton

        /*
         * Instance is a data member that is instantiated at load time by calling its default constructor.
         * Instantiation is done by the run-time and is therefore thread safe. 
         * This applies to both managed and unmanaged code.
         */
        public static ServerState Instance
        {
            get { return instance; }
        }

        #endregion Singleton

        #region Properties

        public override ServerStateType StateType
        {
            get { return ServerStateType.Stopping; }
        }

        #endregion Properties

        #region Methods

        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            Exception exception = transition.Parameters.GetValue("exception") as Exception;

#if TRACE
            if (exception != null)
            {
                Trace("Fatal error : {0}",exception);
            }
#endif
            try
            {
                if( context.RemoteServer != null )
                    ((PriroroRemoteServer)context.RemoteServer).DirtyStop();
            }
            catch
            {
            }


#if TRACE
            Trace("ZalreTix is stopped");
#endif

            if( exception != null)
                throw exception;
        }

        #endregion Methods
    }







    /// <summary>
    /// Represents the state where some things are initialized yet 
    /// before any connection. 
    /// </summary>
    class PrimaryLayerEndInitState : ServerState
    {
        static readonly PrimaryLayerEndInitState instance = new PrimaryLayerEndInitState();

        #region Constructor

        public PrimaryLayerEndInitState() { }

        #endregion

        #region Singleton
        /*
         * Instance is a data member that is instantiated at load time by calling its default constructor.
         * Instantiation is done by the run-time and is therefore thread safe. 
         * This applies to both managed and unmanaged code.
         */
        public static ServerState Instance { get { return instance; } }
        #endregion Singleton

        #region Properties

        /// <summary>
        /// 
        /// </summary>
        public override ServerStateType StateType
        {
            get { return ServerStateType.PrimaryLayerEndInitState; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="transition"></param>
        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            try
            {
                Trace("Ending primary layer init");
                Com.EltaNex.Common.Global.Data.SEPath = context.WorkingDirectory;
                context.OnEvent(new Transition(TransitionName.OK));
            }
            catch (Exception e)
            {
                OnAbort(context, e);
            }

        }
        #endregion Methods
    }

    /// <summary>
    /// Represents the database and networking are being initialized.
    /// </summary>
    class PrimaryLayerInitializingState : ServerState
    {
        static readonly PrimaryLayerInitializingState instance = new PrimaryLayerInitializingState();

        #region Singleton
        /// <summary>
        /// Instance is a data member that is instantiated at load time 
        /// by calling its default constructor.
        /// Instantiation is done by the run-time and is therefore thread safe. 
        /// This applies to both managed and unmanaged code.
        /// </summary>
        public static ServerState Instance { get { return instance; } }
        #endregion

        #region Properties

        /// <summary>
        /// Indicates that the Working Directory can be used before the next
        /// state.
        /// </summary>
        public override bool CanChangeWorkingDirectory { get { return true;} }

        /// <summary>
        /// 
        /// </summary>
        public override ServerStateType StateType
        {
            get { return ServerStateType.PrimaryLayerInit; }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="transition"></param>
        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            Trace("begin primary layer init");
            try
            {
                Com.EltaNex.Common.VirtualSpaceService.ObjectServiceSingleton
                    .Init(this.LoadMappingAssembly());

                context.CoreServer.VirtualSpaceService
                    = Com.EltaNex.Common.VirtualSpaceService.VirtualSpaceServiceSingleton.Get();

                context.CoreServer.VirtualSpaceService.InitService();

                // Get the database file.
                string filename = Com.EltaNex.Common.Db.Access.DbManager.ConnectionString;

                string text = Com.EltaNex.Common.Configuration.AppConfigManager.UserDataPath;

                FileInfo fi = new FileInfo(filename);
                if (string.IsNullOrEmpty(text))
                    text = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DATA");

                if (!fi.Exists)
                {
                    filename = Path.Combine(text, "SEDB.sdf");
                    fi = new FileInfo(filename);
                }

                // Store those info
                context.StateInfo["cnt_string"] = filename;
                context.StateInfo["se_path"] = text;

                if (!Directory.Exists(context.WorkingDirectory) || !fi.Exists)
                {
                    context.OnEvent(new Transition(TransitionName.NOK));
                }
                else
                {
                    context.OnEvent(new Transition(TransitionName.OK));
                }
            }
            catch (Exception e)
            {
                OnAbort(context, e);
            }
        }

        /// <summary>
        /// For possible mapping issue, Loading the mapping
        /// in an internal method will explicit the issue
        /// </summary>
        Assembly LoadMappingAssembly()
        {
            try
            {
                return Assembly.Load("mapping");
            }
            catch (Exception ex)
            {
                Trace(String.Format("Cannot load mapping.dll ('{0}' {1}) : \r\n {2}", Path.GetFullPath("mapping.dll"), (File.Exists(Path.GetFullPath("mapping.dll")) ? "" : "not ") + "exists!", ex));
                throw;
            }
        }
        #endregion

    }

}
