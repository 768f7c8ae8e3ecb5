/*
 * Acts as the single process-wide gateway the client uses to reach the server process. It
 * implements the server's service interfaces and forwards each call over a named-pipe remoting
 * connection that opens lazily on first use. Peers, groups, folders, documents and releases
 * returned by the server are passed through five per-type caches, so some loads are answered
 * locally and callers often receive the cached object. When a forwarded call raises
 * RemotingException, Reset drops the connection, the memoized local peer and the registered
 * observers, then raises RemoteConnectionFailed. Most members then rethrow the exception, while
 * the registration members swallow it, and the next call reconnects through RealRemoteServer.
 * Reset leaves the caches alone; within this class only ClearAll empties them, and each public
 * service property returns the proxy itself so every access goes through this logic.
 */
using Com.EltaNex.Common.Global;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Runtime.Remoting;
using ZalreTix.Common.Network;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EndPoint;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Remote.Server;
using ZalreTix.Remote.Server.TimeBomb;
using DrareNor.Search.BelveDor;

namespace ZalreTix.Client.Remoting
{
    /// <summary>
    /// The reference to the server used by the client.
    /// </summary>
    public class RemoteServerProxy :
        IXLicenseService,
        IXPeerMonitor,
        IXFileSystemManager,
        IXDocumentService,
        IXFolderService,
        IXUpdateService,
        IXTimeBombManager,
        IXAppConfigManager,
        IXData,
        IXFileTransfertService,
        IRemoteServer,
        IDisposable,
        IXSearchClient,
        IXPathSelector,
        IFireWallService,
        IXGroupService,
        IXPeerService,
        IXPermissionService,
        IXInitializer,
        IXNetworkService,
        Com.EltaNex.Common.Global.IMergeConfigManager,
        ZalreTix.Client.PM.ICacheManager
    {
        #region cache

        // individual object cache (peers, group, folders, documents)
        public readonly ZalreTix.Client.PM.XCache<XPeer> m_peer_cache = new ZalreTix.Client.PM.XCache<XPeer>();

        /// <summary>
        /// Group cache keyed by Guid. Group-service calls that return groups pass them through it,
        /// and LoadGroupById reads it before asking the server.
        /// </summary>
        public readonly ZalreTix.Client.PM.XCache<XGroup> m_group_cache = new ZalreTix.Client.PM.XCache<XGroup>();

        /// <summary>
        /// Folder cache. LoadFolderById reads it first and GetFolders routes its results through
        /// it. AddFolder, AddFolderMode and AddSubFolders return server objects without storing
        /// them here.
        /// </summary>
        public readonly ZalreTix.Client.PM.XCache<XFolder> m_folder_cache = new ZalreTix.Client.PM.XCache<XFolder>();

        /// <summary>
        /// Document cache. LoadDocumentById, FindCheckedOut, GetDocuments and AddDocument fill it.
        /// ActivateTempStorage and SynchronizeDiskStorage patch its entries in place, so cached
        /// flags follow those server changes.
        /// </summary>
        public readonly ZalreTix.Client.PM.XCache<XDocument> m_document_cache = new ZalreTix.Client.PM.XCache<XDocument>();

        /// <summary>
        /// Release cache. The release-returning document-service calls fill it, and LoadReleaseById
        /// reads it before asking the server.
        /// </summary>
        public readonly ZalreTix.Client.PM.XCache<XRelease> m_release_cache = new ZalreTix.Client.PM.XCache<XRelease>();

        /// <summary>
        /// Switches all five caches in one step. The getter reports the last value set through this
        /// property, which starts as true, and not the caches' own Enabled values. Because the
        /// cache fields are public, setting one cache's Enabled directly makes the getter disagree
        /// with that cache.
        /// </summary>
        public bool CachEnabled
        {
            get { return cacheEnabled; }
            set
            {
                m_peer_cache.Enabled = value;
                m_group_cache.Enabled = value;
                m_folder_cache.Enabled = value;
                m_document_cache.Enabled = value;
                m_release_cache.Enabled = value;
                cacheEnabled = value;
            }
        }

        #region ICacheManager Membres

        /// <summary>
        /// Removes one object from the cache chosen by cacheType. A CacheType value with no case
        /// below is ignored without error, whereas Get throws for the same value.
        /// </summary>
        void ZalreTix.Client.PM.ICacheManager.Remove(ZalreTix.Client.PM.CacheType cacheType, System.Guid objectId)
        {
            switch (cacheType)
            {
                case ZalreTix.Client.PM.CacheType.Document:
                    {
                        m_document_cache.Remove(objectId);
                        break;
                    }
                case ZalreTix.Client.PM.CacheType.folder:
                    {
                        m_folder_cache.Remove(objectId);
                        break;
                    }
                case ZalreTix.Client.PM.CacheType.Group:
                    {
                        m_group_cache.Remove(objectId);
                        break;
                    }
                case ZalreTix.Client.PM.CacheType.Peer:
                    {
                        m_peer_cache.Remove(objectId);
                        break;
                    }
                case ZalreTix.Client.PM.CacheType.Release:
                    {
                        m_release_cache.Remove(objectId);
                        break;
                    }
            }
        }


        /// <summary>
        /// Looks the id up in the cache chosen by cacheType and returns whatever that cache's
        /// indexer gives, typed as IXObject. Elsewhere in this class, null from these indexers is
        /// treated as "not cached".
        /// </summary>
        ZalreTix.Remote.Dto.IXObject ZalreTix.Client.PM.ICacheManager.Get(ZalreTix.Client.PM.CacheType cacheType, System.Guid objectId)
        {
            switch (cacheType)
            {
                case ZalreTix.Client.PM.CacheType.Document:
                    {
                        return m_document_cache[objectId];
                    }
                case ZalreTix.Client.PM.CacheType.folder:
                    {
                        return m_folder_cache[objectId];
                    }
                case ZalreTix.Client.PM.CacheType.Group:
                    {
                        return m_group_cache[objectId];
                    }
                case ZalreTix.Client.PM.CacheType.Peer:
                    {
                        return m_peer_cache[objectId];
                    }
                case ZalreTix.Client.PM.CacheType.Release:
                    {
                        return m_release_cache[objectId];
                    }
            }
            // Reached only for a CacheType value that has no case above.
            throw new NotSupportedException();
        }

        /// <summary>
        /// These single-object overloads hand the object to its typed cache and return whatever the
        /// cache's Update returns. The proxy's own loads also return that value to their callers.
        /// </summary>
        ZalreTix.Remote.Dto.XPeer ZalreTix.Client.PM.ICacheManager.Update(ZalreTix.Remote.Dto.XPeer peer)
        {
            return m_peer_cache.Update(peer);
        }

        XDocument ZalreTix.Client.PM.ICacheManager.Update(XDocument document)
        {
            return m_document_cache.Update(document);
        }

        XFolder ZalreTix.Client.PM.ICacheManager.Update(XFolder folder)
        {
            return m_folder_cache.Update(folder);
        }

        XRelease ZalreTix.Client.PM.ICacheManager.Update(XRelease release)
        {
            return m_release_cache.Update(release);
        }

        XGroup ZalreTix.Client.PM.ICacheManager.Update(XGroup group)
        {
            return m_group_cache.Update(group);
        }

        /// <summary>
        /// A null sequence is skipped. Each peer is stored one at a time, and the values the cache
        /// returns are discarded. The group overload below works the same way.
        /// </summary>
        void ZalreTix.Client.PM.ICacheManager.Update(IEnumerable<XPeer> peers)
        {
            if (peers != null)
            {
                foreach (XPeer p in peers)
                {
                    m_peer_cache.Update(p);
                }
            }
        }

        void ZalreTix.Client.PM.ICacheManager.Update(IEnumerable<XGroup> groups)
        {
            if (groups != null)
            {
                foreach (XGroup g in groups)
                {
                    m_group_cache.Update(g);
                }
            }
        }

        /// <summary>
        /// Unlike the peer and group overloads, the sequence goes straight to the release cache's
        /// list Update with no null check here, so a null argument is handled by that cache.
        /// </summary>
        void ZalreTix.Client.PM.ICacheManager.Update(IEnumerable<XRelease> releases)
        {
            m_release_cache.Update(releases);
        }

        /// <summary>
        /// Empties all five caches. Reset and Dispose leave the caches as they are, so cached
        /// objects outlive a reconnection unless this is called.
        /// </summary>
        void ZalreTix.Client.PM.ICacheManager.ClearAll()
        {
            m_document_cache.Clear();
            m_folder_cache.Clear();
            m_group_cache.Clear();
            m_peer_cache.Clear();
            m_release_cache.Clear();
        }

        #endregion //ICacheManager

        #endregion cache

        #region singleton
        /// <summary>
        /// The static readonly initializer runs the private constructor once per AppDomain.
        /// Instance is therefore the only RemoteServerProxy callers can obtain, and they all share
        /// its connection, caches and observers.
        /// </summary>
        private static readonly RemoteServerProxy instance = new RemoteServerProxy();

        public static RemoteServerProxy Instance
        {
            get { return instance; }
        }
        #endregion


        #region implementation details
        /// <summary>
        /// Holds the observers registered from this process, keyed by their Id. Register adds to
        /// it, UnRegister removes from it and Reset empties it. Clients uses it to put these local
        /// instances in place of the ones the server reports.
        /// </summary>
        private readonly Dictionary<Guid, RemoteClientObserver> clients = new Dictionary<Guid, RemoteClientObserver>();

        /// <summary>
        /// Default address passed to the client endpoint's Connect when RealRemoteServer first
        /// opens a connection.
        /// </summary>
        private string serverUrl = "ipc://SEIPCChannel/Server";

        /// <summary>
        /// Backing value for CachEnabled. It starts true and changes only through that setter.
        /// </summary>
        private bool cacheEnabled = true;

        /// <summary>
        /// Private, so Instance is the only way to get the proxy. No connection is made here; the
        /// first service call opens it.
        /// </summary>
        private RemoteServerProxy() { }

        /// <summary>
        /// address of the server
        /// </summary>
        public string ServerUrl
        {
            get { return serverUrl; }
            // ServerUrl is read only when a connection is opened. A new value therefore takes
            // effect after the current connection is dropped by Reset or Dispose; an open
            // connection keeps the old address.
            set { serverUrl = value; }
        }

        /// <summary>
        /// Clears the connection, the memoized local peer and the observer map. The next access to
        /// RealRemoteServer then reconnects, and GetLocalPeer asks the server again. The five
        /// caches are left untouched. Dispose passes false, so subscribers are not notified in that
        /// case.
        /// </summary>
        private void Reset(bool raiseEvent)
        {
            realRemoteServer = null;
            localPeer = null;
            clients.Clear();
            // The null check skips the invoke when nobody has subscribed. Handlers run
            // synchronously on the thread whose remote call failed, before the wrapper rethrows.
            if (raiseEvent && RemoteConnectionFailed != null)
                RemoteConnectionFailed.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Connect to the server.
        /// </summary>
        private RemoteServer RealRemoteServer
        {
            // Opens the connection lazily. While realRemoteServer is null, a named-pipe endpoint
            // factory builds a client endpoint and connects it to ServerUrl. Later reads reuse the
            // stored object until Reset clears it.
            get
            {
                try
                {
                    if (realRemoteServer == null)
                    {
                        EndPointFactory factory = EndPointFactory.CreateFactory(EndPointType.NamedPipesEndPoint);
                        IClientEndPoint cep = factory.CreateClientEndPoint();
                        realRemoteServer = cep.Connect(this.ServerUrl);
                    }
                    return realRemoteServer;
                }
                catch (RemotingException ex)
                {
                    // A RemotingException raised while connecting reaches the caller wrapped in
                    // ClientConnectionException, with the original exception as its argument.
                    throw new ClientConnectionException(ex);
                }
            }
        }

        /// <summary>
        /// The current server connection, or null before the first connection and after Reset. Only
        /// the RealRemoteServer getter assigns it.
        /// </summary>
        private RemoteServer realRemoteServer;

        /// <summary>
        /// Triggered when a call to the server fails.
        /// </summary>
        public event EventHandler RemoteConnectionFailed;

        /// <summary>
        /// Memo for GetLocalPeer. Reset clears it, so a reconnection fetches the local peer from
        /// the server again.
        /// </summary>
        private XPeer localPeer;

        #endregion

        #region IXAppConfigManager Membres

        /// <summary>
        /// Returns the proxy itself, so callers using AppConfigManager go through the wrappers
        /// below and never reach the server's object directly. Every service property in this class
        /// follows the same pattern.
        /// </summary>
        public IXAppConfigManager AppConfigManager
        {
            get { return this; }
        }

        /// <summary>
        /// Forwards to the server's app-config manager. The catch block is the pattern used by
        /// nearly every wrapper: on RemotingException, Reset(true) drops the connection and raises
        /// RemoteConnectionFailed, then the bare throw rethrows the same exception with its stack
        /// trace intact.
        /// </summary>
        void IXAppConfigManager.SetCustomValue(string key, string value)
        {
            try
            {
                this.RealRemoteServer.AppConfigManager.SetCustomValue(key, value);
            }
            catch (RemotingException)
            {
                // Reset runs before the rethrow. By the time the caller sees the exception, the
                // next call is already set up to open a fresh connection.
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The server's answer is returned unchanged and is not cached, so each call is a round
        /// trip.
        /// </summary>
        bool IXAppConfigManager.ShouldAsk(string key)
        {
            try
            {
                return this.RealRemoteServer.AppConfigManager.ShouldAsk(key);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }


        /// <summary>
        /// The value is read from the server on every call; nothing is kept locally.
        /// </summary>
        string IXAppConfigManager.GetCustomValue(string key)
        {
            try
            {
                return this.RealRemoteServer.AppConfigManager.GetCustomValue(key);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        #endregion

        #region IXDocumentService Membres

        /// <summary>
        /// Self-returning accessor for the document-service wrappers below.
        /// </summary>
        public IXDocumentService DocumentService
        {
            get { return this; }
        }

        /// <summary>
        /// Cache-first load. On a miss, the document is fetched and stored, then the cache is read
        /// again so the caller receives the cached instance. This method has no RemotingException
        /// handler, so a remoting failure here reaches the caller without Reset being called.
        /// </summary>
        XDocument IXDocumentService.LoadDocumentById(Guid documentId)
        {
            if (m_document_cache[documentId] == null)
            {
                XDocument d = RealRemoteServer.DocumentService.LoadDocumentById(documentId);
                m_document_cache.Update(d);
            }
            // The method reads the cache back instead of returning d, so repeated loads of one id
            // return whatever object the cache holds for that id.
            return m_document_cache[documentId];
        }

        /// <summary>
        /// Same cache-first pattern for releases, also without a catch block, so Reset is not
        /// called if the fetch fails.
        /// </summary>
        XRelease IXDocumentService.LoadReleaseById(Guid releaseId)
        {
            if (m_release_cache[releaseId] == null)
            {
                XRelease d = RealRemoteServer.DocumentService.LoadReleaseById(releaseId);
                m_release_cache.Update(d);
            }
            return m_release_cache[releaseId];
        }

        /// <summary>
        /// Answered by the server on every call; nothing about the document is cached.
        /// </summary>
        bool IXDocumentService.CanPrint(System.Guid documentId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.CanPrint(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Sends both the document id and the peer id; the boolean comes straight from the server.
        /// </summary>
        bool IXDocumentService.IsCheckOutByPeer(System.Guid documentId, Guid peerId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IsCheckOutByPeer(documentId, peerId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Sends only the file name; the server decides the answer and nothing is stored locally.
        /// </summary>
        bool IXDocumentService.IsImageExtension(string fileName)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IsImageExtension(fileName);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The check-out list is returned exactly as the server sends it; XCheckOut objects are not
        /// cached.
        /// </summary>
        IList<XCheckOut> IXDocumentService.GetCheckOuts(System.Guid documentId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.GetCheckOuts(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The conflicted releases pass through the release cache before being returned, so callers
        /// get the list the cache gives back.
        /// </summary>
        IList<XRelease> IXDocumentService.GetConflictedReleases(Guid documentId)
        {

            try
            {
                IList<XRelease> list = this.RealRemoteServer.DocumentService.GetConflictedReleases(documentId);
                // The list Update result is cast back to IList<XRelease>. GetReleaseHistory uses
                // the same overload without a cast.
                return (IList<XRelease>)m_release_cache.Update(list);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Has no result, and the cached XDocument object is not touched here.
        /// </summary>
        void IXDocumentService.MarkAsRead(Guid documentId)
        {

            try
            {
                this.RealRemoteServer.DocumentService.MarkAsRead(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns only ids, so nothing enters the release cache.
        /// </summary>
        IList<Guid> IXDocumentService.IncompleteReleaseId()
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IncompleteReleaseId();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The id list is sent as given; an empty list is forwarded without any local check.
        /// </summary>
        void IXDocumentService.AskForSynchronizationFor(List<Guid> dids)
        {
            try
            {
                this.RealRemoteServer.DocumentService.AskForSynchronizationFor(dids);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Completeness is decided by the server on each call.
        /// </summary>
        bool IXDocumentService.IsDocumentComplete(Guid id)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IsDocumentComplete(id);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The boolean result of the save comes from the server; no cached document is changed.
        /// </summary>
        bool IXDocumentService.SaveDocumentOnFileSystem(Guid id)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.SaveDocumentOnFileSystem(id);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        bool IXDocumentService.IsInSEFolder(Guid id)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IsInSEFolder(id);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The history from the server goes through the release cache, and the cache's returned
        /// list is what the caller gets.
        /// </summary>
        IList<XRelease> IXDocumentService.GetReleaseHistory(Guid id)
        {
            try
            {
                IList<XRelease> res = this.RealRemoteServer.DocumentService.GetReleaseHistory(id);
                IList<XRelease> cached = m_release_cache.Update(res);
                return cached;
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The undo happens on the server only; cached document and release objects are left
        /// unchanged here.
        /// </summary>
        void IXDocumentService.UndoCheckOut(Guid id)
        {
            try
            {
                this.RealRemoteServer.DocumentService.UndoCheckOut(id);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The single release passes through the cache's single-object Update, and the result is
        /// cast to XRelease.
        /// </summary>
        XRelease IXDocumentService.GetLastCompleteRelease(Guid id)
        {
            try
            {
                XRelease res = this.RealRemoteServer.DocumentService.GetLastCompleteRelease(id);
                return (XRelease)m_release_cache.Update(res);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Takes both ids and changes no local state.
        /// </summary>
        void IXDocumentService.TryComplete(Guid documentId, Guid releaseId)
        {
            try
            {
                this.RealRemoteServer.DocumentService.TryComplete(documentId, releaseId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Removes the document's files through the server's document service. The entry in the
        /// document cache is not removed here.
        /// </summary>
        void IXDocumentService.DeleteDocumentFromFS(Guid documentId)
        {
            try
            {
                this.RealRemoteServer.DocumentService.DeleteDocumentFromFS(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        void IXDocumentService.DeleteReleaseFromFS(System.Guid releaseId)
        {
            try
            {
                this.RealRemoteServer.DocumentService.DeleteReleaseFromFS(releaseId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The check-out runs on the server with the reference release and message. The cached
        /// document is not updated here.
        /// </summary>
        void IXDocumentService.CheckOut(Guid documentId, Guid refreleaseId, string message)
        {
            try
            {
                this.RealRemoteServer.DocumentService.CheckOut(documentId, refreleaseId, message);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The signature string is produced by the server for each call.
        /// </summary>
        string IXDocumentService.GetDiskSignature(Guid documentId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.GetDiskSignature(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The server removes the temporary release; the release cache keeps any entry it has for
        /// that id.
        /// </summary>
        void IXDocumentService.RemoveTempRelease(Guid releaseId)
        {
            try
            {
                this.RealRemoteServer.DocumentService.RemoveTempRelease(releaseId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// This property getter makes one remote call per read, and the list is not cached.
        /// </summary>
        IList<XIdxQueuedObject> IXDocumentService.IdxQueuedObjects
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.DocumentService.IdxQueuedObjects;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        /// <summary>
        /// Indexing status for a release, asked of the server each time.
        /// </summary>
        bool IXDocumentService.IsReleaseIndexed(Guid releaseId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IsReleaseIndexed(releaseId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        bool IXDocumentService.IsDocumentIndexed(Guid documentId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IsDocumentIndexed(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns the server's XCheckOut result unchanged, which callers can test for null.
        /// </summary>
        XCheckOut IXDocumentService.IsCheckedOutRelease(Guid releaseId, Guid documentId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IsCheckedOutRelease(releaseId, documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Completeness of one release of one document, decided remotely.
        /// </summary>
        bool IXDocumentService.IsReleaseComplete(Guid documentId, Guid releaseId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IsReleaseComplete(documentId, releaseId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// formDisk, the path and the message are forwarded unchanged. The check-in result is not
        /// reflected in the local caches.
        /// </summary>
        void IXDocumentService.CheckIn(Guid documentId, string path, string msg, bool formDisk)
        {
            try
            {
                this.RealRemoteServer.DocumentService.CheckIn(documentId, path, msg, formDisk);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The server compares the disk copy with stored data; the boolean is passed through.
        /// </summary>
        bool IXDocumentService.IsDiskDocSync(Guid documentId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IsDiskDocSync(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The target id and source ids are forwarded as given, and an empty source list is not
        /// checked here.
        /// </summary>
        void IXDocumentService.SaveMergeSource(Guid targetId, IList<Guid> sourcesId)
        {
            try
            {
                this.RealRemoteServer.DocumentService.SaveMergeSource(targetId, sourcesId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns the server's string result for writing the release to path; setReadOnly is
        /// passed through.
        /// </summary>
        string IXDocumentService.SaveReleaseOnFS(System.Guid releaseId, string path, bool setReadOnly)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.SaveReleaseOnFS(releaseId, path, setReadOnly);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Same as the call above, but picks the latest release of a document and returns nothing.
        /// </summary>
        void IXDocumentService.SaveLatestReleaseOnFS(Guid documentId, string path, bool setReadOnly)
        {
            try
            {
                this.RealRemoteServer.DocumentService.SaveLatestReleaseOnFS(documentId, path, setReadOnly);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The release is deleted on the server only; the release cache still holds any entry for
        /// that id.
        /// </summary>
        void IXDocumentService.DeleteRelease(Guid releaseId)
        {
            try
            {
                this.RealRemoteServer.DocumentService.DeleteRelease(releaseId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        void IXDocumentService.ValidateRelease(Guid releaseId)
        {
            try
            {
                this.RealRemoteServer.DocumentService.ValidateRelease(releaseId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The release from the server passes through the release cache, and the cache's result is
        /// returned.
        /// </summary>
        XRelease IXDocumentService.GetRelease(Guid documentId)
        {
            try
            {
                XRelease res = this.RealRemoteServer.DocumentService.GetRelease(documentId);
                return m_release_cache.Update(res);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The rename happens remotely; a cached XDocument for this id keeps its old values until
        /// reloaded.
        /// </summary>
        void IXDocumentService.Rename(Guid id, string name)
        {
            try
            {
                this.RealRemoteServer.DocumentService.Rename(id, name);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The checked-out documents under parentId pass through the document cache, and the
        /// cache's list is returned.
        /// </summary>
        IList<XDocument> IXDocumentService.FindCheckedOut(Guid parentId)
        {
            try
            {
                IList<XDocument> list = this.RealRemoteServer.DocumentService.FindCheckedOut(parentId);
                return m_document_cache.Update(list);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Copying is done by the server. The new copy is not added to the document cache.
        /// </summary>
        void IXDocumentService.CopyTo(Guid documentId, Guid folderId)
        {
            try
            {
                this.RealRemoteServer.DocumentService.CopyTo(documentId, folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        void IXDocumentService.CopyToWithNewName(Guid documentId, Guid folderId, string newName)
        {
            try
            {
                this.RealRemoteServer.DocumentService.CopyToWithNewName(documentId, folderId, newName);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The server performs the partial destroy; no cache entry is removed here.
        /// </summary>
        void IXDocumentService.PartialDestroy(Guid documentId)
        {
            try
            {
                this.RealRemoteServer.DocumentService.PartialDestroy(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Conflict status comes from the server on each call.
        /// </summary>
        bool IXDocumentService.IsReleaseInConflict(Guid releaseId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IsReleaseInConflict(releaseId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Lets the server say whether the id belongs to a document; the cache is not consulted.
        /// </summary>
        bool IXDocumentService.IsDocument(Guid documentId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.IsDocument(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The server call runs first, so if it throws, the cached document keeps its old flags.
        /// Only a document already in the cache is patched; otherwise nothing is stored.
        /// </summary>
        void IXDocumentService.ActivateTempStorage(bool activate, Guid documentId)
        {
            try
            {
                this.RealRemoteServer.DocumentService.ActivateTempStorage(activate, documentId);
                XDocument doc = m_document_cache[documentId];
                if (doc != null)
                {
                    // Example of the flag arithmetic: if Characteristics holds only flag X,
                    // activating ORs in OnTempStorage to give X|OnTempStorage. Deactivating ANDs
                    // with the complement, which clears just that bit and leaves X.
                    if (activate)
                        doc.Characteristics |= XDocumentCharacteristics.OnTempStorage;
                    else
                        doc.Characteristics &= ~XDocumentCharacteristics.OnTempStorage;
                }
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Uses the same order as ActivateTempStorage: the server call comes first, then the
        /// document is patched only if it is cached.
        /// </summary>
        void IXDocumentService.SynchronizeDiskStorage(bool active, Guid documentId)
        {
            try
            {
                this.RealRemoteServer.DocumentService.SynchronizeDiskStorage(active, documentId);
                XDocument doc = m_document_cache[documentId];
                if (doc != null)
                {
                    // Enabling sets only SynchronizeDiskStorage and leaves OnTempStorage as it
                    // was.
                    if (active)
                        doc.Characteristics |= XDocumentCharacteristics.SynchronizeDiskStorage;
                    else
                    {
                        // Disabling clears both OnTempStorage and SynchronizeDiskStorage, so a
                        // document on temp storage loses that flag here too. The two statements
                        // can run in either order.
                        doc.Characteristics = doc.Characteristics & ~ZalreTix.Remote.XDocumentCharacteristics.OnTempStorage;
                        doc.Characteristics = doc.Characteristics & ~ZalreTix.Remote.XDocumentCharacteristics.SynchronizeDiskStorage;
                    }
                }
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The storage path is resolved by the server; no path is cached.
        /// </summary>
        string IXDocumentService.GetStoragePath(Guid documentId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.GetStoragePath(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The nullable result is forwarded unchanged, so a null answer from the server reaches the
        /// caller as null.
        /// </summary>
        bool? IXDocumentService.ShouldOpenDiskVersion(Guid documentId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.ShouldOpenDiskVersion(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        bool IXDocumentService.ShouldOpenTemporaryVersion(Guid documentId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.ShouldOpenTemporaryVersion(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The sequence is returned as the server gives it; XMergeSource objects are not cached.
        /// </summary>
        IEnumerable<XMergeSource> IXDocumentService.GetMergeSources(Guid releaseId)
        {
            try
            {
                return this.RealRemoteServer.DocumentService.GetMergeSources(releaseId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        #endregion

        #region IXFileSystemManager Membres

        /// <summary>
        /// The file-system write is delegated to the server's file-system manager; setReadOnly and
        /// updateFileDate pass through.
        /// </summary>
        void IXFileSystemManager.SaveLastReleaseOnFS(Guid documentId, string path, bool setReadOnly, bool updateFileDate)
        {
            try
            {
                this.RealRemoteServer.FileSystemManager.SaveLastReleaseOnFS(documentId, path, setReadOnly, updateFileDate);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        void IXFileSystemManager.SaveReleaseOnFS(Guid releaseId, string path, bool setReadonly, bool updateFileDate)
        {
            try
            {
                this.RealRemoteServer.FileSystemManager.SaveReleaseOnFS(releaseId, path, setReadonly, updateFileDate);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }


        /// <summary>
        /// Shares its name with IXDocumentService.DeleteReleaseFromFS but goes to the server's
        /// file-system manager instead of its document service.
        /// </summary>
        void IXFileSystemManager.DeleteReleaseFromFS(System.Guid id)
        {
            try
            {
                this.RealRemoteServer.FileSystemManager.DeleteReleaseFromFS(id);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        #endregion

        #region IXFileTransfertService Membres

        /// <summary>
        /// Returns the transfer state read from the server's file-transfer service. It is held in a
        /// local variable only until it is returned.
        /// </summary>
        SEInterfaces.TransfertState IXFileTransfertService.GetTransfertInfos()
        {
            try
            {
                SEInterfaces.TransfertState state = this.RealRemoteServer.FileTransfertService.GetTransfertInfos();
                return state;
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Self-returning accessor for the transfer wrapper above.
        /// </summary>
        public IXFileTransfertService FileTransfertService
        {
            get { return this; }
        }

        #endregion

        #region IXFolderService Membres

        public IXFolderService FolderService
        {
            get { return this; }
        }

        /// <summary>
        /// Cache-first like LoadDocumentById, but inside the try block, so a remoting failure here
        /// does trigger Reset.
        /// </summary>
        XFolder IXFolderService.LoadFolderById(Guid folderId)
        {
            try
            {
                if (m_folder_cache[folderId] == null)
                {
                    XFolder folder = this.RealRemoteServer.FolderService.LoadFolderById(folderId);
                    m_folder_cache.Update(folder);
                }
                // Returns the cached instance rather than the fetched one, matching
                // LoadDocumentById.
                return m_folder_cache[folderId];
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The server performs the destroy; no folder is removed from the cache.
        /// </summary>
        void IXFolderService.PartialDestroy(Guid folderId)
        {
            try
            {
                this.RealRemoteServer.FolderService.PartialDestroy(folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The child folders pass through the folder cache, and the cache's list is returned.
        /// </summary>
        IList<XFolder> IXFolderService.GetFolders(Guid folderId)
        {
            try
            {
                IList<XFolder> folders = this.RealRemoteServer.FolderService.GetFolders(folderId);
                return m_folder_cache.Update(folders);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The folder's documents go through the document cache, and the cache's list is returned.
        /// </summary>
        IList<XDocument> IXFolderService.GetDocuments(Guid folderId)
        {
            try
            {
                IList<XDocument> docs = this.RealRemoteServer.FolderService.GetDocuments(folderId);
                return m_document_cache.Update(docs);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The new folder is returned as the server sends it and is not put in the folder cache, so
        /// a later LoadFolderById fetches it from the server.
        /// </summary>
        XFolder IXFolderService.AddFolder(Guid parentId, string n, string d, string p)
        {
            try
            {
                return this.RealRemoteServer.FolderService.AddFolder(parentId, n, d, p);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Works like AddFolder, but also sends custom permissions and a default permission. The
        /// result is not cached.
        /// </summary>
        XFolder IXFolderService.AddFolderMode(Guid parentId, string n, string d, string p, System.Collections.Generic.List<XPeerObjectPermission> listCustomPerm, XPeerObjectPermission defaultPerm)
        {
            try
            {
                return this.RealRemoteServer.FolderService.AddFolderMode(parentId, n, d, p, listCustomPerm, defaultPerm);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The new name and description are applied on the server; a cached XFolder for folderId is
        /// not updated here.
        /// </summary>
        void IXFolderService.Update(string newName, string description, Guid folderId)
        {
            try
            {
                this.RealRemoteServer.FolderService.Update(newName, description, folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }


        /// <summary>
        /// The new document is put in the cache, but the server's instance is returned instead of
        /// the value from the cache's Update.
        /// </summary>
        XDocument IXFolderService.AddDocument(System.Guid folderId, string path, string d, string p)
        {
            try
            {
                var doc = this.RealRemoteServer.FolderService.AddDocument(folderId, path, d, p);
                m_document_cache.Update(doc);
                return doc;
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The parent id, the name and isFolder are forwarded, and the server's string is returned
        /// as is.
        /// </summary>
        string IXFolderService.ResolveCollusion(Guid parentId, string name, bool isFolder)
        {
            try
            {
                return this.RealRemoteServer.FolderService.ResolveCollusion(parentId, name, isFolder);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Emptiness is decided by the server on each call.
        /// </summary>
        bool IXFolderService.IsEmpty(Guid folderId)
        {
            try
            {
                return this.RealRemoteServer.FolderService.IsEmpty(folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The folder ids are forwarded as given, with no local check for empty or duplicate ids.
        /// </summary>
        void IXFolderService.AskForSynchronizationFor(List<Guid> fids)
        {
            try
            {
                this.RealRemoteServer.FolderService.AskForSynchronizationFor(fids);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        void IXFolderService.MarkAsRead(Guid folderId)
        {
            try
            {
                this.RealRemoteServer.FolderService.MarkAsRead(folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The rename happens remotely; cached folders are not changed.
        /// </summary>
        void IXFolderService.Rename(string newName, Guid folderId)
        {
            try
            {
                this.RealRemoteServer.FolderService.Rename(newName, folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns only the boolean; the overload below also returns the folder id.
        /// </summary>
        bool IXFolderService.FolderExists(string name, Guid parentId)
        {
            try
            {
                return this.RealRemoteServer.FolderService.FolderExists(name, parentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The out parameter is assigned by the forwarded call. On a RemotingException the method
        /// rethrows, so the caller never reads an unassigned id.
        /// </summary>
        void IXFolderService.FolderExists(string name, Guid parentId, out Guid folderId)
        {
            try
            {
                this.RealRemoteServer.FolderService.FolderExists(name, parentId, out folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The id/type pairs go to the server, which returns the triplets; nothing is cached.
        /// </summary>
        IList<ZalreTixTriplet<Guid, XObjectType, string>> IXFolderService.FindDeletableItems(IList<ZalreTixPair<Guid, XObjectType>> list)
        {
            try
            {
                return this.RealRemoteServer.FolderService.FindDeletableItems(list);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The deletion runs on the server. Matching entries in the folder and document caches are
        /// not removed here; callers can drop them through ICacheManager.Remove.
        /// </summary>
        void IXFolderService.Delete(Guid groupId, IList<ZalreTixPair<Guid, XObjectType>> items)
        {
            try
            {
                this.RealRemoteServer.FolderService.Delete(groupId, items);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The copy is made by the server; the copied folder is not cached.
        /// </summary>
        void IXFolderService.CopyTo(Guid folderId, Guid destinationId)
        {
            try
            {
                this.RealRemoteServer.FolderService.CopyTo(folderId, destinationId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns the server's XInvalidDocs result unchanged.
        /// </summary>
        XInvalidDocs IXFolderService.ContainsInvalidDoc(Guid folderId)
        {
            try
            {
                return this.RealRemoteServer.FolderService.ContainsInvalidDoc(folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The ancestry check is done remotely, without looking at cached folders.
        /// </summary>
        bool IXFolderService.IsDescendantOf(Guid parentId, Guid childId)
        {
            try
            {
                return this.RealRemoteServer.FolderService.IsDescendantOf(parentId, childId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        void IXFolderService.CopyToWithNewName(Guid folderId, Guid destinationId, string newName)
        {
            try
            {
                this.RealRemoteServer.FolderService.CopyToWithNewName(folderId, destinationId, newName);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        bool IXFolderService.DocumentExists(string documentName, Guid folderId)
        {
            try
            {
                return this.RealRemoteServer.FolderService.DocumentExists(documentName, folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The dictionary is sent unchanged with the group id; the server restores the listed
        /// items.
        /// </summary>
        void IXFolderService.UndeleteList(Guid gid, Dictionary<Guid, string> lst)
        {
            try
            {
                this.RealRemoteServer.FolderService.UndeleteList(gid, lst);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The server reports whether the folder holds deleted items.
        /// </summary>
        bool IXFolderService.ContainsDeleted(Guid folderId)
        {
            try
            {
                return this.RealRemoteServer.FolderService.ContainsDeleted(folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        bool IXFolderService.HasDeletedParent(Guid folderId)
        {
            try
            {
                return this.RealRemoteServer.FolderService.HasDeletedParent(folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Permanent deletion of the listed items, done by the server; cache entries for them
        /// remain.
        /// </summary>
        void IXFolderService.Destroy(Guid gid, Dictionary<Guid, string> lst)
        {
            try
            {
                this.RealRemoteServer.FolderService.Destroy(gid, lst);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }


        /// <summary>
        /// Returns the ids of deleted items as the server lists them.
        /// </summary>
        List<Guid> IXFolderService.GetDeletedItems(Guid folderId)
        {
            try
            {
                return this.RealRemoteServer.FolderService.GetDeletedItems(folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        bool IXFolderService.IsFolder(Guid folderId)
        {
            try
            {
                return this.RealRemoteServer.FolderService.IsFolder(folderId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The move request is forwarded as is. The cached folders and documents involved are not
        /// updated here.
        /// </summary>
        void IXFolderService.MoveListTo(Guid groupId, Guid destinationFolderId, Dictionary<Guid, ZalreTixPair<string, Guid>> Lstfid)
        {
            try
            {
                this.RealRemoteServer.FolderService.MoveListTo(groupId, destinationFolderId, Lstfid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The server creates the subfolders named in the array. The returned folder is not cached.
        /// </summary>
        XFolder IXFolderService.AddSubFolders(Guid parentId, string[] names)
        {
            try
            {
                return this.RealRemoteServer.FolderService.AddSubFolders(parentId, names);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The ids are forwarded for destruction; nothing is removed from the local caches.
        /// </summary>
        void IXFolderService.DestroyList(IList<Guid> items)
        {
            try
            {
                this.RealRemoteServer.FolderService.DestroyList(items);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        #endregion

        #region IXInitializer Membres

        /// <summary>
        /// Looks up an initializable object on the server by key.
        /// </summary>
        IXInitializable IXInitializer.GetIInitializable(string key)
        {
            try
            {
                return this.RealRemoteServer.Initializer.GetIInitializable(key);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Hands the object back to the server to save its state.
        /// </summary>
        void IXInitializer.SaveState(IXInitializable initializable)
        {
            try
            {
                this.RealRemoteServer.Initializer.SaveState(initializable);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        #endregion

        #region IXLicenseService Membres

        /// <summary>
        /// Self-returning accessor for the license wrappers below, none of which cache anything.
        /// </summary>
        public IXLicenseService LicenseService
        {
            get { return this; }
        }

        /// <summary>
        /// Turns an install result into a message on the server side.
        /// </summary>
        string IXLicenseService.GetErrorMessage(XInstallErrorResults results)
        {
            try
            {
                return this.RealRemoteServer.LicenseService.GetErrorMessage(results);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Property getters like this one make a remote call on every read, so reading them in a
        /// loop costs one round trip per read.
        /// </summary>
        XLicenseInfo IXLicenseService.CurrentLicenseInfo
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.LicenseService.CurrentLicenseInfo;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        /// <summary>
        /// Verification is done remotely, and the status is returned unchanged.
        /// </summary>
        XValidationStatus IXLicenseService.Verify()
        {
            try
            {
                return this.RealRemoteServer.LicenseService.Verify();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The install code and custom data are sent to the server, and its result is returned as
        /// is.
        /// </summary>
        XInstallErrorResults IXLicenseService.Install(string installCode, StringDictionary customData)
        {
            try
            {
                return this.RealRemoteServer.LicenseService.Install(installCode, customData);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Validation of the code is done by the server.
        /// </summary>
        bool IXLicenseService.InstallationCodeIsValid(string installCode)
        {
            try
            {
                return this.RealRemoteServer.LicenseService.InstallationCodeIsValid(installCode);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        XApplicationLicenseType IXLicenseService.LicenseType
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.LicenseService.LicenseType;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        bool IXLicenseService.IsDeferred
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.LicenseService.IsDeferred;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        /// <summary>
        /// Confirms on the server side; there is no local result.
        /// </summary>
        void IXLicenseService.ConfirmInstallationCode()
        {
            try
            {
                this.RealRemoteServer.LicenseService.ConfirmInstallationCode();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        StringDictionary IXLicenseService.CustomData
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.LicenseService.CustomData;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        /// <summary>
        /// The same self-returning pattern, applied to the merge configuration interface.
        /// </summary>
        public Com.EltaNex.Common.Global.IMergeConfigManager MergeConfigManager
        {
            get { return this; }
        }

        #endregion

        #region IMerge Membres

        /// <summary>
        /// The merge-config wrappers below forward to the server's MergeConfigManager and keep no
        /// local copy of any value.
        /// </summary>
        bool Com.EltaNex.Common.Global.IMergeConfigManager.AnyOfficeProgramInstalled()
        {
            try
            {
                return this.RealRemoteServer.MergeConfigManager.AnyOfficeProgramInstalled();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The program type is forwarded; the server answers whether that program is installed.
        /// </summary>
        bool Com.EltaNex.Common.Global.IMergeConfigManager.IsInstalled(Com.EltaNex.Common.Global.OfficeProgramType programType)
        {
            try
            {
                return this.RealRemoteServer.MergeConfigManager.IsInstalled(programType);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Each read is a remote lookup of the key.
        /// </summary>
        string Com.EltaNex.Common.Global.IMergeConfigManager.GetValue(string key)
        {
            try
            {
                return this.RealRemoteServer.MergeConfigManager.GetValue(key);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The key and value are written on the server.
        /// </summary>
        void Com.EltaNex.Common.Global.IMergeConfigManager.SetValue(string key, string value)
        {
            try
            {
                this.RealRemoteServer.MergeConfigManager.SetValue(key, value);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The key-name properties below are read remotely on each access.
        /// </summary>
        string Com.EltaNex.Common.Global.IMergeConfigManager.KeyForText
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.MergeConfigManager.KeyForText;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        Com.EltaNex.Common.Global.OfficeProgramType Com.EltaNex.Common.Global.IMergeConfigManager.CurrentOfficeProgram
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.MergeConfigManager.CurrentOfficeProgram;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        string Com.EltaNex.Common.Global.IMergeConfigManager.KeyForDefaultText
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.MergeConfigManager.KeyForDefaultText;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        string Com.EltaNex.Common.Global.IMergeConfigManager.KeyForMerge
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.MergeConfigManager.KeyForMerge;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        #endregion

        #region IXNetworkService Membres

        /// <summary>
        /// Self-returning accessor for the network wrappers below.
        /// </summary>
        public IXNetworkService XNetworkService
        {
            get { return this; }
        }

        /// <summary>
        /// Asks the server to reconnect the given network type. This proxy's own connection to the
        /// server is not affected.
        /// </summary>
        void IXNetworkService.ForceReconnectTo(NetworkType nt)
        {
            try
            {
                this.RealRemoteServer.XNetworkService.ForceReconnectTo(nt);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns the INetworkManager that the server gives for the network type.
        /// </summary>
        INetworkManager IXNetworkService.GetNetworkManager(NetworkType nt)
        {
            try
            {
                return this.RealRemoteServer.XNetworkService.GetNetworkManager(nt);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// A public property whose getter and setter each make one remote call.
        /// </summary>
        public IList<XNetworkInterface> OrderedNetworkInterface
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.XNetworkService.OrderedNetworkInterface;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.RealRemoteServer.XNetworkService.OrderedNetworkInterface = value;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        /// <summary>
        /// The server refreshes its connection states; nothing changes locally.
        /// </summary>
        void IXNetworkService.RefreshConnectionsState()
        {
            try
            {
                this.RealRemoteServer.XNetworkService.RefreshConnectionsState();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        string IXNetworkService.LastErrorMessage
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.XPeerMonitor.LastErrorMessage;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        #endregion

        #region IXPathSelector Membres

        /// <summary>
        /// Self-returning accessor for the path validation wrapper.
        /// </summary>
        public IXPathSelector PathSelecor
        {
            get { return this; }
        }

        /// <summary>
        /// message is assigned by the forwarded call. On failure the exception is rethrown, so
        /// callers do not read it unassigned.
        /// </summary>
        bool IXPathSelector.IsSEPathValid(string sePath, out string message)
        {
            try
            {
                return this.RealRemoteServer.PathSelecor.IsSEPathValid(sePath, out message);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        #endregion

        #region IXPeerMonitor Membres

        /// <summary>
        /// Self-returning accessor for the peer-monitor wrappers below.
        /// </summary>
        public IXPeerMonitor XPeerMonitor
        {
            get { return this; }
        }

        /// <summary>
        /// The nullable registration status is passed through unchanged.
        /// </summary>
        bool? IXPeerMonitor.IsRegisterOnWeb(Guid id)
        {
            try
            {
                return this.RealRemoteServer.XPeerMonitor.IsRegisterOnWeb(id);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Sends the key, name, email and description to the server's peer monitor and returns its
        /// boolean.
        /// </summary>
        bool IXPeerMonitor.RegisterOnWan(String publicKey, String name, String email, String description)
        {
            try
            {
                return this.RealRemoteServer.XPeerMonitor.RegisterOnWan(publicKey, name, email, description);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Unregisters the key through the server; no local state is involved.
        /// </summary>
        void IXPeerMonitor.UnRegisterOnWan(String publicKey)
        {
            try
            {
                this.RealRemoteServer.XPeerMonitor.UnRegisterOnWan(publicKey);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        string IXPeerMonitor.LastErrorMessage
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.XPeerMonitor.LastErrorMessage;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        /// <summary>
        /// Connection status for a peer on one network type, answered remotely.
        /// </summary>
        bool IXPeerMonitor.IsConnected(System.Guid pid, NetworkType nt)
        {
            try
            {
                return this.RealRemoteServer.XPeerMonitor.IsConnected(pid, nt);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        bool IXPeerMonitor.IsAvailableOn(System.Guid pid, NetworkType nt)
        {
            try
            {
                return this.RealRemoteServer.XPeerMonitor.IsAvailableOn(pid, nt);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Asks the server whether the peer is directly connected.
        /// </summary>
        bool IXPeerMonitor.IsPeerDirectlyConnected(System.Guid pid)
        {
            try
            {
                return this.RealRemoteServer.XPeerMonitor.IsPeerDirectlyConnected(pid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// This public method and the two after it are the public counterparts of the explicit
        /// IXPeerMonitor members above. They can be called on the proxy without a cast, and both
        /// versions reach the same remote call.
        /// </summary>
        public bool IsConnected(Guid pid, NetworkType nt)
        {
            try
            {
                return this.RealRemoteServer.XPeerMonitor.IsConnected(pid, nt);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        public bool IsAvailableOn(Guid pid, NetworkType nt)
        {
            try
            {
                return this.RealRemoteServer.XPeerMonitor.IsAvailableOn(pid, nt);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        public bool IsPeerDirectlyConnected(Guid pid)
        {
            try
            {
                return this.RealRemoteServer.XPeerMonitor.IsPeerDirectlyConnected(pid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Known-group status is asked of the server, not looked up in the group cache.
        /// </summary>
        bool IXPeerMonitor.IsKnownGroup(Guid groupId)
        {
            try
            {
                return this.RealRemoteServer.XPeerMonitor.IsKnownGroup(groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Known-peer status comes from the server's peer monitor, not from the peer cache.
        /// </summary>
        bool IXPeerMonitor.IsKnownPeer(Guid peerId)
        {
            try
            {
                return this.RealRemoteServer.XPeerMonitor.IsKnownPeer(peerId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        #endregion

        #region IXSearchClient Membres

        /// <summary>
        /// Self-returning accessor for the search wrappers below.
        /// </summary>
        public IXSearchClient SearchClient
        {
            get { return this; }
        }

        /// <summary>
        /// Color is a value type; the getter and setter each make one remote call.
        /// </summary>
        System.Drawing.Color IXSearchClient.NonIndexedColor
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.SearchClient.NonIndexedColor;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.RealRemoteServer.SearchClient.NonIndexedColor = value;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        /// <summary>
        /// Queues indexing of a document on the server; there is no local result.
        /// </summary>
        void IXSearchClient.IndexDocument(Guid documentId)
        {
            try
            {
                this.RealRemoteServer.SearchClient.IndexDocument(documentId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        void IXSearchClient.IndexRelease(Guid releaseId)
        {
            try
            {
                this.RealRemoteServer.SearchClient.IndexRelease(releaseId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The query object is created by the server and is meant to be passed back to
        /// ExecuteQuery.
        /// </summary>
        ISESearchQuery IXSearchClient.CreateQuery()
        {
            try
            {
                return this.RealRemoteServer.SearchClient.CreateQuery();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// pageSize and maxResult are forwarded without any local range check.
        /// </summary>
        ZalreTix.Remote.XSearchPager IXSearchClient.ExecuteQuery(ISESearchQuery query, int pageSize, int maxResult)
        {
            try
            {
                return this.RealRemoteServer.SearchClient.ExecuteQuery(query, pageSize, maxResult);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The queries are combined by the clause string on the server; the page size and maximum
        /// are forwarded unchecked.
        /// </summary>
        ZalreTix.Remote.XSearchPager IXSearchClient.ExecuteQuery(ISESearchQuery[] queries, string clause, int pageSize, int maxResults)
        {
            try
            {
                return this.RealRemoteServer.SearchClient.ExecuteQuery(queries, clause, pageSize, maxResults);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The getter and setter of Enabled each make one remote call.
        /// </summary>
        bool IXSearchClient.Enabled
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.SearchClient.Enabled;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.RealRemoteServer.SearchClient.Enabled = value;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        #endregion

        #region IXTimeBombManager Membres

        /// <summary>
        /// Self-returning accessor for the time-bomb wrappers below.
        /// </summary>
        public IXTimeBombManager TimeBombManager
        {
            get { return this; }
        }

        /// <summary>
        /// Read from the server each time it is accessed.
        /// </summary>
        bool IXTimeBombManager.HasInvalidState
        {
          get {
              try
              {
                  return this.RealRemoteServer.TimeBombManager.HasInvalidState;
              }
              catch (RemotingException)
              {
                  Reset(true);
                  throw;
              }
          }
        }

        /// <summary>
        /// Expiry status is read remotely on each access.
        /// </summary>
        bool IXTimeBombManager.HasExpired
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.TimeBombManager.HasExpired;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        void IXTimeBombManager.StopBombing()
        {
        }

        void IXTimeBombManager.StartBombing()
        {
        }

        /// <summary>
        /// The array comes back from the server; it is not cached.
        /// </summary>
        Int32[] IXTimeBombManager.ExpirationsDays
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.TimeBombManager.ExpirationsDays;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the check on the server.
        /// </summary>
        void IXTimeBombManager.Check()
        {
            try
            {
                this.RealRemoteServer.TimeBombManager.Check();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// day is assigned by the forwarded call, and the params array is forwarded as a single
        /// array.
        /// </summary>
        bool IXTimeBombManager.IsVersionExpiresIn(out int day, params int[] days)
        {
            try
            {
                return this.RealRemoteServer.TimeBombManager.IsVersionExpiresIn(out day, days);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The overload without the out parameter forwards the days array the same way.
        /// </summary>
        bool IXTimeBombManager.IsVersionExpiresIn(params Int32[] days)
        {
            try
            {
                return this.RealRemoteServer.TimeBombManager.IsVersionExpiresIn(days);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The remaining days are computed by the server on each read.
        /// </summary>
        int IXTimeBombManager.DaysRemaining
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.TimeBombManager.DaysRemaining;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        String IXTimeBombManager.ExpiresInMessage
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.TimeBombManager.ExpiresInMessage;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        /// <summary>
        /// A public property, unlike the explicit time-bomb members, so it can be read on the proxy
        /// directly; each read is a remote call.
        /// </summary>
        public bool Started
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.TimeBombManager.Started;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }


        void IXTimeBombManager.SaveLastDate()
        {
            try
            {
                this.RealRemoteServer.TimeBombManager.SaveLastDate();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Sends the given date; the overload above takes no argument.
        /// </summary>
        void IXTimeBombManager.SaveLastDate(DateTime date)
        {
            try
            {
                this.RealRemoteServer.TimeBombManager.SaveLastDate(date);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        #endregion

        #region IXUpdateService Membres

        /// <summary>
        /// Self-returning accessor for the update wrapper below.
        /// </summary>
        public IXUpdateService UpdateService
        {
            get { return this; }
        }

        /// <summary>
        /// The update info is read from the server on each access.
        /// </summary>
        ZalreTix.Remote.Dto.XUpdateInfo IXUpdateService.LastUpdateInfo
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.UpdateService.LastUpdateInfo;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        #endregion

        #region RemoteServer (mandatory because of singleton)

        /// <summary>
        /// The local entry is removed first, so the map is updated even when the server call fails.
        /// A RemotingException is swallowed after Reset, so callers never see it; Reset empties the
        /// map in that case anyway.
        /// </summary>
        public void UnRegister(Guid clientId)
        {
            try
            {
                if (clients.ContainsKey(clientId)) clients.Remove(clientId);
                this.RealRemoteServer.UnRegister(clientId);
            }
            catch (RemotingException)
            {
                Reset(true);
            }
        }

        /// <summary>
        /// Registers a URL with the server. As in UnRegister, a remoting failure is swallowed after
        /// Reset.
        /// </summary>
        public void Register(string  url)
        {
            try
            {
                this.RealRemoteServer.Register(url);
            }
            catch (RemotingException)
            {
                Reset(true);
            }
        }

        /// <summary>
        /// UnRegister runs first, so Dictionary.Add will not throw for an Id already in the map. If
        /// UnRegister's remote call raises RemotingException, Reset empties the map, Add still
        /// succeeds, and the next RealRemoteServer access tries a new connection.
        /// </summary>
        public void Register(RemoteClientObserver client)
        {
            try
            {
                UnRegister(client.Id);
                clients.Add(client.Id, client);
                this.RealRemoteServer.Register(client);
            }
            catch (RemotingException)
            {
                Reset(true);
            }
        }

        /// <summary>
        /// Builds a new list from the server's observers. Any observer whose Id is also in the
        /// local map is replaced by the local instance, so callers get this process's own objects
        /// where they exist.
        /// </summary>
        public IList<RemoteClientObserver> Clients
        {
            get
            {
                List<RemoteClientObserver> users = new List<RemoteClientObserver>();
                try
                {
                    foreach (RemoteClientObserver client in this.RealRemoteServer.Clients)
                    {
                        if (clients.ContainsKey(client.Id))
                            users.Add(clients[client.Id]);
                        else
                            users.Add(client);
                    }
                }
                catch (RemotingException)
                {
                    Reset(true);
                    // On failure the partly filled list is cleared, and the caller gets an empty
                    // list instead of an exception.
                    users.Clear();
                }
                return users;
            }
        }

        /// <summary>
        /// The password is forwarded to the server as given.
        /// </summary>
        public void ProposeStoragePassword(string password)
        {
            try
            {
                this.RealRemoteServer.ProposeStoragePassword(password);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Stops the server; this proxy's connection reference is kept until a Reset.
        /// </summary>
        void IRemoteServer.Stop()
        {
            try
            {
                this.RealRemoteServer.Stop();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Starts the server's database at the given folder path.
        /// </summary>
        public void StartDatabase(string folderPath)
        {
            try
            {
                this.RealRemoteServer.StartDatabase(folderPath);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The peer, path and password are passed to the server to restore a profile.
        /// </summary>
        public void RestoreProfile(XPeer peer, String sePath, String password)
        {
            try
            {
                this.RealRemoteServer.RestoreProfile(peer, sePath, password);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns the XPeer that the server loads from the file; it is not cached.
        /// </summary>
        public XPeer LoadProfileFromFile(String profilePath, String password)
        {
            try
            {
                return this.RealRemoteServer.LoadProfileFromFile(profilePath, password);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The server releases its resources; the caches and the connection here are left as they
        /// are.
        /// </summary>
        public void FreeResources()
        {
            try
            {
                this.RealRemoteServer.FreeResources();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// All arguments are forwarded unchanged, and the server's string is returned.
        /// </summary>
        public string CreateDatabase(String name, String email, String description, String dataPath, String password, bool registerWan, bool certify)
        {
            try
            {
                return this.RealRemoteServer.CreateDatabase(name, email, description, dataPath, password, registerWan, certify);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The message is read from the server on each access.
        /// </summary>
        public string LicenseRejectedMessage
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.LicenseRejectedMessage;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        /// <summary>
        /// Ping has no other effect, but a RemotingException from it still triggers Reset and
        /// RemoteConnectionFailed.
        /// </summary>
        public void Ping()
        {
            try
            {
                this.RealRemoteServer.Ping();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The message and the args array are forwarded together.
        /// </summary>
        public void TraceMessage(string message, params string[] args)
        {
            try
            {
                this.RealRemoteServer.TraceMessage(message, args);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Continue catches every exception type, so any failure, not only RemotingException,
        /// resets the connection before the rethrow.
        /// </summary>
        public void Continue()
        {
            try
            {
                this.RealRemoteServer.Continue();
            }
            catch (Exception)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Resets without raising RemoteConnectionFailed and keeps the caches. Because the proxy is
        /// a singleton, any later call simply reconnects.
        /// </summary>
        public void Dispose()
        {
            Reset(false);
        }
        #endregion

        #region IXData Membres

        /// <summary>
        /// Self-returning accessor for the data wrappers below.
        /// </summary>
        public IXData DataService
        {
            get { return this; }
        }

        /// <summary>
        /// Membership is checked by the server.
        /// </summary>
        bool IXData.IsMemberGroupId(Guid groupId)
        {
            try
            {
                return this.RealRemoteServer.DataService.IsMemberGroupId(groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The folder path is returned as the server sends it.
        /// </summary>
        string IXData.GetSEFolder()
        {
            try
            {
                return this.RealRemoteServer.DataService.GetSEFolder();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        #endregion

        #region IFireWallService Membres

        /// <summary>
        /// The state object is passed to the server unchanged.
        /// </summary>
        void IFireWallService.UnBlock(object state)
        {
            try
            {
                this.RealRemoteServer.FireWallService.UnBlock(state);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The value is read remotely on each access.
        /// </summary>
        bool IFireWallService.PathThrough
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.FireWallService.PathThrough;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        #endregion

        #region IXGroupService Membres

        /// <summary>
        /// Self-returning accessor for the group-service wrappers below.
        /// </summary>
        public IXGroupService GroupService
        {
            get { return this; }
        }

        /// <summary>
        /// Whether the peer has left the group is decided by the server.
        /// </summary>
        bool IXGroupService.IsLeft(Guid peerId, Guid groupId)
        {
            try
            {
                return this.RealRemoteServer.GroupService.IsLeft(peerId, groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Drops the group on the server; the group cache keeps any entry for gid.
        /// </summary>
        void IXGroupService.Drop(Guid gid)
        {
            try
            {
                this.RealRemoteServer.GroupService.Drop(gid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Sends the message text to the group through the server.
        /// </summary>
        void IXGroupService.SendMessage(Guid gid, string message)
        {
            try
            {
                this.RealRemoteServer.GroupService.SendMessage(gid, message);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The known groups pass through the group cache, and the cache's list is returned.
        /// </summary>
        IList<XGroup> IXGroupService.GetKnownGroups()
        {
            try
            {
                IList<XGroup> list = this.RealRemoteServer.GroupService.GetKnownGroups();
                return m_group_cache.Update(list);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Sets onlyJoinedGroup to true. The cast to IXGroupService is needed to reach the explicit
        /// two-argument overload.
        /// </summary>
        IList<XGroup> IXGroupService.GetGroupsOfPeer(Guid peerId)
        {
            return ((IXGroupService)this).GetGroupsOfPeer(peerId, true);
        }

        /// <summary>
        /// The groups go through the group cache, and the cache's list is returned.
        /// </summary>
        IList<XGroup> IXGroupService.GetGroupsOfPeer(Guid peerId, bool onlyJoinedGroup)
        {
            try
            {
                IList<XGroup> list = this.RealRemoteServer.GroupService.GetGroupsOfPeer(peerId, onlyJoinedGroup);
                return m_group_cache.Update(list);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Delegate status is answered by the server.
        /// </summary>
        bool IXGroupService.IsDelegate(Guid peerId, Guid groupId)
        {
            try
            {
                return this.RealRemoteServer.GroupService.IsDelegate(peerId, groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Moderator status is answered by the server.
        /// </summary>
        bool IXGroupService.IsModerator(Guid peerId, Guid groupId)
        {
            try
            {
                return this.RealRemoteServer.GroupService.IsModerator(peerId, groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The peers that have left the group are routed through the peer cache.
        /// </summary>
        IList<XPeer> IXGroupService.GetLeavedPeers(Guid groupId)
        {
            try
            {
                IList<XPeer> list = this.RealRemoteServer.GroupService.GetLeavedPeers(groupId);
                return m_peer_cache.Update(list);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The moderator goes through the single-object peer Update, and the cache's result is
        /// returned.
        /// </summary>
        XPeer IXGroupService.GetModerator(Guid groupId)
        {
            try
            {
                XPeer peer = this.RealRemoteServer.GroupService.GetModerator(groupId);
                return m_peer_cache.Update(peer);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The group's peers are routed through the peer cache.
        /// </summary>
        IList<XPeer> IXGroupService.GetPeers(Guid groupId)
        {
            try
            {
                IList<XPeer> list = this.RealRemoteServer.GroupService.GetPeers(groupId);
                return m_peer_cache.Update(list);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Revoked peers are routed through the peer cache like GetPeers.
        /// </summary>
        IList<XPeer> IXGroupService.GetRevokedPeers(Guid groupId)
        {
            try
            {
                IList<XPeer> list = this.RealRemoteServer.GroupService.GetRevokedPeers(groupId);
                return m_peer_cache.Update(list);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// begin, end and the comment are forwarded without any local check that begin precedes
        /// end.
        /// </summary>
        void IXGroupService.SetDelegation(Guid peerId, Guid groupId, DateTime begin, DateTime end, string comment)
        {
            try
            {
                this.RealRemoteServer.GroupService.SetDelegation(peerId, groupId, begin, end, comment);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The moderator change happens on the server; cached group and peer objects are not
        /// updated.
        /// </summary>
        void IXGroupService.SetModerator(Guid peerId, Guid groupId)
        {
            try
            {
                this.RealRemoteServer.GroupService.SetModerator(peerId, groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The nullable answer is passed through unchanged.
        /// </summary>
        bool? IXGroupService.IsRegistered(Guid peerId, Guid groupId)
        {
            try
            {
                return this.RealRemoteServer.GroupService.IsRegistered(peerId, groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Revocation status is decided by the server.
        /// </summary>
        bool IXGroupService.IsRevoked(Guid peerId, Guid groupId)
        {
            try
            {
                return this.RealRemoteServer.GroupService.IsRevoked(peerId, groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Whether the peer is a deleted member is decided by the server.
        /// </summary>
        bool IXGroupService.IsDeletedMember(Guid peerId, Guid groupId)
        {
            try
            {
                return this.RealRemoteServer.GroupService.IsDeletedMember(peerId, groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Membership is checked by the server.
        /// </summary>
        bool IXGroupService.IsMember(Guid peerId, Guid groupId)
        {
            try
            {
                return this.RealRemoteServer.GroupService.IsMember(peerId, groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Joins the peer to the group with the message m.
        /// </summary>
        void IXGroupService.Join(Guid gid, Guid pid, String m)
        {
            try
            {
                this.RealRemoteServer.GroupService.Join(gid, pid, m);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Reverses a revocation on the server; the cached peer is not touched.
        /// </summary>
        void IXGroupService.Unrevoke(Guid gid, Guid pid, String m)
        {
            try
            {
                this.RealRemoteServer.GroupService.Unrevoke(gid, pid, m);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The new name and description are applied remotely; a cached XGroup keeps its old values
        /// until reloaded.
        /// </summary>
        void IXGroupService.Update(Guid gid, String newName, String newDescr)
        {
            try
            {
                this.RealRemoteServer.GroupService.Update(gid, newName, newDescr);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// All creation arguments are forwarded, and the new group is returned without being
        /// cached.
        /// </summary>
        XGroup IXGroupService.CreateGroup(String n, String d, XGroupType gt, List<Guid> members, Guid moderator, string password, bool passwordRequired, List<XPeerObjectPermission> listCustomPerm, XPeerObjectPermission defaultPerm)
        {
            try
            {
                return this.RealRemoteServer.GroupService.CreateGroup(n, d, gt, members, moderator, password, passwordRequired, listCustomPerm, defaultPerm);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Removes the delegation for the given time on the server.
        /// </summary>
        void IXGroupService.RemoveDelegation(Guid gid, DateTime dt)
        {
            try
            {
                this.RealRemoteServer.GroupService.RemoveDelegation(gid, dt);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Sends a join request with a message.
        /// </summary>
        void IXGroupService.AskForJoin(Guid groupId, string message)
        {
            try
            {
                this.RealRemoteServer.GroupService.AskForJoin(groupId, message);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }


        /// <summary>
        /// Sets the access flag remotely.
        /// </summary>
        void IXGroupService.SetAccessGranted(Guid groupId, bool access)
        {
            try
            {
                this.RealRemoteServer.GroupService.SetAccessGranted(groupId, access);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Deletes the group locally on the server side; the proxy's cache keeps any entry for it.
        /// </summary>
        void IXGroupService.DeleteLocally(Guid groupId)
        {
            try
            {
                this.RealRemoteServer.GroupService.DeleteLocally(groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The server deletes the group; the group cache is not updated.
        /// </summary>
        void IXGroupService.Delete(Guid groupId)
        {
            try
            {
                this.RealRemoteServer.GroupService.Delete(groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The peer, group and message are forwarded.
        /// </summary>
        void IXGroupService.Leave(Guid peerId, Guid groupId, string message)
        {
            try
            {
                this.RealRemoteServer.GroupService.Leave(peerId, groupId, message);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Cache-first. When the server returns null for an uncached id, null is returned and
        /// nothing is stored, so the next call asks the server again.
        /// </summary>
        XGroup IXGroupService.LoadGroupById(Guid groupId)
        {
            try
            {
                if (m_group_cache[groupId] == null)
                {
                    var group = this.RealRemoteServer.GroupService.LoadGroupById(groupId);
                    if (group != null)
                        m_group_cache.Update(group);
                    else
                        return null;
                }
                // Returns the cached instance after a miss has been filled.
                return m_group_cache[groupId];
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Starts LAN discovery on the server with sid and pat.
        /// </summary>
        void IXGroupService.DiscoverPeersOnLan(Guid sid, String pat)
        {
            try
            {
                this.RealRemoteServer.GroupService.DiscoverPeersOnLan(sid, pat);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// WAN discovery; unlike the peer-service version, this one returns nothing.
        /// </summary>
        void IXGroupService.DiscoverPeersOnWan(Guid sid, String pat)
        {
            try
            {
                this.RealRemoteServer.GroupService.DiscoverPeersOnWan(sid, pat);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Sends a copy made with new XGroup(group.Id) and Update(group) instead of the caller's
        /// instance. A null group throws NullReferenceException here, which is not caught.
        /// </summary>
        void IXGroupService.AddSearchedGroup(XGroup group)
        {
            try
            {
                var clonedGroup = new XGroup(group.Id);
                clonedGroup.Update(group);
                this.RealRemoteServer.GroupService.AddSearchedGroup(clonedGroup);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Cancels a refusal on the server.
        /// </summary>
        void IXGroupService.CancelRefuse(Guid gid)
        {
            try
            {
                this.RealRemoteServer.GroupService.CancelRefuse(gid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Sends the password with the confirmation.
        /// </summary>
        void IXGroupService.ConfirmRegistration(Guid groupId, string password)
        {
            try
            {
                this.RealRemoteServer.GroupService.ConfirmRegistration(groupId, password);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Refuses the registration on the server.
        /// </summary>
        void IXGroupService.RefuseRegistration(Guid groupId)
        {
            try
            {
                this.RealRemoteServer.GroupService.RefuseRegistration(groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Revokes the peer with a message; the peer cache is not updated.
        /// </summary>
        void IXGroupService.Revoke(Guid peerId, Guid groupId, string message)
        {
            try
            {
                this.RealRemoteServer.GroupService.Revoke(peerId, groupId, message);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The parameter dictionary is forwarded unchanged with the action.
        /// </summary>
        void IXGroupService.AskForActionForPeer(Guid pid, Guid groupId, Guid confid, XGroupAction a, Dictionary<string, object> parameters)
        {
            try
            {
                this.RealRemoteServer.GroupService.AskForActionForPeer(pid, groupId, confid, a, parameters);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Unlike the peer-service methods that send an XPeer, this one sends the caller's peer
        /// object without copying it first.
        /// </summary>
        void IXGroupService.AskForAction(ZalreTix.Remote.Dto.XPeer peer, Guid groupId, Guid confiId, XGroupAction a, string message)
        {
            try
            {
                this.RealRemoteServer.GroupService.AskForAction(peer, groupId, confiId, a, message);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// logical is forwarded unchanged; the peer cache is not updated.
        /// </summary>
        void IXGroupService.DeletePeerLocally(Guid peerId, Guid groupId, bool logical)
        {
            try
            {
                this.RealRemoteServer.GroupService.DeletePeerLocally(peerId, groupId, logical);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns the delegations as the server lists them.
        /// </summary>
        List<XDelegation> IXGroupService.FindDelegations(Guid gid)
        {
            try
            {
                return this.RealRemoteServer.GroupService.FindDelegations(gid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Asks the server whether the local peer moderates the group.
        /// </summary>
        bool IXGroupService.AmModerator(Guid groupId)
        {
            try
            {
                return this.RealRemoteServer.GroupService.AmModerator(groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns document ids only, so nothing enters the document cache.
        /// </summary>
        List<Guid> IXGroupService.GetAllDocuments(Guid gid)
        {
            try
            {
                return this.RealRemoteServer.GroupService.GetAllDocuments(gid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns folder ids only, so nothing enters the folder cache.
        /// </summary>
        List<Guid> IXGroupService.GetAllFolders(Guid gid)
        {
            try
            {
                return this.RealRemoteServer.GroupService.GetAllFolders(gid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }


        /// <summary>
        /// Locks the group on the server.
        /// </summary>
        void IXGroupService.Lock(Guid groupId)
        {
            try
            {
                this.RealRemoteServer.GroupService.Lock(groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Unlocks the group on the server.
        /// </summary>
        void IXGroupService.UnLock(Guid groupId)
        {
            try
            {
                this.RealRemoteServer.GroupService.UnLock(groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The lock state is read remotely.
        /// </summary>
        bool IXGroupService.IsLocked(Guid groupId)
        {
            try
            {
                return this.RealRemoteServer.GroupService.IsLocked(groupId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The count is computed by the server.
        /// </summary>
        int IXGroupService.CountDocumentsAndFolders(Guid gid)
        {
            try
            {
                return this.RealRemoteServer.GroupService.CountDocumentsAndFolders(gid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns the server's answer.
        /// </summary>
        bool IXGroupService.HasDeletedItems(Guid gid)
        {
            try
            {
                return this.RealRemoteServer.GroupService.HasDeletedItems(gid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        #endregion

        #region IXPeerService Membres

        /// <summary>
        /// Self-returning accessor for the peer-service wrappers below.
        /// </summary>
        public IXPeerService PeerService
        {
            get { return this; }
        }

        /// <summary>
        /// The number of groups is computed by the server.
        /// </summary>
        int IXPeerService.BelongsToGroups(Guid peerId)
        {
            try
            {
                return this.RealRemoteServer.PeerService.BelongsToGroups(peerId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Sends a message to one peer.
        /// </summary>
        void IXPeerService.SendMessage(Guid pid, string message)
        {
            try
            {
                this.RealRemoteServer.PeerService.SendMessage(pid, message);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Sends one message to several peers; the pids list is forwarded as given.
        /// </summary>
        void IXPeerService.SendMessage(Guid cid, IList<Guid> pids, string message)
        {
            try
            {
                this.RealRemoteServer.PeerService.SendMessage(cid, pids, message);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }


        /// <summary>
        /// Builds a new list rather than returning the server's list, putting in each peer as read
        /// back from the peer cache.
        /// </summary>
        IList<XPeer> IXPeerService.GetKnownPeers()
        {
            List<XPeer> list = new List<XPeer>();
            try
            {
                IList<XPeer> temp = this.RealRemoteServer.PeerService.GetKnownPeers();
                foreach (XPeer peer in temp)
                {
                    // Uses the cache's indexer setter instead of Update, then reads the same id
                    // back for the list.
                    m_peer_cache[peer.Id] = peer;
                    list.Add(m_peer_cache[peer.Id]);
                }
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
            // Reached only when no exception was thrown. An empty server list gives an empty
            // result.
            return list;
        }

        /// <summary>
        /// Memoized: the server is asked only while localPeer is null, which is the case at start
        /// and after each Reset.
        /// </summary>
        XPeer IXPeerService.GetLocalPeer()
        {
            try
            {
                if (localPeer == null)
                {
                    XPeer peer = this.RealRemoteServer.PeerService.GetLocalPeer();
                    // In a chained assignment the right-hand value is assigned to both targets.
                    // localPeer therefore holds the server's peer object itself, which is also
                    // stored in the peer cache.
                    localPeer = m_peer_cache[peer.Id] = peer;
                }
                return localPeer;
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// With refresh set, the cache is bypassed and the server's peer goes through Update.
        /// Otherwise the call goes to the cache-first overload, which needs the cast because it is
        /// an explicit implementation.
        /// </summary>
        XPeer IXPeerService.LoadPeerById(Guid pid, bool refresh)
        {
            try
            {
                if (refresh)
                {
                    var peer = this.RealRemoteServer.PeerService.LoadPeerById(pid);
                    return m_peer_cache.Update(peer);
                }
                else
                {
                    return ((IXPeerService)this).LoadPeerById(pid);
                }
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Cache-first. A null peer from the server is returned as null without being stored, so
        /// the next call asks the server again.
        /// </summary>
        XPeer IXPeerService.LoadPeerById(Guid pid)
        {
            try
            {
                if (m_peer_cache[pid] == null)
                {
                    var peer = this.RealRemoteServer.PeerService.LoadPeerById(pid);
                    if (peer != null)
                        return m_peer_cache.Update(peer);
                    else
                        return null;
                }
                else
                {
                    return m_peer_cache[pid];
                }
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        bool IXPeerService.CheckCertification(Guid pid)
        {
            try
            {
                return this.RealRemoteServer.PeerService.CheckCertification(pid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        bool IXPeerService.AskForCertification()
        {
            try
            {
                return this.RealRemoteServer.PeerService.AskForCertification();
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }


        /// <summary>
        /// Two remote calls: a copy of the peer is sent with the request, then the peer is reloaded
        /// from the server and stored in the cache. If the reload fails, the request has already
        /// been sent.
        /// </summary>
        void IXPeerService.SendAccepationRequest(XPeer peer, string message)
        {
            try
            {
                XPeer clonedPeer = new XPeer(peer.Id);
                clonedPeer.Update(peer);
                this.RealRemoteServer.PeerService.SendAccepationRequest(clonedPeer, message);
                // The reload picks up the state after the request; its return value is stored in
                // the cache but not returned.
                var p = this.RealRemoteServer.PeerService.LoadPeerById(peer.Id);
                m_peer_cache.Update(p);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Deletes the peer on the server side; the peer cache keeps its entry.
        /// </summary>
        void IXPeerService.DeleteLocally(Guid peerId)
        {
            try
            {
                this.RealRemoteServer.PeerService.DeleteLocally(peerId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Received messages are returned as the server sends them; messages are never cached.
        /// </summary>
        IList<XInstantMessage> IXPeerService.GetReceivedMessages(Guid peerId)
        {
            try
            {
                return this.RealRemoteServer.PeerService.GetReceivedMessages(peerId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        IList<XInstantMessage> IXPeerService.GetSentMessages(Guid peerId)
        {
            try
            {
                return this.RealRemoteServer.PeerService.GetSentMessages(peerId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Deletes the message on the server.
        /// </summary>
        void IXPeerService.DeleteMessage(Guid mid)
        {
            try
            {
                this.RealRemoteServer.PeerService.DeleteMessage(mid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The file name and password are forwarded to the server, which writes the profile.
        /// </summary>
        void IXPeerService.SaveProfile(string fileName, string password)
        {
            try
            {
                this.RealRemoteServer.PeerService.SaveProfile(fileName, password);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The picture bytes are sent along with the text fields; a cached XPeer for id is not
        /// updated here.
        /// </summary>
        void IXPeerService.ChangeProfileInfo(Guid id, String name, String email, String description, byte[] picture)
        {
            try
            {
                this.RealRemoteServer.PeerService.ChangeProfileInfo(id, name, email, description, picture);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// response and force are forwarded unchanged.
        /// </summary>
        void IXPeerService.SendAcceptationResponse(Guid id, bool response, bool force)
        {
            try
            {
                this.RealRemoteServer.PeerService.SendAcceptationResponse(id, response, force);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Loads one message from the server; it is not cached.
        /// </summary>
        XInstantMessage IXPeerService.LoadMessageById(Guid messageId)
        {
            try
            {
                return this.RealRemoteServer.PeerService.LoadMessageById(messageId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        void IXPeerService.DiscoverPeersOnLan(Guid sid, string pat)
        {
            try
            {
                this.RealRemoteServer.PeerService.DiscoverPeersOnLan(sid, pat);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Returns the discovered peers without passing them through the peer cache.
        /// </summary>
        IList<XPeer> IXPeerService.DiscoverPeersOnWan(Guid sid, string pat)
        {
            try
            {
                return this.RealRemoteServer.PeerService.DiscoverPeersOnWan(sid, pat);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The created peer goes through the peer cache, and the cache's result is returned.
        /// </summary>
        XPeer IXPeerService.CreatePeer(Guid pid, string name, string email, string description, string publicKey)
        {
            try
            {
                XPeer peer = this.RealRemoteServer.PeerService.CreatePeer(pid, name, email, description, publicKey);
                return m_peer_cache.Update(peer);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Asks the server's peer service, which is a different call from the peer monitor's
        /// IsKnownPeer.
        /// </summary>
        bool IXPeerService.IsKnownPeer(Guid peerId)
        {
            try
            {
                return this.RealRemoteServer.PeerService.IsKnownPeer(peerId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The restored peer is passed through the peer cache.
        /// </summary>
        XPeer IXPeerService.UnDelete(Guid peerId)
        {
            try
            {
                XPeer peer = this.RealRemoteServer.PeerService.UnDelete(peerId);
                return m_peer_cache.Update(peer);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Like SendAccepationRequest, sends a copy of the peer built from its Id instead of the
        /// caller's instance.
        /// </summary>
        void IXPeerService.CommitLocally(XPeer peer)
        {
            try
            {
                XPeer clonedPeer = new XPeer(peer.Id);
                clonedPeer.Update(peer);
                this.RealRemoteServer.PeerService.CommitLocally(clonedPeer);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The id is read from the server on each access.
        /// </summary>
        Guid IXPeerService.LocalDbPeerId
        {
            get
            {
                try
                {
                    return this.RealRemoteServer.PeerService.LocalDbPeerId;
                }
                catch (RemotingException)
                {
                    Reset(true);
                    throw;
                }
            }
        }

        XPeer IXPeerService.CreatePeer(string name, string email, string description)
        {
            try
            {
                // no need to register the created peer in the cache, should be a local peer (not yet registered) 
                // and hence will soon be available through local peer
                return this.RealRemoteServer.PeerService.CreatePeer(name, email, description);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }
        #endregion

        #region IXPermissionService Membres

        /// <summary>
        /// Self-returning accessor for the permission wrappers below, none of which cache
        /// permissions.
        /// </summary>
        public IXPermissionService PermissionService
        {
            get { return this; }
        }

        /// <summary>
        /// The permission for one peer on one document is computed remotely.
        /// </summary>
        XPermission IXPermissionService.GetDocumentPermission(Guid documentId, Guid peerId)
        {
            try
            {
                return this.RealRemoteServer.PermissionService.GetDocumentPermission(documentId, peerId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Folder permission for one peer, computed remotely.
        /// </summary>
        XPermission IXPermissionService.GetFolderPermission(Guid folderId, Guid peerId)
        {
            try
            {
                return this.RealRemoteServer.PermissionService.GetFolderPermission(folderId, peerId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Generic item permission, computed remotely.
        /// </summary>
        XPermission IXPermissionService.GetPermission(Guid itemId, Guid peerId)
        {
            try
            {
                return this.RealRemoteServer.PermissionService.GetPermission(itemId, peerId);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The dictionary of custom permissions is returned as the server builds it.
        /// </summary>
        Dictionary<Guid, XPeerObjectPermission> IXPermissionService.GetCustomPeersDocPermission(Guid oid)
        {
            try
            {
                return this.RealRemoteServer.PermissionService.GetCustomPeersDocPermission(oid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        Dictionary<Guid, XPeerObjectPermission> IXPermissionService.GetCustomPeersFolderPermission(Guid oid)
        {
            try
            {
                return this.RealRemoteServer.PermissionService.GetCustomPeersFolderPermission(oid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// Inheritance status is checked remotely.
        /// </summary>
        bool IXPermissionService.IsInheritPermission(Guid oid, Guid pid)
        {
            try
            {
                return this.RealRemoteServer.PermissionService.IsInheritPermission(oid, pid);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }

        /// <summary>
        /// The custom permission list, the new default and the context are forwarded together in
        /// one call.
        /// </summary>
        void IXPermissionService.SavePermission(Guid oid, XObjectType type, System.Collections.Generic.List<XPeerObjectPermission> lstCustomPerm, XPeerObjectPermission newDefaultPerm, XSavePermissionContext xspi)
        {
            try
            {
                this.RealRemoteServer.PermissionService.SavePermission(oid, type, lstCustomPerm, newDefaultPerm, xspi);
            }
            catch (RemotingException)
            {
                Reset(true);
                throw;
            }
        }
        #endregion

    }
}
