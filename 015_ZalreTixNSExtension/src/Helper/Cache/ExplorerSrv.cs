/*
 * Keeps one connection per AppDomain to the remote server and mirrors server-side changes into the
 * namespace-extension nodes. Start asks the Registration to connect. Its Registered callback then
 * takes the proxy, builds the prompt and the PMZalreTix root, and subscribes static handlers that
 * create, update or delete Ex* nodes as folders, documents, groups and releases change. Stop
 * undoes those subscriptions and clears the root, proxy and prompt; it runs when called directly,
 * after a failed ping, or after a registration failure. State changes go through one lock on the
 * type object, and the nullable started flag separates stopped, pending and connected.
 */
using System;
using System.Linq;
using GalleNia.EZNamespaceExtensions;
using ZalreTix.NSExtension.Nodes;
using ZalreTix.Client;
using ZalreTix.Remote.Server;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.Remoting;

namespace ZalreTix.NSExtension.Helper.Cache
{
    /// <summary>
    /// The only instance is built by the static field initializer through the private constructor,
    /// so the Registration and its three event subscriptions exist once per AppDomain, and Start
    /// can be called again after Stop.
    /// </summary>
    public class ExplorerSrv
    {
        /// <summary>
        /// Instance disponible sur toute une appDomain
        /// </summary>
        private static readonly ExplorerSrv instance = new ExplorerSrv();

        /// <summary>
        /// Instance disponible sur toute une appDomain
        /// </summary>
        public static ExplorerSrv Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The registration with the server
        /// </summary>
        private readonly Registration registration;

        /// <summary>
        /// The prompt used by the local client.
        /// </summary>       
        private Client.Commands.PromptFactory prompt;

        /// <summary>
        /// The RemoteServer proxy
        /// </summary>
        private IRemoteServer proxy;

        /// <summary>
        /// The page for nse Document
        /// </summary>
        private NSEFolder rootFolder;

        /// <summary>
        /// As the instance of this class will remain in memort during a Appdomain 
        /// life, we use synchronization on methods to avoid duplicates.
        /// </summary>
        private bool? started;

        #region Event

        /// <summary>
        /// Connection Established
        /// </summary>
        public event EventHandler Registered;

        /// <summary>
        /// Connection failed Event
        /// </summary>
        public event EventHandler RegistrationFailed;

        #endregion


        #region Property

        /// <summary>
        /// Root_GroupCreation adds new group nodes under this folder; while it is null those nodes
        /// are built but not attached anywhere.
        /// </summary>
        public NSEFolder RootFolder
        {
            get { return rootFolder; }
            set
            {
                rootFolder = value;
            }
        }

        /// <summary>
        /// Gets the Connection to the database
        /// </summary>
        public IRemoteServer Proxy
        {
            get
            {
                // Null until registration_Registered assigns it, and null again after Stop.
                return proxy;
            }
        }

        public IXAppConfigManager AppConfigManager
        {
            // Casting a null reference succeeds, so this returns null while the proxy is null.
            // registration_Registered uses it to build the prompt, so the proxy must be assigned
            // before that call.
            get { return (IXAppConfigManager)Proxy; }
        }
        #endregion


        /// <summary>
        /// The Registration handlers attached here are never removed, not even by Stop, so a later
        /// Start reuses the same subscriptions.
        /// </summary>
        private ExplorerSrv()
        {
            //in this example I generate a different GUID per session, if you want, you may use the same GUID between sessions
            Guid guid = Guid.NewGuid();

            AppDomain currentDomain = AppDomain.CurrentDomain;
            this.registration = new Registration(guid, "ZalreTix NS Extension", null);
            this.registration.RegistrationFailed += new EventHandler(clientObserver_RegistrationFailed);
            this.registration.IsClosing += new EventHandler(registration_IsClosing);
            this.registration.Registered += new EventHandler(registration_Registered);
            // false means stopped, and Start only acts from this state.
            this.started = false;
        }

