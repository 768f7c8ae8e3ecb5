/*
 * Puts the remote peer, group, folder, document, permission and global services, all reached
 * through one shared ObjectCacheManager, behind a single process-wide object. Nearly every remote
 * call runs inside a try block. On RemotingException that block calls SetDisconnected, which
 * clears the cache and stops the refresh guard, and then rethrows the same exception. Lookups by
 * id read the cache first and go remote only on a miss. List, add, move and reload calls write the
 * non-null objects they fetch back into the cache. A further group of public members hands
 * explorer item and cache operations straight to the cache manager.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Com.EltaNex.Common.CalneDex.Permissions;
using SEInterfaces.Remotable;
using GalleNia.EZNamespaceExtensions.Common;
using GalleNia.EZNamespaceExtensions;
using Com.EltaNex.Common.DocumentService;
using SEInterfaces.UILogic;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Com.EltaNex.Common.GroupService;
using ZalreTixWinExplorer.Helper.Cache;

namespace ZalreTixWinExplorer
{
    /// <summary>
    /// Implements seven interfaces, mostly with explicit members, so those members can only be
    /// called through an interface-typed reference. Members declared public, such as GetPeers,
    /// UpdateUserInfo, the Reload methods, the UI logic properties and the cache methods, can be
    /// called on the class itself.
    /// </summary>
    public class SERemoteHelper : IRemotePeerService,
        IRemoteGroupService,
        IRemoteFolderService,
        IRemoteDocumentService,
        IRemoteService,
        IRemotePermissionManager,
        IRemoteGlobalService
    {
        /// <summary>
        /// Taken once in the constructor and never replaced. Every remote service, cache read,
        /// cache write and UI logic object is reached through this reference, so the class keeps no
        /// other instance state.
        /// </summary>
        private readonly ObjectCacheManager m_obj_manager;

        /// <summary>
        /// Static initializer, so the private constructor runs once, no later than the first access
        /// to a static member. That covers both the cache manager lookup and the handler
        /// installation.
        /// </summary>
        private static readonly SERemoteHelper instance = new SERemoteHelper();

        /// <summary>
        /// The constructor is private, so this accessor is the only way to obtain the shared
        /// instance.
        /// </summary>
        public static SERemoteHelper Get()
        {
            return instance;
        }


        private SERemoteHelper()
        {
            m_obj_manager = ObjectCacheManager.Get();
            // Assigns the static handler below as the broadcaster's method callback, replacing any
            // handler assigned before. This happens as a side effect of creating the singleton.
            RemoteEventBroadCaster.MethodHandler = RemoteMethodHandler;
        }

        /// <summary>
        /// Answers every incoming remote method call with a new, empty output dictionary. The
        /// method name and the input dictionary are never read, so a caller always receives zero
        /// entries back.
        /// </summary>
        private static void RemoteMethodHandler(RemoteMethodName methodeName, Dictionary<string, object> input,
                                                out Dictionary<string, object> output)
        {
            output = new Dictionary<string, object>();
        }

        #region IRemotePeerService Members

        void IRemotePeerService.AskForSynchronization()
        {
            // The try/catch below is the shape used throughout the class. A RemotingException runs
            // SetDisconnected and is then rethrown with a bare throw, which keeps the original
            // stack trace. Any other exception type passes through without the cache being
            // cleared.
            try
            {
                m_obj_manager.RemotePeerService.AskForSynchronization();
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        /// <summary>
        /// Reads Local from the cache manager itself, not from RemotePeerService. The public Local
        /// property further down has the same body, so both paths return the same value.
        /// </summary>
        Guid IRemotePeerService.Local
        {
            get
            {
                try
                {
                    return m_obj_manager.Local;
                }
                catch (RemotingException)
                {
                    SetDisconnected();
                    throw;
                }
            }
        }

        /// <summary>
        /// Comes from the peer service. IRemoteGlobalService.SEPath near the end reads the global
        /// service's property instead, and nothing here keeps the two in step.
        /// </summary>
        string IRemotePeerService.SEPath
        {
            get
            {
                try
                {
                    return m_obj_manager.RemotePeerService.SEPath;
                }
                catch (RemotingException)
                {
                    SetDisconnected();
                    throw;
                }
            }
        }

        /// <summary>
        /// Pure pass-through; the count is neither cached nor checked.
        /// </summary>
        int IRemotePeerService.GetKnowPeersCount()
        {
            try
            {
                return m_obj_manager.RemotePeerService.GetKnowPeersCount();
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IRemotePeer IRemotePeerService.GetPeerById(Guid pid)
        {
            try
            {
                IRemotePeer peer = m_obj_manager.RemotePeerService.GetPeerById(pid);
                // Stored under the requested pid rather than the returned object's Id, using the
                // overload without the extra flag.
                m_obj_manager.SaveRemoteFSObject(pid, ItemType.Peer, peer);
                return peer;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        /// <summary>
        /// The picture bytes are returned exactly as received and never cached, so every call goes
        /// to the remote side.
        /// </summary>
        byte[] IRemotePeerService.GetPeerPicture(Guid pid)
        {
            try
            {
                return m_obj_manager.RemotePeerService.GetPeerPicture(pid);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        /// <summary>
        /// Declared public, so it is reachable on the class as well as through IRemotePeerService.
        /// No cached peer is updated or removed afterwards.
        /// </summary>
        public void UpdateUserInfo(Guid pid, string name, string description, byte[] img)
        {
            try
            {
                m_obj_manager.RemotePeerService.UpdateUserInfo(pid, name, description, img);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        #endregion

        #region IRemoteGroupService Members

        bool IRemoteGroupService.AmLeft(Guid gid)
        {
            try
            {
                // Pass-through; the group's cached entry is not touched whatever the answer.
                return m_obj_manager.RemoteGroupService.AmLeft(gid);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        bool IRemoteGroupService.IsRecycleBinEmpty(Guid gid)
        {
            try
            {
                return m_obj_manager.RemoteGroupService.IsRecycleBinEmpty(gid);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        /// <summary>
        /// Forwards the request only; cached group objects are left as they are.
        /// </summary>
        void IRemoteGroupService.AskForSynchronizationGroup(Guid groupId)
        {
            try
            {
                m_obj_manager.RemoteGroupService.AskForSynchronizationGroup(groupId);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IList<IRemoteGroup> IRemoteGroupService.GetKnownGroups()
        {
            try
            {
                // Null entries in the returned list are skipped for caching but stay in the list
                // handed back to the caller.
                IList<IRemoteGroup> groups = m_obj_manager.RemoteGroupService.GetKnownGroups();

                foreach (IRemoteGroup g in groups)
                {
                    if (g != null)
                        m_obj_manager.SaveRemoteFSObject(g.Id, ItemType.Group, g);
                }

                return groups;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        /// <summary>
        /// Public overload with the same caching loop as the parameterless one. typeOfGroup is
        /// forwarded unchanged to the group service.
        /// </summary>
        public IList<IRemoteGroup> GetKnownGroups(TypeOfGroup typeOfGroup)
        {
            try
            {
                IList<IRemoteGroup> groups = m_obj_manager.RemoteGroupService.GetKnownGroups(typeOfGroup);

                foreach (IRemoteGroup g in groups)
                {
                    if (g != null)
                        m_obj_manager.SaveRemoteFSObject(g.Id, ItemType.Group, g);
                }

                return groups;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IList<IRemoteGroup> IRemoteGroupService.GetGroupsOfPeer(Guid pid)
        {
            try
            {
                // Unlike GetKnownGroups, entries are cached without a null check, through the
                // overload that takes true as its last argument. The Reload methods use that same
                // form.
                IList<IRemoteGroup> groups = m_obj_manager.RemoteGroupService.GetGroupsOfPeer(pid);

                foreach (IRemoteGroup g in groups)
                {
                    m_obj_manager.SaveRemoteFSObject(g.Id, ItemType.Group, g, true); // Always force if notification
                }

                return groups;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        public IList<IRemotePeer> GetPeers(Guid gid)
        {
            try
            {
                // Caches each peer under its own Id with the flag set, then returns the list
                // unchanged. A peer stored here is the same kind of entry GetPeerById writes, only
                // with the flag.
                IList<IRemotePeer> registeredPeers = m_obj_manager.RemoteGroupService.GetPeers(gid);

                foreach (IRemotePeer p in registeredPeers)
                {
                    m_obj_manager.SaveRemoteFSObject(p.Id, ItemType.Peer, p, true); // Always force if notification
                }

                return registeredPeers;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IRemoteGroup IRemoteGroupService.GetGroupById(Guid gid)
        {
            try
            {
                // Cache-first lookup. A hit returns the stored object without any remote call, so
                // changes made remotely since it was stored are not seen here; ReloadGroup skips
                // this check. A miss fetches the group and stores it with the three-argument
                // overload.
                IRemoteGroup g = (IRemoteGroup)m_obj_manager.GetRemoteFSObject(gid, ItemType.Group);
                if (g == null)
                {
                    g = m_obj_manager.RemoteGroupService.GetGroupById(gid);
                    m_obj_manager.SaveRemoteFSObject(gid, ItemType.Group, g);
                }

                return g;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IRemoteGroup IRemoteGroupService.LoadGroupByName(string name)
        {
            try
            {
                // Only the name is known beforehand, so the result is cached under the Id of the
                // group that comes back.
                IRemoteGroup g = m_obj_manager.RemoteGroupService.LoadGroupByName(name);
                m_obj_manager.SaveRemoteFSObject(g.Id, ItemType.Group, g);
                return g;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        bool IRemoteGroupService.IsMemberOfGroup(Guid pid, Guid gid)
        {
            try
            {
                // Arguments go peer first, then group. IsModerator, IsRegistered and IsRevoked
                // below take group first, so watch the order when calling these side by side.
                return m_obj_manager.RemoteGroupService.IsMemberOfGroup(pid, gid);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        bool IRemoteGroupService.IsModerator(Guid gid, Guid pid)
        {
            try
            {
                return m_obj_manager.RemoteGroupService.IsModerator(gid, pid);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        bool? IRemoteGroupService.IsRegistered(Guid gid, Guid pid)
        {
            try
            {
                // Nullable answer passed through as is, so a null from the remote side reaches the
                // caller unchanged.
                return m_obj_manager.RemoteGroupService.IsRegistered(gid, pid);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        void IRemoteGroupService.ConfirmRegitration(Guid gid, bool accept)
        {
            try
            {
                // Forwards the accept or reject decision; no cache entry is updated.
                m_obj_manager.RemoteGroupService.ConfirmRegitration(gid, accept);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        bool IRemoteGroupService.IsRevoked(Guid gid, Guid pid)
        {
            try
            {
                return m_obj_manager.RemoteGroupService.IsRevoked(gid, pid);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        int IRemoteGroupService.GetGroupsCount(Guid pid)
        {
            try
            {
                return m_obj_manager.RemoteGroupService.GetGroupsCount(pid);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        GroupInfos IRemoteGroupService.GetGroupInformation(Guid gid, Guid pid)
        {
            try
            {
                // Caches the folders and documents carried in the returned GroupInfos with the
                // flag set. The GroupInfos object itself is not cached.
                GroupInfos _groupInformations = m_obj_manager.RemoteGroupService.GetGroupInformation(gid, pid);
            
                IList<IRemoteFolder> folders = _groupInformations.Folders;
                if (folders != null) 
                {
                    foreach (IRemoteFolder f in folders)
                    {
                        // Null folders are skipped here. The documents loop below reads each Id
                        // directly.
                        if (f != null)
                            m_obj_manager.SaveRemoteFSObject(f.Id, ItemType.Folder, f, true);
                    }
                }

                IList<IRemoteDocument> documents = _groupInformations.Documents;
                if (documents != null)
                {
                    foreach (IRemoteDocument d in documents)
                    {
                        m_obj_manager.SaveRemoteFSObject(d.Id, ItemType.Document, d, true);
                    }
                }

                return _groupInformations;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        #endregion

        #region IRemoteFolderService Members

        bool IRemoteFolderService.FolderIsEmpty(Guid folderId)
        {
            try
            {
                // Pass-through; the result is computed remotely and not cached.
                return m_obj_manager.RemoteFolderService.FolderIsEmpty(folderId);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IRemoteFolder IRemoteFolderService.GetFolderById(Guid folderId)
        {
            try
            {
                // Same cache-first pattern as GetGroupById, keyed by folder id with
                // ItemType.Folder. ReloadFolder is the path that always goes remote.
                IRemoteFolder folder = (IRemoteFolder)m_obj_manager.GetRemoteFSObject(folderId, ItemType.Folder);
                if (folder == null)
                {
                    folder = m_obj_manager.RemoteFolderService.GetFolderById(folderId);
                    m_obj_manager.SaveRemoteFSObject(folderId, ItemType.Folder, folder);
                }

                return folder;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        bool IRemoteFolderService.FolderExists(string name, Guid parentFolderId)
        {
            try
            {
                // Boolean form of the existence check. The overload further down also returns the
                // found folder's id through an out parameter.
                return m_obj_manager.RemoteFolderService.FolderExists(name, parentFolderId);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IList<IRemoteFolder> IRemoteFolderService.GetSubFolders(Guid folderId)
        {
            try
            {
                // A null list is returned as null with nothing cached. Null entries inside a list
                // are skipped.
                IList<IRemoteFolder> folders = m_obj_manager.RemoteFolderService.GetSubFolders(folderId);

                if (folders != null)
                {
                    foreach (IRemoteFolder f in folders)
                    {
                        if (f != null)
                            m_obj_manager.SaveRemoteFSObject(f.Id, ItemType.Folder, f, true);
                    }
                }

                return folders;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IList<IRemoteDocument> IRemoteFolderService.GetDocuments(Guid folderId)
        {
            try
            {
                // A null list is returned as null. Each entry of a non-null list is cached as
                // ItemType.Document with the flag set.
                IList<IRemoteDocument> documents = m_obj_manager.RemoteFolderService.GetDocuments(folderId);

                if (documents != null)
                {
                    foreach (IRemoteDocument d in documents)
                    {
                        m_obj_manager.SaveRemoteFSObject(d.Id, ItemType.Document, d, true);
                    }
                }

                return documents;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IRemoteDocument IRemoteFolderService.AddDocument(Guid parentId, string documentPath, string description,
                                                         string properties)
        {
            try
            {
                IRemoteDocument document = m_obj_manager.RemoteFolderService.AddDocument(parentId, documentPath,
                                                                                         description, properties);
                // A null result is still returned to the caller but is not cached. Otherwise it is
                // stored under the new document's Id with the flag set.
                if (document != null)
                    m_obj_manager.SaveRemoteFSObject(document.Id, ItemType.Document, document, true);

                return document;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IRemoteFolder IRemoteFolderService.AddFolder(Guid parentId, string name, string description, string properties)
        {
            try
            {
                // Mirrors AddDocument: a null folder is not cached, and a non-null one is stored
                // under its own Id with the flag set.
                IRemoteFolder folder = m_obj_manager.RemoteFolderService.AddFolder(parentId, name, description, properties);
                if (folder != null)
                    m_obj_manager.SaveRemoteFSObject(folder.Id, ItemType.Folder, folder, true);

                return folder;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        void IRemoteFolderService.MoveFolder(Guid folderId, Guid toFolderId)
        {
            try
            {
                // No cache entry is refreshed here. MoveDocument, by contrast, stores the document
                // returned by the move.
                m_obj_manager.RemoteFolderService.MoveFolder(folderId, toFolderId);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        int IRemoteFolderService.GetRecursiveSubFoldersCount(Guid parentFolderId)
        {
            try
            {
                // The count is computed remotely, as is the per-peer count below; neither is
                // cached.
                return m_obj_manager.RemoteFolderService.GetRecursiveSubFoldersCount(parentFolderId);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        int IRemoteFolderService.GetAllGroupsSubFoldersCount(Guid peerId)
        {
            try
            {
                return m_obj_manager.RemoteFolderService.GetAllGroupsSubFoldersCount(peerId);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        long IRemoteFolderService.GetFolderSize(Guid fid)
        {
            try
            {
                // Size comes back as long and is passed through untouched.
                return m_obj_manager.RemoteFolderService.GetFolderSize(fid);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        string IRemoteFolderService.ResolveCollusion(Guid parentId, string name, bool isFolder)
        {
            try
            {
                // Passes parentId, name and isFolder through and returns the remote side's string
                // as is.
                return m_obj_manager.RemoteFolderService.ResolveCollusion(parentId, name, isFolder);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        bool IRemoteFolderService.DocumentExists(string name, Guid folderId)
        {
            try
            {
                return m_obj_manager.RemoteFolderService.DocumentExists(name, folderId);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        void IRemoteFolderService.FolderExists(string name, Guid parentFolderId, out Guid folderId)
        {
            try
            {
                // The out value is filled by the remote call. If that call throws, the exception
                // leaves this method and the caller never reads folderId.
                m_obj_manager.RemoteFolderService.FolderExists(name, parentFolderId, out folderId);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        void IRemoteFolderService.DocumentExists(string name, Guid folderId, out Guid documentId)
        {
            try
            {
                m_obj_manager.RemoteFolderService.DocumentExists(name, folderId, out documentId);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        #endregion

        public void RegisterForRemoteEvents()
        {
            try
            {
                // Registers the same ClientFactory broadcaster URL with the folder service first
                // and the document service second. If the second call throws RemotingException,
                // the folder registration has already been made and is not undone.
                m_obj_manager.RemoteFolderService.RegisterRemoteListener(ClientFactory.BroadCasterURL);
                m_obj_manager.RemoteDocumentService.RegisterRemoteListener(ClientFactory.BroadCasterURL);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        #region IRemoteService Members

        void IRemoteService.RegisterRemoteListener(string url)
        {
            // Calls through an IRemoteService reference register nothing. Registration with the
            // remote services goes through RegisterForRemoteEvents above.
            ; // No need for that
        }

        void IRemoteService.UnRegisterRemoteListener(string url)
        {
            ; // No need for that
        }

        #endregion


        public IRemoteDocument ReloadDocument(Guid did)
        {
            try
            {
                // Always fetches remotely, ignoring any cached copy, then stores the result with
                // the flag set. IRemoteDocumentService.LoadDocumentById is the cache-first
                // counterpart.
                IRemoteDocument doc = m_obj_manager.RemoteDocumentService.LoadDocumentById(did);
                m_obj_manager.SaveRemoteFSObject(did, ItemType.Document, doc, true);
                return doc;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }


        public IRemoteGroup ReloadGroup(Guid gid)
        {
            try
            {
                // Group counterpart of ReloadDocument: a remote fetch every time, stored under the
                // requested gid with the flag set.
                IRemoteGroup group = m_obj_manager.RemoteGroupService.GetGroupById(gid);
                m_obj_manager.SaveRemoteFSObject(gid, ItemType.Group, group, true);
                return group;
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        public IRemoteFolder ReloadFolder(Guid fid)
        {
            try
            {
                // Folder counterpart of ReloadGroup: it bypasses the cache check that
                // IRemoteFolderService.GetFolderById makes.
                IRemoteFolder folder = m_obj_manager.RemoteFolderService.GetFolderById(fid);
                m_obj_manager.SaveRemoteFSObject(fid, ItemType.Folder, folder, true);
                return folder;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }



        #region IRemoteDocumentService Members

        IList<IRemoteFSObject> IRemoteDocumentService.FindRecycleData(Guid parentObject, int type)
        {
            try
            {
                // Recycled items are stored as ItemType.RecycleDocument or ItemType.RecycleFolder
                // rather than Document or Folder. The document test runs first, so an item
                // matching both interfaces is cached as a document. An item matching neither is
                // returned but not cached.
                IList<IRemoteFSObject> recycleDatas = m_obj_manager.RemoteDocumentService.FindRecycleData(parentObject, type);
                foreach(IRemoteFSObject recycleData in recycleDatas)
                {
                    if(recycleData is IRemoteDocument)
                        m_obj_manager.SaveRemoteFSObject(recycleData.Id,ItemType.RecycleDocument,recycleData, true);
                    else if(recycleData is IRemoteFolder)
                        m_obj_manager.SaveRemoteFSObject(recycleData.Id,ItemType.RecycleFolder,recycleData, true);
                }

                return recycleDatas;
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IList<IRemoteDocument> IRemoteDocumentService.FindCheckedOutDoc(Guid parentId)
        {
            try
            {
                // Each checked-out document is cached as an ordinary ItemType.Document entry with
                // the flag set.
                IList<IRemoteDocument> checkedOutDocuments = m_obj_manager.RemoteDocumentService.FindCheckedOutDoc(parentId);
                foreach(IRemoteDocument doc in checkedOutDocuments)
                {
                    m_obj_manager.SaveRemoteFSObject(doc.Id, ItemType.Document, doc, true);
                }

                return checkedOutDocuments;
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        void IRemoteDocumentService.ValidateRelease(Guid releaseId)
        {
            try
            {
                // Pass-through; no release or document entry is refreshed in the cache.
                m_obj_manager.RemoteDocumentService.ValidateRelease(releaseId);
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        OverlayReleaseType IRemoteDocumentService.GetReleaseOverlay(Guid releaseId, out string toolTips)
        {
            try
            {
                // The tooltip text is filled by the remote call and handed to the caller without
                // change.
                return m_obj_manager.RemoteDocumentService.GetReleaseOverlay(releaseId, out toolTips);
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IRemoteRelease IRemoteDocumentService.LoadReleaseById(Guid rid)
        {
            try
            {
                // Goes straight to the remote service even though GetReleases caches releases as
                // ItemType.Release. This method neither reads nor writes the cache.
                return m_obj_manager.RemoteDocumentService.LoadReleaseById(rid);
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        OverlayDocumentType IRemoteDocumentService.GetDocumentOverlay(Guid documentId, out string toolTips)
        {
            try
            {
                return m_obj_manager.RemoteDocumentService.GetDocumentOverlay(documentId, out toolTips);
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IList<IRemoteRelease> IRemoteDocumentService.GetReleases(Guid documentId)
        {
            try
            {
                // Each release is stored under its own Id as ItemType.Release with the flag set.
                IList<IRemoteRelease> releases = m_obj_manager.RemoteDocumentService.GetReleases(documentId);
                foreach(IRemoteRelease r in releases)
                {
                    m_obj_manager.SaveRemoteFSObject(r.Id, ItemType.Release, r, true);
                }
                return releases;
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IRemoteDocument IRemoteDocumentService.LoadDocumentById(Guid did)
        {
            try
            {
                // Cache-first: a hit returns the stored document with no remote call, and a miss
                // fetches and stores it without the flag.
                IRemoteDocument doc = (IRemoteDocument)m_obj_manager.GetRemoteFSObject(did, ItemType.Document);
                if (doc==null)
                {
                    doc = m_obj_manager.RemoteDocumentService.LoadDocumentById(did);
                    m_obj_manager.SaveRemoteFSObject(did, ItemType.Document, doc);
                }
                return doc;
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }

        }

        void IRemoteDocumentService.SaveOnFS(Guid did)
        {
            try
            {
                // Pass-through of the save request; nothing is cached.
                m_obj_manager.RemoteDocumentService.SaveOnFS(did);
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        List<CheckOut> IRemoteDocumentService.GetCheckOuts(Guid did)
        {
            try
            {
                // The checkout list is returned as the remote side built it and is not cached.
                return m_obj_manager.RemoteDocumentService.GetCheckOuts(did);
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        bool IRemoteDocumentService.IsInSEFolder(Guid did)
        {
            try
            {
                return m_obj_manager.RemoteDocumentService.IsInSEFolder(did);
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IRemoteDocument IRemoteDocumentService.MoveDocument(Guid documentId, Guid toFolderId)
        {
            try
            {
                // Stores what the move returned under the documentId passed in, not under the
                // returned object's Id, with the flag set.
                IRemoteDocument doc = m_obj_manager.RemoteDocumentService.MoveDocument(documentId, toFolderId);
                m_obj_manager.SaveRemoteFSObject(documentId, ItemType.Document, doc, true);
                return doc;
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        void IRemoteDocumentService.UndoCheckOut(Guid documentId)
        {
            try
            {
                // Cached document entries are not refreshed after the checkout is undone.
                m_obj_manager.RemoteDocumentService.UndoCheckOut(documentId);
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        public event RemoteFSEventHandle RemoteFSEvent
        {
            // Handlers attach to the static event on ObjectCacheManager. A handler added here
            // therefore stays attached until it is removed, independent of this instance.
            add { ObjectCacheManager.RemoteFSEvent += value; }
            remove { ObjectCacheManager.RemoteFSEvent -= value; }
        }

        /// <summary>
        /// These four properties hand out logic objects held by the cache manager. A
        /// RemotingException while reading one clears the cache just as the service calls do.
        /// </summary>
        public IFolderLogic FolderUILogic
        {
            get
            {
                try
                {
                    return m_obj_manager.FolderUILogic;
                }
                catch(RemotingException)
                {
                    SetDisconnected();
                    throw;
                }
            }
        }

        public IGroupLogic GroupUILogic
        {
            get 
            {
                try
                {
                    // Reads the manager's GroupLogic property; the other three read properties
                    // named after themselves.
                    return m_obj_manager.GroupLogic;
                }
                catch (RemotingException)
                {
                    SetDisconnected();
                    throw;
                }
                
            }
        }

        public IRightLogic RightUILogic
        {
            get
            {
                try
                {
                    return m_obj_manager.RightUILogic;
                }
                catch (RemotingException)
                {
                    SetDisconnected();
                    throw;
                }
            }
        }

        public IDocumentLogic DocumentUILogic
        {
            get
            {
                try
                {
                    return m_obj_manager.DocumentUILogic;
                }
                catch (RemotingException)
                {
                    SetDisconnected();
                    throw;
                }
            }
        }

        event RemoteFSEventHandle IRemoteDocumentService.RemoteFSEvent
        {
            add { throw new Exception("The method or operation is not implemented."); }
            remove { throw new Exception("The method or operation is not implemented."); }
        }

        int IRemoteDocumentService.GetRecursiveDocumentsCount(Guid folderId)
        {
            try
            {
                // Recursive count is computed remotely and returned as is, as is the all-groups
                // count below.
                return m_obj_manager.RemoteDocumentService.GetRecursiveDocumentsCount(folderId);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        int IRemoteDocumentService.GetAllGroupsDocumentsCount(Guid peerId)
        {
            try
            {
                return m_obj_manager.RemoteDocumentService.GetAllGroupsDocumentsCount(peerId);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        #endregion

        public bool RemoteConnectionBroken
        {
            get
            {
                // Read straight from the cache manager with no exception handling.
                // CanRemoteConnect below checks the separate ConnectionBroken property instead.
                return m_obj_manager.RemoteConnectionBroken;
            }
        }

        public void SetDisconnected()
        {
            // Runs from every RemotingException handler in this class. It clears the cache with
            // true, then stops the refresh guard, and does not try to reconnect. It is public, so
            // other code can put the helper into the same state.
            m_obj_manager.ClearCache(true);
            RefreshManager.Get().SetGuardRunning(false);
        }


        #region List cache methodes

        public void SaveExplorerObject(Guid oid, ItemType itemType, NSEItem item)
        {
            // The list cache members below forward to the cache manager without RemotingException
            // handling, except ExplorerObjectExists.
            m_obj_manager.SaveExplorerObject(oid, itemType, item);
        }

        public int ClearGroupObject(Guid groupId)
        {
            // Returns the cache manager's integer result unchanged.
            return m_obj_manager.ClearGroupObject(groupId);
        }

        public void SaveExplorerObject(Guid oid, ItemType itemType, NSEItem item, bool force)
        {
            // Overload that forwards the force flag; the version above leaves it to the manager's
            // own default overload.
            m_obj_manager.SaveExplorerObject(oid, itemType, item, force);
        }

        public void ClearBinExplorerObject(Guid gid)
        {
            m_obj_manager.ClearBinExplorerObject(gid);
        }


        public NSEItem GetExplorerObject(Guid oid, ItemType itemType, bool create)
        {
            // The create flag is forwarded unchanged to the manager.
            return m_obj_manager.GetExplorerObject(oid, itemType, create);
        }

        public bool RemoveExplorerObject(Guid oid, ItemType itemType)
        {
            return m_obj_manager.RemoveExplorerObject(oid, itemType);
        }

        /// <summary>
        /// Removes an entry from the remote object cache, which the service wrappers above fill,
        /// not from the explorer item cache.
        /// </summary>
        public bool RemoveRemoteFSObject(Guid oid, ItemType itemType)
        {
            return m_obj_manager.RemoveRemoteFSObject(oid, itemType);
        }

        public IRemoteFSChangable GetRemoteFSObject(Guid oid, ItemType itemType)
        {
            // Direct cache read with no remote fallback, unlike the cache-first service lookups.
            return m_obj_manager.GetRemoteFSObject(oid, itemType);
        }

        public bool ExplorerObjectExists(Guid oid, ItemType itemType)
        {
            try
            {
            // Only member of this region wrapped in the disconnect handling.
            return m_obj_manager.ExplorerObjectExists(oid, itemType);
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }
        
        public void ClearCache()
        {
            // Clears with false, whereas SetDisconnected passes true.
            m_obj_manager.ClearCache(false);
        }

        public Guid Local
        {
            get
            {
                try
                {
                    // Same body as the explicit IRemotePeerService.Local above, exposed publicly.
                    return m_obj_manager.Local;
                }
                catch (RemotingException)
                {
                    SetDisconnected();
                    throw;
                }
            }
        }
        #endregion


        #region IRemotePermissionManager Members

        Permission IRemotePermissionManager.GetPermission(Guid obj, Guid peer)
        {
            try
            {
                // Two-argument form: a pure pass-through that updates no cached object.
                return m_obj_manager.RemotePermissionService.GetPermission(obj, peer);
            }
            catch(RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        Permission IRemotePermissionManager.GetPermission(Guid oid)
        {
            try
            {
                // Fetches remotely, then pushes the permission onto the first cached object with
                // this id, trying Group, then Folder, then Document. For an id cached only as a
                // Folder, the group lookup yields null and the folder lookup hits; its Permission
                // is set and the document lookup is skipped. If nothing is cached, only the return
                // value carries the result.
                Permission permission = m_obj_manager.RemotePermissionService.GetPermission(oid);
                IRemoteFSObject re = m_obj_manager.GetRemoteFSObject(oid, ItemType.Group) as IRemoteFSObject;
                if(re == null)
                {
                    re = m_obj_manager.GetRemoteFSObject(oid, ItemType.Folder) as IRemoteFSObject;
                    if(re == null)
                        re = m_obj_manager.GetRemoteFSObject(oid, ItemType.Document) as IRemoteFSObject;
                }
                if(re != null)
                    re.Permission = permission;
                return permission;
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }

        }

        bool IRemotePermissionManager.CheckPermission(Guid obj, RightEnum right)
        {
            try
            {
                // Checked remotely on each call; nothing is cached.
                return m_obj_manager.RemotePermissionService.CheckPermission(obj, right);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        IList<Rights> IRemotePermissionManager.GetRights()
        {
            try
            {
                // The list of rights is returned as received.
                return m_obj_manager.RemotePermissionService.GetRights();
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }

        #endregion


        public bool CanRemoteConnect
        {
            get
            {
                try
                {
                    // Three outcomes: false when Local is Guid.Empty, false when ConnectionBroken
                    // is set, true otherwise. This is the only member that swallows
                    // RemotingException, returning false after SetDisconnected, so callers can
                    // poll it without a try block.
                    if (m_obj_manager.Local == Guid.Empty)
                        return false;

                    if (m_obj_manager.ConnectionBroken)
                        return false;

                    return true;
                }
                catch (RemotingException)
                {
                    SetDisconnected();
                    return false;
                }
            }
        }

        #region IRemoteGlobalService Members

        public void Delete(SEItemInterface seItem)
        {
            try
            {
                // Public though it sits in the global service region. Deletion goes through the
                // cache manager's own Delete method rather than RemoteGlobalService.
                m_obj_manager.Delete(seItem);
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }


        void IRemoteGlobalService.OpenNewExplorer()
        {
            try
            {
                // Pass-through to the global service; no cache state changes.
                m_obj_manager.RemoteGlobalService.OpenNewExplorer();
            }
            catch (RemotingException)
            {
                SetDisconnected();
                throw;
            }
        }


        string IRemoteGlobalService.SEPath
        {
            get
            {
                try
                {
                    // Read from the global service each time; nothing is cached.
                    return m_obj_manager.RemoteGlobalService.SEPath;
                }
                catch (RemotingException)
                {
                    SetDisconnected();
                    throw;
                }
            }
        }

        string IRemoteGlobalService.ShellTempDirectory
        {
            get
            {
                try
                {
                    // Read remotely on every access, so each read can fail with RemotingException
                    // and clear the cache.
                    return m_obj_manager.RemoteGlobalService.ShellTempDirectory;
                }
                catch (RemotingException)
                {
                    SetDisconnected();
                    throw;
                }
            }
        }

        #endregion
    }
}
