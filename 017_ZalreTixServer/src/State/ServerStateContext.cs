using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EndPoint;
using ZalreTix.Remote.Server;
using ZalreTix.Server.State.Concrete;

namespace ZalreTix.Server.State
{
    /// <summary>
    /// The server's startup state machine. Each state does its step and fires a transition; the
    /// table below names the state it leads to, which then gets the same transition:
    /// <code>
    /// New            OK → Begin (publish "Server")      AlreadyRunning → Stopping
    /// Begin          Registered → PrimaryLayerInit (mapping, object space, where SEDB.sdf is)
    /// PrimaryLayerInit  OK → PrimaryLayerEnd            NOK → WaitingForSEPath
    /// WaitingForSEPath  OK (StartDatabase) → PrimaryLayerEnd
    ///                CreateDabase → CreatingDatabase    RestoreProfile → RestoringProfile
    /// CreatingDatabase, RestoringProfile  OK → PrimaryLayerEnd
    /// PrimaryLayerEnd   OK → ConnectingStorage (open SEDB.sdf, upgrade the schema)
    /// ConnectingStorage OK → ContentManagerInit (repository folder)
    ///                WrongPassword → WaitingPassword    FireWallBlocked → FireWall
    /// WaitingPassword   ProfilePassword → ConnectingStorage
    /// FireWall       Start → ConnectingStorage
    /// ContentManagerInit OK → SEComponentInit (core services, local peer)
    /// SEComponentInit   Start → VerifyLicense           PeerNotFound → WaitingForSEPath
    /// VerifyLicense  Start → Started (time bomb, plug-ins, networking)
    /// any state      Abort → Stopping
    /// </code>
    /// SEComponentInit fires nothing when it succeeds: the context then hands the core services
    /// to the core server, lets the remote server hook their events and fires Start.
    /// </summary>
    public class ServerStateContext : IServerStateContext
    {
        /// <summary>
        /// Built once and shared by every context. States are singletons, so rows are keyed by
        /// StateType. The table is never written after CreateTable returns, which is why lookups
        /// read it without further care.
        /// </summary>
        private static readonly Dictionary<ServerStateType, Dictionary<TransitionName, ServerState>> table = CreateTable();

        private readonly object sync = new object();
        private readonly Hashtable stateInfo = new Hashtable();
        private ServerState state;
        private RemoteServer remoteServer;

        public event EventHandler<UserActionRequiredArgs> UserActionRequired;
        public event EventHandler<WanRegisteringFailedArgs> WanRegisteringFailed;
        public event EventHandler CreateEventHandlers;

        private static Dictionary<ServerStateType, Dictionary<TransitionName, ServerState>> CreateTable()
        {
            var t = new Dictionary<ServerStateType, Dictionary<TransitionName, ServerState>>();
            // Creates a state's row on first use. A repeated (from, name) pair replaces the
            // earlier target instead of failing.
            Action<ServerState, TransitionName, ServerState> add = (from, name, to) =>
            {
                if (!t.ContainsKey(from.StateType)) t[from.StateType] = new Dictionary<TransitionName, ServerState>();
                t[from.StateType][name] = to;
            };
            add(NewState.Instance, TransitionName.OK, BeginState.Instance);
            add(NewState.Instance, TransitionName.AlreadyRunning, StoppingState.Instance);
            add(BeginState.Instance, TransitionName.Registered, PrimaryLayerInitializingState.Instance);
            add(PrimaryLayerInitializingState.Instance, TransitionName.OK, PrimaryLayerEndInitState.Instance);
            add(PrimaryLayerInitializingState.Instance, TransitionName.NOK, WaitingForSEPathState.Instance);
            add(WaitingForSEPathState.Instance, TransitionName.OK, PrimaryLayerEndInitState.Instance);
            add(WaitingForSEPathState.Instance, TransitionName.CreateDabase, CreatingDatabaseState.Instance);
            add(WaitingForSEPathState.Instance, TransitionName.RestoreProfile, RestoringProfileState.Instance);
            add(CreatingDatabaseState.Instance, TransitionName.OK, PrimaryLayerEndInitState.Instance);
            add(RestoringProfileState.Instance, TransitionName.OK, PrimaryLayerEndInitState.Instance);
            add(PrimaryLayerEndInitState.Instance, TransitionName.OK, ConnectingStorage.Instance);
            add(ConnectingStorage.Instance, TransitionName.OK, ContentManagerInitState.Instance);
            add(ConnectingStorage.Instance, TransitionName.WrongPassword, WaitingPasswordState.Instance);
            add(ConnectingStorage.Instance, TransitionName.FireWallBlocked, FireWallState.Instance);
            add(WaitingPasswordState.Instance, TransitionName.ProfilePassword, ConnectingStorage.Instance);
            add(FireWallState.Instance, TransitionName.Start, ConnectingStorage.Instance);
            add(ContentManagerInitState.Instance, TransitionName.OK, SEComponentInitState.Instance);
            add(SEComponentInitState.Instance, TransitionName.Start, VerifyLicenseState.Instance);
            add(SEComponentInitState.Instance, TransitionName.PeerNotFound, WaitingForSEPathState.Instance);
            add(VerifyLicenseState.Instance, TransitionName.Start, StartedState.Instance);
            return t;
        }