        /// <summary>
        /// Envoi une ping pour voir si la connection est toujours etablie
        /// </summary>
        public bool ConnectionOpened
        {
            get
            {
                // Only a fully wired connection (true) is pinged. A pending one (null) reports
                // false without contacting the server.
                if (started == true)
                {
                    try
                    {
                        // Any exception from Ping is treated as a closed connection.
                        this.Proxy.Ping();
                        return true;
                    }
                    catch
                    {
                        NLogger.Log("Connexion close");
                        // Stop resets started to false, so later reads return false without
                        // pinging until Start and a new registration succeed.
                        this.Stop();
                        return false;
                    }
                }

                return false;
            }
        }

        protected void OnRegistered()
        {
            if (this.Registered != null)
                this.Registered(this, EventArgs.Empty);
        }

        protected void OnRegistrationFailed()
        {
            if (this.RegistrationFailed != null)
                this.RegistrationFailed(this, EventArgs.Empty);
        }

        #region Registration Control

        /// <summary>
        /// Start the client.
        /// </summary>
        public void Start()
        {
            // Start, Stop and registration_Registered share the lock on the type object. Monitor
            // locks are reentrant, so Stop called from inside registration_Registered's catch on
            // the same thread does not deadlock.
            lock (typeof(ExplorerSrv))
            {
                if (this.started == false)
                {
                    try
                    {
                        this.registration.Start();
                        // null marks a request in flight: a second Start is ignored, and
                        // registration_Registered only wires things up while the value is null. If
                        // registration.Start throws, started stays false, so the call can be
                        // retried.
                        this.started = null;
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and not rethrown; the caller's only sign of
                        // failure is that started stays false.
                        NLogger.Log("START", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Stop the client.
        /// </summary>
        public void Stop()
        {
            NLogger.Log("quit_explo");
            lock (typeof(ExplorerSrv))
            {
                // This is set first, so a Registered callback that arrives afterwards finds a
                // value instead of null and does nothing.
                this.started = false;

                // Handlers are removed before Root is set to null, because after that the
                // PMZalreTix instance holding them can no longer be reached to unsubscribe.
                if (Client.PM.PMZalreTix.Root != null)
                {
                    Client.PM.PMZalreTix.Root.PMLoadView -= Root_PMLoadView;
                    Client.Windows.Progression.UIProgressManager.DetachFrom(null);

                    // Removing with a fresh delegate works because delegate equality compares the
                    // method and its target, not the delegate instance. These handlers are static,
                    // so they match the ones added in registration_Registered.
                    Client.PM.PMZalreTix.Root.FolderCreated -= new EventHandler<Client.PM.PMFolderArgs>(Root_FolderCreated);
                    Client.PM.PMZalreTix.Root.FolderChanged -= new EventHandler<Client.PM.PMFolderArgs>(Root_FolderChanged);
                    Client.PM.PMZalreTix.Root.FolderDelete -= new EventHandler<Client.PM.PMFolderArgs>(Root_FolderDelete);

                    Client.PM.PMZalreTix.Root.DocumentCreated -= new EventHandler<Client.PM.PMDocumentArgs>(Root_DocumentCreated);
                    Client.PM.PMZalreTix.Root.DocumentDelete -= new EventHandler<Client.PM.PMDocumentArgs>(Root_DocumentDelete);
                    Client.PM.PMZalreTix.Root.DocumentChanged -= new EventHandler<Client.PM.PMDocumentArgs>(Root_DocumentChanged);
                    Client.PM.PMZalreTix.Root.DocumentCheckOut -= new EventHandler<Client.PM.PMDocumentArgs>(Root_DocumentCheckOut);
                    Client.PM.PMZalreTix.Root.DocumentCheckIn -= new EventHandler<Client.PM.PMDocumentArgs>(Root_DocumentCheckIn);

                    Client.PM.PMZalreTix.Root.PMReleaseCreated -= new EventHandler<Client.PM.PMReleaseArgs>(Root_ReleaseCreated);
                    Client.PM.PMZalreTix.Root.PMReleaseDeleted -= new EventHandler<Client.PM.PMReleaseArgs>(Root_ReleaseDeletion);

                    Client.PM.PMZalreTix.Root.PMGroupDeleted -= new EventHandler<Client.PM.GroupArgs>(Root_GroupDeletion);
                    Client.PM.PMZalreTix.Root.PMGroupCreated -= new EventHandler<Client.PM.GroupArgs>(Root_GroupCreation);

                    Client.PM.PMZalreTix.Root.PMObjectChanged -= new EventHandler<Client.PM.PMObjectChangedArgs>(Root_PMObjectChanged);

                    // Called directly to unregister and dispose the root before it is cleared.
                    // Each step in that method has its own try, so a failure in one is logged and
                    // does not stop the other or the rest of this method.
                    registration_IsClosing(this, EventArgs.Empty);

                    Client.PM.PMZalreTix.Root = null;
                }

                // The cast mirrors the one made when subscribing; the subscription exists only
                // when the proxy assigned in registration_Registered is a RemoteServerProxy.
                if (proxy is RemoteServerProxy)
                    ((RemoteServerProxy)this.proxy).RemoteConnectionFailed -= new EventHandler(ExplorerSrv_RemoteConnectionFailed);

                // After this, Proxy and AppConfigManager return null until the next successful
                // registration.
                this.proxy = null;

                this.prompt = null;             
            }
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// Handles the registration registered event.
        /// </summary>
        void registration_Registered(object sender, EventArgs e)
        {
            lock (typeof(ExplorerSrv))
            {
                try
                {
                    // Runs only while Start's request is pending (null). If Stop has already set
                    // false, or wiring has finished (true), the callback is ignored, so a
                    // duplicate or late Registered event changes nothing.
                    if (!started.HasValue)
                    {
                        // The proxy is assigned before the prompt is created, because
                        // AppConfigManager reads this field.
                        this.proxy = (IRemoteServer)this.registration.Proxy;
                        ((RemoteServerProxy)this.proxy).RemoteConnectionFailed += new EventHandler(ExplorerSrv_RemoteConnectionFailed);
                        this.prompt = Client.Commands.PromptFactory.Create(Client.Commands.PromptFactoryType.Local, AppConfigManager, null);


                        // Each excluded type is added only if missing, so running this again on
                        // the same observer adds no duplicates.
                        foreach (EventType eventType in EventHelper.ExcludedEventsType)
                        {
                            if (!this.registration.ClientObserver.ExcludedEventType.Contains(eventType))
                                this.registration.ClientObserver.ExcludedEventType.Add(eventType);
                        }

                        //On set le PMEdosync
                        Client.PM.PMZalreTix pmZalreTix = new Client.PM.PMZalreTix(registration.ClientObserver, proxy, prompt);
                        // From here every static Root_* handler reads this instance through
                        // PMZalreTix.Root for its lookups, for example PMGroups and the document
                        // cache.
                        Client.PM.PMZalreTix.Root = pmZalreTix;
                       
                        //Quand on charge la vue recuperer de l'information et modifier le node associer
                        Client.PM.PMZalreTix.Root.PMLoadView += new EventHandler<Client.PM.PMLoadViewArgs>(Root_PMLoadView);


                        //Creation
                        Client.PM.PMZalreTix.Root.FolderCreated += new EventHandler<Client.PM.PMFolderArgs>(Root_FolderCreated);
                        //Modification
                        Client.PM.PMZalreTix.Root.FolderChanged += new EventHandler<Client.PM.PMFolderArgs>(Root_FolderChanged);
                        //Suppression
                        Client.PM.PMZalreTix.Root.FolderDelete += new EventHandler<Client.PM.PMFolderArgs>(Root_FolderDelete);

                        Client.PM.PMZalreTix.Root.DocumentCreated += new EventHandler<Client.PM.PMDocumentArgs>(Root_DocumentCreated);
                        Client.PM.PMZalreTix.Root.DocumentDelete += new EventHandler<Client.PM.PMDocumentArgs>(Root_DocumentDelete);
                        Client.PM.PMZalreTix.Root.DocumentChanged += new EventHandler<Client.PM.PMDocumentArgs>(Root_DocumentChanged);
                        Client.PM.PMZalreTix.Root.DocumentCheckOut += new EventHandler<Client.PM.PMDocumentArgs>(Root_DocumentCheckOut);
                        Client.PM.PMZalreTix.Root.DocumentCheckIn += new EventHandler<Client.PM.PMDocumentArgs>(Root_DocumentCheckIn);

                        Client.PM.PMZalreTix.Root.PMReleaseCreated += new EventHandler<Client.PM.PMReleaseArgs>(Root_ReleaseCreated);
                        Client.PM.PMZalreTix.Root.PMReleaseDeleted += new EventHandler<Client.PM.PMReleaseArgs>(Root_ReleaseDeletion);

                        Client.PM.PMZalreTix.Root.PMGroupDeleted += new EventHandler<Client.PM.GroupArgs>(Root_GroupDeletion);
                        Client.PM.PMZalreTix.Root.PMGroupCreated += new EventHandler<Client.PM.GroupArgs>(Root_GroupCreation);

                        Client.PM.PMZalreTix.Root.PMObjectChanged += new EventHandler<Client.PM.PMObjectChangedArgs>(Root_PMObjectChanged);

                        //ICI c'est bon on peut dessiner...
                        started = true;
                        // started is set before the event is raised, so a listener that reads
                        // ConnectionOpened during Registered gets a real ping rather than false.
                        this.OnRegistered();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while wiring up is logged, the partial setup is torn down by
                    // Stop, and listeners are told so they can call Start again.
                    NLogger.Log("REGISTERED", ex);
                    this.Stop();
                    this.OnRegistrationFailed();
                }
            }
        }

        /// <summary>
        /// Puts history or check-out data into nodes when a view loads. Objects without a matching
        /// node, and nodes whose parent does not implement the needed interface, are skipped.
        /// </summary>
        static void Root_PMLoadView(object sender, Client.PM.PMLoadViewArgs e)
        {
            if (e.ViewName == ViewType.HistoryView)
            {
                ZalreTix.Client.PM.PMDocument document = e.PMObject as ZalreTix.Client.PM.PMDocument;
                if (document != null)
                {
                    ZalreTix.NSExtension.Nodes.ExDocumentNode node = document.ItemNode as ZalreTix.NSExtension.Nodes.ExDocumentNode;
                    if (node != null)
                    {
                        // History is stored on the document node's parent folder, not on the
                        // document node itself.
                        NSExtension.Nodes.IHistoryManageable f = node.ParentFolder as NSExtension.Nodes.IHistoryManageable;
                        if (f != null)
                        {
                            f.AddHistory(document);
                        }
                    }
                }
            }
            else if (e.ViewName == ViewType.CheckInCheckOutView)
            {
                if (e.PMObject is ZalreTix.Client.PM.PMGroupContent)
                {
                    // The group is looked up by the group content's Id. A null result leaves
                    // nothing to update.
                    ZalreTix.Client.PM.PMGroup group = ZalreTix.Client.PM.PMZalreTix.Root.PMGroups[e.PMObject.Id];
                    if (group != null)
                    {
                        //Attention on souhaite mettre a jour le group mais pas le RecycleBin
                        NSExtension.Nodes.ICheckOutManageable folder = group.ItemNode as NSExtension.Nodes.ICheckOutManageable;
                        if (folder != null)
                            folder.AddCheckOuts(group);
                    }
                }
                else
                {
                    NSExtension.Nodes.ICheckOutManageable folder = e.PMObject.ItemNode as NSExtension.Nodes.ICheckOutManageable;
                    if (folder != null)
                    {
                        // Only folders get their check-outs added here; other object types whose
                        // node accepts check-outs are ignored.
                        if (e.PMObject is ZalreTix.Client.PM.PMFolder)
                            folder.AddCheckOuts(e.PMObject);
                    }
                }
            }
        }

        /// <summary>
        /// Only raises RegistrationFailed. Unlike clientObserver_RegistrationFailed it does not
        /// call Stop, so started, the proxy and the root stay set until Stop is called.
        /// </summary>
        void ExplorerSrv_RemoteConnectionFailed(object sender, EventArgs e)
        {
            this.OnRegistrationFailed();
        }

        /// <summary>
        /// Static because it touches only the static root; Stop calls it directly with the instance
        /// as sender, and the Registration's IsClosing event calls it too.
        /// </summary>
        static void registration_IsClosing(object sender, EventArgs e)
        {
            try
            {
                // Each step has its own try, so Dispose still runs when UnRegisterEvents throws.
                // Exceptions, including those raised when Root is already null, are logged and
                // swallowed.
                Client.PM.PMZalreTix.Root.UnRegisterEvents();
            }
            catch (Exception ex)
            {
                NLogger.Log("REG. CLOSING", ex);
            }

            try
            {
                Client.PM.PMZalreTix.Root.Dispose();
            }
            catch (Exception ex)
            {
                NLogger.Log("REG. CLOSING", ex);
            }
        }

        /// <summary>
        /// Handles the record observer registration failed event.
        /// </summary>
        void clientObserver_RegistrationFailed(object sender, EventArgs e)
        {
            // Follows the same order as the failure path in registration_Registered: state is
            // reset to stopped before the event is raised.
            this.Stop();
            this.OnRegistrationFailed();
        }

        #region FolderEvent

        static void Root_FolderDelete(object sender, Client.PM.PMFolderArgs e)
        {
            NSExtension.Nodes.ExFolderNode f = e.Child.ItemNode as ZalreTix.NSExtension.Nodes.ExFolderNode;
            if (f != null)
                f.Delete();
        }

        static void Root_FolderChanged(object sender, Client.PM.PMFolderArgs e)
        {
            NSExtension.Nodes.ExFolderNode f = e.Child.ItemNode as ZalreTix.NSExtension.Nodes.ExFolderNode;
            if (f != null)
                f.NotifyUpdated();
        }

        /// <summary>
        /// Trash folders get an ExTrashFolder node and all other folders an ExFolderNode. The node
        /// is built even when no parent node is found, and in that case it is not attached.
        /// </summary>
        static void Root_FolderCreated(object sender, Client.PM.PMFolderArgs e)
        {
            ZalreTix.NSExtension.Nodes.ExFolderNode node;
            if (e.Child is Client.PM.PMTrashFolder)
                node = new NSExtension.Nodes.ExTrashFolder(e.Child);
            else
                node = new NSExtension.Nodes.ExFolderNode(e.Child);

            // A parent with an empty ParentId is treated as a group's top folder. The child goes
            // under the group's recycle-bin node when the parent is a trash folder, and under the
            // group node otherwise. Deeper parents add the child to their own ExFolderNode.
            if (e.ParentFolder.ParentId == Guid.Empty)
            {
                //Si on est un groupe
                Client.PM.PMGroup group = ZalreTix.Client.PM.PMZalreTix.Root.PMGroups[e.ParentFolder.Id];
                // Nothing is added when the group is not found or has no node yet.
                if (group != null && group.ItemNode != null)
                {
                    if (e.ParentFolder is Client.PM.PMTrashFolder)
                    {
                        NSExtension.Nodes.ExRecycleBin f = (NSExtension.Nodes.ExRecycleBin)group.RecycleBin.ItemNode;
                        f.AddChild(node);
                    }
                    else
                    {
                        NSExtension.Nodes.ExGroupNode f = (NSExtension.Nodes.ExGroupNode)group.ItemNode;
                        f.AddChild(node);
                    }
                }
            }
            else
            {
                // A parent without an ItemNode has no node to update, so the new folder node is
                // not added.
                if (e.ParentFolder.ItemNode != null)
                {
                    NSExtension.Nodes.ExFolderNode f = (NSExtension.Nodes.ExFolderNode)e.ParentFolder.ItemNode;
                    f.AddChild(node);
                }
            }
        }
        #endregion

        #region DocumentEvent
        static void Root_DocumentDelete(object sender, Client.PM.PMDocumentArgs e)
        {
            NSExtension.Nodes.ExDocumentNode f = e.Child.ItemNode as ZalreTix.NSExtension.Nodes.ExDocumentNode;
            if (f != null)
            {
                // History entries are removed before Delete, while the node still points at its
                // parent folder.
                NSExtension.Nodes.IHistoryManageable hist = f.ParentFolder as NSExtension.Nodes.IHistoryManageable;
                if (hist != null)
                    hist.RemoveHistory(f.Id);

                f.Delete();
            }
        }

        static void Root_DocumentChanged(object sender, Client.PM.PMDocumentArgs e)
        {
            NSExtension.Nodes.ExDocumentNode f = e.Child.ItemNode as ZalreTix.NSExtension.Nodes.ExDocumentNode;
            if (f != null)
                f.NotifyUpdated();

        }

        /// <summary>
        /// Check-in and check-out are handled alike: the node kept in the document's Tag is deleted
        /// if it is an ExNotSyncDocument. Documents whose Tag holds anything else are left alone.
        /// </summary>
        static void Root_DocumentCheckIn(object sender, Client.PM.PMDocumentArgs e)
        {
            NSExtension.Nodes.ExNotSyncDocument f = e.Child.Tag as ZalreTix.NSExtension.Nodes.ExNotSyncDocument;
            if (f != null)
                f.Delete();
        }

        /// <summary>
        /// Same handling as Root_DocumentCheckIn.
        /// </summary>
        static void Root_DocumentCheckOut(object sender, Client.PM.PMDocumentArgs e)
        {
            NSExtension.Nodes.ExNotSyncDocument f = e.Child.Tag as ZalreTix.NSExtension.Nodes.ExNotSyncDocument;
            if (f != null)
                f.Delete();
        }

        static void Root_DocumentCreated(object sender, Client.PM.PMDocumentArgs e)
        {
            // A node is created only when the parent's Folders lookup for the child's Id returns
            // null. A non-null entry means that Id is already present there, and nothing is added.
            if (e.ParentFolder.Folders[e.Child.Id] == null)
            {
                NSExtension.Nodes.ExDocumentNode node;
                if (e.Child is Client.PM.PMTrashDocument)
                    node = new NSExtension.Nodes.ExTrashDocument(e.Child);
                else
                    node = new NSExtension.Nodes.ExDocumentNode(e.Child);

                // Placement follows the same group, recycle-bin and folder rules as
                // Root_FolderCreated, including skipping the add when the target node is missing.
                if (e.ParentFolder.ParentId == Guid.Empty)
                {
                    //Si on est un groupe
                    Client.PM.PMGroup group = ZalreTix.Client.PM.PMZalreTix.Root.PMGroups[e.ParentFolder.Id];
                    if (group != null && group.ItemNode != null)
                    {
                        if (e.ParentFolder is Client.PM.PMTrashFolder)
                        {
                            NSExtension.Nodes.ExRecycleBin f = (NSExtension.Nodes.ExRecycleBin)group.RecycleBin.ItemNode;
                            f.AddChild(node);
                        }
                        else
                        {
                            NSExtension.Nodes.ExGroupNode f = (NSExtension.Nodes.ExGroupNode)group.ItemNode;
                            f.AddChild(node);
                        }
                    }
                }
                else
                {
                    if (e.ParentFolder.ItemNode != null)
                    {
                        NSExtension.Nodes.ExFolderNode f = (NSExtension.Nodes.ExFolderNode)e.ParentFolder.ItemNode;
                        f.AddChild(node);
                    }
                }
            }
        }
        #endregion

        #region GroupEvent
        /// <summary>
        /// Every new group gets a node, but it is attached only when RootFolder has been set.
        /// </summary>
        static void Root_GroupCreation(object sender, Client.PM.GroupArgs e)
        {
            NSExtension.Nodes.ExGroupNode g = new NSExtension.Nodes.ExGroupNode(e.Group);

            if (Instance.RootFolder != null)
                Instance.RootFolder.AddChild(g);
        }

        static void Root_GroupDeletion(object sender, Client.PM.GroupArgs e)
        {
            // Groups whose node is not an ExGroupNode are left untouched.
            NSExtension.Nodes.ExGroupNode g = e.Group.ItemNode as NSExtension.Nodes.ExGroupNode;
            if (g != null)
                g.Delete();
        }

        #endregion

        #region ReleaseEvent

        static void Root_ReleaseDeletion(object sender, Client.PM.PMReleaseArgs e)
        {
            //ON recupere la release de source pour les notifications
            //Mais pour la suppression on se sert de celle qui arrive en parametre car elle est toujours presente dans l'interface
            //...donc on peut l'eliminer
            Client.PM.PMRelease release = e.Release;
            if (release != null)
            {
                NSExtension.Nodes.ExReleaseNode r = release.ItemNode as ZalreTix.NSExtension.Nodes.ExReleaseNode;
                if (r != null)
                {
                    //On recupere le parent noeud et on update tout...
                    NSExtension.Nodes.ExHistoryNode history = r.ParentFolder as NSExtension.Nodes.ExHistoryNode;
                    // The history parent is refreshed and notified before the release node is
                    // deleted. When the parent is not an ExHistoryNode, the node is deleted
                    // without refreshing anything.
                    if (history != null)
                    {
                        history.RefreshView();
                        history.NotifyUpdated();
                    }

                    r.Delete();
                }
            }
        }

        static void Root_ReleaseCreated(object sender, Client.PM.PMReleaseArgs e)
        {
            //Dans les notifications, on a la source
            Client.PM.PMRelease release = e.Release;
            if (release != null)
            {
                // The release carries only a document id, so the document is looked up in the
                // root's cache. A null result means there is no node to update and the release is
                // not shown.
                Client.PM.PMDocument document = Client.PM.PMZalreTix.Root.GetCachedPMDocument(release.DocumentId);
                if (document != null)
                {
                   
                    NSExtension.Nodes.ExDocumentNode r = document.ItemNode as ZalreTix.NSExtension.Nodes.ExDocumentNode;

                    if (r != null)
                    {
                        //On recupere le parent noeud et on update tout...
                        NSExtension.Nodes.IHistoryManageable history = r.ParentFolder as NSExtension.Nodes.IHistoryManageable;
                        if (history != null)
                        {
                            // The release is recorded on the document node's parent folder, the
                            // same place Root_PMLoadView adds history entries.
                            history.AddRelease(release);
                        }
                    }
                }
            }
        }

        static void Root_PMObjectChanged(object sender, Client.PM.PMObjectChangedArgs e)
        {
            // This is a general change signal: any object whose node implements IExNode is
            // notified, apart from the specific folder, document, group and release events above.
            NSExtension.Nodes.IExNode ex = e.PmObject.ItemNode as ZalreTix.NSExtension.Nodes.IExNode;
            if (ex != null)
                ex.NotifyUpdated();
        }
        #endregion

        #endregion
    
    }
}
