using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using ZalreTix.Common.Plugin;
using Com.EltaNex.Common.Global;

namespace ZalreTix.Remote.Server
{
    /// <summary>
    /// Base for the remoted server: holds the registered client observers keyed by id and the
    /// in-process event listeners, and fans server events out to both.
    /// </summary>
    public abstract class RemoteServer : MarshalByRefObject, IRemoteServer
    {
        /// <summary>
        /// Keyed by client id, so one observer per id; re-registering an id replaces the old entry.
        /// </summary>
        private readonly Dictionary<Guid, RemoteClientObserver> listeners = new Dictionary<Guid, RemoteClientObserver>();
        /// <summary>
        /// Plug-in listeners; add and remove are not locked, so register them before events start
        /// flowing.
        /// </summary>
        private readonly List<IEventListener> eventListeners = new List<IEventListener>();
        /// <summary>
        /// Starts unset; Stop sets it, so anything waiting on WaitHandle wakes once the server
        /// stops.
        /// </summary>
        protected readonly ManualResetEvent mre = new ManualResetEvent(false);

        public abstract void StartDatabase(string folderPath);

        public abstract void RestoreProfile(Dto.XPeer peer, string sePath, string password);

        public abstract Dto.XPeer LoadProfileFromFile(string profilePath, string password);

        public abstract void FreeResources();

        public abstract string CreateDatabase(string name, string email, string description, string dataPath, string password, bool registerWan,
            bool certify);

        public abstract string LicenseRejectedMessage { get; }

        /// <summary>
        /// Propose the specified password to unlock to storage.
        /// </summary>
        /// <param name="password"></param>
        public abstract void ProposeStoragePassword(string password);

        /// <summary>Gives access to the firewall services.</summary>
        /// <value>The fire wall service.</value>
        public abstract IFireWallService FireWallService { get; }
        
        public abstract IXInitializer Initializer { get; }

        public abstract IXNetworkService XNetworkService { get; }

        public abstract IXPeerMonitor XPeerMonitor { get; }

        public abstract IXPeerService PeerService { get; }

        public abstract IXFileSystemManager FileSystemManager { get; }

        public abstract IXAppConfigManager AppConfigManager { get; }

        public abstract IXGroupService GroupService { get; }

        public abstract IMergeConfigManager MergeConfigManager { get; }

        public abstract IXLicenseService LicenseService { get; }

        public abstract IXSearchClient SearchClient { get; }

        public abstract IXFolderService FolderService { get; }

        public abstract TimeBomb.IXTimeBombManager TimeBombManager { get; }

        public abstract IXDocumentService DocumentService { get; }

        public abstract IXData DataService { get; }

        public abstract IXUpdateService UpdateService { get; }

        public abstract IXFileTransfertService FileTransfertService { get; }

        public abstract IXPermissionService PermissionService { get; }

        public abstract IXPathSelector PathSelecor { get; }

        /// <summary>
        /// Returning null gives the remoted object an infinite lease, so clients keep their proxy
        /// for the life of the process.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        protected void Trace(string message, params object[] args)
        {
            // The message goes through String.Format, so literal braces in it must be doubled or
            // the call throws.
            System.Diagnostics.Trace.WriteLine(String.Format(message, args));
        }

        /// <summary>
        /// Called when a client is registered, normally with the Register method.
        /// Making something with the client can be done here.
        /// </summary>
        /// <param name="client"></param>
        public abstract void OnClientRegistered(RemoteClientObserver client);
        #region IRemoteServer Members

        /// <summary>
        /// Registers the specified client.
        /// </summary>
        /// <param name="client">The client.</param>
        public void Register(RemoteClientObserver client)
        {
            // A null client is ignored, and OnClientRegistered is not called for it.
            if (client != null)
            {
                lock(listeners)
                { 
                    // Removing first makes Register idempotent: Dictionary.Add would throw on a
                    // duplicate id.
                    UnRegister(client.Id);
                    listeners.Add(client.Id, client);
                }
                // Called outside the lock, so a slow or remote handler does not block event
                // delivery to other clients.
                OnClientRegistered(client);
            }
        }

        /// <summary>
        /// Registers the specified url.
        /// </summary>
        /// <param name="url">The URL.</param>
        public void Register(string url)
        {
            RemoteClientObserver target = null;
            // Activator.GetObject only builds a proxy and does not contact the client, so the Ping
            // below is the first real remote call.
            target = (RemoteClientObserver) Activator.GetObject(typeof (RemoteClientObserver), url);
            
            if (target != null)
            { 
                // If the client is unreachable, the exception from Ping leaves this method before
                // the proxy is registered.
                target.Ping(); // As we're doing remoting, we asure an exception can be triggered. Typically, if the client is not alive.
                Register(target);
            }
        }