        /// <summary>
        /// The state the context is in (New before Start).
        /// </summary>
        public ServerState State
        {
            // The field is null until Start, so readers see New instead of null.
            get { return state ?? NewState.Instance; }
        }

        public bool AlreadyRunning { get; set; }

        public bool RemoteAccessEnabled
        {
            get { return State.RemoteAccessEnabled; }
        }

        public bool BlockByFireWall
        {
            get { return State is FireWallState; }
        }

        public Hashtable StateInfo
        {
            get { return stateInfo; }
        }

        public string WorkingDirectory
        {
            // Null until se_path is stored, for example by StartDatabase. Until then every
            // directory property below throws ArgumentNullException from Path.Combine.
            get { return stateInfo["se_path"] as string; }
        }

        public string RepositoryDirectory
        {
            get { return Path.Combine(WorkingDirectory, ".repository"); }
        }

        public string IncommingDirectory
        {
            get { return Path.Combine(WorkingDirectory, "incoming"); }
        }

        public string HistoryDirectory
        {
            get { return Path.Combine(WorkingDirectory, "history"); }
        }

        public string NotificationsDirectory
        {
            get { return Path.Combine(WorkingDirectory, "notifications"); }
        }

        public string TemporaryDirectory
        {
            get { return Path.Combine(WorkingDirectory, "temp"); }
        }

        public string ConnectionString
        {
            get { return stateInfo["cnt_string"] as string; }
        }

        public string ApplicationPath { get; set; }

        public IServerEndPoint EndPoint { get; set; }

        public RemoteServer RemoteServer
        {
            get { return remoteServer; }
            set
            {
                remoteServer = value;
                PriroroRemoteServer server = value as PriroroRemoteServer;
                // Gives a PriroroRemoteServer a reference back to this context; other server types
                // are stored without one.
                if (server != null) server.Context = this;
            }
        }

        public ICoreServer CoreServer { get; set; }

        public FireWallManager FireWall
        {
            get { return FireWallManager.Instance; }
        }

        public string LicenseRejectedMessage { get; set; }

        /// <summary>
        /// Runs the machine from New.
        /// </summary>
        public void Start()
        {
            // BaseDirectory is only the fallback, so a path set before Start is kept.
            ApplicationPath = ApplicationPath ?? AppDomain.CurrentDomain.BaseDirectory;
            // New is entered directly with Start, bypassing the table, because the table has no
            // row leading into New.
            Enter(NewState.Instance, new Transition(TransitionName.Start));
        }

        /// <summary>
        /// Leads from the current state along the transition; one the table does not name for
        /// the state is ignored (a client asking out of turn).
        /// </summary>
        public void OnEvent(Transition transition)
        {
            ServerState next;
            lock (sync)
            {
                // Abort bypasses the table and reaches Stopping from any state, including one with
                // no row.
                if (transition.Name == TransitionName.Abort)
                    next = StoppingState.Instance;
                else
                {
                    Dictionary<TransitionName, ServerState> row;
                    // A transition the current state has no entry for is logged and dropped, and
                    // no exception is thrown.
                    if (!table.TryGetValue(State.StateType, out row) || !row.TryGetValue(transition.Name, out next))
                    {
                        Trace.WriteLine(string.Format("|Ctx> no transition {0} from {1}", transition.Name, State.StateType));
                        return;
                    }
                }
            }
            // Entered outside the lock, so other threads calling OnEvent are not held up while a
            // state does its step. That step may itself fire further transitions.
            Enter(next, transition);
        }

