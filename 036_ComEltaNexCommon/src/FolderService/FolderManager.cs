/*
 * Manages the folders of each group: it creates, renames, moves, soft-deletes, restores and
 * permanently destroys folders and their documents. Objects are persisted through the object
 * service, and each change is mirrored onto the real directory tree where that is possible. The
 * list operations (MoveListTo, DeleteList, UndeleteList) fire UI refresh events on every peer.
 * Progress-bar events fire, and the call is re-sent to the group through the virtual space
 * service's InvokeMethod, only when cid equals Data.PeerId. After each operation the redo-log
 * invocations of the affected objects are pruned, disabled or re-enabled, and CheckCausality
 * collects later redo-log entries that SavePermissionFolderAndSons replays. Tree walks, counts and
 * sizes use SQL against t_folder and t_document, where a date_delete equal to
 * TimeManager.MinInvalid marks a live row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Text.RegularExpressions;

using Com.EltaNex.Common.Db.Access;
using System.Data;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.Exceptions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using SEInterfaces;
using Com.EltaNex.Common.CalneDex;
using SEObjectTypes = Com.EltaNex.Common.CalneDex.SEObjectTypeNames;

namespace Com.EltaNex.Common.FolderService
{
	/// <summary>
	/// Service object for the folders of all groups. Building one links it into the group service,
	/// the static Folder.m_manager and the object service, and a later instance overwrites the
	/// Folder.m_manager and group-service links.
	/// </summary>
	[Virtualize]
	public class FolderManager : SEService, IFolderService, ICausalityManager
	{

		/// <summary>
		/// Id of this manager as the target object of its redo-log invocations and InvokeMethod
		/// calls. Nothing assigns it before the constructor runs, so it is still Guid.Empty when
		/// the constructor caches the manager in the object service.
		/// </summary>
		public Guid m_id;

		/// <summary>
		/// Service references, each taken from its singleton in the constructor and never
		/// reassigned; AssertState checks them at the start of most operations.
		/// </summary>
		private readonly IVirtualSpaceService m_vss = null;
		private readonly IObjectService m_os = null;
		private readonly IGroupService m_gs = null;
		private readonly IPeerService m_ps = null;

		/// <summary>
		/// Fails through Assert.State if any service reference is missing, so an operation stops
		/// before its first database or redo-log call rather than on a null reference partway
		/// through.
		/// </summary>
		public void AssertState()
		{
			Assert.State(m_vss, "m_vss");
			Assert.State(m_gs, "m_gs");
			Assert.State(m_ps, "m_ps");
			Assert.State(m_os, "m_gss");
		}

		/// <summary>
		/// Null until RootPath is assigned; the getter turns null into an empty string, so readers
		/// never see null.
		/// </summary>
		private string m_root_path = null;

		/// <summary>
		/// m_gs must be fetched before its FolderService is set. The group service,
		/// Folder.m_manager and the object-service cache all end up pointing at this instance.
		/// Folder is registered for interception, and this manager is registered as the
		/// ICausalityManager for FolderManager invocations, which makes CheckCausality the hook for
		/// them.
		/// </summary>
		public FolderManager()
		{
			m_vss = VirtualSpaceServiceSingleton.Get();
			m_os = ObjectServiceSingleton.Get();
			m_gs = GroupServiceSingleton.Get();
			m_gs.FolderService = (IFolderService)this;
			m_ps = PeerServiceSingleton.Get();

			Folder.m_manager = this;

			m_os.AddObjectToCache(GetType(), m_id, this);
			m_os.RegisterInterceptor(typeof(Folder));
			m_os.RegisterCausalityManager(typeof(FolderManager), this);
		}

		public Guid Id
		{
			get { return m_id; }
			set { m_id = value; }
		}

		/// <summary>
		/// The assignment happens only after Assert.String accepts the value, reported under the
		/// invalid_se_folder_path key.
		/// </summary>
		public string RootPath
		{
			get { return m_root_path ?? ""; }
			set
			{
				Assert.String(value, "invalid_se_folder_path");
				m_root_path = value;
			}
		}

		#region CreateFolderModes - mode RealTime 

		/// <summary>
		/// Overload that runs without a database transaction.
		/// </summary>
		internal IFolder CreateOrModifyFolderMode(Guid gid, Guid id, Guid pid, Guid cid, string n, string d, List<Permission> listCustomPerm, Permission defaultPerm)
		{
			return CreateOrModifyFolderMode(null, gid, id, pid, cid, n, d, listCustomPerm, defaultPerm);
		}

		/// <summary>
		/// Creates a folder together with its permissions. When InternalCreateFolder returns null
		/// (the same id already exists under that name and parent), the stored folder is loaded and
		/// returned, no permission is saved and no event is raised. Otherwise every custom
		/// permission and the default permission are pointed at the new folder's id, overwriting
		/// any ConcernedObject they carried, and saved through PermissionManager.SaveOnCreate. On
		/// this path listCustomPerm and defaultPerm must be non-null.
		/// </summary>
		internal IFolder CreateOrModifyFolderMode(IDbTransaction tr, Guid gid, Guid id, Guid pid, Guid cid, string n, string d, List<Permission> listCustomPerm, Permission defaultPerm)
		{
			IFolder folder = InternalCreateFolder(tr, gid, id, pid, cid, n, d);

			if (folder == null)
				return LoadFolderById(id);

			IFolder parent = folder.Parent;

			foreach (Permission permCustom in listCustomPerm)
			{
				permCustom.ConcernedObject = folder.Id;
			}

			defaultPerm.ConcernedObject = folder.Id;

			// A root folder has no parent, so Guid.Empty is passed as the parent id.
			PermissionManager.SaveOnCreate(gid, listCustomPerm, parent != null ? parent.Id : Guid.Empty, defaultPerm, true);

			// Raised only after the permissions are saved, with no exception and with the folder's
			// own group, parent and author.
			FolderCreatedOrModifiedInvoke(null, folder.Group, folder.Parent, folder.Author, folder);

			return folder;
		}
		#endregion

		/// <summary>
		/// Create a folder via the resync mechanism
		/// </summary>
		/// <param name="gid">Group id</param>
		/// <param name="id">IS of the folder</param>
		/// <param name="pid">IS of the folder i.e. father folder</param>
		/// <param name="cid">IS of the author</param>
		/// <param name="n">Folder name</param>
		/// <param name="d">Folder description</param>
		private Folder InternalCreateFolder(IDbTransaction tr, Guid gid, Guid id, Guid pid, Guid cid, string n, string d)
		{
			// Shared by both create families. It returns null for a replay of an existing folder
			// and the saved Folder otherwise. When the save fails it raises
			// FolderCreatedOrModified with the error and throws NotUniqueException.
			Assert.String(n, "n");

			// Fetch the author of that change
			IPeer peer;
			// The author is resolved, or created when unknown, before the clash check, because its
			// name may be appended to the folder name below.
			Assert.IsValid(peer = m_ps.FindOrCreatePeer(tr, cid, null));
            
			AssertState();

			#region name_clash
			// clash between creation or synchronization
			Guid fid = this.folderExists(n, pid);

			// Same id found under the same name and parent: nothing is written, and null tells the
			// callers to load and return the stored folder instead.
			if (fid == id)
			{
				// It's a modification !
				return null;
			}

			// check for name clash
			if (fid != Guid.Empty && pid != Guid.Empty)
			{
				// Another folder already has this name; only non-root folders (pid not empty) get
				// here. A local creation (cid is this peer) is refused. One coming from another
				// peer is kept and renamed with the author's name, so 'Docs' from peer 'PC2'
				// becomes 'Docs(PC2)'.
				if (cid == Common.Global.Data.PeerId)
					throw new NotUniqueException("folder_already_exists");

				n = n + "(" + peer.Name + ")";
			}
			#endregion

			// Fetch the group
			IGroup grp;
			// The group and the parent are found or created by id, so neither has to exist locally
			// beforehand.
			Assert.IsValid(grp = m_gs.FindOrCreateGroup(tr, gid));

			// Get the parent folder
			IFolder p = (pid != Guid.Empty ? this.FindOrCreateFolder(tr, pid) : null);

			// Either find or create a new folder
			Folder f = (Folder)m_os.FindOrCreate(tr, typeof(Folder), id);

			// Locks the instance returned by FindOrCreate so that two threads creating or
			// replaying the same id do not interleave their field writes and save.
			lock (f)
			{
				// Name and description are set only on an object that is new (GroupId still
				// Guid.Empty) or still named NONAME; an existing named folder keeps them. ParentId
				// is set only when GroupId is empty, so a replay never moves an existing folder.
				if (f.GroupId == Guid.Empty || f.Name == Common.Global.Data.NONAME)
				{ // Update field
					f.Name = n;
					f.Description = d;
					// only populate parent Id when the folder is new i.e empty GroupId : TFS12411
					if (f.GroupId == Guid.Empty)
						f.ParentId = pid;
				}
				// These fields are overwritten on every call, DateCreate included, and IsEarly is
				// cleared, so the saved folder is never early.
				f.AuthorId = cid;
				f.ModifierId = cid;
				f.DateUpdate = TimeManager.Now;
				f.DateCreate = TimeManager.Now;
				f.GroupId = gid;
				f.IsEarly = false;

				try
				{
					// Any save failure becomes a NotUniqueException wrapping the cause, raised
					// through FolderCreatedOrModified before it is thrown; the parent's flags are
					// then left untouched.
					m_os.Save(tr, f);
				}
				catch (Exception e)
				{
					NotUniqueException ne = new NotUniqueException("not_unique_folder", e);
					FolderCreatedOrModifiedInvoke(ne, grp, p, peer, f);
					throw ne;
				}

				// All went fine, markup in the database
				if (p != null)
				{
                    ((Folder)p).HasFolders = true;
                    ((Folder)p).HasFoldersDeleted = true;
				}
			}
			
			/*
			 * Create - or try create if it already exists - the underlying REAL folder 
			 */
            try
            {
                // Runs outside the lock. A failure to create the directory is only written to the
                // console, and the saved folder is still returned.
                FileSystemManager.CheckAndCreateFolderOnFS(f);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot create real directory!! : {0}", ex);
				//Not an issue for now
            }

			return f;
		}

		/// <summary>
		/// Overload without a database transaction.
		/// </summary>
		internal IFolder CreateOrModifyFolder(Guid gid, Guid id, Guid pid, Guid cid, string n, string d)
		{
			return CreateOrModifyFolder(null, gid, id, pid, cid, n, d);
		}

		/// <summary>
		/// Same as CreateOrModifyFolderMode but without permissions. A replay of an existing folder
		/// returns the stored one without an event, and any other result raises
		/// FolderCreatedOrModified.
		/// </summary>
		internal IFolder CreateOrModifyFolder(IDbTransaction tr, Guid gid, Guid id, Guid pid, Guid cid, string n, string d)
		{
			IFolder folder = InternalCreateFolder(tr, gid, id, pid, cid, n, d);

			if (folder == null)
				return LoadFolderById(id);

			FolderCreatedOrModifiedInvoke(null, folder.Group, folder.Parent, folder.Author, folder);

			return folder;
		}

		#region documents management
		/// <summary>
		/// Child folders of a parent, deleted or not; date_delete is returned so that callers can
		/// filter.
		/// </summary>
		private static readonly string FIND_FOLDER_CHILD_QUERY = "SELECT pk_folder_id, date_delete FROM t_folder WHERE fk_parent_id=@parentId";

        /// <summary>
        /// Documents of a folder, deleted or not, with date_delete for filtering.
        /// </summary>
        private static readonly string FIND_DOC_CHILD_QUERY = "SELECT pk_document_id, date_delete FROM t_document WHERE fk_folder_id=@fid";

		/// <summary>
		/// Format string rather than a parameterized query: {0} receives the parent id at which
		/// climbing stops, and {1} a comma-separated list of quoted folder ids.
		/// </summary>
		private static readonly string FIND_PARENT_FOLDER_QUERY = "SELECT fk_parent_id FROM t_folder WHERE pk_folder_id IN ({1}) AND fk_parent_id != '{0}'";

		private static readonly string RECURSIVE_DOC_COUNT = "SELECT COUNT(*) n FROM t_document WHERE fk_folder_id=@fid AND date_delete=@date";

		private static readonly string FIND_CHILD_FOLDER = "SELECT pk_folder_id FROM t_folder WHERE fk_parent_id=@fid AND date_delete=@date ";

		/// <summary>
		/// COALESCE turns the NULL sum of a folder without live documents into 0.
		/// </summary>
		private static readonly string GET_FOLDER_SIZE = "SELECT COALESCE(sum(doc_size), 0) FROM t_document WHERE fk_folder_id=@fid AND date_delete=@date ";

		/// <summary>
		/// Overload that takes the creation date from the file itself.
		/// </summary>
		internal IDocument CreateDocument(IFolder f, string fPath, string desc, long size, string sign, string p)
		{
            return this.CreateDocument(f, fPath, desc, size, sign, p, DateTime.MinValue);
		}

        /// <summary>
        /// Registers the file at fPath as a new document of folder f, on behalf of the local peer.
        /// The name is the last path segment, so both a bare name and a full path are accepted. If
        /// the document manager reports that name in f, a NotUniqueException is thrown whose Data
        /// holds "normal" = true.
        /// </summary>
        internal IDocument CreateDocument(IFolder f, string fPath, string desc, long size, string sign, string p, DateTime dCreate)
        {
            string name = Path.GetFileName(fPath);
            if (Document.m_manager.FileExists(name, f.Id))
            {
                NotUniqueException e = new NotUniqueException(LocalizedString.Get("Message.duplicate_filename", new object[] { name }));
                e.Data.Add("normal", true);
                throw e;
            }

            DateTime cDate;
            try
            {
				// DateTime.MinValue means no date was given, and the file's last write time in UTC
				// is used instead. If reading it throws, the current time is used.
				if (dCreate == DateTime.MinValue)
					cDate = System.IO.File.GetLastWriteTimeUtc(fPath);
				else
					cDate = dCreate;
            }
			catch (Exception x)
			{
				Trace.WriteLine("!> GetLWT: " + x);
				cDate = TimeManager.Now;
			}

			// Field values handed to CreateOrModifyDocument. The document gets a fresh id and the
			// local peer as its author.
			Dictionary<string, object> saveParams = new Dictionary<string, object>();
			saveParams.Add("name", name);
			saveParams.Add("descr", desc);
			saveParams.Add("dSize", size);
			saveParams.Add("dSign", sign);
			saveParams.Add("cDate", cDate); // update time
			saveParams.Add("vStorage", 2);

			// update the document
			Document d = (Document)Document.m_manager.CreateOrModifyDocument(
				f.GroupId, Guid.NewGuid(), f.Id, Data.PeerId, saveParams);
				 
			// Locked so that the follow-up updates, saves and event are not interleaved with other
			// writers of the same document.
			lock (d)
			{
				// FullPath is kept only when fPath has a directory part (differs from its bare
				// name) and the file exists there.
				if (name != fPath && System.IO.File.Exists(fPath))
					d.FullPath = fPath;

				d.IsComplete = true;

				// determine whether or not the release
				// refers to a file within the SE file system
				if (!d.IsInSEFolder())
				{
					// When IsInSEFolder() is false, the release is marked IsQuarantine and saved
					// before the document itself is saved.
					d.Release.IsQuarantine = true;
					m_os.Save(null, d.Release);
				}

				m_os.Save(null, d);

				// The event is raised inside the lock, with the local peer as the actor.
				IGroup g = GroupService.Group.m_manager.LoadGroupById(f.GroupId);
                Document.m_manager.DocumentCreatedOrModifiedInvoke(null, g, f, Peer.m_manager.Local, d);
			}

			return d;
		}
		#endregion

		#region folders lookup
		public IFolder FindOrCreateFolder(Guid id)
		{
			return FindOrCreateFolder(null, id);
		}

		/// <summary>
		/// Delegates to the object service's FindOrCreate for Folder. InternalCreateFolder treats a
		/// returned object whose GroupId is empty as newly created.
		/// </summary>
		public IFolder FindOrCreateFolder(IDbTransaction tr, Guid id)
		{
			AssertState();

			return (IFolder)m_os.FindOrCreate(tr, typeof(Folder), id, null);
		}

		/// <summary>
		/// Goes through Load, unlike FindOrCreateFolder; callers throughout treat a null result as
		/// a folder absent on this machine.
		/// </summary>
		public IFolder LoadFolderById(Guid id)
		{
			AssertState();

			object folder = m_os.Load(typeof(Folder), id);
			return (IFolder)folder;
		}

		/// <summary>
		/// True when a live folder of that name, compared upper-cased, exists directly under
		/// parentId.
		/// </summary>
		public bool FolderExists(string name, Guid parentId)
		{
			return folderExists(name, parentId) != Guid.Empty;
		}

		public IFolder LoadFolderByName(IDbTransaction tr, string name, Guid parentId)
		{
			return null;
		}

		/// <summary>
		/// Out-parameter variant that returns the id found, or Guid.Empty.
		/// </summary>
		public void FolderExists(string name, Guid parentId, out Guid folderId)
		{
			folderId = folderExists(name, parentId);
		}

		public void DocumentExists(string name, Guid folderId, out Guid documentId)
		{
			documentId = documentExists(name, folderId);
		}

		public bool DocumentExists(string name, Guid folderId)
		{
			return documentExists(name, folderId) != Guid.Empty;
		}

		/// <summary>
		/// Looks for a live document (date_delete equal to MinInvalid) whose name matches, both
		/// sides upper-cased, directly in folderId. ExecuteScalar returns the first matching id; no
		/// row (null) or a DBNull value maps to Guid.Empty.
		/// </summary>
		private Guid documentExists(string name, Guid folderId)
		{
			Assert.String(name, "invalid_name");
			AssertState();

			List<IDbDataParameter> parameters = new List<IDbDataParameter>();
			parameters.Add(DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid));
			parameters.Add(DbManager.GetDbParameter("@name", name.ToUpper()));
			parameters.Add(DbManager.GetDbParameter("@fid", folderId));

			object rslt = DbManager.ExecuteScalar(null,
				"SELECT pk_document_id FROM t_document WHERE date_delete=@deleted and UPPER(name)=@name and fk_folder_id=@fid",
				parameters.ToArray());

			return (rslt == null || rslt is DBNull) ? Guid.Empty : (Guid)rslt;
		}

		/// <summary>
		/// Same lookup on t_folder by parent id. InternalCreateFolder and, through FolderExists,
		/// MoveFolderTo use it to detect name clashes.
		/// </summary>
		private Guid folderExists(string name, Guid parentId)
		{
			Assert.String(name, "invalid_name");
			AssertState();

			List<IDbDataParameter> parameters = new List<IDbDataParameter>();
			parameters.Add(DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid));
			parameters.Add(DbManager.GetDbParameter("@name", name.ToUpper()));
			parameters.Add(DbManager.GetDbParameter("@fid", parentId));

			object rslt = DbManager.ExecuteScalar(null,
				"SELECT pk_folder_id FROM t_folder WHERE date_delete=@deleted and UPPER(name)=@name and fk_parent_id=@fid",
				parameters.ToArray());

			return (rslt == null || rslt is DBNull) ? Guid.Empty : (Guid)rslt;
		}
		#endregion

		#region rights management

		/// <summary>
		/// Trims Lstfid in place to the objects peer ac may act on with right r, and reports
		/// refusals through LackOfRights when RightEvent is set. For WRITE, a document that is
		/// checked out or check-out-forced counts as refused too. A single-item request is first
		/// checked against ac's permission. Then PermissionManager.GetChildrenRight, called for the
		/// local peer, fills dicConflicts, and refused entries are dropped together with the
		/// ancestors that FindChildren collects for them.
		/// </summary>
		public void GetListRight(bool RightEvent, RightEnum r, Dictionary<Guid, Pair<string, Guid>> Lstfid, IPeer ac, UISource uiSource)
		{
            RightsEventCauses cause_r;
            RightsEventCauses cause_rLocked;
            // WRITE refusals use the ADD causes; every other right, ADMINISTRATE included, uses
            // the READ causes.
            switch (r)
            {
                case RightEnum.WRITE:
                    cause_r = RightsEventCauses.DENIED_RIGHT_ADD;
                    cause_rLocked = RightsEventCauses.DENIED_RIGHT_ADD_LOCKED;
                    break;
                default:
                    cause_r = RightsEventCauses.DENIED_RIGHT_READ;
                    cause_rLocked = RightsEventCauses.DENIED_RIGHT_READ_LOCKED;
                    break;
            }

			if (RightEvent)
			{
				// Fast path for a single object. On refusal the event carries just that object,
				// Lstfid is emptied and nothing else is checked.
				if (Lstfid.Count == 1)
				{
					bool isAFolder = false;
					foreach (Guid fid in Lstfid.Keys)
					{
						bool isLockedByOtherPeer = false;
						// is the file locked by now another user ? 
						if (r == RightEnum.WRITE)
						{
							if (Lstfid[fid].First != SEObjectTypes.Folder)
							{
								IDocument d = Document.m_manager.LoadDocumentById(fid);
								isLockedByOtherPeer = d.IsCheckedOut || d.IsCheckOutForced;
							}
						}

						Permission perm = PermissionManager.GetPermission(fid, ac.Id);
						if (!perm.hasPerm(r) || isLockedByOtherPeer)
						{
							List<ISEObject> lstSEObject = new List<ISEObject>();
							if (Lstfid[fid].First == SEObjectTypes.Folder)
							{
								isAFolder = true;
								lstSEObject.Add(this.FindOrCreateFolder(fid) as Folder);
							}
							else
								lstSEObject.Add(Document.m_manager.FindOrCreateDocument(fid) as Document);

							// A refused read on a document is reported as
							// DENIED_RIGHT_READ_OR_WRITE; folders keep DENIED_RIGHT_READ.
							if ((cause_r == RightsEventCauses.DENIED_RIGHT_READ) && !isAFolder)
								cause_r = RightsEventCauses.DENIED_RIGHT_READ_OR_WRITE;

							RightsEventArgs e = new RightsEventArgs(lstSEObject, ac, false, cause_r);

							e.UISource = uiSource;
							OnLackOfRights(e);

							Lstfid.Clear();

							return;
						}
					}
				}
			}

			// build a map of parents and missing rights
			Dictionary<Guid, PeerObjectAndPermission> dicConflicts = new Dictionary<Guid, PeerObjectAndPermission>();

			// Passed by ref so that the callee fills this map, keyed by object id, with each
			// object's type, parent id and permission bits.
			PermissionManager.GetChildrenRight(Data.PeerId, Lstfid, ref dicConflicts);

			// Bit for r in the permission bits. If (int)r were 2, mask would be 4: a Perm of 5
			// (binary 101) grants the right and a Perm of 3 (binary 011) does not.
			int mask = 1 << (int)r;

			Dictionary<Guid, string> dicSEO = new Dictionary<Guid, string>();
			List<Guid> lstAllChildren = new List<Guid>();
			foreach (KeyValuePair<Guid, PeerObjectAndPermission> k in dicConflicts)
			{
				KeyValuePair<Guid, PeerObjectAndPermission> v = k;

				// An entry is refused when its bit is missing or, for WRITE, when it is a document
				// that is checked out or check-out-forced.
				bool addIt = false;
				if ((v.Value.Perm & mask) != mask)
				{
					addIt = true;
				}
				else if (r == RightEnum.WRITE && v.Value.ObjectType == SEObjectTypes.Document)
				{
					IDocument d = Document.m_manager.LoadDocumentById(v.Key);
					if (d != null && (d.IsCheckedOut || d.IsCheckOutForced))
						addIt = true;
				}
				
				if (addIt)
				{
					if (!dicSEO.ContainsKey(v.Key))
						dicSEO.Add(v.Key, v.Value.ObjectType);
					if (!lstAllChildren.Contains(v.Key))
						lstAllChildren.Add(v.Key);

					// FindChildren follows the ParentObjectId chain inside dicConflicts, so each
					// refused object takes its recorded ancestors out of the result with it.
					List<Guid> tmpLst = new List<Guid>();
					FindChildren(v.Key, dicConflicts, ref tmpLst);
					foreach (Guid tmp in tmpLst)
					{
						if (!lstAllChildren.Contains(tmp))
							lstAllChildren.Add(tmp);
					}
				}
			}

			if (RightEvent)
			{
				if (dicSEO.Count > 0)
				{
					bool displayMessage = false;
					List<ISEObject> lst = new List<ISEObject>();
					int i = 0;
					foreach (KeyValuePair<Guid, string> k in dicSEO)
					{
						// displayMessage becomes true when the 51st object is reached (i == 50),
						// so a list of up to 50 objects leaves it false.
						if (i == 50)
						{
							displayMessage = true;
						}

						ISEObject SEObject;

						if (k.Value == SEObjectTypes.Folder)
							SEObject = LoadFolderById(k.Key);
						else
							SEObject = Document.m_manager.LoadDocumentById(k.Key);

						lst.Add(SEObject);
						i++;
					}

					// The batch event uses the LOCKED cause variant chosen at the top.
					RightsEventArgs e = new RightsEventArgs(lst, ac, displayMessage, cause_rLocked);

					e.Stop = false;
					e.UISource = uiSource;
					OnLackOfRights(e);

					// For ADMINISTRATE, or when a handler set Stop, the whole request is rejected
					// and Lstfid is emptied.
					if (r == RightEnum.ADMINISTRATE || e.Stop)
					{
						Lstfid.Clear();
						return;
					}
				}
			}

			// now remove from this map all the elements with full access
			if (lstAllChildren.Count > 0)
			{
				// Each refused object and its collected ancestors are removed. Then every entry
				// left in dicConflicts that Lstfid does not yet hold is added with its type and
				// parent, so Lstfid can also gain objects that GetChildrenRight reported.
				foreach (Guid fid in lstAllChildren)
				{
					dicConflicts.Remove(fid);
					Lstfid.Remove(fid);
				}

				foreach (KeyValuePair<Guid, PeerObjectAndPermission> k in dicConflicts)
				{
					KeyValuePair<Guid, PeerObjectAndPermission> v = k;
					if (!Lstfid.ContainsKey(v.Key))
						Lstfid.Add(v.Key, new Pair<string, Guid>(v.Value.ObjectType, v.Value.ParentObjectId));
				}
			}
		}

		/// <summary>
		/// Climbs from childs to their ancestors one level per call and adds each newly seen
		/// ancestor to parents, stopping at rows whose parent is parentId. childs is emptied and
		/// refilled with the new level, so the caller's list is consumed, and recursion ends when a
		/// level yields no unseen id. Example: with parentId R and the chain R &gt; A &gt; B,
		/// starting from [B] adds A; [A] then yields no row because A's parent is R.
		/// </summary>
		private static void FindParentFolder(List<Guid> childs, Guid parentId, ref List<Guid> parents)
		{
			if (childs == null || childs.Count == 0)
				return;

			if (parents == null)
				return;

			// convert the childs id to their tostring equivalent
			StringBuilder sb = new StringBuilder();
			foreach (Guid c in childs)
			{
				if (sb.Length > 0)
					sb.Append(',');
				sb.Append('\'');
				sb.Append(c.ToString());
				sb.Append('\'');
			}

			// The ids, taken from Guid.ToString, and parentId are spliced into the SQL text.
			string query = string.Format(FIND_PARENT_FOLDER_QUERY, parentId, sb);

			// empty the childs list
			childs.Clear();

			IDataReader dr = DbManager.ExecuteReader(null, query);
			try
			{
				Guid id;
				while (dr.Read())
				{
					id = dr.GetGuid(0);
					if (!(parents.Contains(id)))
					{
						childs.Add(id);
						parents.Add(id);
					}
				}
			}
			finally
			{
				if (dr != null)
					dr.Dispose();
			}

			if (childs.Count > 0)
				FindParentFolder(childs, parentId, ref parents);
		}

		/// <summary>
		/// Appends to children each id reached by following ParentObjectId from objId, for as long
		/// as the next id is a key of lstPerm. objId itself is not added, and nothing happens when
		/// objId is not a key. Example: X points to P and P points to Q, with Q absent from the
		/// map; the result is [P].
		/// </summary>
		private static void FindChildren(Guid objId, IDictionary<Guid, PeerObjectAndPermission> lstPerm, ref List<Guid> children)
		{
			if (lstPerm == null || lstPerm.Count == 0)
				return;

			if (children == null)
				return;

			if (lstPerm.ContainsKey(objId))
			{
				PeerObjectAndPermission pop = lstPerm[objId];

				while (true)
				{
					if (lstPerm.ContainsKey(pop.ParentObjectId))
					{
						children.Add(pop.ParentObjectId);

						pop = lstPerm[pop.ParentObjectId];
					}
					else
					{
						break;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Prunes the index-6 redo-log invocations of each listed folder, then asks for a group
		/// synchronization of the list. All folders must exist locally and share one group. At the
		/// first missing folder or group mismatch the method returns without asking, after already
		/// pruning the folders before it. An empty list reaches the final call with gid still
		/// Guid.Empty.
		/// </summary>
		public void AskForSynchronizationFor(List<Guid> fids)
		{
			if (fids == null)
				return;

			EntityMapping em = m_os.FindEntityMapping(typeof(FolderManager));

			Guid gid = Guid.Empty;

			foreach (Guid fid in fids)
			{
				IFolder f = this.LoadFolderById(fid);
				if (f == null)
					return; // A folder is missiong on this machine

				// Make sure everything to be synced is one the same group
				if (gid != Guid.Empty && gid != f.GroupId)
					return; // we did not check everything in that list

				if (gid == Guid.Empty)
					gid = f.GroupId;

				m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, em.TypeId, this.m_id, fid,
					6, true);
			}

			m_vss.AskForSynchronizationGroupFor(gid, Data.PeerId, fids);
		}

		#region Public Method
		/// <summary>
		/// Applies a permission change to a folder and its subtree, then replays the redo-log
		/// entries that CheckCausality appended to extra (args[6] there). Without a
		/// SavePermissionContext in extra, RemovePermissionAllPeers is called with the default
		/// permission. With one, the default permission is updated with its ApplySon flag, and each
		/// changed peer's line is removed. Custom permissions are then saved and listeners
		/// informed.
		/// </summary>
		public void SavePermissionFolderAndSons(Guid gid, Guid pid, Guid sid, List<Permission> lstPerm, Permission defaultPerm, Guid parentId, List<object> extra)
		{
			// A folder absent locally makes the replay context invalid.
			if (LoadFolderById(defaultPerm.ConcernedObject) == null)
				throw new InvalidReplayContextException();

			Assert.IsValid(m_gs.FindOrCreateGroup(gid));
			Assert.IsValid(m_ps.FindOrCreatePeer(pid));

			SEInterfaces.Permissions.SavePermissionContext savePermContext = null;

			// Only the first SavePermissionContext in extra is used.
			foreach (object e in extra)
			{
				savePermContext = e as SEInterfaces.Permissions.SavePermissionContext;
				if (savePermContext != null)
				{
					break;
				}
			}

			if (savePermContext == null)
			{
				PermissionManager.RemovePermissionAllPeers(defaultPerm);
			}
			else
			{
				PermissionManager.AddOrUpdateDefaultPermission(defaultPerm.ConcernedObject, defaultPerm.Perm, savePermContext.ApplySon);

				if ((savePermContext.ChangedPeers != null) && (savePermContext.ChangedPeers.Count > 0))
				{
					foreach (IPeer peer in savePermContext.ChangedPeers)
					{
						PermissionManager.RemovePermissionLine(defaultPerm.ConcernedObject, peer.Id);

					}
				}
			}

			PermissionManager.saveCustom(defaultPerm.Perm, lstPerm);

			PermissionManager.InformPermissionChanged(defaultPerm.ConcernedObject);

			EntityMapping em = m_os.FindEntityMapping(typeof(FolderManager));

			// Pending invocations of this method for sid are deleted, along with index-7
			// invocations for every folder of the subtree and SaveDocument invocations for every
			// document, before the later entries in extra are replayed.
			m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, em.TypeId, this.m_id, sid,
					FolderManager_PermissionsMethodMapping.MethodIndex_SavePermissionFolderAndSons, true);

			// Contains sid itself and every descendant folder and document, deleted ones included.
			Dictionary<Guid, string> dico = GetParentAndChildren(sid, false);

			foreach (Guid k in dico.Keys)
			{
				if (dico[k] == SEObjectTypes.Folder)
				{
					m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, em.TypeId, this.m_id, k,
						7, true);
				}
				else
				{
					m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, em.TypeId, Document.m_manager.m_id, k,
						  DocumentManagerPartialMappings.SaveDocumentPartialMapping.MethodIndex_SaveDocument, true);
				}
			}

			// A failing replay is swallowed, so the remaining entries are still replayed.
			foreach (object e in extra)
			{
				IRedoLogEntry rl = e as IRedoLogEntry;
				if (rl != null)
				{
					try
					{
						m_vss.ReplayMethodInvoke(rl, Data.PeerId);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Clears all permissions of the subtree for all peers, saves the new set through
		/// PermissionManager.save, prunes redo-log entries and replays each IRedoLogEntry in
		/// replay. Unlike SavePermissionFolderAndSons, a failing replay propagates to the caller.
		/// </summary>
		public void SavePermissionFolderAndSons_OLD(Guid gid, Guid pid, Guid sid, List<Permission> listCustomPerm, Permission defaultPerm, Guid parentId, List<object> replay)
		{
			if (LoadFolderById(defaultPerm.ConcernedObject) == null)
			{
				throw new InvalidReplayContextException();
			}

			Assert.IsValid(m_gs.FindOrCreateGroup(gid));
			Assert.IsValid(m_ps.FindOrCreatePeer(pid));

			PermissionManager.RemovePermissionAllSonsAllPeers(defaultPerm.ConcernedObject);

			PermissionManager.save(gid, listCustomPerm, parentId, defaultPerm, true);

			EntityMapping em = m_os.FindEntityMapping(typeof(FolderManager));

			m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, em.TypeId, this.m_id, sid,
					FolderManager_PermissionsMethodMapping.MethodIndex_SavePermissionFolderAndSons, true);

			Dictionary<Guid, string> dico = GetParentAndChildren(sid, false);

			foreach (Guid k in dico.Keys)
			{
				if (dico[k] == SEObjectTypes.Folder)
				{
					m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, em.TypeId, this.m_id, sid,
						7, true);
				}
				else
				{
					m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, em.TypeId, Document.m_manager.m_id, sid,
						  DocumentManagerPartialMappings.SaveDocumentPartialMapping.MethodIndex_SaveDocument, true);
				}
			}

			foreach (object e in replay)
			{
				IRedoLogEntry rl = e as IRedoLogEntry;
				if (rl != null)
                    m_vss.ReplayMethodInvoke(rl, Data.PeerId);
			}
		}

		/// <summary>
		/// Saves the folder's permissions through SavePermissionSons and save, then prunes index-7
		/// invocations for sid; nothing is replayed.
		/// </summary>
		public void SavePermissionFolder(Guid gid, Guid pid, Guid sid, List<Permission> listCustomPerm, Permission defaultPerm, Guid parentId)
		{
			if (LoadFolderById(defaultPerm.ConcernedObject) == null)
			{
				throw new InvalidReplayContextException();
			}

			Assert.IsValid(m_gs.FindOrCreateGroup(gid));
			Assert.IsValid(m_ps.FindOrCreatePeer(pid));

			PermissionManager.SavePermissionSons(defaultPerm.ConcernedObject);
			PermissionManager.save(gid, listCustomPerm, parentId, defaultPerm, true);

			EntityMapping em = m_os.FindEntityMapping(typeof(FolderManager));

			m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, em.TypeId, this.m_id, sid,
					7, true);
		}
		#endregion

		#region Client Method
		/// <summary>
		/// Moves the folders and documents in Lstfid into destId one at a time and leaves Lstfid
		/// holding only the items actually moved. A name clash at the destination is reported
		/// through ExceptionEvent and the item is skipped. An item missing locally sets
		/// hasXXNoRights, which throws InvalidReplayContextException after the loop. Whatever
		/// happens, the finally block raises FolderMoveList, refreshes the views and, when cid is
		/// this peer and something moved, re-sends the call through InvokeMethod with the trimmed
		/// list.
		/// </summary>
		public void MoveListTo(Guid gid, Guid destId, Dictionary<Guid, Pair<string, Guid>> Lstfid, Guid cid, int keyProgressBar)
		{
			IGroup grp;
			IFolder p = null;
			IFolder dest = LoadFolderById(destId);
			IFolder destinationFolder = LoadFolderById(destId);
			if (destinationFolder == null)
			{
				// The exception carries a Test that re-checks whether the destination folder is
				// present.
				throw new InvalidReplayContextException("Error.DestFolderNotFound", new Test(() => LoadFolderById(destId) != null));
			}
			List<IFSObject> movedObject = new List<IFSObject>();
			bool progressShown = false;

			AssertState();

			Assert.IsValid(grp = m_gs.FindOrCreateGroup(gid));
			Assert.IsValid(m_ps.FindOrCreatePeer(cid));

			// This null check comes after the destination, group and peer checks, so those can
			// still throw first.
			if (Lstfid == null)
			{
				Trace.WriteLine("- mvf_list_empty - " + destId + " in " + gid);
				return;
			}

			Dictionary<Guid, string> dicRefrsh = new Dictionary<Guid, string>();
			Dictionary<Guid, IFolder> dicRefreshFolder = new Dictionary<Guid, IFolder>();
			foreach (Guid id in Lstfid.Keys)
			{
				Guid fid = id;

				dicRefrsh.Add(fid, Lstfid[fid].First);
			}
			#region Refresh Source Folder for remove

			// The views first drop every listed item; the finally block later asks them to add the
			// refreshed folders.
			RefreshElementUIArgs argsElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromMove, null, dicRefrsh, grp, false, keyProgressBar);
			OnRemoveElementUINeeded(argsElementUI);

			#endregion

			// Folders refreshed at the end: the destination, each source parent, and any folder
			// whose move failed.
			dicRefreshFolder.Add(destId, dest);
			Dictionary<Guid, Pair<string, Guid>> dicLstFid = new Dictionary<Guid, Pair<string, Guid>>();

			bool hasXXNoRights = false;
			try
			{
				foreach (Guid fid in dicRefrsh.Keys)
				{
					if (dicRefrsh[fid] == SEObjectTypes.Folder)
					{
						IFolder f = LoadFolderById(fid);
						if (f == null)
						{
							hasXXNoRights = true;
							continue;
						}

						// p, the parent of the first item found, becomes the source folder in the
						// FolderMoveList event.
						if (p == null)
							p = f.Parent;

						// Only the local originator gets a progress bar, popped for the first item
						// processed. progressShown is set at the end of each completed iteration,
						// so skipped items do not set it.
						if (cid == Data.PeerId && !progressShown)
						{
							try
							{
								ProgressBarPopArgs argsPB = new ProgressBarPopArgs(ProgressBarTitle.Deplacement, f.SEFullPath, dicRefrsh.Count);
								argsPB.KeyProgressBar = keyProgressBar;
								OnProgressBarPopNeeded(argsPB);
							}
							catch (Exception ex)
							{
								Trace.WriteLine(string.Format(" !> Move List Folder 1 : {0}", ex));
								throw;
							}
						}

						if (!dicRefreshFolder.ContainsKey(f.ParentId))
							dicRefreshFolder.Add(f.ParentId, f.Parent);

						try
						{
							MoveFolderTo(gid, destId, f.Id, cid);
							movedObject.Add(f);
							dicLstFid.Add(fid, Lstfid[fid]);
						}
						catch (NotUniqueException)
						{
							ExceptionEventArg argsEx = new ExceptionEventArg("Message.duplicate_dirname", new string[] { f.Name });
							argsEx.KeyProgressBar = keyProgressBar;
							OnExceptionEvent(argsEx);

							if (!dicRefreshFolder.ContainsKey(f.Id))
								dicRefreshFolder.Add(f.Id, f);
						}

						if (cid == Data.PeerId)
						{
							try
							{
								ProgressBarAddArgs argsAddFile = new ProgressBarAddArgs(f);
								argsAddFile.KeyProgressBar = keyProgressBar;
								OnProgressBarAddFile(argsAddFile);

								// Stop returns from inside the try, so the finally block still
								// raises FolderMoveList, refreshes the views and re-sends the
								// moves done so far.
								if (argsAddFile.Stop)
								{
									argsElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromMove, dicRefreshFolder, dicRefrsh, grp, false, keyProgressBar);
									OnAddElementUINeeded(argsElementUI);
									return;
								}
							}
							catch (Exception ex)
							{
								Trace.WriteLine(string.Format(" !> Move List Folder 2 : {0}", ex));
								throw;
							}
						}
					}
					else
					{
						IDocument doc = Document.m_manager.LoadDocumentById(fid);
						if (doc == null)
						{
							hasXXNoRights = true;
							continue;
						}

						if (p == null)
							p = doc.Folder;

						if (cid == Data.PeerId && !progressShown)
						{
							try
							{
								ProgressBarPopArgs argsPB = new ProgressBarPopArgs(ProgressBarTitle.Deplacement, doc.SEFullPath, dicRefrsh.Count);
								argsPB.KeyProgressBar = keyProgressBar;
								OnProgressBarPopNeeded(argsPB);
							}
							catch (Exception ex)
							{
								Trace.WriteLine(string.Format(" !> Move List Doc 1 : {0}", ex));
								throw;
							}
						}

						try
						{
							Document.m_manager.MoveDocumentTo(gid, destId, doc.Id, cid);
							movedObject.Add(doc);
							dicLstFid.Add(fid, Lstfid[fid]);
						}
						catch (NotUniqueException)
						{
							ExceptionEventArg argsEx = new ExceptionEventArg("Message.duplicate_filename", new string[] { doc.Name });
							argsEx.KeyProgressBar = keyProgressBar;
							OnExceptionEvent(argsEx);
						}

						if (cid == Data.PeerId)
						{
							try
							{
								ProgressBarAddArgs argsAddFile = new ProgressBarAddArgs(doc);
								argsAddFile.KeyProgressBar = keyProgressBar;
								OnProgressBarAddFile(argsAddFile);

								if (argsAddFile.Stop)
								{
									argsElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromMove, dicRefreshFolder, dicRefrsh, grp, false, keyProgressBar);
									OnAddElementUINeeded(argsElementUI);
									return;
								}
							}
							catch (Exception ex)
							{
								Trace.WriteLine(string.Format(" !> Move List Doc 2 : {0}", ex));
								throw;
							}
						}
					}

					progressShown = true;
				}
				// Thrown only after every present item has been handled, so a missing item does
				// not block the others.
				if (hasXXNoRights)
					throw new InvalidReplayContextException();
			}
			finally
			{
				// Runs on success, on a Stop return and on exceptions. FolderMoveList receives the
				// first item's parent as the source and only the objects that moved.
				FolderMoveListInvoke(grp, p, dest, movedObject);

				Dictionary<Guid, string> dicRefFolder = new Dictionary<Guid, string>();

				foreach (Guid fid in dicRefrsh.Keys)
				{
					dicRefFolder.Add(fid, dicRefrsh[fid]);
				}

				foreach (Guid fid in dicRefreshFolder.Keys)
				{
					// The group root folder's id equals gid (CreateGroupRootFolder passes gid as
					// the folder id), so the root is never added as a refresh entry.
					if (fid != gid && !dicRefFolder.ContainsKey(fid))
						dicRefFolder.Add(fid, SEObjectTypes.Folder);
				}

				argsElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromMove, dicRefreshFolder, dicRefFolder, grp, false, keyProgressBar);
				OnAddElementUINeeded(argsElementUI);

				Lstfid.Clear();

				foreach (Guid k in dicLstFid.Keys)
				{
					Guid fid = k;
					Lstfid.Add(fid, dicLstFid[fid]);
				}

				// Only the originating peer re-sends, with the list reduced to successful moves.
				if (Lstfid.Count > 0 && cid == Data.PeerId)
				{
					m_vss.InvokeMethod(Guid.Empty, gid, cid, Guid.Empty, typeof(FolderManager), m_id,
						FolderManagerMethodMapping.MethodIndex_MoveListTo, gid, destId, Lstfid, cid, keyProgressBar);
				}

				if (cid == Data.PeerId)
				{
					ProgressBarEndArgs argsPBEnd = new ProgressBarEndArgs();
					argsPBEnd.KeyProgressBar = keyProgressBar;
					OnProgressBarEndArgs(argsPBEnd);
				}
			}
		}

		/// <summary>
		/// Moves folder fid under pid and keeps permissions and the directory tree in step. Moving
		/// a folder into itself, or into its current parent, returns without any change. If a
		/// folder with the same name is already under pid, NotUniqueException is thrown before
		/// anything is written. Any failure during the database update raises FolderFolderMoved
		/// with the error and rethrows.
		/// </summary>
		internal void MoveFolderTo(Guid gid, Guid pid, Guid fid, Guid acid)
		{
			Assert.Argument(pid, "pid");
			Assert.Argument(fid, "fid");

			AssertState();

			Folder f = FindOrCreateFolder(fid) as Folder;
			if (f == null)
				throw new InvalidReplayContextException();

			if (fid == pid)
			{
				Console.Out.WriteLine("-\n-\n-\n- Cannot move into myself!!!! {0} - {1}\n-\n-\n-", fid, f.Name);
				return;
			}

			// Already under pid: the move has been applied before.
			if (f.ParentId == pid)
			{
				// the move has already been done
				IFolder p;
				Assert.IsValid(p = FindOrCreateFolder(pid) as Folder);

				if (p != null)
					Console.Out.WriteLine("-\n-\n-\n- Move of folder {0} to {1} already done !!\n-\n-\n-", f.Name, p.Name);

				return;
			}

			IGroup grp;
			Folder to;
			Assert.IsValid(grp = m_gs.FindOrCreateGroup(gid));
			Assert.IsValid(to = (Folder)FindOrCreateFolder(pid));

			IPeer acpeer;
			Assert.IsValid(acpeer = m_ps.FindOrCreatePeer(acid));

			// Same-name check against live folders under pid, compared upper-cased.
			if (FolderExists(f.Name, pid))
				throw new NotUniqueException("folder_already_exists");

			Folder from = (Folder)f.Parent;

			Permission perm = null;
			List<PeerName_Permission> canSontPerm = null;

			try
			{
				// The old parent's HasFolders flags are reset to null, and the new parent's are
				// set to true.
				if (from != null)
				{
					from.HasFolders = default(bool?);
					from.HasFoldersDeleted = default(bool?);
				}

				to.HasFolders = true;
				to.HasFoldersDeleted = true;

				// The folder's permission and its group permissions are read before ParentId
				// changes. They are written back after the save when the group has a moderator.
				perm = PermissionManager.GetPermission(f.Id, CalneDex.SEObjectTypes.Folder, Guid.Empty);
				canSontPerm = PermissionManager.GetPermissionGroup(f);

				// An early folder also takes the target group id.
				if (f.IsEarly)
					f.GroupId = gid;

				f.DateUpdate = TimeManager.Now;
				f.ParentId = pid;

				to.DateUpdate = TimeManager.Now; // Update modified date

				m_os.Save(f);
				m_os.Save(to);

				if (grp.HasModerator)
				{
					PermissionManager.AddOrUpdatePermission(perm);

					foreach (PeerName_Permission peerPerm in canSontPerm)
					{
						PermissionManager.AddOrUpdatePermission(peerPerm.Perm);
					}
				}
			}
			catch (Exception e)
			{
				FolderFolderMovedToInvoke(e, grp, from, to, f, acpeer);
				throw;
			}

			// The directory move and the success event happen only when no involved folder is
			// early. A failed directory move is traced in debug mode and does not prevent the
			// event.
			if (from != null && !from.IsEarly && !f.IsEarly && !to.IsEarly)
			{
				try
				{
					FileSystemManager.MoveFolderTo(from, f);
				}
				catch (Exception e)
				{
					Trace.WriteLineIf(Data.DebugMode,
						string.Format("Cannot move folder from \"{1}\\{0}\" to \"{2}\"\n{3}",
						f.Name,
						from.FullPath,
						f.FullPath,
						e));
				}

				FolderFolderMovedToInvoke(null, grp, from, to, f, acpeer);
			}
			else
			{
				Trace.WriteLineIf(Data.DebugMode,
					string.Format("Folder {0} (early? {1}) not moved to {2}(early? {3}) from {4} (early? {5})",
					f.Id,
					f.IsEarly,
					to.Id, to.IsEarly,
					from == null ? "null" : from.Id.ToString(),
					from == null || from.IsEarly));
			}

			// Pending MoveListTo invocations for this folder are pruned on both branches.
			EntityMapping em = m_os.FindEntityMapping(typeof(FolderManager));

			m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, em.TypeId, this.m_id, fid,
					FolderManagerMethodMapping.MethodIndex_MoveListTo, true);

		}
		#endregion

		#region checkout files management

		/// <summary>
		/// Applies a name or description change made on f to the stored folder. The previous name
		/// comes from the object service's temporary copy, or is "??" when there is none. Name,
		/// description and modifier are copied, saved and announced through FolderDataChanged with
		/// the old name. The folder's index-6 redo-log entries are then pruned.
		/// </summary>
		internal void CommitChanges(IFolder f)
		{
			string oldName = "??";

			Assert.Argument(f, "f");

			// make sure we have some code
			AssertState();

			// The stored folder, not f, is updated; a missing or early folder is an invalid replay
			// context.
			Folder folder = (Folder)LoadFolderById(f.Id);
			if (folder == null || folder.IsEarly)
				throw new InvalidReplayContextException();

			try
			{
				object oldVersion = m_os.ExtractTempObject(null, typeof(Folder), f.Id);
				if ((oldVersion != null) && (oldVersion is Folder))
					oldName = ((Folder)oldVersion).Name;

				// The directory is renamed only when the names differ ignoring case, so renaming
				// "Docs" to "docs" leaves the directory alone. Rename errors are traced and
				// ignored.
				if (oldName.ToLower() != f.Name.ToLower())
				{
					try
					{
						FileSystemManager.RenameFolderTo((IFolder)oldVersion, f.Name);
					}
					catch (Exception ex)
					{
						Trace.WriteLine(string.Format("Folder rename error: {0}", ex));
					}
				}

				folder.Name = f.Name;
				folder.Description = f.Description;
				folder.ModifierId = f.ModifierId;

				m_os.Save(folder);
			}
			catch (Exception e)
			{
				FolderDataChangedInvoke(e, folder.Group, folder, oldName);
				throw;
			}

			FolderDataChangedInvoke(null, folder.Group, folder, oldName);

			EntityMapping em = m_os.FindEntityMapping(typeof(FolderManager));

			m_vss.RedoLogService.DeleteMethodInvocation(f.GroupId, Guid.Empty, Guid.Empty, em.TypeId, this.m_id, f.Id,
					6, true);
		}

		/// <summary>
		/// Always throws InvalidOperationException after the argument and state checks.
		/// </summary>
		public void AbortChanges(IFolder f)
		{
			Assert.Argument(f, "f");
			AssertState();

			throw new InvalidOperationException(LocalizedString.Get("invalid_operation"));
		}
		#endregion

		public IFolder GetFolder(IDocument d)
		{
			Assert.Argument(d, "d");
			AssertState();

			return LoadFolderById(d.FolderId);
		}

		/// <summary>
		/// A group's root folder uses the group's id as its own id.
		/// </summary>
		public IFolder GetGroupRootFolder(IGroup g)
		{
			Assert.Argument(g, "g");
			AssertState();

			return LoadFolderById(g.Id);
		}

		/// <summary>
		/// Root folder: the group id doubles as the folder id and the parent is Guid.Empty, which
		/// also skips the rename-on-clash branch of InternalCreateFolder.
		/// </summary>
		public IFolder CreateGroupRootFolder(IDbTransaction tr, Guid gid, Guid cid, string n, string d, string p)
		{
			Assert.String(n, "n");
			AssertState();

			return CreateOrModifyFolder(tr, gid, gid, Guid.Empty, cid, n, d);
		}

		internal IGroup GetGroup(Guid gid)
		{
			AssertState();

			return m_gs.LoadGroupById(gid);
		}

		internal IPeer GetPeer(Guid pid)
		{
			AssertState();

			return m_ps.LoadPeerById(pid);
		}

		/// <summary>
		/// Returns parentId and every descendant folder and document, each mapped to its type, or
		/// an empty map when no t_folder row has that id. With justDeletedOnes, only deleted
		/// descendants are listed, but parentId itself is always included.
		/// </summary>
		internal Dictionary<Guid, string> GetParentAndChildren(Guid parentId, bool justDeletedOnes)
		{
			Dictionary<Guid, string> result = new Dictionary<Guid, string>();

			object rslt = DbManager.ExecuteScalar(null, "SELECT count(*) FROM t_folder WHERE pk_folder_id=@fid",
				DbManager.GetDbParameter("@fid", parentId));

			int count;
			if (rslt != null && int.TryParse(rslt.ToString(), out count) && count > 0)
			{
				result.Add(parentId, SEObjectTypes.Folder);

				GetChildren(parentId, justDeletedOnes, ref result);
			}

			return result;
		}

		/// <summary>
		/// Recurses into every child folder, deleted or not, so a deleted item below a live folder
		/// is still found when justDeletedOnes is set. An item counts as deleted when its
		/// date_delete differs from MinInvalid. Dictionary.Add throws if an id is met twice.
		/// </summary>
		private void GetChildren(Guid parentId, bool justDeletedOnes, ref Dictionary<Guid, string> dict)
		{
			string query = FIND_FOLDER_CHILD_QUERY;

			DbDataReader dr = DbManager.ExecuteReader(null, query, DbManager.GetDbParameter("@parentId", parentId));
			try
			{
				Guid id;
				DateTime dt;

				while (dr.Read())
				{
					id = dr.GetGuid(0);
					dt = dr.GetDateTime(1);

					if (!justDeletedOnes || dt != TimeManager.MinInvalid)
						dict.Add(id, SEObjectTypes.Folder);

					GetChildren(id, justDeletedOnes, ref dict);
				}
			}
			finally
			{
				if (dr != null)
					dr.Dispose();
			}


			query = FIND_DOC_CHILD_QUERY;

			dr = DbManager.ExecuteReader(null, query, DbManager.GetDbParameter("@fid", parentId));
			try
			{
				Guid id;
				DateTime dt;
				while (dr.Read())
				{
					id = dr.GetGuid(0);
					dt = dr.GetDateTime(1);

					if (!justDeletedOnes || dt != TimeManager.MinInvalid)
						dict.Add(id, SEObjectTypes.Document);
				}
			}
			finally
			{
				if (dr != null)
					dr.Dispose();
			}


		}

		/// <summary>
		/// Collects every folder id (parentId included) and every document id of the subtree,
		/// deleted or not. folders doubles as the visited set, so a folder already listed is not
		/// walked again, but its documents are still read and appended.
		/// </summary>
		private void GetParentAndChildren(IDbTransaction tr, Guid parentId, List<Guid> docs, List<Guid> folders)
		{
			if (parentId == Guid.Empty || docs == null || folders == null)
				return;

			if (!folders.Contains(parentId))
			{
				folders.Add(parentId);

				DbDataReader dr = DbManager.ExecuteReader(tr, FIND_FOLDER_CHILD_QUERY, DbManager.GetDbParameter("@parentId", parentId));
				try
				{
					Guid id;
					while (dr.Read())
					{
						id = dr.GetGuid(0);
						GetParentAndChildren(tr, id, docs, folders);
					}
				}
				finally
				{
					if (dr != null)
						dr.Dispose();
				}
			}

			DbDataReader dr2 = DbManager.ExecuteReader(tr, FIND_DOC_CHILD_QUERY, DbManager.GetDbParameter("@fid", parentId));
			try
			{
				while (dr2.Read())
					docs.Add(dr2.GetGuid(0));
			}
			finally
			{
				if (dr2 != null)
					dr2.Dispose();
			}
		}

		/// <summary>
		/// Expands each listed folder to its whole subtree, then enables or disables all redo-log
		/// invocations of those folders and documents in two calls. DeleteList passes false for the
		/// deleted items and UndeleteList passes true for the restored ones.
		/// </summary>
		private void EnableRedolog(IDbTransaction tr, IEnumerable<KeyValuePair<Guid, string>> objs, bool enable)
		{
			List<Guid> lstDocuments = new List<Guid>();
			List<Guid> lstFolders = new List<Guid>();

			foreach (KeyValuePair<Guid, string> o in objs)
			{
				if (o.Value == SEObjectTypes.Folder)
				{
					if (!(lstFolders.Contains(o.Key)))
						GetParentAndChildren(tr, o.Key, lstDocuments, lstFolders);
				}
				else if (o.Value == SEObjectTypes.Document)
					lstDocuments.Add(o.Key);
			}

			if (lstFolders.Count > 0)
				m_vss.RedoLogService.EnableMethodInvocations(tr, lstFolders, enable);

			if (lstDocuments.Count > 0)
				m_vss.RedoLogService.EnableMethodInvocations(tr, lstDocuments, enable);
		}

		/// <summary>
		/// Returns the ancestors of the given folders and documents, up to but excluding parentId;
		/// an empty input returns an empty list without querying. Example, as used by
		/// UndeleteFolder with parentId equal to the group id: for root R &gt; A &gt; B &gt; F,
		/// starting from F gives [B, A], because A's parent is R and R is filtered out.
		/// </summary>
		private static List<Guid> FindParent(ICollection<KeyValuePair<Guid, string>> childs, Guid parentId)
		{
			List<Guid> parents = new List<Guid>();

			if (childs == null || childs.Count == 0)
				return parents;

			// convert the childs id to their tostring equivalent
			StringBuilder sbFid = new StringBuilder();
			StringBuilder sbDid = new StringBuilder();
			foreach (KeyValuePair<Guid, string> c in childs)
			{
				if (c.Value == SEObjectTypes.Folder)
				{
					if (sbFid.Length > 0)
						sbFid.Append(',');

					sbFid.Append('\'');
					sbFid.Append(c.Key.ToString());
					sbFid.Append('\'');
				}
				else if (c.Value == SEObjectTypes.Document)
				{
					if (sbDid.Length > 0)
						sbDid.Append(',');

					sbDid.Append('\'');
					sbDid.Append(c.Key.ToString());
					sbDid.Append('\'');
				}
			}
			// Folder parents and document parents are fetched in one UNION ALL query; the first
			// ids found then climb further through FindParentFolder.
			StringBuilder query = new StringBuilder();

			if (sbFid.Length > 0)
			{
				query.Append("SELECT fk_parent_id FROM t_folder WHERE pk_folder_id IN (");
				query.Append(sbFid);
				query.Append(") AND fk_parent_id != '");
				query.Append(parentId);
				query.Append("'");
			}

			if (sbDid.Length > 0)
			{
				if (sbFid.Length > 0)
					query.Append(" UNION ALL ");

				query.Append("SELECT fk_folder_id FROM t_document WHERE pk_document_id in (");
				query.Append(sbDid);
				query.Append(") AND fk_folder_id != '");
				query.Append(parentId);
				query.Append("'");
			}

			List<Guid> childFolders = new List<Guid>();

			IDataReader dr = DbManager.ExecuteReader(null, query.ToString());
			try
			{
				Guid id;
				while (dr.Read())
				{
					id = dr.GetGuid(0);
					if (!(parents.Contains(id)))
					{
						childFolders.Add(id);
						parents.Add(id);
					}
				}
			}
			finally
			{
				if (dr != null)
					dr.Dispose();
			}

			if (childFolders.Count > 0)
				FindParentFolder(childFolders, parentId, ref parents);

			return parents;
		}

		#region Delete Management
		/// <summary>
		/// Soft-deletes the folders and documents in Lstfid and leaves Lstfid holding only the ones
		/// deleted. Null entries and objects missing locally are skipped silently. The finally
		/// block runs on Stop returns as well. It raises FolderDeleteList with the first item's
		/// parent, disables the redo-log invocations of deleted items and their subtrees, re-sends
		/// the trimmed list when cid is this peer, and refreshes the views.
		/// </summary>
		public void DeleteList(Guid gid, Dictionary<Guid, Pair<string, Guid>> Lstfid, Guid cid, int keyProgressBar)
		{
			IFolder folderToDelete = null;

			AssertState();

			// The group must already exist locally; an unknown group is an invalid replay context.
			IGroup group = GetGroup(gid);
			if (group == null)
				throw new InvalidReplayContextException();

			Assert.IsValid(m_ps.FindOrCreatePeer(cid));

			bool deletedFolder = false;

			Dictionary<Guid, string> dicRefrsh = new Dictionary<Guid, string>();
			foreach (Guid id in Lstfid.Keys)
			{
				Guid fid = id;

				// Null entries are left out of the refresh map and skipped by the delete loop
				// below.
				if (Lstfid[fid] == null)
				{
					Trace.WriteLine(" !> Delete List: id=" + fid + " Null!");
					continue;
				}

				dicRefrsh.Add(fid, Lstfid[fid].First);
			}

			#region Refresh Source Folder for remove
			RefreshElementUIArgs argsElementUI = new RefreshElementUIArgs(EnumRefreshWhere.SourceFromDelete, null, dicRefrsh, group, false, keyProgressBar);
			OnRemoveElementUINeeded(argsElementUI);
			#endregion

			// Refresh List
			Dictionary<Guid, Pair<string, Guid>> dicRefrshList = new Dictionary<Guid, Pair<string, Guid>>();

			// Refresh folder where element are deleted
			Dictionary<Guid, IFolder> dicRefreshFolder = new Dictionary<Guid, IFolder>();

			try
			{
				foreach (Guid fid in Lstfid.Keys)
				{
					if (Lstfid[fid] == null)
						continue;

					if (Lstfid[fid].First == SEObjectTypes.Folder)
					{
						IFolder f = LoadFolderById(fid);
						if (f == null)
						{
							continue;
						}

						if (folderToDelete == null)
							folderToDelete = f.Parent;

						if (cid == Data.PeerId && !deletedFolder)
						{
							ProgressBarPopArgs argsPB = new ProgressBarPopArgs(ProgressBarTitle.Suppression, f.SEFullPath, Lstfid.Count);
							argsPB.KeyProgressBar = keyProgressBar;
							OnProgressBarPopNeeded(argsPB);

							if (argsPB.Stop)
							{
								argsElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, dicRefreshFolder, dicRefrsh, group, false, keyProgressBar);
								OnAddElementUINeeded(argsElementUI);

								return;
							}
						}

						DeleteFolder(gid, f.Id, cid);

						dicRefrshList.Add(fid, new Pair<string, Guid>(Lstfid[fid].First, Lstfid[fid].Second));

						if (!dicRefreshFolder.ContainsKey(f.ParentId))
							dicRefreshFolder.Add(f.ParentId, f.Parent);


						if (cid == Data.PeerId)
						{
							ProgressBarAddArgs argsAddFile = new ProgressBarAddArgs(f);
							argsAddFile.KeyProgressBar = keyProgressBar;
							OnProgressBarAddFile(argsAddFile);

							if (argsAddFile.Stop)
							{
								argsElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, dicRefreshFolder, dicRefrsh, group, false, keyProgressBar);
								OnAddElementUINeeded(argsElementUI);

								return;
							}
						}
					}
					else
					{
						IDocument doc = Document.m_manager.LoadDocumentById(fid);
						if (doc == null)
						{
							continue;
						}

						if (folderToDelete == null)
							folderToDelete = doc.Folder;

						if (cid == Data.PeerId && !deletedFolder)
						{
							ProgressBarPopArgs argsPB = new ProgressBarPopArgs(ProgressBarTitle.Suppression, doc.SEFullPath, Lstfid.Count);
							argsPB.KeyProgressBar = keyProgressBar;
							OnProgressBarPopNeeded(argsPB);

							if (argsPB.Stop)
							{
								argsElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, dicRefreshFolder, dicRefrsh, group, false, keyProgressBar);
								OnAddElementUINeeded(argsElementUI);

								return;
							}
						}

						Document.m_manager.DeleteDocument(gid, doc.Id, cid);

						dicRefrshList.Add(fid, Lstfid[fid]);

						if (!dicRefreshFolder.ContainsKey(doc.FolderId))
							dicRefreshFolder.Add(doc.FolderId, doc.Folder);

						if (cid == Data.PeerId)
						{
							ProgressBarAddArgs argsAddFile = new ProgressBarAddArgs(doc);
							argsAddFile.KeyProgressBar = keyProgressBar;
							OnProgressBarAddFile(argsAddFile);

							if (argsAddFile.Stop)
							{
								argsElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, dicRefreshFolder, dicRefrsh, group, false, keyProgressBar);
								OnAddElementUINeeded(argsElementUI);

								return;
							}
						}
					}
					
					// Set after the first completed item, so only the local originator's first
					// item pops the progress bar.
					deletedFolder = true;
				}
			}
			finally
			{
				FolderDeleteListInvoke(group, folderToDelete);

				Lstfid.Clear();

				Dictionary<Guid, string> dic = new Dictionary<Guid, string>();

				foreach (Guid k in dicRefrshList.Keys)
				{
					Guid fid = k;
					Lstfid.Add(fid, dicRefrshList[fid]);
					dic.Add(fid, dicRefrshList[fid].First);
				}

				// The invocations of deleted items are disabled rather than removed, and
				// UndeleteList enables them again through the same helper.
				EnableRedolog(null, dic, false);

				// spread this operation across because every members
				// of the groups will be unable to undelete those
				// files...

				if (Lstfid.Count > 0 && (cid == Data.PeerId))
					m_vss.InvokeMethod(Guid.Empty, gid, cid, Guid.Empty, typeof(FolderManager), m_id,
						FolderManagerMethodMapping.MethodIndex_DeleteList, gid, Lstfid, cid, keyProgressBar);

				argsElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, dicRefreshFolder, dicRefrsh, group, false, keyProgressBar);
				OnAddElementUINeeded(argsElementUI);

				if (cid == Data.PeerId)
				{
					ProgressBarEndArgs argsPBEnd = new ProgressBarEndArgs();
					argsPBEnd.KeyProgressBar = keyProgressBar;
					OnProgressBarEndArgs(argsPBEnd);
				}
			}
		}

		/// <summary>
		/// Soft-deletes this one folder; its children are not touched here. A folder that is
		/// already deleted is left as it is, and no event is raised. Otherwise the parent's
		/// HasFolders flags are reset to null, the folder is marked and deleted through the object
		/// service, FolderDeleted is raised, and its pending DeleteList and UndeleteList
		/// invocations are pruned.
		/// </summary>
		internal void DeleteFolder(Guid gid, Guid fid, Guid pid)
		{
			AssertState();

			IGroup group;
			Assert.IsValid(group = m_gs.FindOrCreateGroup(gid));

			IPeer peer;
			Assert.IsValid(peer = m_ps.FindOrCreatePeer(pid));

			Folder f;
			Assert.IsValid(f = FindOrCreateFolder(fid) as Folder);

			if (!f.IsDeleted)
			{
				if (f.Parent != null)
				{
					((Folder)f.Parent).HasFolders = default(bool?);
					((Folder)f.Parent).HasFoldersDeleted = default(bool?);
				}

				f.IsDeleted = true;

				m_os.Delete(null, typeof(Folder), f.Id);

				FolderDeletedInvoke(null, group, f, peer);

				EntityMapping em = m_os.FindEntityMapping(typeof(FolderManager));

				m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, em.TypeId, this.m_id, f.Id,
					FolderManagerMethodMapping.MethodIndex_DeleteList, true);

				m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, em.TypeId, this.m_id, f.Id,
					FolderManagerMethodMapping.MethodIndex_UndeleteList, true);
			}
		}
		#endregion

		#region Destroy Management
		/// <summary>
		/// Destroys a single folder row and its directory when folder, group and peer are all
		/// given; otherwise nothing happens. Redo-log entries found for the folder are dropped,
		/// except DeleteList ones. Any exception is caught: with raise set it is passed to
		/// FolderDestroyed, and otherwise it is swallowed.
		/// </summary>
		internal void DestroyEmptyFolder(IDbTransaction trans, IGroup grp, IFolder folder, IPeer peer, bool raise)
		{
			if (folder != null && grp != null && peer != null)
			{
				Exception ex = null;
				try
				{
					// Destroy it in the database
					EntityMapping em = m_os.FindEntityMapping(typeof(FolderManager));
					m_os.Destroy(null, typeof(Folder), folder.Id);
					List<RedoLogEntry> rles = new List<RedoLogEntry>();
					IRedoLogService rlsm = RedoLogServiceSingleton.Get();

					rlsm.FindMethodInvocation(rles, grp.Id, Guid.Empty, em.TypeId, this.m_id, folder.Id,
						FolderManagerMethodMapping.PARTIAL_QUERY, true);

					foreach (RedoLogEntry rle in rles)
					{
						if (rle.MethodIndex != FolderManagerMethodMapping.MethodIndex_DeleteList)
							rlsm.DeleteMethodInvocationForPeer(null, rle.MessageId, folder.Id);
					}

					// Delete the real file system object
					FileSystemManager.DeleteFromFS(folder);
				}
				catch (Exception e)
				{
					ex = e;
				}

				if (raise)
					FolderDestroyedInvoke(ex, grp, folder, peer);
			}
		}

		/// <summary>
		/// Permanently removes folder fid with its subfolders and documents. Permissions of the
		/// subtree are removed first. Each folder of GetParentAndChildren(fid, false), fid
		/// included, is destroyed in the database, loses its redo-log entries except DeleteList
		/// ones, raises FolderDestroyed and has its directory deleted; each document goes through
		/// DestroyDocument. A database or redo-log failure raises FolderDestroyed with the error
		/// and rethrows, leaving the remaining items in place.
		/// </summary>
		internal void DestroyFolder(Guid gid, Guid fid, Guid pid, bool raise)
		{
			IGroup g;
			IPeer p;
			Folder f;
			int keyProgressBar = 0;

			AssertState();

			// The group may be null; destroy events are then skipped, and the redo-log lookup
			// below uses gid.
			g = m_gs.LoadGroupById(gid);

			Assert.IsValid(p = m_ps.FindOrCreatePeer(pid));
			Assert.IsValid(f = FindOrCreateFolder(fid) as Folder);

			// Progress is shown only when the local peer destroys with raise set. Every Stop
			// returns at once, without ProgressBarEnd.
			if (pid == m_ps.Local.Id && raise)
			{
				ProgressBarPopArgs argsPB = new ProgressBarPopArgs(ProgressBarTitle.Destruction, "", 0);
				OnProgressBarPopNeeded(argsPB);
				keyProgressBar = argsPB.KeyProgressBar;
			}

			if (f.Parent != null)
			{
				((Folder)f.Parent).HasFolders = default(bool?);
				((Folder)f.Parent).HasFoldersDeleted = default(bool?);
			}

			// remove any permissions from permission table
			PermissionManager.RemovePermissionAllSonsAllPeers(f);

			// Includes fid itself and every descendant, deleted or not.
			Dictionary<Guid, string> dico = GetParentAndChildren(fid, false);

			bool raiseOnce = true;

			foreach (Guid k in dico.Keys)
			{
				if (dico[k] == SEObjectTypes.Folder)
				{
					IFolder ftoDestroy =  Folder.m_manager.LoadFolderById(k);
					if (ftoDestroy == null)
					{
						continue;
					}

					if (raiseOnce && pid == m_ps.Local.Id && raise)
					{
						raiseOnce = false;
						ProgressBarPopArgs argsPB = new ProgressBarPopArgs(ProgressBarTitle.Suppression, ftoDestroy.SEFullPath, dico.Count);
						argsPB.KeyProgressBar = keyProgressBar;
						OnProgressBarPopNeeded(argsPB);

						if (argsPB.Stop)
						{
							return;
						}
					}

					try
					{
						if (pid == m_ps.Local.Id && raise)
						{
							ProgressBarAddArgs argsAddFile = new ProgressBarAddArgs(ftoDestroy);
							argsAddFile.KeyProgressBar = keyProgressBar;
							OnProgressBarAddFile(argsAddFile);

							if (argsAddFile.Stop)
							{
								return;
							}
						}

						// Destroy it in the database
						m_os.Destroy(null, typeof(Folder), ftoDestroy.Id);
						List<RedoLogEntry> rles = new List<RedoLogEntry>();
						IRedoLogService rlsm = RedoLogServiceSingleton.Get();
						EntityMapping em = m_os.FindEntityMapping(typeof(FolderManager));
						rlsm.FindMethodInvocation(rles, gid, Guid.Empty, em.TypeId, this.m_id, ftoDestroy.Id,
							FolderManagerMethodMapping.PARTIAL_QUERY, true);
						foreach (RedoLogEntry rle in rles)
						{
							if (rle.MethodIndex != FolderManagerMethodMapping.MethodIndex_DeleteList)
								rlsm.DeleteMethodInvocationForPeer(null, rle.MessageId, ftoDestroy.Id);
						}
					}
					catch (Exception ex)
					{
						if (raise)
							FolderDestroyedInvoke(ex, g, ftoDestroy, p);

						throw;
					}

					// The success event needs the group; when g is null, only the failure event
					// can fire.
					if (g != null && raise)
						FolderDestroyedInvoke(null, g, ftoDestroy, p);

					FileSystemManager.DeleteFromFS(ftoDestroy);
				}
				if (dico[k] == SEObjectTypes.Document)
				{
					IDocument doc = Document.m_manager.LoadDocumentById(k);

					if (raiseOnce && pid == m_ps.Local.Id && raise)
					{
						raiseOnce = false;
						ProgressBarPopArgs argsPB = new ProgressBarPopArgs(ProgressBarTitle.Suppression, doc.SEFullPath, dico.Count);
						argsPB.KeyProgressBar = keyProgressBar;
						OnProgressBarPopNeeded(argsPB);

						if (argsPB.Stop)
						{
							return;
						}
					}

					if (pid == m_ps.Local.Id && raise)
					{
						ProgressBarAddArgs argsAddFile = new ProgressBarAddArgs(doc);
						argsAddFile.KeyProgressBar = keyProgressBar;
						OnProgressBarAddFile(argsAddFile);

						if (argsAddFile.Stop)
						{
							return;
						}
					}


					Document.m_manager.DestroyDocument(null, g, doc, p);
				}
			}
			if (pid == m_ps.Local.Id && raise)
			{
				ProgressBarEndArgs argsPBEnd = new ProgressBarEndArgs();
				argsPBEnd.KeyProgressBar = keyProgressBar;
				OnProgressBarEndArgs(argsPBEnd);
			}
		}

		/// <summary>
		/// User-initiated destruction of the listed objects through each object's own Destroy. A
		/// cancelled progress bar stops at the next check and refreshes the views with what has
		/// been processed so far.
		/// </summary>
		/// <summary>
		/// Destroys the listed folders and documents ("Folder"/"Docume") of group gid, with no
		/// progress bar.
		/// </summary>
		public void DestroyList(Guid gid, Dictionary<Guid, string> lst)
		{
			DestroyList(gid, lst, null, UISource.Undefined);
		}

		/// <summary>
		/// Destroys the given folders and documents, grouped by their group.
		/// </summary>
		public void DestroyList(IList<Guid> items)
		{
			// Groups the ids by owning group. An id that loads as a folder is treated as a folder,
			// otherwise as a document, and ids matching neither are dropped. Each group is then
			// destroyed without a progress callback.
			Dictionary<Guid, Dictionary<Guid, string>> byGroup = new Dictionary<Guid, Dictionary<Guid, string>>();
			foreach (Guid id in items)
			{
				Guid gid;
				string type;
				IFolder f = LoadFolderById(id);
				if (f != null)
				{
					gid = f.GroupId;
					type = SEObjectTypes.Folder;
				}
				else
				{
					IDocument d = Document.m_manager.LoadDocumentById(id);
					if (d == null)
						continue;
					gid = d.GroupId;
					type = SEObjectTypes.Document;
				}
				if (!byGroup.ContainsKey(gid))
					byGroup[gid] = new Dictionary<Guid, string>();
				byGroup[gid][id] = type;
			}
			foreach (KeyValuePair<Guid, Dictionary<Guid, string>> g in byGroup)
				DestroyList(g.Key, g.Value);
		}

		/// <summary>
		/// Destroys each listed object through its own Destroy, after the views drop them.
		/// callBack, when given, receives the progress arguments twice and may set Stop: once
		/// before anything happens, where Stop returns silently, and once on the first item.
		/// ProgressBarAddFile follows every item. On each Stop, and at the normal end, the views
		/// are asked to remove the processed list and then to add back the parent folders.
		/// </summary>
		public void DestroyList(Guid gid, Dictionary<Guid, string> lst, CreateProgressBarCallBack callBack, UISource uiSource)
		{
			if (lst == null || lst.Count == 0)
				return;

			AssertState();

			IGroup grp;
			Assert.IsValid(grp = m_gs.FindOrCreateGroup(gid));

			// define the progress bar
			ProgressBarPopArgs argsPB = new ProgressBarPopArgs(ProgressBarTitle.Destruction, "", 0);
			argsPB.UISource = uiSource;
			if (callBack != null)
				callBack(this, argsPB);

			// Without a callback the arguments are never handed out, so the key and Stop keep the
			// values set at construction.
			int keyProgressBar = argsPB.KeyProgressBar;
			if (argsPB.Stop)
			{
				return; // short circuit if cancelled
			}

			#region Refresh Source Folder for remove
			RefreshElementUIArgs argsRootElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, null, lst, grp, false, keyProgressBar);
			argsRootElementUI.UISource = uiSource;
			OnRemoveElementUINeeded(argsRootElementUI);
			#endregion

			#region Refresh Destination Folder for add

			bool RemoveOneTime = true;

			// Refresh destiniation folder where were located destroied item
			Dictionary<Guid, IFolder> dicRefreshFolder = new Dictionary<Guid, IFolder>();

			// Refresh destiniation folder where were located destroied item
			Dictionary<Guid, string> dicRefrshList = new Dictionary<Guid, string>();

			// Parent folders are collected before anything is destroyed, while the objects can
			// still be loaded.
			foreach (Guid id in lst.Keys)
			{
				Guid fid = id;

				if (lst[fid] == SEObjectTypes.Folder)
				{
					IFolder f =  LoadFolderById(fid); 
					if (!(dicRefreshFolder.ContainsKey(f.ParentId)))
						dicRefreshFolder.Add(f.ParentId, f.Parent);
				}
				else
				{
					IDocument d = Document.m_manager.LoadDocumentById(fid);
					if (!(dicRefreshFolder.ContainsKey(d.FolderId)))
						dicRefreshFolder.Add(d.FolderId, d.Folder);
				}
				dicRefrshList.Add(fid, lst[fid]);
			}
			#endregion

			// disconnect GUI elements
			// prior to delete/store actions
			// 
			// this is more compliant but irritating
			// since the user cannot leave the client...
			// 

			foreach (Guid id in lst.Keys)
			{
				Guid fid = id;

				if (lst[fid] == SEObjectTypes.Folder)
				{
					IFolder f =  LoadFolderById(fid);

					if (RemoveOneTime)
					{
						RemoveOneTime = false;
						argsPB = new ProgressBarPopArgs(ProgressBarTitle.Suppression, f.SEFullPath, lst.Count);
						argsPB.KeyProgressBar = keyProgressBar;
						if (callBack != null)
							callBack(this, argsPB);
						if (argsPB.Stop)
						{
							argsRootElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, null, dicRefrshList, grp, false, keyProgressBar);
							argsRootElementUI.UISource = uiSource;
							OnRemoveElementUINeeded(argsRootElementUI);

							argsRootElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, dicRefreshFolder, dicRefrshList, grp, false, keyProgressBar);
							argsRootElementUI.UISource = uiSource;
							OnAddElementUINeeded(new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, dicRefreshFolder, dicRefrshList, grp, false, keyProgressBar));

							return;
						}
					}

					f.Destroy();

					// The parent is added to the refresh list as a folder entry.
					if (!(dicRefrshList.ContainsKey(f.ParentId)))
						dicRefrshList.Add((Guid)f.ParentId, SEObjectTypes.Folder);

					ProgressBarAddArgs argsAddFile = new ProgressBarAddArgs(f);
					argsAddFile.KeyProgressBar = keyProgressBar;
					argsAddFile.UISource = uiSource;
					OnProgressBarAddFile(argsAddFile);

					if (argsAddFile.Stop)
					{
						argsRootElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, null, dicRefrshList, grp, false, keyProgressBar);
						argsRootElementUI.UISource = uiSource;
						OnRemoveElementUINeeded(argsRootElementUI);

						argsRootElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, dicRefreshFolder, dicRefrshList, grp, false, keyProgressBar);
						argsRootElementUI.UISource = uiSource;
						OnAddElementUINeeded(argsRootElementUI);

						return;
					}
				}
				else if (lst[fid] == SEObjectTypes.Document)
				{
					IDocument d = Document.m_manager.LoadDocumentById(fid);

					if (RemoveOneTime)
					{
						RemoveOneTime = false;
						argsPB = new ProgressBarPopArgs(ProgressBarTitle.Suppression, d.SEFullPath, lst.Count);
						argsPB.KeyProgressBar = keyProgressBar;
						argsPB.UISource = uiSource;
						if (callBack != null)
							callBack(this, argsPB);
						if (argsPB.Stop)
						{
							argsRootElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, null, dicRefrshList, grp, false, keyProgressBar);
							argsRootElementUI.UISource = uiSource;
							OnRemoveElementUINeeded(argsRootElementUI);

							argsRootElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, dicRefreshFolder, dicRefrshList, grp, false, keyProgressBar);
							argsRootElementUI.UISource = uiSource;
							OnAddElementUINeeded(argsRootElementUI);
							return;
						}
					}

					d.Destroy();

					if (!(dicRefrshList.ContainsKey(d.FolderId)))
						dicRefrshList.Add((Guid)d.FolderId, SEObjectTypes.Folder);

					ProgressBarAddArgs argsAddFile = new ProgressBarAddArgs(d);
					argsAddFile.KeyProgressBar = keyProgressBar;					
					argsAddFile.UISource = uiSource;
					OnProgressBarAddFile(argsAddFile);

					if (argsAddFile.Stop)
					{
						argsRootElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, null, dicRefrshList, grp, false, keyProgressBar);
						argsRootElementUI.UISource = uiSource;
						OnRemoveElementUINeeded(argsRootElementUI);

						argsRootElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, dicRefreshFolder, dicRefrshList, grp, false, keyProgressBar);
						argsRootElementUI.UISource = uiSource;
						OnAddElementUINeeded(argsRootElementUI);

						return;
					}
				}

			}

			argsRootElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, null, dicRefrshList, grp, false, keyProgressBar);
			argsRootElementUI.UISource = uiSource;
			OnRemoveElementUINeeded(argsRootElementUI);

			argsRootElementUI = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, dicRefreshFolder, dicRefrshList, grp, false, keyProgressBar);
			argsRootElementUI.UISource = uiSource;
			OnAddElementUINeeded(argsRootElementUI);
		}
		#endregion

		#region Undelete Management
		/// <summary>
		/// Restores the folders and documents in lst and leaves lst changed: it ends up holding the
		/// restored items plus the parent folders reported by UndeleteFolder, typed as folders.
		/// Folders go through UndeleteFolder and documents through UndeleteDocument. The finally
		/// block enables the redo-log invocations of the restored subtrees, re-sends the restored
		/// list when cid is this peer, and refreshes the views in remove-then-add order.
		/// </summary>
		public void UndeleteList(Guid gid, Dictionary<Guid, string> lst, Guid cid, int keyProgressBar)
		{
			IGroup group = null;
			bool deletedFolder = false;
			List<Guid> fids = new List<Guid>();

			AssertState();

			Assert.IsValid(group = m_gs.FindOrCreateGroup(gid));

			Assert.IsValid(m_ps.FindOrCreatePeer(cid));

			#region Refresh Source Folder for remove
			RefreshElementUIArgs args = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, null, lst, group, false, keyProgressBar);
			OnRemoveElementUINeeded(args);
			#endregion

			Dictionary<Guid, IFolder> dicRefreshFolder = new Dictionary<Guid, IFolder>();
			Dictionary<Guid, string> dicRefrshList = new Dictionary<Guid, string>();

			try
			{
				foreach (Guid id in lst.Keys)
				{
					Guid fid = id;

					if (lst[fid] == SEObjectTypes.Folder)
					{
						IFolder f =  FindOrCreateFolder(null, fid);

						// spread this event to everyone
						if (cid == Data.PeerId && !deletedFolder)
						{
							// From here on, group is the object's own group for the events that
							// follow.
							group = f.Group;
							ProgressBarPopArgs argsPB = new ProgressBarPopArgs(ProgressBarTitle.Restauration, f.SEFullPath, lst.Count);
							argsPB.KeyProgressBar = keyProgressBar;
							OnProgressBarPopNeeded(argsPB);							
						}

						// restore in database
						if (!(((ISEObject)f).IsDeleted) && !(dicRefreshFolder.ContainsKey(((ISEObject)f).Id)))
							dicRefreshFolder.Add(((ISEObject)f).Id, f);

						// The parent is always refreshed; the folder itself is refreshed only when
						// it was not deleted before this call.
						if (!(dicRefreshFolder.ContainsKey(f.ParentId)))
							dicRefreshFolder.Add(f.ParentId, f.Parent);

						// update the database
						List<Guid> childs = UndeleteFolder(gid, ((ISEObject)f).Id, cid);
						
						dicRefrshList.Add(fid, lst[fid]);

						// childs holds the parent folders touched by the undeletion; they go into
						// fids and are refreshed.
						foreach (Guid child in childs)
						{
							fids.Add(child);

							if (!(dicRefreshFolder.ContainsKey(child)))
							{
								// retrieve an object from the database
								f = LoadFolderById(child);
								if (f != null)
									dicRefreshFolder.Add(((ISEObject)f).Id, f);
							}
						}

						if (cid == Data.PeerId)
						{
							ProgressBarAddArgs argsAddFile = new ProgressBarAddArgs(f);
							argsAddFile.KeyProgressBar = keyProgressBar;
							OnProgressBarAddFile(argsAddFile);
							if (argsAddFile.Stop)
							{
								args = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, null, lst, group, true, keyProgressBar);
								OnRemoveElementUINeeded(args);

								foreach (Guid childId in fids)
								{
									Guid id2 = childId;
									lst.Add(id2, SEObjectTypes.Folder);
								}

								args = new RefreshElementUIArgs(EnumRefreshWhere.DestFromMove, dicRefreshFolder, lst, group, false, keyProgressBar);
								OnAddElementUINeeded(args);

								return;
							}
						}						
					}
					else
					{
						IDocument d =  Document.m_manager.FindOrCreateDocument(fid);

						// spread this event to everyone											
						if (cid == Data.PeerId && !deletedFolder)
						{
							group = d.Group;
							ProgressBarPopArgs argsPB = new ProgressBarPopArgs(ProgressBarTitle.Restauration, d.SEFullPath, lst.Count);
							argsPB.KeyProgressBar = keyProgressBar;
							OnProgressBarPopNeeded(argsPB);							
						}

						if (!(dicRefreshFolder.ContainsKey(d.FolderId)))
							dicRefreshFolder.Add(d.FolderId, d.Folder);

						Document.m_manager.UndeleteDocument(gid, d.Id, cid, true);
						dicRefrshList.Add(fid, lst[fid]);

						if (cid == Data.PeerId)
						{
							ProgressBarAddArgs argsAddFile = new ProgressBarAddArgs(d);
							argsAddFile.KeyProgressBar = keyProgressBar;
							OnProgressBarAddFile(argsAddFile);
							if (argsAddFile.Stop)
							{
								args = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, null, lst, group, true, keyProgressBar);
								OnRemoveElementUINeeded(args);

								foreach (Guid childId in fids)
								{
									Guid id2 = childId;
									lst.Add(id2, SEObjectTypes.Folder);
								}

								args = new RefreshElementUIArgs(EnumRefreshWhere.DestFromMove, dicRefreshFolder, lst, group, false, keyProgressBar);
								OnAddElementUINeeded(args);

								return;
							}
						}							
					}
					
					deletedFolder = true;
				}				
			}
			finally
			{
				// lst is rebuilt from the successfully restored items before redo-log enabling and
				// re-sending.
				lst.Clear();

				foreach (Guid k in dicRefrshList.Keys)
				{
					Guid fid = k;
					lst.Add(fid, dicRefrshList[fid]);
				}

				EnableRedolog(null, lst, true);

				if (cid == Data.PeerId && lst.Count > 0)
					m_vss.InvokeMethod(Guid.Empty, gid, cid, Guid.Empty, typeof(FolderManager), m_id,
						FolderManagerMethodMapping.MethodIndex_UndeleteList, gid, lst, cid, keyProgressBar);

				args = new RefreshElementUIArgs(EnumRefreshWhere.DestFromDelete, null, lst, group, true, keyProgressBar);
				OnRemoveElementUINeeded(args);

				// Parent ids join lst only after the remove-refresh, so only the add-refresh
				// includes them.
				foreach (Guid k in fids)
				{
					Guid k2 = k;
					if (!lst.ContainsKey(k2))
						lst.Add(k2, SEObjectTypes.Folder);
				}

				args = new RefreshElementUIArgs(EnumRefreshWhere.DestFromMove, dicRefreshFolder, lst, group, false, keyProgressBar);
				OnAddElementUINeeded(args);

				if (cid == Data.PeerId)
				{
					ProgressBarEndArgs argsPBEnd = new ProgressBarEndArgs();
					argsPBEnd.KeyProgressBar = keyProgressBar;
					OnProgressBarEndArgs(argsPBEnd);
				}

			}
		}

		#region Date Update
		/// <summary>
		/// Clears IsDeleted and asks the object service to undelete the row; when Undelete returns
		/// false, the object is saved instead. Null is ignored.
		/// </summary>
		private void SafeUnDelete(IDbTransaction tr, Folder f)
		{
			if (f == null)
				return;

			f.IsDeleted = false;

			if (!m_os.Undelete(tr, typeof(Folder), f.Id))
				m_os.Save(tr, f);
		}
		#endregion

		// return list of parents affected by the undeletion
		internal List<Guid> UndeleteFolder(Guid gid, Guid fid, Guid cid)
		{
			// Restores fid, the deleted or early items of its subtree, and its deleted ancestors.
			// Restored items have their acknowledgement state reset for cid, and restored folders
			// lose their pending DeleteList and UndeleteList invocations. Before a deleted
			// ancestor is restored, its documents and subfolders that are not deleted, except fid,
			// are soft-deleted. Failures raise FolderUndeleted with the error and rethrow.
			IGroup group;
			IPeer peer;
			Folder target;

			EntityMapping emFolder = null;
			EntityMapping emDoc = null;

			// Parent ids of restored items, each added once. Example: restoring F whose deleted
			// subfolder C and deleted document D both sit directly in F returns [F].
			List<Guid> lstParentFolder = new List<Guid>();

			AssertState();

			Assert.IsValid(group = m_gs.FindOrCreateGroup(gid));

			Assert.IsValid(peer = m_ps.FindOrCreatePeer(cid));

			// Loaded rather than found-or-created: a folder absent locally is an invalid replay
			// context.
			target = (LoadFolderById(fid) as Folder);
			if (target == null)
				throw new InvalidReplayContextException();

			try
			{
				// let's restore the folder it self
				if (target.IsDeleted || target.IsEarly)
				{
					SafeUnDelete(null, target);

					if (target.Parent != null)
					{
						((Folder)target.Parent).HasFolders = default(bool?);
						((Folder)target.Parent).HasFoldersDeleted = default(bool?);
					}
				}

				// The walk covers fid itself and every descendant, deleted or not.
				Dictionary<Guid, string> dico = GetParentAndChildren(fid, false);

				foreach (Guid k in dico.Keys)
				{
					if (dico[k] == SEObjectTypes.Folder)
					{
						if (emFolder == null)
							emFolder = m_os.FindEntityMapping(typeof(FolderManager));

						Folder child;
						Assert.IsValid(child = FindOrCreateFolder(k) as Folder);

						if (child != null)
						{
							if (child.IsDeleted || child.IsEarly)
							{
								// restore them all
								SafeUnDelete(null, child);

								m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, emFolder.TypeId, this.m_id, child.Id,
										FolderManagerMethodMapping.MethodIndex_DeleteList, true);

								m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, emFolder.TypeId, this.m_id, child.Id,
									FolderManagerMethodMapping.MethodIndex_UndeleteList, true);

								if (child.Parent != null && !(lstParentFolder.Contains(child.Parent.Id)))
									lstParentFolder.Add(child.Parent.Id);

								m_vss.RedoLogService.ResetMethodInvocationAckForObject(cid, emFolder.TypeId, this.m_id, child.Id);
							}
						}
					}
					else
					{
						IDocument doc;

						Assert.IsValid(doc = Document.m_manager.FindOrCreateDocument(k));

						if (doc != null)
						{
							if (doc.IsDeleted || doc.IsEarly)
							{
								m_os.Undelete(null, typeof(Document), doc.Id);
								((Document)doc).IsDeleted = false;
								((Document)doc).ModifierId = cid;

								if (!(lstParentFolder.Contains(doc.FolderId)))
									lstParentFolder.Add(doc.FolderId);

								if (emDoc == null)
									emDoc = m_os.FindEntityMapping(typeof(DocumentManager));

								m_vss.RedoLogService.ResetMethodInvocationAckForObject(cid, emDoc.TypeId, Document.m_manager.m_id, doc.Id);
							}
						}
					}

					Thread.Sleep(1);
				}

				// gid serves as the stopping id because the root folder's id equals the group id
				// (see FindParent).
				Dictionary<Guid, string> tmp = new Dictionary<Guid, string>();
				tmp.Add(fid, SEObjectTypes.Folder);

				// find parent that may also have to be undeleted
				List<Guid> parents = FindParent(tmp, gid);
				Folder f;
				foreach (Guid k in parents)
				{
					f = (FindOrCreateFolder(k) as Folder);
					if (f == null)
						continue;

					if (f.IsDeleted)
					{
						lstParentFolder.Add(f.ParentId);

						foreach (Document d in f.Documents)
						{
							if (!d.IsDeleted)
							{
								m_os.Delete(null, typeof(Document), d.Id);
								d.IsDeleted = true;
								d.ModifierId = cid;

								m_os.Save(null, d);
							}
						}

						foreach (Folder kidf in f.Folders)
						{
							if (kidf.Id != fid && !kidf.IsDeleted)
							{
								kidf.IsDeleted = true;
								m_os.Delete(null, typeof(Folder), kidf.Id);
							}
						}

						SafeUnDelete(null, f);

						if (emFolder == null)
							emFolder = m_os.FindEntityMapping(typeof(FolderManager));

						m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, emFolder.TypeId, this.m_id, f.Id,
								FolderManagerMethodMapping.MethodIndex_DeleteList, true);

						m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty, emFolder.TypeId, this.m_id, f.Id,
							FolderManagerMethodMapping.MethodIndex_UndeleteList, true);

						m_vss.RedoLogService.ResetMethodInvocationAckForObject(cid, emFolder.TypeId, this.m_id, f.Id);

						f = f.Parent as Folder;
						if (f != null)
						{
							f.HasFolders = default(bool?);
							f.HasFoldersDeleted = default(bool?);
						}

					}
				}

				// The redo-log invocations of all ancestors found, deleted or not, are enabled
				// again.
				m_vss.RedoLogService.EnableMethodInvocations(null, parents, true);
			}
			catch (Exception ex)
			{
				FolderUndeletedInvoke(ex, group, target, peer);
				throw;
			}

			FolderUndeletedInvoke(null, group, target, peer);

			return lstParentFolder;
		}
		#endregion

		#region Get Count
		/// <summary>
		/// Counts live documents in fid plus, recursively, those in its live subfolders; the child
		/// reader stays open while each recursive call runs its own queries. Example: fid with 3
		/// live documents and one live subfolder holding 2 gives 5.
		/// </summary>
		public int GetRecursiveDocumentsCount(Guid fid)
		{
			String query = RECURSIVE_DOC_COUNT;

			int count = (int)DbManager.ExecuteScalar(null, query,
				DbManager.GetDbParameter("@fid", fid),
				DbManager.GetDbParameter("@date", TimeManager.MinInvalid));

			query = FIND_CHILD_FOLDER;
			DbDataReader dr = DbManager.ExecuteReader(null, query,
				DbManager.GetDbParameter("@fid", fid),
				DbManager.GetDbParameter("@date", TimeManager.MinInvalid));

			try
			{
				while (dr.Read())
					count += GetRecursiveDocumentsCount(dr.GetGuid(0));
			}
			finally
			{
				if (dr != null)
					dr.Dispose();
			}

			return count;
		}

		/// <summary>
		/// Total doc_size of live documents in fid and its live subfolders, a long as doc_size is.
		/// </summary>
		public long GetFolderSize(Guid fid)
		{
			long size = 0;

			string query = GET_FOLDER_SIZE;

			object rslt = DbManager.ExecuteScalar(null, query,
				DbManager.GetDbParameter("@fid", fid),
				DbManager.GetDbParameter("@date", TimeManager.MinInvalid));

			// Child ids are read in full and the reader closed before the recursion starts.
			if (rslt != null)
				size = System.Convert.ToInt64(rslt);

			List<Guid> childs = new List<Guid>();

			query = FIND_CHILD_FOLDER;
			DbDataReader dr = DbManager.ExecuteReader(null, query,
				DbManager.GetDbParameter("@fid", fid),
				DbManager.GetDbParameter("@date", TimeManager.MinInvalid));

			try
			{
				while (dr.Read())
					childs.Add(dr.GetGuid(0));
			}
			finally
			{
				if (dr != null)
					dr.Dispose();
			}

			foreach (Guid id in childs)
			{
				size += GetFolderSize(id);
			}

			return size;
		}

		/// <summary>
		/// Counts live subfolders at every depth. Example: fid with two live subfolders, one of
		/// which holds three live subfolders, gives 2 + 3 = 5.
		/// </summary>
		public int GetRecursiveSubFoldersCount(Guid fid)
		{
			int count = 0;

			string query = FIND_CHILD_FOLDER;

			List<Guid> childs = new List<Guid>();

			DbDataReader dr = DbManager.ExecuteReader(null, query,
				DbManager.GetDbParameter("@fid", fid),
				DbManager.GetDbParameter("@date", TimeManager.MinInvalid));

			try
			{
				while (dr.Read())
				{
					count++;
					childs.Add(dr.GetGuid(0));
				}
			}
			finally
			{
				if (dr != null)
					dr.Dispose();
			}

			foreach (Guid id in childs)
			{
				count += GetRecursiveSubFoldersCount(id);
			}

			return count;
		}

		#region optimization methods
		/// <summary>
		/// Fills l with every direct child folder of fid, ordered by name. The filter is only on
		/// fk_parent_id, so deleted folders are included; the object service may read them from its
		/// cache and adds them to it.
		/// </summary>
		public void GetFolders(IDbTransaction tr, List<IFolder> l, Guid fid)
		{
			if (l == null)
				return;

			m_os.FindObjects(l, tr, typeof(Folder),
				new String[] { "name" }, // order by
				false, // no lock
				true,  // read cache
				true,  // add to cache
				new String[] { "fk_parent_id=@fid" }, // where
				fid); // params
		}

		/// <summary>
		/// Counts child folders of fid: with deleted set, those whose date_delete differs from
		/// MinInvalid, otherwise the live ones.
		/// </summary>
		public bool HasFolder(Guid fid, bool deleted)
		{
			string query = "SELECT COUNT(*) FROM t_folder WHERE fk_parent_id=@parentId ";

			if (deleted)
				query += " AND date_delete!=@deleted";
			else
				query += " AND date_delete=@deleted";

			return 0 != (int)DbManager.ExecuteScalar(null, query,
				DbManager.GetDbParameter("@parentId", fid),
				DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid));
		}

		/// <summary>
		/// Empty means no live subfolder and no live document. ExecuteScalar yields the first
		/// column of the first row, so any match gives 1, while no row gives null and therefore
		/// true.
		/// </summary>
		public bool IsEmpty(Guid fid)
		{
			string query = " SELECT 1 FROM t_folder WHERE fk_parent_id=@fid0 and date_delete=@deleted0 " +
			" UNION ALL " +
			" SELECT 1 FROM t_document WHERE fk_folder_id=@fid1 and date_delete=@deleted1";


			object rslt = DbManager.ExecuteScalar(null, query,
				DbManager.GetDbParameter("@fid0", fid),
				DbManager.GetDbParameter("@fid1", fid),
				DbManager.GetDbParameter("@deleted0", TimeManager.MinInvalid),
				DbManager.GetDbParameter("@deleted1", TimeManager.MinInvalid));

			return rslt == null || rslt is DBNull;
		}

		/// <summary>
		/// Fills l with every document whose folder is fid, with no deletion filter in the where
		/// clause; addInCache decides whether the loaded objects enter the cache.
		/// </summary>
		public void GetDocuments(IDbTransaction tr, List<IDocument> l, Guid fid, bool addInCache)
		{
			if (l == null)
				return;

			m_os.FindObjects(l, tr, typeof(Document),
				false, // no lock
				true,  // read cache
				addInCache,  // add to cache
				new String[] { "fk_folder_id=@fid" }, // where
				fid); // params
		}
		#endregion
		#endregion

		#region Recursivity + Filtered On Deleted Files
		/// <summary>
		/// Appends the documents and folders directly under id to l. When recursive, it loads the
		/// subfolders again into a separate list and repeats for each one, passing isInDelFolder on
		/// as true below any deleted folder.
		/// </summary>
		internal void GetDeleted(List<IFSObject> l, Guid id, bool isInDelFolder, bool recursive)
		{
			if (l == null)
				return;

			m_os.FindObjects(l, null, typeof(Document),
				true,
				true,
				false,
				new String[] { "fk_folder_id=@fid" },
				id);

			m_os.FindObjects(l, null, typeof(Folder),
				true,
				true,
				false,
				new String[] { "fk_parent_id=@fid" },
				id);

			if (recursive)
			{
				List<Folder> l2 = new List<Folder>();

				m_os.FindObjects(l2, null, typeof(Folder),
					false,
					false,
					false,
					new String[] { "fk_parent_id=@fid" },
					id);

				foreach (Folder f in l2)
				{
					GetDeleted(l, f.Id, isInDelFolder || f.IsDeleted, recursive);
				}
			}
		}
		#endregion

		/// <summary>
		/// Saves f through the object service; no event is raised here.
		/// </summary>
		public void Save(IFolder f)
		{
			Assert.Argument(f, "f");
			AssertState();
			m_os.Save(f);
		}

		#region events

		/// <summary>
		/// Delegate fields behind the explicit events below. FolderDeleted and FolderDestroyed
		/// share the FolderDeletedHandler type but keep separate handler lists.
		/// </summary>
		private FolderCreatedOrModifiedHandler m_folder_created_or_modified;
		private FolderFolderMovedToHandler m_folder_folder_moved_to;
		private FolderFolderRemovedHandler m_folder_folder_removed;
		private FolderDocumentRemovedHandler m_folder_document_removed;
		private FolderDataChangedHandler m_folder_data_changed;
		private FolderDeletedHandler m_folder_deleted;
		private FolderDeletedHandler m_folder_destroyed;
		private FolderUndeletedHandler m_folder_undeleted;
		private FolderDeleteListHandler m_folder_delete_list;
		private FolderMoveListHandler m_folder_move_list;

		public event FolderCreatedOrModifiedHandler FolderCreatedOrModified
		{
			add { m_folder_created_or_modified += value; }
			remove { m_folder_created_or_modified -= value; }
		}

		public event FolderFolderMovedToHandler FolderFolderMoved
		{
			add { m_folder_folder_moved_to += value; }
			remove { m_folder_folder_moved_to -= value; }
		}

		public event FolderDataChangedHandler FolderDataChanged
		{
			add { m_folder_data_changed += value; }
			remove { m_folder_data_changed -= value; }
		}

		public event FolderDeletedHandler FolderDeleted
		{
			add { m_folder_deleted += value; }
			remove { m_folder_deleted -= value; }
		}

		public event FolderDeletedHandler FolderDestroyed
		{
			add { m_folder_destroyed += value; }
			remove { m_folder_destroyed -= value; }
		}

		public event FolderUndeletedHandler FolderUndeleted
		{
			add { m_folder_undeleted += value; }
			remove { m_folder_undeleted -= value; }
		}

		public event FolderFolderRemovedHandler FolderFolderRemoved
		{
			add { m_folder_folder_removed += value; }
			remove { m_folder_folder_removed -= value; }
		}

		public event FolderDocumentRemovedHandler FolderDocumentRemoved
		{
			add { m_folder_document_removed += value; }
			remove { m_folder_document_removed -= value; }
		}
	
		public event FolderDeleteListHandler FolderDeleteList
		{
			add { m_folder_delete_list += value; }
			remove { m_folder_delete_list -= value; }
		}

		public event FolderMoveListHandler FolderMoveList
		{
			add { m_folder_move_list += value; }
			remove { m_folder_move_list -= value; }
		}

		/// <summary>
		/// Each Invoke method calls its handlers only when one is attached. It passes the exception
		/// (null on success) and the LocalCall flag from the current thread's message header.
		/// </summary>
		public void FolderCreatedOrModifiedInvoke(Exception e, IGroup g, IFolder parent, IPeer ac, IFolder f)
		{
			if (m_folder_created_or_modified != null)
				m_folder_created_or_modified(e, ThreadMessageHeader.GetHeader().LocalCall, g, parent, ac, f);
		}

		public void FolderFolderMovedToInvoke(Exception e, IGroup g, IFolder from, IFolder to, IFolder f, IPeer ac)
		{
			if (m_folder_folder_moved_to != null)
				m_folder_folder_moved_to(e, ThreadMessageHeader.GetHeader().LocalCall, g, from, to, f, ac);
		}
		
		public void FolderDeleteListInvoke(IGroup group, IFolder parentFolder)
		{
			if (m_folder_delete_list != null)
				m_folder_delete_list(group, parentFolder);			
		}
		
		public void FolderMoveListInvoke(IGroup group, IFolder sourceFolder, IFolder destinationFolder, IList<IFSObject> movedObject)
		{
			if (m_folder_move_list != null)
				m_folder_move_list(group, sourceFolder, destinationFolder, movedObject);
		}

		public void FolderFolderRemovedInvoke(Exception e, IGroup g, IFolder p, IFolder f, IPeer ac)
		{
			if (m_folder_folder_removed != null)
                m_folder_folder_removed(e, ThreadMessageHeader.GetHeader().LocalCall, g, p, f, ac);
		}

		public void FolderDocumentRemovedInvoke(Exception e, IGroup g, IFolder p, IDocument d, IPeer ac)
		{
			if (m_folder_document_removed != null)
                m_folder_document_removed(e, ThreadMessageHeader.GetHeader().LocalCall, g, p, d, ac);
		}

		public void FolderDataChangedInvoke(Exception e, IGroup g, IFolder f, string oldName)
		{
			if (m_folder_data_changed != null)
				m_folder_data_changed(e, ThreadMessageHeader.GetHeader().LocalCall, g, f, oldName);
		}

		public void FolderDeletedInvoke(Exception e, IGroup g, IFolder f, IPeer ac)
		{
			if (m_folder_deleted != null)
                m_folder_deleted(e, ThreadMessageHeader.GetHeader().LocalCall, g, f, ac);
		}

		public void FolderDestroyedInvoke(Exception e, IGroup g, IFolder f, IPeer ac)
		{
			if (m_folder_destroyed != null)
                m_folder_destroyed(e, ThreadMessageHeader.GetHeader().LocalCall, g, f, ac);
		}

		public void FolderUndeletedInvoke(Exception e, IGroup g, IFolder f, IPeer ac)
		{
			if (m_folder_undeleted != null)
                m_folder_undeleted(e, ThreadMessageHeader.GetHeader().LocalCall, g, f, ac);
		}

		#endregion

		#region ExceptionEvent
		/// <summary>
		/// [field: NonSerialized] keeps the handler lists of these UI events out of any
		/// serialization of this object.
		/// </summary>
		[field: NonSerialized]
		public event EventHandler<ProgressBarEndArgs> ProgressBarEnd;
		[field: NonSerialized]
		public event EventHandler<ProgressBarAddArgs> ProgressBarAddFile;

		[field: NonSerialized]
		public event EventHandler<RefreshElementUIArgs> RemoveElementUINeeded;
		[field: NonSerialized]
		public event EventHandler<RefreshElementUIArgs> AddElementUINeeded;

		/// <summary>
		/// Internal so that other types can raise it; this and the other On helpers do nothing when
		/// no handler is attached.
		/// </summary>
		internal void OnRemoveElementUINeeded(RefreshElementUIArgs e)
		{
			if (this.RemoveElementUINeeded != null)
				this.RemoveElementUINeeded(this, e);
		}

		private void OnAddElementUINeeded(RefreshElementUIArgs e)
		{
			if (this.AddElementUINeeded != null)
				this.AddElementUINeeded(this, e);
		}

		[field: NonSerialized]
		public event EventHandler<ProgressBarPopArgs> ProgressBarNeeded;

		private void OnProgressBarPopNeeded(ProgressBarPopArgs e)
		{
			if (this.ProgressBarNeeded != null)
				this.ProgressBarNeeded(this, e);
		}

		internal void OnProgressBarEndArgs(ProgressBarEndArgs e)
		{
			if (this.ProgressBarEnd != null)
				this.ProgressBarEnd(this, e);
		}

		private void OnProgressBarAddFile(ProgressBarAddArgs e)
		{
			if (this.ProgressBarAddFile != null)
				this.ProgressBarAddFile(this, e);
		}

		[field: NonSerialized]
		public event EventHandler<ExceptionEventArg> ExceptionEvent;

		internal void OnExceptionEvent(ExceptionEventArg args)
		{
			if (this.ExceptionEvent != null)
				this.ExceptionEvent(this, args);
		}
		#endregion

		#region Right Event
		[field: NonSerialized]
		public event EventHandler<RightsEventArgs> LackOfRights;

		/// <summary>
		/// Handlers receive the refused objects and may set Stop on the arguments, which
		/// GetListRight reads afterwards.
		/// </summary>
		internal void OnLackOfRights(RightsEventArgs args)
		{
			if (this.LackOfRights != null)
				this.LackOfRights(this, args);
		}
		#endregion

		/// <summary>
		/// Examines only SavePermissionFolderAndSons invocations; every other method passes
		/// unchanged. For each object id of the invocation, FindMethodInvocationSons gathers
		/// redo-log entries of that method, of index 7 and of the document manager's SaveDocument.
		/// Entries invoked later than dt are appended to args[6], the extra list that
		/// SavePermissionFolderAndSons replays at its end. An args[6] that is not a
		/// List&lt;object&gt; throws, and the result is always true.
		/// </summary>
		public bool CheckCausality(Guid mid, Guid gid, Guid fid, Guid tid, DateTime dt, Guid oid, EntityMapping em, MethodMapping mm, object[] args)
		{
			bool ret = true;
			List<RedoLogEntry> rles = new List<RedoLogEntry>();
			IRedoLogService rlsm = RedoLogServiceSingleton.Get();

			switch (mm.MethodIndex)
			{
				case FolderManager_PermissionsMethodMapping.MethodIndex_SavePermissionFolderAndSons:

					foreach (Guid id in mm.GetObjectID(args))
					{

						rlsm.FindMethodInvocationSons(rles, gid, Guid.Empty, em.TypeId, this.m_id, id,
							FolderManager_PermissionsMethodMapping.MethodIndex_SavePermissionFolderAndSons, true, true);

						rlsm.FindMethodInvocationSons(rles, gid, Guid.Empty, em.TypeId, this.m_id, id,
							7, true, false);

						rlsm.FindMethodInvocationSons(rles, gid, Guid.Empty, em.TypeId, Document.m_manager.m_id, id,
							  DocumentManagerPartialMappings.SaveDocumentPartialMapping.MethodIndex_SaveDocument, true, false);


					}

					if (args[6] is List<object>)
					{
						foreach (RedoLogEntry rl in rles)
						{
							try
							{
								// Entries invoked at or before dt are left out, and a failure
								// while reading one entry is ignored.
								if (rl.InvocationDate > dt)
								{
									((List<object>)args[6]).Add(rl);
								}
							}
							catch
							{ }
						}
					}
					else
						throw new Exception("invalid signature");

					break;
			}

			return ret;
		}

		/// <summary>
		/// Removes the group's index-7 and SavePermissionFolderAndSons invocations that are
		/// addressed to this manager with Guid.Empty as the object id; errors are traced and
		/// swallowed.
		/// </summary>
		public void RemovePermissionRedoLogOfGroup(Guid gid)
		{
			try
			{
				EntityMapping em = m_os.FindEntityMapping(typeof(FolderManager));

				m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
					em.TypeId,	this.m_id, Guid.Empty,
					7, true);

				m_vss.RedoLogService.DeleteMethodInvocation(gid, Guid.Empty, Guid.Empty,
					em.TypeId, this.m_id, Guid.Empty,
					FolderManager_PermissionsMethodMapping.MethodIndex_SavePermissionFolderAndSons, true);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("!> RPRLOfGrp: " + ex);
			}
		}
	}
}
