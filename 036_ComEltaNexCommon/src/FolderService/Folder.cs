using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using SEInterfaces;
using SEInterfaces.Permissions;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Common.FolderService
{
    /// <summary>
    /// A folder of a group (t_folder); a group's root folder has the group's id and no parent.
    /// Persisted through the object space like Document; the work is done by FolderManager.
    /// </summary>
    [Serializable()]
    internal sealed class Folder : IFolder
    {
        Guid m_id;
        Guid m_group_id;
        Guid m_parent_id;
        Guid m_author_id;
        Guid m_modifier_id;
        Guid m_deletor_id;
        string m_name;
        string m_description;
        bool m_early = true;
        DateTime m_date_create;
        DateTime m_date_update;
        DateTime m_date_delete;

        /// <summary>
        /// The cached flags are not serialized, so a deserialized folder reads them again on first
        /// use.
        /// </summary>
        [NonSerialized]
        bool? m_has_folders;
        [NonSerialized]
        bool? m_has_folders_deleted;
        [NonSerialized]
        bool m_disposed;
        [NonSerialized]
        FSEventHelper m_fsEventHelper = null;
        /// <summary>
        /// The manager is static and not serialized; every member that needs it calls AssertState
        /// first.
        /// </summary>
        [NonSerialized]
        internal static FolderManager m_manager;

        public Folder()
        {
            m_name = Data.NONAME;
            m_description = Data.NODESCRIPTION;
            m_date_create = TimeManager.Now;
            m_date_update = TimeManager.Now;
            // MinInvalid marks "not deleted"; IsDeleted compares against it.
            m_date_delete = TimeManager.MinInvalid;
        }

        public static void AssertState()
        {
            Assert.State(m_manager, "m_manager");
        }

        public Guid Id { get { return m_id; } set { m_id = value; } }
        public string Name { get { return m_name; } set { m_name = value; } }
        public string Description { get { return m_description; } set { m_description = value; } }
        public Guid GroupId { get { return m_group_id; } set { m_group_id = value; } }
        public Guid ParentId { get { return m_parent_id; } set { m_parent_id = value; } }
        public Guid AuthorId { get { return m_author_id; } set { m_author_id = value; } }
        public Guid ModifierId { get { return m_modifier_id; } set { m_modifier_id = value; } }
        public Guid DeletorId { get { return m_deletor_id; } set { m_deletor_id = value; } }
        public bool IsEarly { get { return m_early; } set { m_early = value; } }
        public DateTime DateCreate { get { return m_date_create; } set { m_date_create = value; } }
        public DateTime DateUpdate { get { return m_date_update; } set { m_date_update = value; } }
        public DateTime DateDelete { get { return m_date_delete; } set { m_date_delete = value; } }

        public bool IsDeleted
        {
            get { return m_date_delete != TimeManager.MinInvalid; }
            // Setting true stamps the current time, and setting it true again stamps it anew;
            // false clears the date.
            set { m_date_delete = value ? TimeManager.Now : TimeManager.MinInvalid; }
        }

        public IPeer Author { get { AssertState(); return m_manager.GetPeer(m_author_id); } }
        public IPeer Modifier { get { AssertState(); return m_manager.GetPeer(m_modifier_id); } }
        public IGroup Group { get { AssertState(); return m_manager.GetGroup(m_group_id); } }
        public IGroup MyGroup { get { return Group; } }

        public IFolder Parent
        {
            get
            {
                AssertState();
                // An empty parent id marks a root folder, whose Parent is null.
                return m_parent_id == Guid.Empty ? null : m_manager.LoadFolderById(m_parent_id);
            }
        }

        public List<IFolder> Folders
        {
            get
            {
                AssertState();
                List<IFolder> l = new List<IFolder>();
                m_manager.GetFolders(null, l, m_id);
                return l;
            }
        }

        public List<IDocument> Documents
        {
            get
            {
                AssertState();
                List<IDocument> l = new List<IDocument>();
                m_manager.GetDocuments(null, l, m_id, true);
                return l;
            }
        }

        public List<IFSObject> DeletedObject
        {
            get
            {
                AssertState();
                List<IFSObject> l = new List<IFSObject>();
                m_manager.GetDeleted(l, m_id, IsDeleted, true);
                return l;
            }
        }

        public bool IsEmpty { get { AssertState(); return m_manager.IsEmpty(m_id); } }
        /// <summary>
        /// Whether live (deleted) subfolders exist, read once; set to null to read again.
        /// </summary>
        public bool? HasFolders { get { return m_has_folders; } set { m_has_folders = value; } }
        public bool? HasFoldersDeleted { get { return m_has_folders_deleted; } set { m_has_folders_deleted = value; } }

        /// <summary>
        /// Through IFolder the flag is loaded on first read and cached; the public HasFolders
        /// returns only the cache, null until loaded.
        /// </summary>
        bool IFolder.HasFolders
        {
            get
            {
                AssertState();
                if (m_has_folders == null)
                    m_has_folders = m_manager.HasFolder(m_id, false);
                return m_has_folders.Value;
            }
        }

        bool IFolder.HasFoldersDeleted
        {
            get
            {
                AssertState();
                if (m_has_folders_deleted == null)
                    m_has_folders_deleted = m_manager.HasFolder(m_id, true);
                return m_has_folders_deleted.Value;
            }
        }

        /// <summary>
        /// Set once the folder is destroyed.
        /// </summary>
        public bool Disposed { get { return m_disposed; } set { m_disposed = value; } }

        /// <summary>
        /// The folder on disk: the se:// path under the folders' root path.
        /// </summary>
        public string FullPath
        {
            // The path on disk comes from Document's manager, which AssertState does not check.
            get { return Document.m_manager.GetRealPath(SEFullPath); }
        }

        public string SEFullPath
        {
            get
            {
                StringBuilder sb = new StringBuilder("se://");
                BuildSEFullPath(sb);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Group/Folder/.../ThisFolder (after "se://"): the root folder, named as its group, stands
        /// for the group.
        /// </summary>
        internal bool BuildSEFullPath(StringBuilder sb)
        {
            // Recurses up through Parent, loading one folder per level; a parent that is not a
            // Folder ends the path as if this were the root.
            Folder p = Parent as Folder;
            if (p == null)
                sb.Append(m_name);
            else
            {
                p.BuildSEFullPath(sb);
                sb.Append(Path.DirectorySeparatorChar).Append(m_name);
            }
            return true;
        }

        public void CommitChanges()
        {
            AssertState();
            m_manager.CommitChanges(this);
        }

        public IFolder AddFolder(string name, string description, string properties)
        {
            AssertState();
            // The new folder gets a fresh id, this folder's group, this folder as parent and the
            // local peer as author.
            return m_manager.CreateOrModifyFolder(m_group_id, Guid.NewGuid(), m_id, Data.PeerId, name, description);
        }

        public IFolder AddFolderMode(string name, string description, string properties, List<Permission> lstCustomPerm, Permission newDefaultPerm)
        {
            AssertState();
            return m_manager.CreateOrModifyFolderMode(m_group_id, Guid.NewGuid(), m_id, Data.PeerId, name, description, lstCustomPerm, newDefaultPerm);
        }

        /// <summary>
        /// A new document from the file at path, its content stored as the first release.
        /// </summary>
        public IDocument AddDocument(string path, string description, string properties)
        {
            AssertState();
            // The signature and length are taken from the file before its content is stored as the
            // first release.
            string sign = MD5Signature.Process(path);
            IDocument d = m_manager.CreateDocument(this, path, description, new FileInfo(path).Length, sign, properties);
            // The stream is closed after AddContent, even when it throws.
            using (FileStream c = File.OpenRead(path))
                ((Document)d).AddContent(c, sign);
            return d;
        }

        public List<KeyValuePair<ISEObject, Exception>> CopyTo(IFolder target)
        {
            return CopyToWithNewName(target, null);
        }

        /// <summary>
        /// A copy of this folder in target (under name, or its own name when null): its documents
        /// copied as Document.CopyToWithNewName copies them, its sub-folders in turn. A document
        /// that cannot be copied does not stop the copy: it is returned with its error.
        /// </summary>
        public List<KeyValuePair<ISEObject, Exception>> CopyToWithNewName(IFolder target, string name)
        {
            Assert.Argument(target, "target");
            AssertState();
            List<KeyValuePair<ISEObject, Exception>> errors = new List<KeyValuePair<ISEObject, Exception>>();
            // The folder is created first so the documents have a target; an error here is not
            // caught and ends the copy.
            IFolder copy = target.AddFolder(name ?? m_name, m_description, null);
            foreach (IDocument d in Documents)
            {
                // A failing document is recorded with its error and the copy goes on.
                try { ((Document)d).CopyTo(copy); }
                catch (Exception ex) { errors.Add(new KeyValuePair<ISEObject, Exception>(d, ex)); }
            }
            foreach (IFolder f in Folders)
                errors.AddRange(((Folder)f).CopyTo(copy));
            return errors;
        }

        public void MoveTo(IFolder target)
        {
            AssertState();
            m_manager.MoveFolderTo(m_group_id, target.Id, m_id, Data.PeerId);
        }

        /// <summary>
        /// A name not yet used in this folder: name, then "name (2)", "name (3)"... (the extension
        /// kept for documents).
        /// </summary>
        public string ResolveCollusion(string name, bool isFolder)
        {
            AssertState();
            string baseName = isFolder ? name : Path.GetFileNameWithoutExtension(name);
            string ext = isFolder ? "" : Path.GetExtension(name);
            string candidate = name;
            // Example: with "a.txt" and "a (2).txt" taken, the result is "a (3).txt". A folder
            // name keeps its dots, as no extension is split off.
            for (int i = 2; isFolder ? m_manager.FolderExists(candidate, m_id) : m_manager.DocumentExists(candidate, m_id); i++)
                candidate = String.Format("{0} ({1}){2}", baseName, i, ext);
            return candidate;
        }

        public void SavePermission2(List<Permission> lstCustomPerm, Permission newDefaultPerm, SavePermissionContext savePermContext)
        {
            AssertState();
            m_manager.SavePermissionFolderAndSons(m_group_id, Data.PeerId, m_id, lstCustomPerm, newDefaultPerm, m_parent_id, null);
        }

        public void Delete()
        {
            AssertState();
            m_manager.DeleteFolder(m_group_id, m_id, Data.PeerId);
        }

        public void Undelete()
        {
            AssertState();
            m_manager.UndeleteFolder(m_group_id, m_id, Data.PeerId);
        }

        public void Destroy()
        {
            AssertState();
            m_manager.DestroyFolder(m_group_id, m_id, Data.PeerId, true);
        }

        private FSEventHelper GetEventHelper()
        {
            if (m_fsEventHelper == null)
                Interlocked.CompareExchange(ref m_fsEventHelper, new FSEventHelper(), null);
            return m_fsEventHelper;
        }

        public event FSChangedHandler FSChanged
        {
            add { GetEventHelper().FSChanged += value; }
            remove { GetEventHelper().FSChanged -= value; }
        }

        public void OnFSChanged(FSChangedArgs args)
        {
            GetEventHelper().OnFSChanged(this, args);
        }

        public override string ToString()
        {
            // The bare name, not the path.
            return m_name;
        }
    }
}