        private void Enter(ServerState next, Transition transition)
        {
            ServerState previous;
            lock (sync)
            {
                previous = state;
                state = next;
            }
            // Handlers move only when the state actually changes. Re-entering the same state, as
            // Continue does, keeps exactly one subscription, so each event is forwarded once.
            if (previous != null && previous != next)
            {
                previous.UserActionRequired -= state_UserActionRequired;
                previous.WanRegisteredFailed -= state_WanRegisteredFailed;
                previous.CreateEventHandlers -= state_CreateEventHandlers;
            }
            if (previous != next)
            {
                next.UserActionRequired += state_UserActionRequired;
                next.WanRegisteredFailed += state_WanRegisteredFailed;
                next.CreateEventHandlers += state_CreateEventHandlers;
            }
            Trace.WriteLine(string.Format("|Ctx> {0} --{1}--> {2}", previous == null ? "" : previous.StateType.ToString(), transition.Name, next.StateType));
            // The state's step may call OnEvent again, so by the time this returns the context can
            // already be in a later state.
            next.OnEvent(this, transition);

            // If state still equals next, SEComponentInit fired nothing, which means it succeeded.
            // Had it fired PeerNotFound, state would already be WaitingForSEPath and this block
            // would be skipped.
            if (next is SEComponentInitState && state == next)
            {
                CoreServer.GroupService = Com.EltaNex.Common.GroupService.GroupServiceSingleton.Get();
                CoreServer.FolderService = Com.EltaNex.Common.FolderService.FolderServiceSingleton.Get();
                // Must follow the FolderService assignment, because it sets the root on the
                // instance just fetched.
                CoreServer.FolderService.RootPath = WorkingDirectory;
                CoreServer.DocumentService = Com.EltaNex.Common.DocumentService.DocumentServiceSingleton.Get();
                // The services are assigned before the event handlers are created so that
                // subscribers find them in place. Start is fired only afterwards, leading to
                // VerifyLicense.
                state_CreateEventHandlers(this, EventArgs.Empty);
                OnEvent(new Transition(TransitionName.Start));
            }
        }

        public void UserConnect(Guid id, string name)
        {
            State.UserConnect(id, name, this);
        }

        /// <summary>
        /// A client names the folder that holds the profile's SEDB.sdf.
        /// </summary>
        public void StartDatabase(string folderPath)
        {
            string file = Path.Combine(folderPath, "SEDB.sdf");
            // Throws before touching stateInfo, so a missing file leaves both the paths and the
            // state unchanged.
            if (!File.Exists(file)) throw new FileNotFoundException("Database not found", file);
            stateInfo["se_path"] = folderPath;
            stateInfo["cnt_string"] = file;
            // In a state with no OK row the new paths are kept but the transition is dropped.
            OnEvent(new Transition(TransitionName.OK));
        }

        public void CreateDatabase(string name, string email, string description, string dataPath, string password, bool registerWan, bool certify)
        {
            Transition t = new Transition(TransitionName.CreateDabase);
            t.Parameters.Add(new TransitionParameter("name", name));
            t.Parameters.Add(new TransitionParameter("email", email));
            t.Parameters.Add(new TransitionParameter("description", description));
            t.Parameters.Add(new TransitionParameter("data_path", dataPath));
            t.Parameters.Add(new TransitionParameter("password", password));
            t.Parameters.Add(new TransitionParameter("wan_reg", registerWan));
            t.Parameters.Add(new TransitionParameter("peer_certif", certify));
            OnEvent(t);
        }

        public void RestoreProfile(XPeer peer, string sePath, string password)
        {
            Transition t = new Transition(TransitionName.RestoreProfile);
            // The peer must not be null, because its Name is read just below.
            t.Parameters.Add(new TransitionParameter("peer", new XObjectCreator().CreatePeer(peer)));
            t.Parameters.Add(new TransitionParameter("name", peer.Name));
            t.Parameters.Add(new TransitionParameter("data_path", sePath));
            t.Parameters.Add(new TransitionParameter("password", password));
            t.Parameters.Add(new TransitionParameter("wan_reg", false));
            OnEvent(t);
        }

        public void ProposePassword(string password)
        {
            Transition t = new Transition(TransitionName.ProfilePassword);
            t.Parameters.Add(new TransitionParameter("profile_password", password));
            OnEvent(t);
        }

        /// <summary>
        /// Runs the current state again with Start (a licence was installed, the firewall opened).
        /// </summary>
        public void Continue()
        {
            // Re-runs the current state without the table. It is the same state, so the handlers
            // are not subscribed again.
            Enter(State, new Transition(TransitionName.Start));
        }

        private void state_UserActionRequired(object sender, UserActionRequiredArgs e)
        {
            // Copied to a local so that an unsubscribe on another thread between the null check
            // and the call cannot leave a null delegate.
            var h = UserActionRequired;
            if (h != null) h(this, e);
        }

        private void state_WanRegisteredFailed(object sender, WanRegisteringFailedArgs e)
        {
            var h = WanRegisteringFailed;
            if (h != null) h(this, e);
        }

        private void state_CreateEventHandlers(object sender, EventArgs e)
        {
            var h = CreateEventHandlers;
            if (h != null) h(this, e);
        }
    }
}