        /// <summary>
        /// Traces the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">The args.</param>
        public void TraceMessage(string message, params string[] args)
        {
            Trace(message, args);
        }

        /// <summary>
        /// Gets the clients.
        /// </summary>
        /// <value>The clients.</value>
        public IList<RemoteClientObserver> Clients
        {
            // Returns a copy, so callers may change it freely; the enumeration is done under the
            // listeners lock.
            get
            {
                List<RemoteClientObserver> l = new List<RemoteClientObserver>();
                lock(listeners)
                {
                    foreach(KeyValuePair<Guid, RemoteClientObserver> client in listeners)
                    {
                        l.Add(client.Value);
                    }
                }
                return l;
            }
        }

        /// <summary>
        /// Updates the clients.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="args">The args.</param>
        public void UpdateClients(EventType eventType, EventArgs args)
        {
            lock(listeners)
            {
                IEnumerable<KeyValuePair<Guid, RemoteClientObserver>> targetListeners = listeners;
                // Check if the event is targetting a client
                if (args is UserActionRequiredArgs)
                {
                    UserActionRequiredArgs uargs = (UserActionRequiredArgs)args;
                    // If so, we update only the target client
                    if(uargs.ClientId != Guid.Empty) targetListeners = listeners.Where(keyPair => keyPair.Key == uargs.ClientId).ToList();
                }

                // Failed ids are collected and removed after the loop, because removing from the
                // dictionary while enumerating it would throw.
                List<Guid> outDatedClients = new List<Guid>();

                foreach (KeyValuePair<Guid, RemoteClientObserver> keyPair in targetListeners)
                {
                    try
                    {
                        RemoteClientObserver currentListener = keyPair.Value;
                        // Any exception from either call counts the client as gone, and it is
                        // unregistered below.
                        currentListener.PingClient((int)eventType, args);
                        currentListener.Update(eventType, args);
                    }
                    catch (Exception ex)
                    {
                        outDatedClients.Add(keyPair.Key);
                        Trace(ex.ToString());
                        // listener is not available anymore and might have been deleted
                    }
                }

                foreach(Guid d in outDatedClients)
                {
                    UnRegister(d); // This client is not in used anymore and should be unregistered
                }
            }

            // Plug-ins are notified outside the lock and after every client; one plug-in failing
            // is traced and does not stop the rest.
            foreach(IEventListener plugin in eventListeners)
            {
                try
                {
                    // Only listeners whose EventsListened contains this event type receive it.
                    if(plugin.EventsListened.Contains(eventType)) plugin.OnEventRaised(eventType, args);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Failed Event Listening: " + ex);
                }
            }
        }

        /// <summary>
        /// Gets the wait handle.
        /// </summary>
        /// <value>The wait handle.</value>
        public WaitHandle WaitHandle
        {
            get { return mre; }
        }

        /// <summary>
        /// Unregisters the specified client id.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        public void UnRegister(Guid clientId)
        {
            // The lock is reentrant, so callers inside UpdateClients and Register that already
            // hold the listeners lock may call this.
            lock(listeners)
            {
                if(listeners.ContainsKey(clientId))
                {
                    listeners.Remove(clientId);
                    Trace("|RSrv> client {0} unregistered", clientId);
                }
            }
        }

        /// <summary>
        /// Pings this instance.
        /// </summary>
        public virtual void Ping(){}

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public virtual void Stop()
        {
            Trace("|RemoteServer> STOP");
            // Only signals the handle; releasing resources is left to FreeResources.
            mre.Set();
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose just calls Stop, so the wait handle itself is never closed.
            Stop();
        }

        #endregion

        #region IRemoteServer Membres


        /// <summary>
        /// Continues this instance.
        /// </summary>
        public abstract void Continue();

        #endregion

        #region IRemoteServer Members

        /// <summary>
        /// Registers the event listener.
        /// </summary>
        /// <param name="listener">The listener.</param>
        public void RegisterEventListener(IEventListener listener)
        {
            // Null and duplicate listeners are ignored, so each listener is called at most once
            // per event.
            if (listener != null && !eventListeners.Contains(listener)) eventListeners.Add(listener);
        }

        public void UnregisterEventListener(IEventListener listener)
        {
            if(listener != null) eventListeners.Remove(listener);
        }
        #endregion
    }
}
