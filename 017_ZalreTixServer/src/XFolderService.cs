/*
 * Exposes folder and document operations to remote clients and works on the folder tree through
 * FolderService, DocumentService and the folder objects. Most public methods call Assert, load the
 * folder or document by id, run name checks on text sent by the client, and then change the folder
 * or convert it to an X* transfer object through ObjCreator. Deletion is a two-step exchange:
 * FindDeletableItems reports per item whether it can be deleted, and Delete or the Destroy and
 * Undelete methods then pass id lists on to FolderService. Private recursive helpers walk the tree
 * downward through Folders and Documents, or upward through Parent. XInitializable wraps an
 * IInitializable for remote callers and builds its child wrappers only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
using Com.EltaNex.Common;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.MessageProcessor;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.VirtualSpaceService;
using ZalreTix.Server.State;
using SEInterfaces;

namespace ZalreTix.Server
{
    class XFolderService : XBaseService, IXFolderService
    {
        public XFolderService(IServerStateContext context)
            : base(context)
        {
        }

        public bool DocumentExists(string documentName, Guid folderId)
        {
            Assert();
            XEnvironment.CheckName(documentName, XEnvironment.XType.Document);
            return FolderService.DocumentExists(documentName, folderId);
        }

        /// <summary>
        /// Looks up the parent folder by id and leaves the work to the folder's own
        /// ResolveCollusion; an unknown parentId gives a null folder, and the call on it then
        /// throws.
        /// </summary>
        public string ResolveCollusion(Guid parentId, string fullName, bool isFolder)
        {
            var folder = FolderService.LoadFolderById(parentId);
            return folder.ResolveCollusion(fullName, isFolder);            
        }

        /// <summary>
        /// Returns null for a missing or already deleted document, so callers leave it out of the
        /// result. Otherwise the triplet's third value is "D" when the local peer lacks the Delete
        /// right, "CO" when the document is checked out, and empty when nothing blocks deletion.
        /// </summary>
        private static ZalreTix.Remote.ZalreTixTriplet<System.Guid, XObjectType, string> GetDeletionInfo(IDocument document)
        {
            ZalreTixTriplet<System.Guid, XObjectType, string> retTriplet = null;
            if (document != null && !document.IsDeleted)
            {
                Permission permission = PermissionManager.GetPermission(document.Id,
                     SEObjectTypes.DOCUMENT, Data.PeerId);
                
                if (!permission.hasPerm(RightEnum.Delete))
                {
                    retTriplet = new ZalreTixTriplet<Guid, XObjectType, string>(document.Id, XObjectType.Document, "D");       
                }
                else if (document.IsCheckedOut)
                {
                    retTriplet = new ZalreTixTriplet<Guid, XObjectType, string>(document.Id, XObjectType.Document, "CO");
                }
                else
                    retTriplet = new ZalreTixTriplet<Guid, XObjectType, string>(document.Id, XObjectType.Document, string.Empty);
            }
            return retTriplet;
        }

        /// <summary>
        /// Builds the deletion report for a whole subtree, children first. If Delete is denied on
        /// the folder, only its "D" entry is added and its contents are not visited. Otherwise each
        /// live document, then each subfolder's own report, is appended, and the folder's own
        /// empty-status entry comes last and only when nothing below it was blocked. For example,
        /// if folder A holds a checked-out document d and a clean subfolder B, the result is [d
        /// "CO", B "", ...] with no entry for A, and folderIsOk ends false. The flag is only ever
        /// cleared here, so callers must start it at true.
        /// </summary>
        private static IEnumerable<ZalreTixTriplet<Guid, XObjectType, string>> GetDeletionInfo(IFolder folder, ref  bool folderIsOk)
        {
            List<ZalreTixTriplet<Guid, XObjectType, string>> lAns = new List<ZalreTixTriplet<Guid, XObjectType, string>>();
            if (folder != null && !folder.IsDeleted)
            {
                Permission permission = PermissionManager.GetPermission(folder.Id,
                             SEObjectTypes.FOLDER, Data.PeerId);
                if (!permission.hasPerm(RightEnum.Delete))
                {
                    lAns.Add(new ZalreTixTriplet<Guid, XObjectType, string>(folder.Id, XObjectType.Folder, "D"));
                    folderIsOk = false;
                }
                else
                {
                    foreach (IDocument d in folder.Documents)
                    {
                        var tr = GetDeletionInfo(d);
                        if (tr != null)
                        {
                            lAns.Add(tr);
                            if (!string.IsNullOrEmpty(tr.Third))
                                folderIsOk = false; // It means deletion conflict
                        }
                    }

                    foreach (IFolder f in folder.Folders)
                    {
                        // Each subfolder gets its own flag so that the recursion can report on
                        // that branch alone.
                        bool subfolderIsOk = true;
                        var lSub = GetDeletionInfo(f, ref subfolderIsOk);
                        if (lSub != null)
                            lAns.AddRange(lSub);



                        // Once this folder is marked blocked it stays blocked, whatever later
                        // subfolders report.
                        folderIsOk = folderIsOk ? subfolderIsOk : false;
                    }
                    
                    if (folderIsOk)
                        lAns.Add(new ZalreTixTriplet<Guid, XObjectType, string>(folder.Id, XObjectType.Folder, string.Empty));
                }
            }
            return lAns;
        }

        /// <summary>
        /// Removes an existing folder in a fixed order: its files on disk first, then the stored
        /// object, then the in-memory folder is marked Disposed, and only then is the destroyed
        /// event raised for the local peer. An unknown id does nothing.
        /// </summary>
        public void PartialDestroy(Guid folderId)
        {
            var f = LoadFolder(folderId, false);
            if (f != null)
            {
                FileSystemManager.DeleteFromFS(f);                
                ObjectService.Destroy(null, typeof(Folder), f.Id);
                ((Folder)f).Disposed = true;
                Folder.m_manager.FolderDestroyedInvoke(null, f.Group, f, PeerService.Local);
            }
        }

        /// <summary>
        /// Null or empty input does nothing. Items whose type is neither Document nor Folder are
        /// skipped. A dictionary keyed by id is built for FolderService.DeleteList, so the same id
        /// given twice makes Dictionary.Add throw.
        /// </summary>
        public void Delete(Guid groupId, IList<ZalreTixPair<Guid, XObjectType>> items)
        {
            if (items != null && items.Count > 0)
            {
                var lst = new Dictionary<Guid, Pair<string, Guid>>();
                foreach (var zalreTixPair in items)
                {
                    if (zalreTixPair.Second == XObjectType.Document)
                        lst.Add(zalreTixPair.First, new Pair<string, Guid>("Docume", zalreTixPair.First));
                    else if (zalreTixPair.Second == XObjectType.Folder)
                        lst.Add(zalreTixPair.First, new Pair<string, Guid>("Folder", zalreTixPair.First));
                }
                if (lst.Count > 0) // Use device id is use this code, becouse this items sent from another device if not pass Data.PeerId - will fail security
                    FolderService.DeleteList(groupId, lst, Data.PeerId, -1000);
            }
        }
        
        /// <summary>
        /// Copies the client pair type into the Pair type that FolderService.MoveListTo takes,
        /// keeping the same keys.
        /// </summary>
        public void MoveListTo(Guid groupId, Guid destinationFolderId, Dictionary<Guid, ZalreTixPair<string, Guid>> items)
        {
            if (items != null && items.Count > 0)
            {
                var lst = items.ToDictionary(item => item.Key, item => new Pair<string, Guid>(item.Value.First, item.Value.Second));
                if (lst.Count > 0)
                    FolderService.MoveListTo(groupId, destinationFolderId, lst, Data.PeerId, -1000);  // Use device id is use this code, becouse this items sent from another device if not pass Data.PeerId - will fail security
            }
        }
        /// <summary>
        /// True exactly when LoadFolder finds a folder for the id, so a document id or an unknown
        /// id gives false.
        /// </summary>
        public bool IsFolder(Guid folderId)
        {
            Assert();
            IFolder f = LoadFolder(folderId, false);
            return f != null;
        }

        /// <summary>
        /// Collects ids depth-first. For each subfolder, its own id comes first if it is deleted,
        /// followed by everything deleted beneath it, and after all subfolders come this folder's
        /// deleted documents. The recursion also goes into deleted subfolders, and an unknown id
        /// gives an empty list.
        /// </summary>
        public List<System.Guid> GetDeletedItems(System.Guid folderId)
        {
            Assert();
            List<System.Guid> deletedGuids = new List<System.Guid>();
            IFolder folder = LoadFolder(folderId, false);
            if (folder != null)
            {
                foreach (IFolder f in folder.Folders)
                {
                    if (f.IsDeleted)
                        deletedGuids.Add(f.Id);
                    deletedGuids.AddRange(GetDeletedItems(f.Id));
                }
                foreach (IDocument d in folder.Documents)
                {
                    if (d.IsDeleted)
                        deletedGuids.Add(d.Id);
                }
            }

            return deletedGuids;
        }

        public void Destroy(System.Guid gid, Dictionary<System.Guid, string> lst)
        {
            Assert();
            FolderService.DestroyList(gid,lst);
        }

        public void DestroyList(IList<Guid> items)
        {
            Assert();
            FolderService.DestroyList(items);
        }

        public void UndeleteList(System.Guid gid, Dictionary<System.Guid, string> lst)
        {
            Assert();
            FolderService.UndeleteList(gid,lst, Data.PeerId, -1);   
        }

        /// <summary>
        /// False for an unknown folder; otherwise it reports whether the folder itself or anything
        /// under it is marked deleted.
        /// </summary>
        public bool ContainsDeleted(System.Guid folderId)
        {
            Assert();
            IFolder folder = LoadFolder(folderId, false);
            if (folder != null)
            {
                return FolderContainDeleted(folder);
            }
            return false;
        }

        public bool HasDeletedParent(System.Guid folderId)
        {
            Assert();
            IFolder folder = LoadFolder(folderId, false);
            if (folder != null)
            {
                return FolderHasDeletedParent(folder);
            }
            return false;
        }

        /// <summary>
        /// Walks up the ancestor chain and stops at the first deleted ancestor. The result is true
        /// unless that ancestor's id equals the folder's GroupId, and false when no ancestor is
        /// deleted. It throws on null, which is why the public caller checks the loaded folder
        /// first.
        /// </summary>
        private static bool FolderHasDeletedParent(IFolder _f)
        {
            if (_f == null)
                throw new ArgumentNullException("_f");
            bool result = false;
            if (_f.Parent != null)
            {
                if (!_f.Parent.IsDeleted)
                    result = FolderHasDeletedParent(_f.Parent);
                else if (_f.Parent.Id != _f.GroupId)
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// Stops at the first hit: the folder itself, then any direct document, then each subfolder
        /// in turn, searched recursively through Any.
        /// </summary>
        private static bool FolderContainDeleted(IFolder _f)
        {
            if (_f == null)
            {
                return false;
            }

            if (_f.IsDeleted)
            {
                return true;
            }

            List<IDocument> mDocuments = _f.Documents;
            if (mDocuments.Any(di => di.IsDeleted))
            {
                return true;
            }

            List<IFolder> mFolders = _f.Folders;
            if (mFolders.Any(FolderContainDeleted))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing unless both the source folder and the destination folder can be loaded.
        /// </summary>
        public void CopyTo(System.Guid folderId, System.Guid destinationId)
        {
            Assert();
            var folder = LoadFolder(folderId, false);
            var destination = LoadFolder(destinationId, false);
            if (folder != null && destination != null)
                ((Folder)folder).CopyTo(destination);

        }
        public void CopyToWithNewName(System.Guid folderId, System.Guid destinationId, string newName)
        {
            Assert();
            // Replace (char)8206 with sero string
            newName = StringUtilities.Genuine(newName);
            // The name is checked only after it has been cleaned, so what gets validated is
            // exactly what goes into the copy.
            XEnvironment.CheckName(newName, XEnvironment.XType.Folder);

            var folder = LoadFolder(folderId, false);
            var destination = LoadFolder(destinationId, false);
            if (folder != null && destination != null)
                ((Folder)folder).CopyToWithNewName(destination, newName);

        }

        /// <summary>
        /// Returns null for an unknown folder. Otherwise the collected names are joined with "\n"
        /// into the two strings of XInvalidDocs.
        /// </summary>
        public XInvalidDocs ContainsInvalidDoc(Guid folderId)
        {
            Assert();
            IFolder f = FolderService.LoadFolderById(folderId);
            if (f != null)
            {
                List<string> conflicts = new List<string>();
                List<string> incompletes = new List<string>();
                ContainsInvalidDoc(f, conflicts, incompletes);
                var inv = new XInvalidDocs(string.Join("\n", conflicts.ToArray()), string.Join("\n", incompletes.ToArray()));
                return inv; 
            }

            return null;
        }

        /// <summary>
        /// Adds the names of the documents in conflict that sit directly in this folder, then
        /// recurses into each subfolder that FolderManager.GetFolders returns, so names from the
        /// whole subtree end up in one list.
        /// </summary>
        private void ContainsInvalidDoc(ISEObject f, List<string> conflicts, List<string> incompletes)
        {
            var documents = new List<IDocument>();
            ((FolderManager)FolderService).GetDocuments(null, documents, f.Id, false);
            foreach (var doc in documents)
            {
                if (doc.IsInConflict)
                    conflicts.Add(doc.Name);
            }
            var f_list = new List<IFolder>();
            ((FolderManager)FolderService).GetFolders(null, f_list, f.Id);
            foreach (var folder in f_list)
            {                
                ContainsInvalidDoc(folder, conflicts, incompletes);
            }
        }

        /// <summary>
        /// A document starts the upward walk at its folder and a folder starts at its parent, so an
        /// object is never its own ancestor except through the early equality check. For example,
        /// with C inside B inside A, IsDescendantOf(A, C) walks from B to A and returns true. An
        /// unknown parent, an unknown child, or a child with no parent returns false.
        /// </summary>
        public bool IsDescendantOf(Guid parentId, Guid childId)
        {
            if (parentId == childId)
                return true;

            IFolder child = null;
            IDocument doc = DocumentService.LoadDocumentById(childId);            
            if (doc != null)
                child = doc.Folder;
            else
            {
                IFolder f = FolderService.LoadFolderById(childId);
                if (f != null)
                    child = f.Parent;
            }            

            var parent = FolderService.LoadFolderById(parentId);
            if (parent == null)
                return false;
            if (child == null)
                return false;
            while (child != null)
            {
                if (child.Id == parent.Id)
                    break;
                child = child.Parent;
            }
            return child != null;
        }

        /// <summary>
        /// Gathers the GetDeletionInfo reports for every requested item into one flat list. Each
        /// folder starts with a fresh flag. Types other than Document and Folder are ignored, and a
        /// null list throws in the foreach.
        /// </summary>
        public IList<ZalreTixTriplet<Guid, XObjectType, string>> FindDeletableItems(IList<ZalreTixPair<Guid, XObjectType>> list)
        {
            List<ZalreTixTriplet<Guid, XObjectType, string>> items = new  List<ZalreTixTriplet<Guid, XObjectType, string>>();
            foreach (var zalreTixPair in list)
            {
                if (zalreTixPair.Second == XObjectType.Document)
                {
                    IDocument d = LoadDocument(zalreTixPair.First, false);
                    var triplet = GetDeletionInfo(d);
                    if (triplet != null)
                    {
                        items.Add(triplet);
                    }
                }
                else if (zalreTixPair.Second == XObjectType.Folder)
                {
                    IFolder f = LoadFolder(zalreTixPair.First, false);
                    bool folderIsOk = true;
                    var lFolders = GetDeletionInfo(f, ref folderIsOk);
                    if (lFolders != null) items.AddRange(lFolders);
                }
            }

            return items;

        }

        public void AskForSynchronizationFor(List<Guid> fids)
        {
            Assert();
            FolderService.AskForSynchronizationFor(fids);
        }

        /// <summary>
        /// Only documents directly inside the folder are touched, and only those not deleted and
        /// still unread are changed and committed, so documents already read cause no write.
        /// </summary>
        public void MarkAsRead(System.Guid folderId)
        {
            Assert();
            IFolder f = LoadFolder(folderId, false);

            if (f != null)
            {
                foreach (IDocument d in f.Documents)
                {
                    if (!d.IsDeleted && !d.IsRead)
                    {
                        d.IsRead = true;
                        d.CommitLocally();
                    }
                }
            }
        }

        public void Rename(string newName, Guid folderId)
        {
            Assert();
            IFolder folder = LoadFolder(folderId, true);
            // The new name is checked against the path of the parent, because the renamed folder
            // will sit there.
            XEnvironment.CheckNameAndPath(folder.Parent.FullPath, newName, XEnvironment.XType.Folder);
            folder.Name = newName;
            folder.CommitChanges();
        }

        public void Update(string newName, string newDescr, Guid folderId)
        {
            Assert();
            // Replace (char)8206 with sero string
            newName = StringUtilities.Genuine(newName);
            XEnvironment.CheckName(newName, XEnvironment.XType.Document);
            IFolder folder = LoadFolder(folderId, true);
            XEnvironment.CheckNameAndPath(folder.Parent.FullPath, newName, XEnvironment.XType.Folder);
            folder.Name = newName;
            folder.Description = newDescr;
            folder.CommitChanges();
        }

        /// <summary>
        /// The name is cleaned and checked before the lookup, so an invalid name throws instead of
        /// returning false.
        /// </summary>
        public bool FolderExists(string name, Guid parentId)
        {
            Assert();
            // Replace (char)8206 with sero string
            name = StringUtilities.Genuine(name);
            XEnvironment.CheckName(name, XEnvironment.XType.Folder);
            return FolderService.FolderExists(name, parentId);
        }

        /// <summary>
        /// Unlike the overload above, the name goes through unchanged and unchecked; folderId comes
        /// back from FolderService and AddSubFolders relies on it being Guid.Empty when nothing is
        /// found.
        /// </summary>
        public void FolderExists(string name, Guid parentId, out Guid folderId)
        {
            Assert();
            FolderService.FolderExists(name, parentId, out folderId);
        }

        /// <summary>
        /// An unknown id gives false rather than throwing.
        /// </summary>
        public bool IsEmpty(Guid folderId)
        {
            IFolder folder = LoadFolder(folderId, false);
            if (folder == null)
            {
                return false;
            }
            return folder.IsEmpty;
        }

        public XFolder LoadFolderById(Guid folderId)
        {
            Assert();
            IFolder folder = FolderService.LoadFolderById(folderId);
            if (folder != null)
                return ObjCreator.CreateFolder(folder);
            return null;
        }

        public IList<XFolder> GetFolders(Guid folderId)
        {
            Assert();
            IFolder f = LoadFolder(folderId, true);
            return ObjCreator.CreateFolders(f.Folders);

        }

        public IList<XDocument> GetDocuments(Guid folderId)
        {
            Assert();
            IFolder f = LoadFolder(folderId, true);
            return ObjCreator.Create(f.Documents);
        }

        public XFolder AddFolder(Guid parentId, string n, string d, string p)
        {
            Assert();
            // Empty names are rejected before cleaning; a name that becomes invalid only after
            // cleaning is caught by CheckNameAndPath further down.
            if (string.IsNullOrEmpty(n))
                throw new Exception("Message.document_name_invalid");
            IFolder parent = LoadFolder(parentId, true);

            // Replace (char)8206 with sero string
            n = StringUtilities.Genuine(n);
            d = StringUtilities.Genuine(d);
            p = StringUtilities.Genuine(p);

            XEnvironment.CheckNameAndPath(parent.FullPath, n, XEnvironment.XType.Folder);    
            IFolder result = parent.AddFolder(n, d, p);
            return ObjCreator.CreateFolder(result);
        }

        /// <summary>
        /// Treats the names as a chain of path segments, each one under the folder reached by the
        /// one before, reusing folders that exist and creating the missing ones. Empty names are
        /// skipped. For example, ["a", "", "b"] ends at parent/a/b and returns b. Returns null when
        /// no name was usable.
        /// </summary>
        public XFolder AddSubFolders(Guid parentId, string[] names)
        {
            Assert();
            IFolder parent = LoadFolder(parentId, true);

            Guid destId = Guid.Empty;
            foreach (string n in names)
                if (!string.IsNullOrEmpty(n))
                {
                    // The out argument overwrites destId on every pass, so the test below sees
                    // only the result for this name.
                    FolderExists(n, parent.Id, out destId);
                    if (destId == Guid.Empty)
                    {
                        parent = parent.AddFolder(n, string.Empty, string.Empty);
                        destId = parent.Id;
                    }
                    else parent = LoadFolder(destId, true);
                }

            if (destId == Guid.Empty)
                return null;
            return ObjCreator.CreateFolder(LoadFolder(destId, false));
        }

        /// <summary>
        /// Same name handling as AddFolder, but each client permission is converted into a
        /// Permission with an integer mask from XPermission.GetIntFrom before the folder is
        /// created. A null custom list or default permission throws.
        /// </summary>
        public XFolder AddFolderMode(Guid parentId, string n, string d, string p,
            List<XPeerObjectPermission> xlistCustomPerm, XPeerObjectPermission xdefaultPerm)
        {
            Assert();
            IFolder parent = LoadFolder(parentId, true);

            // Replace (char)8206 with sero string
            n = StringUtilities.Genuine(n);
            d = StringUtilities.Genuine(d);
            p = StringUtilities.Genuine(p);

            XEnvironment.CheckNameAndPath(parent.FullPath, n, XEnvironment.XType.Folder);    
            List<Permission> listCustomPerm = new List<Permission>();
            foreach (var c in xlistCustomPerm)
                listCustomPerm.Add(new Permission(c.ObjectId, c.PeerId, XPermission.GetIntFrom(c.Perm)));
            Permission defaultPerm
                   = new Permission(xdefaultPerm.ObjectId, xdefaultPerm.PeerId, XPermission.GetIntFrom(xdefaultPerm.Perm));
            IFolder result = parent.AddFolderMode(n, d, p, listCustomPerm, defaultPerm);
            return ObjCreator.CreateFolder(result);
        }

        public XDocument AddDocument(Guid folderId, string path, string d, string p)
        {
            Assert();
            IFolder folder = LoadFolder(folderId, true);
            // Only the file-name part of the local path is checked, against the target folder's
            // path.
            XEnvironment.CheckNameAndPath(folder.FullPath, System.IO.Path.GetFileName(path), XEnvironment.XType.Document);
            IDocument doc = folder.AddDocument(path, d, p);
            // The source file is set read-only only after the document has been added.
            FileHelper.SetReadOnly(path);
            return ObjCreator.Create(doc);
        }

        /// <summary>
        /// A null lease is the .NET remoting convention for a remote object whose lifetime has no
        /// expiry.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// Forwards name and property access to the wrapped IInitializable so that it can be used over
    /// remoting.
    /// </summary>
    class XInitializable : MarshalByRefObject, IXInitializable
    {
        private readonly IInitializable initializable;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Filled once, on the first call to GetIInitializableList, and kept from then on.
        /// </summary>
        List<IXInitializable> childs = null;
        public XInitializable(IInitializable initializable)
        {
            this.initializable = initializable;
        }

        #region IXInitializable Members


        public string Name
        {
            get
            {
                return initializable.Name;
            }
        }

        public List<string> GetPropertyKeys()
        {
            return initializable.GetPropertyKeys();
        }

        public string GetValue(string key)
        {
            return initializable.GetValue(key);
        }

        public void SetValue(string key, string value)
        {
            initializable.SetValue(key, value);
        }

        /// <summary>
        /// The double check under the lock ensures the child wrappers are built once even when
        /// calls run at the same time. Later calls return the same cached list, so changes to the
        /// wrapped object's children after that first call are not seen.
        /// </summary>
        public List<IXInitializable> GetIInitializableList()
        {
            if (childs == null)
            {
                lock (this)
                {
                    if (childs == null) {
                    childs = new List<IXInitializable>();
                    foreach (var sub in this.initializable.GetIInitializableList())
                        childs.Add(new XInitializable(sub));
                    }
                }
            }
            return childs;
        }

        #endregion

    }





}
