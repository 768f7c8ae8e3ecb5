/*
 * Exposes the local folder service to remote callers through a single shared instance. When that
 * instance is built, it subscribes to eight folder-service events. While listeners are registered,
 * each event's group, folder and peer objects are converted to remote forms and stored in a
 * name-keyed dictionary, which is passed to UpdateListeners with an event type. Query methods load
 * folders by id from the same service and convert the results with RemoteConverter. They return
 * false, Guid.Empty or null for a blank name or an empty id. AddDocument, AddFolder and MoveFolder
 * check each loaded folder with Assert first, so a missing id throws before anything changes.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.DocumentService;
using System.IO;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.ToolBox;
using SEInterfaces.Remotable;

namespace Com.EltaNex.Common.CalneDex.Remotable
{
    public class RemoteFolderService : RemoteService, IRemoteFolderService
    {
        public static IRemoteFolderService Get()
        { return remote_folder_service; }
        /// <summary>
        /// Created during type initialization, so the constructor and its event subscriptions run
        /// once per process, and Get returns this same object every time.
        /// </summary>
        private static readonly IRemoteFolderService remote_folder_service = new RemoteFolderService();
        private readonly IFolderService m_folder_service;
        /// <summary>
        /// The constructor is private, so the instance in the static field is the only one, and it
        /// is the only place where the handlers are attached.
        /// </summary>
        private RemoteFolderService()
        {
            m_folder_service = FolderServiceSingleton.Get();
            m_folder_service.FolderCreatedOrModified += new FolderCreatedOrModifiedHandler(m_folder_service_FolderCreatedOrModified);
            m_folder_service.FolderDeleted += new FolderDeletedHandler(m_folder_service_FolderDeleted);
            m_folder_service.FolderUndeleted += new FolderUndeletedHandler(m_folder_service_FolderUndeleted);
            m_folder_service.FolderFolderMoved += new FolderFolderMovedToHandler(m_folder_service_FolderFolderMoved);
            m_folder_service.FolderDataChanged += new FolderDataChangedHandler(m_folder_service_FolderDataChanged);
            m_folder_service.FolderDestroyed += new FolderDeletedHandler(m_folder_service_FolderDestroyed);
            m_folder_service.FolderDeleteList += new FolderDeleteListHandler(m_folder_service_FolderDeleteList);
            m_folder_service.FolderMoveList += new FolderMoveListHandler(m_folder_service_FolderMoveList);
        }
        #region service events
        /// <summary>
        /// Only the group and the two folders are placed in the payload; the movedObjects list is
        /// not forwarded to listeners.
        /// </summary>
        void m_folder_service_FolderMoveList(IGroup group, IFolder sourceFolder, IFolder destinationFolder, IList<IFSObject> movedObjects)
        {
            // Returning early skips all RemoteConverter work when nobody is subscribed; each
            // handler below starts with the same check.
            if (!this.HasUpdateListeners) return;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("group", RemoteConverter.ToRemoteGroup(group));
            dic.Add("sourceFolder", RemoteConverter.ToRemoteFolder(sourceFolder));
            dic.Add("destinationFolder", RemoteConverter.ToRemoteFolder(destinationFolder));
            this.UpdateListeners(RemoteFSEventType.ROOT_FOLDER_MOVE_LIST, dic);
        }
        void m_folder_service_FolderDeleteList(IGroup group, IFolder parentFolder)
        {
            if (!this.HasUpdateListeners) return;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("group", RemoteConverter.ToRemoteGroup(group));
            dic.Add("folder", RemoteConverter.ToRemoteFolder(parentFolder));
            this.UpdateListeners(RemoteFSEventType.ROOT_FOLDER_DELETE_LIST, dic);
        }
        /// <summary>
        /// Shares the FolderDeletedHandler signature with FolderDeleted, but this payload carries
        /// only group, folder and peer, without the local flag or the exception.
        /// </summary>
        void m_folder_service_FolderDestroyed(Exception e, bool local, IGroup g, IFolder f, IPeer ac)
        {
            if (!this.HasUpdateListeners) return;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("group", RemoteConverter.ToRemoteGroup(g));
            dic.Add("folder", RemoteConverter.ToRemoteFolder(f));
            dic.Add("peer", RemoteConverter.ToRemotePeer(ac));
            this.UpdateListeners(RemoteFSEventType.ROOT_FOLDER_DESTROYED, dic);
        }
        void m_folder_service_FolderDataChanged(Exception e, bool local, IGroup g, IFolder f, string oldName)
        {
            if (!this.HasUpdateListeners) return;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("local", local);
            dic.Add("exception", e);
            dic.Add("group", RemoteConverter.ToRemoteGroup(g));
            dic.Add("folder", RemoteConverter.ToRemoteFolder(f));
            // Reads f.Parent, so f must be non-null here; the same dereference happens in the
            // undeleted, deleted and created handlers.
            dic.Add("parentFolder", RemoteConverter.ToRemoteFolder(f.Parent));
            dic.Add("oldName", oldName);
            this.UpdateListeners(RemoteFSEventType.ROOT_FOLDER_UPDATE, dic);
        }
        void m_folder_service_FolderFolderMoved(Exception e, bool local, IGroup g, IFolder from, IFolder to, IFolder child, IPeer ac)
        {
            if (!this.HasUpdateListeners) return;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("local", local);
            dic.Add("exception", e);
            dic.Add("group", RemoteConverter.ToRemoteGroup(g));
            dic.Add("fromFolder", RemoteConverter.ToRemoteFolder(from));
            // The destination folder goes under the "parentFolder" key and the moved child under
            // "folder", matching the key names the other handlers use for a folder and its parent.
            dic.Add("parentFolder", RemoteConverter.ToRemoteFolder(to));
            dic.Add("folder", RemoteConverter.ToRemoteFolder(child));
            dic.Add("peer", RemoteConverter.ToRemotePeer(ac));
            this.UpdateListeners(RemoteFSEventType.FOLDER_MOVED, dic);
        }
        void m_folder_service_FolderUndeleted(Exception e, bool local, IGroup g, IFolder f, IPeer ac)
        {
            if (!this.HasUpdateListeners) return;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("local", local);
            dic.Add("exception", e);
            dic.Add("group", RemoteConverter.ToRemoteGroup(g));
            dic.Add("folder", RemoteConverter.ToRemoteFolder(f));
            dic.Add("peer", RemoteConverter.ToRemotePeer(ac));
            dic.Add("parentFolder", RemoteConverter.ToRemoteFolder(f.Parent));
            this.UpdateListeners(RemoteFSEventType.FOLDER_UNDELETED, dic);
        }
        void m_folder_service_FolderDeleted(Exception e, bool local, IGroup g, IFolder f, IPeer ac)
        {
            if (!this.HasUpdateListeners) return;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("local", local);
            dic.Add("exception", e);
            dic.Add("group", RemoteConverter.ToRemoteGroup(g));
            dic.Add("folder", RemoteConverter.ToRemoteFolder(f));
            dic.Add("peer", RemoteConverter.ToRemotePeer(ac));
            dic.Add("parentFolder", RemoteConverter.ToRemoteFolder(f.Parent));
            this.UpdateListeners(RemoteFSEventType.FOLDER_DELETED, dic);
        }
        /// <summary>
        /// Used for both creation and modification, but always sent to listeners as FOLDER_CREATED.
        /// </summary>
        void m_folder_service_FolderCreatedOrModified(Exception e, bool local, IGroup g, IFolder parent, IPeer ac, IFolder f)
        {
            if (!this.HasUpdateListeners) return;

            // Nothing is sent when the parent argument is null. When it is set, the payload's
            // "parentFolder" still comes from f.Parent, not from the parent argument.
            if (parent != null)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("local", local);
                dic.Add("exception", e);
                dic.Add("group", RemoteConverter.ToRemoteGroup(g));
                dic.Add("folder", RemoteConverter.ToRemoteFolder(f));
                dic.Add("peer", RemoteConverter.ToRemotePeer(ac));
                dic.Add("parentFolder", RemoteConverter.ToRemoteFolder(f.Parent));
                this.UpdateListeners(RemoteFSEventType.FOLDER_CREATED, dic);
            }
        }
        #endregion
        /// <summary>
        /// Loads the parent and lets it pick a name that does not clash; unlike the Add methods,
        /// there is no Assert, so an unknown parentId is not turned into ArgumentNullException
        /// here.
        /// </summary>
        public string ResolveCollusion(Guid parentId, string name, bool isFolder)
        {
            IFolder parent = m_folder_service.LoadFolderById(parentId);
            return parent.ResolveCollusion(name, isFolder);
        }
        /// <summary>
        /// Goes through the static Folder.m_manager rather than the folder service, as
        /// GetFolderSize does.
        /// </summary>
        public bool FolderIsEmpty(Guid folderId)
        {
            return Folder.m_manager.IsEmpty(folderId);
        }
        public IRemoteFolder GetFolderById(Guid folderId)
        {
            // Uses FindOrCreateFolder rather than LoadFolderById, so this method does not go
            // through the null checks the other lookups use.
            IFolder f = m_folder_service.FindOrCreateFolder(folderId);
            return RemoteConverter.ToRemoteFolder(f);
        }
        public long GetFolderSize(Guid fid)
        {
            return Folder.m_manager.GetFolderSize(fid);
        }
        public bool FolderExists(String name, Guid parentFolderId)
        {
            // A null or empty name, or an empty parent id, answers false without querying the
            // service; for example, ("", someId) gives false.
            if (String.IsNullOrEmpty(name) || parentFolderId == Guid.Empty) return false;
            return m_folder_service.FolderExists(name, parentFolderId);
        }
        public bool DocumentExists(String name, Guid folderId)
        {
            if (String.IsNullOrEmpty(name) || folderId == Guid.Empty) return false;
            return m_folder_service.DocumentExists(name, folderId);
        }
        public void FolderExists(String name, Guid parentFolderId, out Guid folderId)
        {
            // Under the same guard, the out id is set to Guid.Empty, so callers can test for
            // Guid.Empty rather than a separate flag.
            if (String.IsNullOrEmpty(name) || parentFolderId == Guid.Empty)
                folderId = Guid.Empty;
            else
                m_folder_service.FolderExists(name, parentFolderId, out folderId);
        }
        public void DocumentExists(String name, Guid folderId, out Guid documentId)
        {
            if (String.IsNullOrEmpty(name) || folderId == Guid.Empty)
                documentId = Guid.Empty;
            else
                m_folder_service.DocumentExists(name, folderId, out documentId);
        }
        /// <summary>
        /// Returns null, not an empty list, for an empty id or a folder that does not load; callers
        /// must check for null before iterating.
        /// </summary>
        public IList<IRemoteFolder> GetSubFolders(Guid folderId)
        {
            if (folderId == Guid.Empty) return null;
            IFolder f = m_folder_service.LoadFolderById(folderId);
            if (f == null) return null;
            IList<IFolder> sharedFolders = f.Folders;
            return RemoteConverter.ToRemoteFolder(sharedFolders);
        }
        /// <summary>
        /// Follows the same null-on-missing rule as GetSubFolders, converting the folder's
        /// documents instead of its subfolders.
        /// </summary>
        public IList<IRemoteDocument> GetDocuments(Guid folderId)
        {
            if (folderId == Guid.Empty) return null;
            IFolder f = m_folder_service.LoadFolderById(folderId);
            if (f == null) return null;
            IList<IDocument> docs = f.Documents;
            return RemoteConverter.ToRemoteDocument(docs);
        }
        public IRemoteDocument AddDocument(Guid parentId, string documentPath, string description, string properties)
        {
            IFolder f = m_folder_service.LoadFolderById(parentId);
            // The folder is checked before the file, so a missing folder throws
            // ArgumentNullException even if the file path is also missing.
            Assert(f, parentId);
            if (!File.Exists(documentPath)) throw new FileNotFoundException(string.Format("file {0} does not exist", documentPath));
            IDocument doc = f.AddDocument(documentPath, description, properties);
            return RemoteConverter.ToRemoteDocument(doc);
        }
        /// <summary>
        /// Returns 0 when the peer does not load. Otherwise it adds up a recursive subfolder count
        /// for each of the peer's groups, passing the group id as the starting folder id; for
        /// example, groups with 3 and 5 nested subfolders give 8.
        /// </summary>
        public int GetAllGroupsSubFoldersCount(Guid peerId)
        {
            int n = 0;
            IPeer peer = Peer.m_manager.LoadPeerById(peerId);
            if (peer != null)
            {
                List<IGroup> list = new List<IGroup>();
                Group.m_manager.GetGroupsOfPeer(list, peer);
                foreach (IGroup g in list)
                {
                    n += GetRecursiveSubFoldersCount(g.Id);
                }
            }
            return n;
        }
        public int GetRecursiveSubFoldersCount(Guid parentFolderId)
        {
            return m_folder_service.GetRecursiveSubFoldersCount(parentFolderId);
        }
        /// <summary>
        /// The child is created through the loaded parent folder; the new folder's remote form is
        /// returned.
        /// </summary>
        public IRemoteFolder AddFolder(Guid parentId, string name, string description, string properties)
        {
            IFolder f = m_folder_service.LoadFolderById(parentId);
            Assert(f, parentId);
            IFolder child = f.AddFolder(name, description, properties);
            return RemoteConverter.ToRemoteFolder(child);
        }
        public void MoveFolder(Guid folderId, Guid toFolderId)
        {
            // Both the source and the destination are loaded and checked before MoveTo, so nothing
            // is moved if either id fails to load.
            IFolder f = m_folder_service.LoadFolderById(folderId);
            Assert(f, folderId);

            IFolder tf = m_folder_service.LoadFolderById(toFolderId);
            Assert(tf, toFolderId);
            

            f.MoveTo(tf);
        }
        /// <summary>
        /// Turns a null load result into an ArgumentNullException whose text includes the id that
        /// failed.
        /// </summary>
        private void Assert(IFolder folder, Guid fid)
        {
            if (folder == null) throw new ArgumentNullException(string.Format("Folder {0} does not exist", fid));
        }
    }
}
