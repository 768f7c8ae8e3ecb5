/*
 * Keeps a client-side object model of folders, documents, trash, releases, groups, members,
 * contacts and messages in step with notifications from the remote server. The constructor
 * attaches private handlers to a ClientObserver by EventType. Each handler looks up cached PM
 * objects through the GetCached methods, or obtains them through the Create methods, which return
 * the existing instance for an id. It then adds or removes the object in its parent's collection
 * with the PMCollection helpers and raises one of this class's public events for the user
 * interface. Most handlers reach the caches through the static Root and not through this, so Root
 * must be set before notifications arrive. UnRegisterEvents detaches the handlers; Dispose clears
 * the server cache and the lists.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Client.Remoting;
using ZalreTix.Client.Commands;
using ZalreTix.Client.Windows;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
using ZalreTix.Remote.EventArgument;

namespace ZalreTix.Client.PM
{
	/// <summary>
	/// Many handlers, including the static ones, read and write Root's indexes and collections. An
	/// instance that is not Root therefore updates Root's model when its handlers run.
	/// </summary>
	public class PMZalreTix : IDisposable
	{ 
		/// <summary>
		/// Backs Root. It stays null until assigned, and the static handlers dereference it with no
		/// check.
		/// </summary>
		private static PMZalreTix ds;
		
		public static PMZalreTix Root
		{
			get { return PMZalreTix.ds; }
			set { PMZalreTix.ds = value; }
		}
		/// <summary>
		/// Identity map from peer id to contact, filled only by CreatePMContact and read under a
		/// lock on the dictionary itself. PeerDeleted removes a contact from PMContacts but not
		/// from this map, so a peer that reappears gets back the same PMContact instance.
		/// </summary>
		private readonly Dictionary<Guid, PMContact> contactIndex = new Dictionary<Guid, PMContact>();
		private readonly Dictionary<Guid, PMDocument> documentIndex = new Dictionary<Guid, PMDocument>();
		private readonly Dictionary<Guid, PMFolder> folderIndex = new Dictionary<Guid, PMFolder>();
		private readonly Dictionary<Guid, PMGroup> groupIndex = new Dictionary<Guid, PMGroup>();
		/// <summary>
		/// Two levels: group id, then peer id. The same peer in two groups has two distinct
		/// PMMember objects, one under each group id.
		/// </summary>
		private readonly Dictionary<Guid, Dictionary<Guid, PMMember>> membersIndex = new Dictionary<Guid, Dictionary<Guid, PMMember>>();
		private readonly Dictionary<Guid, PMMessage> messageIndex = new Dictionary<Guid, PMMessage>();
		/// <summary>
		/// Two levels: document id, then release id. GetCachedRelease needs both ids.
		/// DeleteChachedPM for a release has only the release id, so it scans every inner
		/// dictionary.
		/// </summary>
		private readonly Dictionary<Guid, Dictionary<Guid, PMRelease>> releaseIndex = new Dictionary<Guid, Dictionary<Guid, PMRelease>>();
		/// <summary>
		/// The trash indexes are separate from documentIndex and folderIndex, so one id can have
		/// both a live PM object and a trash PM object at the same time.
		/// </summary>
		private readonly Dictionary<Guid, PMTrashDocument> trashDocumentIndex = new Dictionary<Guid, PMTrashDocument>();
		private readonly Dictionary<Guid, PMTrashFolder> trashFolderIndex = new Dictionary<Guid, PMTrashFolder>();

		/// <summary>
		/// Source of every server notification handled here. The constructor subscribes to it and
		/// UnRegisterEvents unsubscribes.
		/// </summary>
		private readonly ClientObserver observer;
		private readonly PromptFactory promptFactory;
		private readonly IRemoteServer remoteServer;
		/// <summary>
		/// These four lists are created on first access by the matching properties near the end of
		/// the class, and Dispose clears them only if they exist.
		/// </summary>
		private PMContactsCollection pmContacts;
		private PMGroupsCollection pmGroups;
		private PMMessagesCollection pmReceivedMsgs;
		private PMMessagesCollection pmSentMsgs;

		public PromptFactory PromptFactory
		{
			get
			{
				return promptFactory;
			}
		}

		public ClientObserver Observer
		{
			get
			{
				return observer;
			}
		}

		/// <summary>
		/// This property and the service properties below all cast the same remoteServer object to
		/// a different interface. If that object does not implement the interface, the explicit
		/// cast throws InvalidCastException when the property is read, not at construction.
		/// </summary>
		public ICacheManager CacheManager
		{
			get
			{
				return (ICacheManager)remoteServer;
			}
		}

		public IXAppConfigManager ConfigManager
		{
			get
			{
				return (IXAppConfigManager)remoteServer;
			}
		}

		public IXData DataService
		{
			get
			{
				return (IXData)remoteServer;
			}
		}

		public IXPeerService PeerService
		{
			get
			{
				return (IXPeerService)remoteServer;
			}
		}

		public ZalreTix.Remote.Server.TimeBomb.IXTimeBombManager TimeBomb
		{
			get
			{
				return (ZalreTix.Remote.Server.TimeBomb.IXTimeBombManager)remoteServer;
			}
		}

		public IXLicenseService LicenseService
		{
			get
			{
				return (IXLicenseService)remoteServer;
			}
		}

		/// <summary>
		/// Proxy and RemoteServer return the same uncast field.
		/// </summary>
		public IRemoteServer Proxy
		{
			get
			{
				return remoteServer;
			}
		}

		public IRemoteServer RemoteServer
		{
			get
			{
				return remoteServer;
			}
		}

		public IXPermissionService PermissionService
		{
			get
			{
				return (IXPermissionService)remoteServer;
			}
		}

		public IXDocumentService DocumentService
		{
			get
			{
				return (IXDocumentService)remoteServer;
			}
		}

		public Com.EltaNex.Common.Global.IMergeConfigManager MergeConfigManager
		{
			get
			{
				return (Com.EltaNex.Common.Global.IMergeConfigManager)remoteServer;
			}
		}

		public IXSearchClient SearchService
		{
			get
			{
				return (IXSearchClient)remoteServer;
			}
		}

		public IXFolderService FolderService
		{
			get
			{
				return (IXFolderService)remoteServer;
			}
		}

		public IXFileSystemManager FileSystemManager
		{
			get
			{
				return (IXFileSystemManager)remoteServer;
			}
		}

		public IXPathSelector PathSelector
		{
			get
			{
				return (IXPathSelector)remoteServer;
			}
		}

		public IXGroupService GroupService
		{
			get
			{
				return (IXGroupService)remoteServer;
			}
		}

		#region Events
		/// <summary>
		/// The public events carry PM objects, not server DTOs. They run synchronously on the
		/// thread that delivered the server notification, except PMMessageReceived, which
		/// MessageReceived raises through BeginInvoke.
		/// </summary>
		public event EventHandler<PMFolderArgs> FolderCreated;
		public event EventHandler<PMFolderArgs> FolderDelete;
		public event EventHandler<PMFolderArgs> FolderChanged;
		public event EventHandler<PMDocumentArgs> DocumentCreated;
		public event EventHandler<PMDocumentArgs> DocumentDelete;
		public event EventHandler<PMDocumentArgs> DocumentChanged;
		public event EventHandler<PMDocumentArgs> DocumentCheckIn;
		public event EventHandler<PMDocumentArgs> DocumentCheckOut;
		public event EventHandler<PMDocumentArgs> DocumentCheckOutCancelled;
		public event EventHandler<GroupArgs> PMGroupCreated;
		public event EventHandler<GroupArgs> PMGroupDeleted;
		public event EventHandler<PMObjectChangedArgs> PMObjectChanged;
		/// <summary>
		/// parentFolder is the folder the document left. For trash documents it is the trash
		/// folder, because PMTrashFolder and PMTrashDocument are passed in as PMFolder and
		/// PMDocument.
		/// </summary>
		private void OnDocumentDeleted(PMFolder parentFolder, PMDocument child)
		{
			if (DocumentDelete != null) DocumentDelete(this, new PMDocumentArgs(parentFolder, child));
		}

		private void OnDocumentCreated(PMFolder parentFolder, PMDocument child)
		{
			if (DocumentCreated != null) DocumentCreated(this, new PMDocumentArgs(parentFolder, child));
		}

		/// <summary>
		/// The change and check-in/out events pass null as the parent folder, because only the
		/// document is known at that point.
		/// </summary>
		private void OnDocumentChanged(PMDocument child)
		{
			if (DocumentChanged != null) DocumentChanged(this, new PMDocumentArgs(null, child));
		}

		private void OnDocumentCheckIn(PMDocument document)
		{
			if (DocumentCheckIn != null) DocumentCheckIn(this, new PMDocumentArgs(null, document));
		}

		private void OnDocumentCheckOut(PMDocument document)
		{
			if (DocumentCheckOut != null) DocumentCheckOut(this, new PMDocumentArgs(null, document));
		}

		private void OnDocumentCheckedOutCancelled(PMDocument document)
		{
			if (DocumentCheckOutCancelled != null) DocumentCheckOutCancelled(this, new PMDocumentArgs(null, document));
		}

		/// <summary>
		/// Public, and subscribed with an explicit EventHandler. Only XIndexNotifyArgs reach the
		/// prompt, through Root's PromptFactory; any other argument type is ignored.
		/// </summary>
		public void DocumentIndexed(object sender, EventArgs args)
		{
			if (args is XIndexNotifyArgs a)
			{
				Root.PromptFactory.ShowIndexError(a);
			}

		}

		/// <summary>
		/// Acts only on documents that already have a PM object. Each of its releases is refreshed
		/// while the Releases collection is locked for the enumeration, and DocumentChanged is
		/// raised after all release updates finish.
		/// </summary>
		private void DocumentDataChanged(object sender, EventArgs e)
		{
			if (e is XDocumentEventArgs a && a.Document != null)
			{

				PMDocument child = Root.GetCachedPMDocument(a.Document.Id);

				if (child != null)
				{
					if (child.Releases != null)
						lock (child.Releases)
							foreach (PMRelease release in child.Releases)
								release.Update(PMObjectUpdateStyle.None);

					OnDocumentChanged(child);
				}
			}
		}

		/// <summary>
		/// The two halves are independent. The document is removed from the source folder if that
		/// folder is cached, then added to the destination if that one is cached. A move between
		/// two uncached folders changes nothing, and a move from an uncached folder into a cached
		/// one looks like a creation to listeners.
		/// </summary>
		private void DocumentMoved(object sender, EventArgs e)
		{
			// This event is only raised for one of the 2 folders
			if (e is XDocumentMovedEventArgs a && a.Document != null && a.Destination != null)
			{
				PMFolder cachedPMFolder = null;
				if (a.Folder != null)
					cachedPMFolder = GetChachedPMFolder(a.Folder.Id);

				if (cachedPMFolder != null)
				{
					// The collection indexer yields null for an id it does not hold, which the
					// next check relies on.
					PMDocument child = cachedPMFolder.Documents[a.Document.Id];

					if (child != null)
					{
						PMCollection<PMDocument>.Remove(cachedPMFolder.Documents, a.Document.Id);
						OnDocumentDeleted(cachedPMFolder, child);
					}
				}

				// The source removal leaves the document in documentIndex, so CreatePMDocument
				// below returns that same PMDocument instance and the object itself moves to the
				// destination.
				PMFolder folder = GetChachedPMFolder(a.Destination.Id);

				if (folder != null)
				{
					// This check skips the insert when the destination already lists the document,
					// so a repeated notification does not add it twice.
					if (folder.Documents[a.Document.Id] == null)
					{
						// Creates the PM
						PMDocument child = Root.CreatePMDocument(a.Document.Id);
						PMCollection<PMDocument>.Add(folder.Documents, child);
						OnDocumentCreated(folder, child);
					}
				}
			}
		}

		/// <summary>
		/// The document is put back into its cached live folder first, then removed from the trash
		/// with destroy false, which keeps the server cache entries.
		/// </summary>
		private void DocumentUndeleted(object sender, EventArgs e)
		{
			if (e is XDocumentEventArgs a) 
			{
				PMFolder cachedPMFolder = Root.GetChachedPMFolder(a.Folder.Id);
				if (cachedPMFolder != null)
				{
					if (cachedPMFolder.Documents[a.Document.Id] == null)
					{
						PMDocument child = Root.CreatePMDocument(a.Document.Id);
						PMCollection<PMDocument>.Add(cachedPMFolder.Documents, child);
						OnDocumentCreated(cachedPMFolder, child);
					}
				}

				RemoveDocumentFromBin(a.Document, false);
			}
		}

		/// <summary>
		/// Returns early for a null document or an empty folder id. If the trash folder for
		/// folderId is not cached yet, the folder is loaded from FolderService and its trash
		/// ancestry is built with AddFolderToBin before the document is attached.
		/// </summary>
		private void AddDocumentToBin(XDocument document, Guid folderId)
		{
			if (document == null || folderId == Guid.Empty)
				return;

			PMTrashFolder cachedPMTrashFolder = Root.GetChachedPMTrashFolder(folderId);

			// la folder n'as pas été chargé
			if (cachedPMTrashFolder == null)
			{
				// On ajoute d'abord la folder.
				XFolder folder = Root.FolderService.LoadFolderById(folderId);
				if (folder != null)
				{
					AddFolderToBin(folder);
					// AddFolderToBin has already registered this id in trashFolderIndex, so this
					// call returns the same instance it inserted. For example, deleting document D
					// in folder F with F not yet in the trash loads F, inserts trash F under its
					// trash parent, and then attaches D to that same trash F.
					cachedPMTrashFolder = Root.CreatePMTrashFolder(folderId);
				}
			}

			if (cachedPMTrashFolder != null)
			{
				if (cachedPMTrashFolder.Documents[document.Id] == null)
				{
					PMTrashDocument trashChild = Root.CreatePMTrashDocument(document.Id);
					PMCollection<PMDocument>.Add(cachedPMTrashFolder.Documents, trashChild);
					OnDocumentCreated(cachedPMTrashFolder, trashChild);
				}
			}
		}

		/// <summary>
		/// Builds the trash path upward until it reaches the group root, the folder whose Id equals
		/// its GroupId. Example with group G holding G/A/B: AddFolderToBin(B) loads parent A; A is
		/// not the root, so it recurses on A, whose parent G is the root, and A is placed under
		/// trash G. Back in the outer call, B is placed under trash A.
		/// </summary>
		private void AddFolderToBin(XFolder folder)
		{
			if (folder == null) return;

			XFolder parent = Root.FolderService.LoadFolderById(folder.ParentFolder);
			// The recursion also ends here when the server returns no parent folder.
			if (parent == null) return;

			PMTrashFolder P = Root.CreatePMTrashFolder(parent.Id);
			if (parent.Id == parent.GroupId)
			{
				if (P.Folders[folder.Id] == null)
				{
					PMTrashFolder f = Root.CreatePMTrashFolder(folder.Id);
					PMCollection<PMFolder>.Add(P.Folders, f);
					OnFolderCreated(P, f, new PMAddItemStyle(true, false, false));
				}
			}
			else
			{
				// Recurses on the trash parent's Object. If that is not an XFolder, the as cast
				// yields null and the recursive call returns at its null check.
				AddFolderToBin(P.Object as XFolder);
				if (P.Folders[folder.Id] == null)
				{
					PMTrashFolder f = Root.CreatePMTrashFolder(folder.Id);
					PMCollection<PMFolder>.Add(P.Folders, f);
					OnFolderCreated(P, f, new PMAddItemStyle(true, false, false));
				}
			}
		}

		/// <summary>
		/// Synchronized locks on this instance for the whole call. RemoveFolderFromBin uses the
		/// same lock, and the lock is reentrant on one thread, so the call from here into
		/// RemoveFolderFromBin does not block.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private void RemoveDocumentFromBin(XDocument document, bool destroy)
		{
			if (document == null) return;

			PMTrashDocument pm = Root.GetCachedPMTrashDocument(document.Id);
			// Both the trash document and the trash folder named by document.FolderId must be
			// cached; otherwise nothing is removed.
			PMTrashFolder folder = Root.GetChachedPMTrashFolder(document.FolderId);

			if (folder != null && pm != null)
			{
				PMCollection<PMDocument>.Remove(folder.Documents, pm.Id);
				OnDocumentDeleted(folder, pm);
				// Passing destroy as true also drops the server cache entry through CacheManager.
				// Undelete passes false, so the cached server data survives the move back.
				Root.DeleteChachedPM(pm, destroy);
				// On delete le folder quand il est vide (si ce n'est pas un group)
				if (folder.Folders.Count == 0 && folder.Documents.Count == 0 && folder.Id != folder.GroupId)
				{
					RemoveFolderFromBin(folder.Object as XFolder, destroy);
				}
			}
		}

		/// <summary>
		/// Only creation changes the model. If the cached folder already lists the document, the
		/// notification is a no-op here.
		/// </summary>
		private void DocumentCreatedOrModified(object sender, EventArgs e)
		{
			if (e is XDocumentEventArgs a && a.Document != null && a.Folder != null)
			{
				PMFolder cachedPMFolder = Root.GetChachedPMFolder(a.Folder.Id);
				if (cachedPMFolder != null)
				{
					if (cachedPMFolder.Documents[a.Document.Id] == null)
					{
						PMDocument child = Root.CreatePMDocument(a.Document.Id);
						PMCollection<PMDocument>.Add(cachedPMFolder.Documents, child);
						OnDocumentCreated(cachedPMFolder, child);
					}
				}
			}
		}

		/// <summary>
		/// A permanent deletion touches only the trash tree, with destroy set so the cache entries
		/// go as well.
		/// </summary>
		private void DocumentDestroyed(object sender, EventArgs e)
		{
			if (e is XDocumentEventArgs a && a.Document != null)
			{
				RemoveDocumentFromBin(a.Document, true);
			}
		}

		/// <summary>
		/// Moves a document from the live tree to the trash. The live PMDocument is taken out of
		/// its folder's collection but stays in documentIndex, and the trash side uses a separate
		/// PMTrashDocument with the same id.
		/// </summary>
		private void DocumentDeleted(object sender, EventArgs e)
		{
			if (e is XDocumentEventArgs a && a.Document != null)
			{
				PMFolder cachedPMFolder = Root.GetChachedPMFolder(a.Document.FolderId);
				if (cachedPMFolder != null)
				{
					PMDocument child = cachedPMFolder.Documents[a.Document.Id];

					if (child != null)
					{
						PMCollection<PMDocument>.Remove(cachedPMFolder.Documents, child.Id);
						OnDocumentDeleted(cachedPMFolder, child);
					}
				}

				AddDocumentToBin(a.Document, a.Document.FolderId);
			}
		}

		private void DocumentConflictsFound(object sender, EventArgs e)
		{
		}
		#endregion

		#region Folder events 
		private void OnFolderDelete(PMFolder parentFolder, PMFolder childFolder)
		{
			if (FolderDelete != null) FolderDelete(this, new PMFolderArgs(parentFolder, childFolder));
		}

		private void OnFolderCreated(PMFolder parentFolder, PMFolder pmFolder, PMAddItemStyle style)
		{
			if (FolderCreated != null) FolderCreated(this, new PMFolderArgs(parentFolder, pmFolder, style));
		}

		private void OnFolderChanged(PMFolder folder)
		{
			if (FolderChanged != null) FolderChanged(this, new PMFolderArgs(null, folder));
		}

		/// <summary>
		/// Public so that code outside the event handlers can announce a change on any PM object
		/// with the given update style.
		/// </summary>
		public void OnPMChanged(PMObject subject, PMObjectUpdateStyle style)
		{
			if (PMObjectChanged != null) PMObjectChanged(this, new PMObjectChangedArgs(subject, style));
		}

		/// <summary>
		/// The order matters for listeners: the live folder appears before the trash node is
		/// removed and pruned, with destroy false.
		/// </summary>
		private void FolderUndeleted(object sender, EventArgs e)
		{
			if (e is XFolderEventArgs a)
			{
				FromBinToContent(a.Folder);
				RemoveFolderFromBin(a.Folder, false);
			}
		}

		/// <summary>
		/// Only the folder node is inserted under its cached live parent, and CreatePMFolder
		/// registers it in folderIndex. The trash node's documents and subfolders are not copied
		/// here.
		/// </summary>
		private void FromBinToContent(XFolder folder)
		{
			if (folder == null) return;

			PMFolder parent = Root.GetChachedPMFolder(folder.ParentFolder);
			if (parent != null)
			{
				PMFolder newPMFolder = Root.CreatePMFolder(folder.Id, false);
				PMCollection<PMFolder>.Add(parent.Folders, newPMFolder);
				OnFolderCreated(parent, newPMFolder, new PMAddItemStyle(true, false, false));
			}
		}

		/// <summary>
		/// Removes the trash node from its trash parent and purges its subtree from the trash
		/// indexes. It then walks upward, removing each parent that became empty unless that parent
		/// is a group root. Example with trash G/A/B where A holds only B: removing B empties A,
		/// and A is not a root, so A goes too; G is then empty but kept, because G.Id equals its
		/// GroupId.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private void RemoveFolderFromBin(XFolder folder, bool destroy)
		{
			if (folder == null) return;

			PMTrashFolder pm = Root.GetChachedPMTrashFolder(folder.Id);
			PMTrashFolder parent = Root.GetChachedPMTrashFolder(folder.ParentFolder);

			if (parent != null && pm != null)
			{
				PMCollection<PMFolder>.Remove(parent.Folders, pm.Id);
				OnFolderDelete(parent, pm);
				Root.DeleteChachedPM(pm, destroy);
				// On delete le folder quand il est vide (si ce n'est pas un group)
				if (parent.Folders.Count == 0 && parent.Documents.Count == 0 && parent.Id != parent.GroupId)
				{
					RemoveFolderFromBin(parent.Object as XFolder, destroy);
				}
			}
		}

		/// <summary>
		/// Removes the folder from its cached live parent and purges the whole subtree from
		/// folderIndex and documentIndex with destroy false. It then builds the trash path, which
		/// holds only the folder node and not its documents.
		/// </summary>
		private void FolderDeleted(object sender, EventArgs e)
		{
			if (e is XFolderEventArgs a)
			{
				PMFolder cachedPMFolder = GetChachedPMFolder(a.Folder.ParentFolder);
				if (cachedPMFolder != null)
				{
					PMFolder child = cachedPMFolder.Folders[a.Folder.Id];

					if (child != null)
					{
						PMCollection<PMFolder>.Remove(cachedPMFolder.Folders, a.Folder.Id);
						OnFolderDelete(cachedPMFolder, child);

						Root.DeleteChachedPM(child, false);
					}
				}

				AddFolderToBin(a.Folder);
			}
		}

		/// <summary>
		/// Raises FolderChanged only for cached folders and does not call Update on them.
		/// </summary>
		private void FolderDataChanged(object sender, EventArgs e)
		{
			if (e is XFolderDataChangedArgs a)
			{
				PMFolder cachedPMFolder = GetChachedPMFolder(a.Folder.Id);
				if (cachedPMFolder != null)
					OnFolderChanged(cachedPMFolder);
			}
		}

		private void FolderDestroyed(object sender, EventArgs e)
		{
			if (e is XFolderEventArgs a && a.Folder != null)
				RemoveFolderFromBin(a.Folder, true);
		}

		/// <summary>
		/// a.Folder is the source parent, a.Child the moved folder and a.Destination the new
		/// parent. Because the folder stays in folderIndex, CreatePMFolder returns the same
		/// PMFolder instance and reinserts it at the destination.
		/// </summary>
		private void FolderMoved(object sender, EventArgs e)
		{
			if (e is XFolderMovedEventArgs a)
			{
				PMFolder cachedPMFolder = GetChachedPMFolder(a.Folder.Id);

				PMFolder child;
				if (cachedPMFolder != null)
				{
					child = cachedPMFolder.Folders[a.Child.Id];
					if (child != null)
					{
						PMCollection<PMFolder>.Remove(cachedPMFolder.Folders, a.Child.Id);
						OnFolderDelete(cachedPMFolder, child);
					}
				}

				PMFolder folder = GetChachedPMFolder(a.Destination.Id);
				if (folder != null)
				{
					if (folder.Folders[a.Child.Id] == null)
					{
						child = Root.CreatePMFolder(a.Child.Id, false);
						PMCollection<PMFolder>.Add(folder.Folders, child);
						OnFolderCreated(folder, child, new PMAddItemStyle(true, false, false));
					}
				}
			}
		}

		private void FolderCreatedOrModified(object sender, EventArgs e)
		{
			if (e is XFolderCreateOrModifiedEventArgs a)
			{
				PMFolder parent = GetChachedPMFolder(a.Parent.Id);
				if (parent != null)
				{
					if (parent.Folders[a.Folder.Id] == null)
					{
						PMFolder newPMFolder = Root.CreatePMFolder(a.Folder.Id, false);
						PMCollection<PMFolder>.Add(parent.Folders, newPMFolder);
						OnFolderCreated(parent, newPMFolder, new PMAddItemStyle(true, false, false));
					}
				}
			}
		}
		#endregion

		#region Groups events

		/// <summary>
		/// The group is looked up in the PMGroups collection, not in groupIndex.
		/// </summary>
		private void GroupPeerJoined(object sender, EventArgs e)
		{
			if (e is XGroupEventArgs a)
			{
				AddMemberToGroup(a.Peer, a.Group.Id);
			}
		}

		/// <summary>
		/// Adds a new member to a group that is already in PMGroups, or refreshes the existing one.
		/// A new member that has the IsUser flag, is not the local peer and is not already a
		/// contact also becomes a contact, raising PMContactCreated after PMMemberAdded.
		/// </summary>
		private void AddMemberToGroup(XPeer peer, Guid groupId)
		{
			PMGroup group = PMGroups[groupId];
			if (group != null)
			{
				PMGroupMembers members = group.GroupMembers;
				if (group.GroupMembers.Members[peer.Id] == null)
				{
					PMMember pm = Root.CreatePMMember(peer, group);
					PMCollection<PMMember>.Add(members.Members, pm);
					OnPMMemberAdded(pm, group, new PMAddItemStyle(true, false, false));
					// A flag test: the peer counts as a user only if the IsUser bit is set,
					// whatever other characteristic bits it carries.
					if ((peer.Characteristics & XPeerCharacteristics.IsUser) == XPeerCharacteristics.IsUser)
					{
						Guid localPeerId = Root.PeerService.GetLocalPeer().Id;
						if (localPeerId != peer.Id && Root.PMContacts[peer.Id] == null)
						{
							PMContact contact = Root.CreatePMContact(peer, null);
							PMCollection<PMContact>.Add(Root.PMContacts, contact);
							OnPMContactCreated(contact, new PMAddItemStyle(true, false, false));
						}
					}
				}
				else
				{
					group.GroupMembers.Members[peer.Id].Update(PMObjectUpdateStyle.None);
				}
			}
		}

		/// <summary>
		/// When the local peer is the one leaving, the group is kept and refreshed with populate
		/// and selectTreeNode, or created if missing. Only another peer leaving removes a member. A
		/// missing group is built with new PMGroup, so it is not registered in groupIndex.
		/// </summary>
		private void GroupLeaved(object sender, EventArgs e)
		{
			if (e is XGroupEventArgs a)
			{
				if (PeerService.GetLocalPeer().Id == a.Peer.Id)
				{
					if (Root.PMGroups[a.Group.Id] == null)
					{
						PMGroup pmg = new PMGroup(a.Group.Id);
						Root.PMGroups.Add(pmg);
						OnGroupCreated(pmg, new PMAddItemStyle(true, false, true));
					}
					else
					{
						Root.PMGroups[a.Group.Id].Update(PMObjectUpdateStyle.populate | PMObjectUpdateStyle.selectTreeNode);
					}
				}
				else
					RemoveMemberFromGroup(a.Peer, a.Group.Id);
			}
		}

		/// <summary>
		/// Mirrors GroupLeaved. The local peer ensures the group exists, with a plain refresh, and
		/// any other peer is added back as a member.
		/// </summary>
		private void GroupPeerUnrevoked(object sender, EventArgs e)
		{
			if (e is XGroupEventArgs a)
			{
				if (PeerService.GetLocalPeer().Id == a.Peer.Id)
				{
					if (Root.PMGroups[a.Group.Id] == null)
					{
						PMGroup pmg = new PMGroup(a.Group.Id);
						PMCollection<PMGroup>.Add(Root.PMGroups, pmg);
						OnGroupCreated(pmg, new PMAddItemStyle(true, false, true));
					}
					else
						Root.PMGroups[a.Group.Id].Update(PMObjectUpdateStyle.None);
				}
				else
					AddMemberToGroup(a.Peer, a.Group.Id);
			}
		}

		/// <summary>
		/// Static, so it works through Root. It refreshes only the member the delegation names, and
		/// only when both that member and the delegation's group are cached.
		/// </summary>
		private static void GroupDelegationChanged(object sender, EventArgs e)
		{
			if (e is XDelegationChangedArgs a)
			{
				XDelegation delegation = a.Delegation;
				if (delegation != null)
				{
					PMGroup group = Root.PMGroups[delegation.GroupId];
					if (group != null)
					{
						PMMember member = group.GroupMembers.Members[a.Peer.Id];
						if (member != null)
							member.Update(PMObjectUpdateStyle.None);
					}
				}
			}
		}

		/// <summary>
		/// Same flow as GroupLeaved: the local peer keeps and refreshes the group, and another peer
		/// is removed as a member.
		/// </summary>
		private void GroupPeerRevoked(object sender, EventArgs e)
		{
			if (e is XGroupEventArgs a)
			{
				if (PeerService.GetLocalPeer().Id == a.Peer.Id)
				{
					if (Root.PMGroups[a.Group.Id] == null)
					{
						PMGroup pmg = new PMGroup(a.Group.Id);
						PMCollection<PMGroup>.Add(Root.pmGroups, pmg);
						OnGroupCreated(pmg, new PMAddItemStyle(true, false, true));
					}
					else
						Root.PMGroups[a.Group.Id].Update(PMObjectUpdateStyle.populate | PMObjectUpdateStyle.selectTreeNode);
				}
				else
					RemoveMemberFromGroup(a.Peer, a.Group.Id);
			}
		}

		/// <summary>
		/// Refreshes the group only if PMGroups already holds it; an unknown group is not created
		/// here.
		/// </summary>
		private static void GroupDataChanged(object sender, EventArgs e)
		{
			if (e is XGroupEventArgs a)
			{
				if (a.Group != null)
				{
					if (Root.PMGroups[a.Group.Id] != null)
					{
						Root.PMGroups[a.Group.Id].Update(PMObjectUpdateStyle.None);
					}
				}
			}
		}

		/// <summary>
		/// Dispatches on a.State. Add registers the group through CreatePMGroup, so it lands in
		/// groupIndex. Join either ensures the group exists or adds or refreshes the joining
		/// member. Leave removes the member. Any other state raises PMObjectChanged for a cached
		/// group.
		/// </summary>
		private void GroupStateChanged(object sender, EventArgs e)
		{
			if (e is XGroupEventArgs a && a.Group != null)
			{
				Guid localPeerId = PeerService.GetLocalPeer().Id;
				XPeer peer = a.Peer;
				switch (a.State)
				{
					case XGroupState.Add:
						if (Root.PMGroups[a.Group.Id] == null)
						{
							PMGroup pmg = Root.CreatePMGroup(a.Group.Id);
							PMCollection<PMGroup>.Add(Root.PMGroups, pmg);
							OnGroupCreated(pmg, new PMAddItemStyle(true, false, true));
						}
						else
							Root.PMGroups[a.Group.Id].Update(PMObjectUpdateStyle.populate | PMObjectUpdateStyle.selectTreeNode);
						break;

					case XGroupState.Join:
						// A Join with no peer is handled as the local peer joining.
						if (peer == null || peer.Id == localPeerId)
						{
							if (Root.PMGroups[a.Group.Id] == null)
							{
								PMGroup pmg = new PMGroup(a.Group.Id);
								PMCollection<PMGroup>.Add(Root.PMGroups, pmg);
								OnGroupCreated(pmg, new PMAddItemStyle(true, false, true));
							}
							else
							{
								Root.PMGroups[a.Group.Id].Update(PMObjectUpdateStyle.populate | PMObjectUpdateStyle.selectTreeNode);
							}
						}
						else
						{
							PMGroup pmg = Root.PMGroups[a.Group.Id];
							if (pmg != null)
							{
								PMMember member = pmg.GroupMembers.Members[peer.Id];
								if (member == null)
									AddMemberToGroup(peer, a.Group.Id);
								else
									member.Update(PMObjectUpdateStyle.None);
							}
						}
						break;

					case XGroupState.Leave:
						// A null peer is ignored inside RemoveMemberFromGroup.
						RemoveMemberFromGroup(peer, a.Group.Id);
						break;

					default:
						PMGroup g = Root.PMGroups[a.Group.Id];
						if (g != null)
							Root.OnPMChanged(g, PMObjectUpdateStyle.None);
						break;
				}
			}
		}

		private static void GroupPeerJoinAsked(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Remove is called even when the member is not listed, but PMMemberDeleted fires only for
		/// a member that existed. membersIndex keeps the entry, so a later rejoin gets the same
		/// PMMember from CreatePMMember.
		/// </summary>
		private void RemoveMemberFromGroup(IXObject peer, Guid groupId)
		{
			if (peer != null)
			{
				PMGroup group = Root.PMGroups[groupId];
				if (group != null)
				{
					PMMember child = group.GroupMembers.Members[peer.Id];
					PMCollection<PMMember>.Remove(group.GroupMembers.Members, peer.Id);
					if (child != null)
						OnPMMemberDeleted(child, group);
				}
			}
		}

		private void GroupCreated(object sender, EventArgs e)
		{
			if (e is XGroupEventArgs a)
			{
				PMGroup pmg = new PMGroup(a.Group.Id);
				PMCollection<PMGroup>.Add(Root.PMGroups, pmg);
				OnGroupCreated(pmg, new PMAddItemStyle(true, false, true));
			}
		}

		private void GroupDeleted(object sender, EventArgs e)
		{
			if (e is XGroupEventArgs a)
			{
				PMGroup pmg = Root.PMGroups[a.Group.Id];
				if (pmg != null)
				{
					PMCollection<PMGroup>.Remove(Root.PMGroups, pmg.Id);
					OnGroupDeleted(pmg);
				}
			}
		}
		#endregion

		#region Group Events
		private void OnGroupCreated(PMGroup group, PMAddItemStyle style)
		{
			if (PMGroupCreated != null) PMGroupCreated(this, new GroupArgs(group, style));
		}

		private void OnGroupDeleted(PMGroup group)
		{
			if (PMGroupDeleted != null) PMGroupDeleted(this, new GroupArgs(group));
		}
		#endregion

		#region PMMessages events
		public event EventHandler<PMMessageArgs> PMMessageDeleted;
		public event EventHandler<PMMessageArgs> PMMessageSent;
		public event EventHandler<PMMessageArgs> PMMessageReceived;

		/// <summary>
		/// The argument only carries a message id. The received list is searched first, then the
		/// sent list, and the first match is removed. Reading either property may first load that
		/// list from PeerService if it is empty.
		/// </summary>
		private void MessageDeleted(object sender, EventArgs e)
		{
			if (e is PeerMessageReceivedArgs a)
			{
				PMMessage child = PMReceivedMessages[a.Id];

				if (child != null)
				{
					PMCollection<PMMessage>.Remove(PMReceivedMessages, child.Id);
					OnPMMessageDeleted(child);
				}
				else
				{
					child = PMSentMessages[a.Id];
					if (child != null)
					{
						PMCollection<PMMessage>.Remove(PMSentMessages, child.Id);
						OnPMMessageDeleted(child);
					}
				}
			}
		}

		private void OnPMMessageDeleted(PMMessage msg)
		{
			if (msg != null && PMMessageDeleted != null)
				PMMessageDeleted(this, new PMMessageArgs(msg));
		}

		/// <summary>
		/// The message is added only if it loads, but ShowMessage is called either way and returns
		/// on null. The answer dialog runs modally on the notification thread.
		/// </summary>
		private void GroupMessageReceived(object sender, System.EventArgs e)
		{
			if (e is GroupMessageReceivedArgs a)
			{
				XInstantMessage msg = PeerService.LoadMessageById(a.Id);
				if (msg != null)
					PMCollection<PMMessage>.Add(PMReceivedMessages, new PMMessage(msg));
				ShowMessage(msg);
			}
		}

		/// <summary>
		/// Shows a modal answer prompt. A return code of 0 sends the typed InputText back to the
		/// sender, im.FromId; any other code sends nothing.
		/// </summary>
		private void ShowMessage(XInstantMessage im)
		{
			if (im != null)
			{
				// Callers add the message to the received list before calling this.
				PromptMessage prompt = promptFactory.CreateAnswerMessage(im, PeerService);
				int code = prompt.ShowDialog(null);
				if (code == 0) //OK
					PeerService.SendMessage(im.FromId, prompt.InputText);
			}
		}

		/// <summary>
		/// The message is added to the received list before anything is shown. The dialog and the
		/// PMMessageReceived event are then started through delegate BeginInvoke, so this handler
		/// returns without waiting for the modal prompt. The two asynchronous calls have no fixed
		/// order.
		/// </summary>
		private void MessageReceived(object sender, EventArgs args)
		{
			if (args is PeerMessageReceivedArgs a)
			{
				XInstantMessage im = PeerService.LoadMessageById(a.Id);
				PMMessage pmMessage = new PMMessage(im);
				PMCollection<PMMessage>.Add(PMReceivedMessages, pmMessage);
				Action<XInstantMessage> showMessage = m => { ShowMessage(m); };
				Action<PMMessage> raiseMessageReceived = m => { if (PMMessageReceived != null) PMMessageReceived(this, new PMMessageArgs(m)); };
				showMessage.BeginInvoke(im, null, null);
				raiseMessageReceived.BeginInvoke(pmMessage, null, null);
			}
		}

		/// <summary>
		/// Records sent messages only when the server returns them. The argument type is the same
		/// as for received messages.
		/// </summary>
		private void MessageSent(object sender, EventArgs args)
		{
			if (args is PeerMessageReceivedArgs a)
			{
				XInstantMessage im = PeerService.LoadMessageById(a.Id);

				if (im != null)
				{
					PMMessage pm = new PMMessage(im);
					PMCollection<PMMessage>.Add(PMSentMessages, pm);
					if (PMMessageSent != null)
						PMMessageSent(this, new PMMessageArgs(pm));
				}
			}
		}
		#endregion

		#region PMPeer events
		public event EventHandler<PMPeerArgs> PMContactDeleted;
		public event EventHandler<PMPeerArgs> PMContactCreated;
		public event EventHandler<PMMemberArgs> PMMemberAdded;
		public event EventHandler<PMMemberArgs> PMMemberDeleted;
		public event EventHandler<PMLoadViewArgs> PMLoadView;
		/// <summary>
		/// Public entry point for other code to ask listeners to load a view. A null args value is
		/// ignored.
		/// </summary>
		public void OnPMLoadView(PMLoadViewArgs args)
		{
			if (args != null && PMLoadView != null)
				PMLoadView(this, args);
		}

		private void OnPMContactDeleted(IPMPeer peer)
		{
			if (PMContactDeleted != null) PMContactDeleted(this, new PMPeerArgs(peer));
		}

		public void OnPMContactCreated(IPMPeer contact, PMAddItemStyle style)
		{
			if (contact != null && PMContactCreated != null) PMContactCreated(this, new PMPeerArgs(contact, style));
		}

		private void OnPMMemberAdded(IPMPeer member, PMGroup group, PMAddItemStyle style)
		{
			if (member != null && PMMemberAdded != null) PMMemberAdded(this, new PMMemberArgs(member, group, style));
		}

		private void OnPMMemberDeleted(IPMPeer member, PMGroup group)
		{
			if (member != null && PMMemberDeleted != null) PMMemberDeleted(this, new PMMemberArgs(member, group, null));
		}

		/// <summary>
		/// The first read of PMContacts may load the contact list before the lookup.
		/// </summary>
		private void PeerDeleted(object sender, EventArgs e)
		{
			if (e is XPeerEventArgs a && a.Peer != null)
			{
				PMContact pmPeer = PMContacts[a.Peer.Id];

				if (pmPeer != null)
				{
					PMCollection<PMContact>.Remove(PMContacts, pmPeer.Id);
					OnPMContactDeleted(pmPeer);
				}
			}
		}

		/// <summary>
		/// An unknown peer becomes a contact unless it is a deleted backup peer or a revoked peer.
		/// For a peer that is already a contact, only the local peer raises a change; changes to
		/// other contacts are not announced here.
		/// </summary>
		private void PeerCreatedOrModified(object sender, EventArgs e)
		{
			if (e is XPeerEventArgs a)
			{
				Guid localPeerId = Root.PeerService.GetLocalPeer().Id;
				if (PMContacts[a.Peer.Id] == null)
				{
					// Ce peer vient d'être supprimé > la notif modified est lancé après le deleted.
					if (a.Peer.IsDeleted && (a.Peer.Characteristics & XPeerCharacteristics.Backup) == XPeerCharacteristics.Backup) return;

					// Cas d'un revoke
					if ((a.Peer.Characteristics & XPeerCharacteristics.Revoked) == XPeerCharacteristics.Revoked) return;

					PMContact newPmContact = Root.CreatePMContact(a.Peer, null);
					PMCollection<PMContact>.Add(PMContacts, newPmContact);
					OnPMContactCreated(newPmContact, new PMAddItemStyle(true, false, false));
				}
				else
				{
					if (localPeerId == a.Peer.Id)
						OnPMChanged(PMContacts[a.Peer.Id], PMObjectUpdateStyle.None);
				}
			}
		}

		/// <summary>
		/// Tag may carry the request text; a non-string Tag gives an empty message. Get returns a
		/// form and reports through isnew whether it built a new one. The form is shown modally,
		/// read-only, only when it is new and not already visible.
		/// </summary>
		private void PeerAcceptRequest(object sender, EventArgs e)
		{
			if (e is XPeerEventArgs a)
			{
				string message = a.Tag as string;
				bool isnew;
				AcceptationRequestForm f = AcceptationRequestForm.Get(a.Peer, message ?? string.Empty, PeerService, PromptFactory, out isnew);
				if (isnew && !f.Visible)
				{
					f.Editable = false;
					f.ShowDialog(null);
				}
			}
		}

		/// <summary>
		/// Only writes the peer's characteristics to the console; the model is left unchanged.
		/// </summary>
		private static void PeerAcceptRemote(object sender, EventArgs e)
		{
			if (e is XPeerEventArgs a && a.Peer != null)
			{
				Console.WriteLine(">>>>>>>>>>>>>>> PeerAcceptRemote :" + a.Peer.Characteristics);
			}
		}

		#endregion

		#region PMRelease event

		public event EventHandler<PMReleaseArgs> PMReleaseCreated;
		public event EventHandler<PMReleaseArgs> PMReleaseDeleted;

		private void OnPMReleaseDeleted(PMReleaseArgs args)
		{
			if (args != null && PMReleaseDeleted != null)
				PMReleaseDeleted(this, args);
		}

		private void OnPMReleaseCreated(PMReleaseArgs args)
		{
			if (args != null && PMReleaseCreated != null)
				PMReleaseCreated(this, args);
		}

		/// <summary>
		/// Non-deleted releases are pushed into CacheManager.Update. The cached PMRelease is found
		/// by the ids of the release that call returns and then refreshed. Deleted releases are
		/// ignored here.
		/// </summary>
		private static void ReleaseChanged(object sender, EventArgs e)
		{
			if (e is XReleaseChangedArgs a && a.Release != null)
			{
				if (!a.Release.IsDeleted)
				{
					XRelease r = Root.CacheManager.Update(a.Release);
					if (r != null)
					{
						PMRelease pm = Root.GetCachedRelease(r.Id, r.DocumentId);
						if (pm != null)
							pm.Update(PMObjectUpdateStyle.None);
					}
				}
			}
		}

		/// <summary>
		/// a.Id is used as the release id and paired with the document's id, so the cached release
		/// is refreshed as each progress notification arrives.
		/// </summary>
		private static void FileFragmentReceived(object sender, EventArgs e)
		{
			if (e is XProgressEventArgs a)
			{
				PMRelease pm = Root.GetCachedRelease(a.Id, a.Document.Id);
				if (pm != null)
					pm.Update(PMObjectUpdateStyle.None);
			}
		}

		/// <summary>
		/// Ensures the document lists both the reused release and the release that
		/// DocumentService.GetRelease returns for the document. PMReleaseCreated is raised for each
		/// one that was added. Nothing happens unless the document is cached.
		/// </summary>
		private void ReleaseReused(object sender, EventArgs e)
		{
			if (e is XReleaseChangedArgs a && a.Release != null)
			{
				PMDocument child = Root.GetCachedPMDocument(a.Release.DocumentId);
				if (child != null)
				{
					if (child.Releases[a.Release.Id] == null)
					{
						// creates the new release
						PMRelease release = Root.CreatePMRelease(a.Release.Id, a.Release.DocumentId);
						PMCollection<PMRelease>.Add(child.Releases, release);
						OnPMReleaseCreated(new PMReleaseArgs(release));
					}

					// The other release has also changed...
					XRelease pastRelease = Root.DocumentService.GetRelease(child.Id);
					if (pastRelease != null)
					{
						if (child.Releases[pastRelease.Id] == null)
						{
							// creates the old release
							PMRelease oldRelease = Root.CreatePMRelease(pastRelease.Id, pastRelease.DocumentId);
							PMCollection<PMRelease>.Add(child.Releases, oldRelease);
							OnPMReleaseCreated(new PMReleaseArgs(oldRelease));
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the release from its document's collection. The releaseIndex entry is not
		/// removed here.
		/// </summary>
		private void ReleaseDeleted(object sender, EventArgs e)
		{
			if (e is XReleaseDeletedArgs a && a.Release != null)
			{
				PMDocument child = Root.GetCachedPMDocument(a.Release.DocumentId);
				if (child != null)
				{
					PMRelease release = child.Releases[a.Release.Id];
					if (release != null)
					{
						PMCollection<PMRelease>.Remove(child.Releases, a.Release.Id);
						OnPMReleaseDeleted(new PMReleaseArgs(release));
					}
				}
			}
		}

		/// <summary>
		/// The document is refreshed before listeners hear of the cancellation.
		/// </summary>
		private void DocumentCheckedOutCancelled(object sender, EventArgs e)
		{
			if (e is XDocumentCheckedInOutArgs a && a.Document != null)
			{
				PMDocument document = Root.GetCachedPMDocument(a.Document.Id);
				if (document != null)
				{
					document.Update(PMObjectUpdateStyle.None);
					OnDocumentCheckedOutCancelled(document);
				}
			}
		}

		/// <summary>
		/// The document is found through the release's DocumentId. The check-out event fires even
		/// if that release is not in the document's collection.
		/// </summary>
		private void DocumentCheckedOut(object sender, EventArgs e)
		{
			if (e is XDocumentCheckedInOutArgs a && a.Release != null)
			{
				PMDocument document = Root.GetCachedPMDocument(a.Release.DocumentId);
				if (document != null)
				{
					PMRelease release = document.Releases[a.Release.Id];
					if (release != null)
						release.Update(PMObjectUpdateStyle.None);

					OnDocumentCheckOut(document);
				}
			}
		}

		/// <summary>
		/// Needs both the document and the release. The new release is added and announced before
		/// DocumentCheckIn, so listeners of the check-in already see it.
		/// </summary>
		private void DocumentCheckedIn(object sender, EventArgs e)
		{
			if (e is XDocumentCheckedInOutArgs a)
			{
				if (a.Document != null && a.Release != null)
				{
					PMDocument document = Root.GetCachedPMDocument(a.Document.Id);
					if (document != null)
					{
						// creates the new release
						PMRelease release = Root.CreatePMRelease(a.Release.Id, a.Document.Id);
						PMCollection<PMRelease>.Add(document.Releases, release);
						OnPMReleaseCreated(new PMReleaseArgs(release));

						OnDocumentCheckIn(document);
					}
				}
			}
		}
		#endregion

		#region Functions
		/// <summary>
		/// Pure lookup that never creates. It returns null for unknown ids, so callers skip work
		/// for folders the client has not loaded.
		/// </summary>
		public PMFolder GetChachedPMFolder(Guid folderId)
		{
			PMFolder pmFolder = null;
			lock (folderIndex)
			{
				if (folderIndex.ContainsKey(folderId))
					pmFolder = folderIndex[folderId];
			}

			return pmFolder;
		}

		public PMTrashFolder GetChachedPMTrashFolder(Guid folderId)
		{
			PMTrashFolder pmFolder = null;
			lock (trashFolderIndex)
			{
				if (trashFolderIndex.ContainsKey(folderId))
					pmFolder = trashFolderIndex[folderId];
			}

			return pmFolder;
		}

		/// <summary>
		/// Each DeleteChachedPM overload acts only when the object is still in its index. It
		/// removes the object, disposes it, and removes the server cache entry only when destroy is
		/// true. Calling it twice is harmless, because the second call finds nothing.
		/// </summary>
		private void DeleteChachedPM(PMTrashDocument document, bool destroy)
		{
			if (document == null)
				return;

			lock (trashDocumentIndex)
			{
				if (trashDocumentIndex.ContainsKey(document.Id))
				{
					trashDocumentIndex.Remove(document.Id);
					document.Dispose();

					if (destroy)
						Root.CacheManager.Remove(CacheType.Document, document.Id);
				}
			}
		}

		/// <summary>
		/// Holds the documentIndex lock while its releases take the releaseIndex lock. The folder
		/// overload adds the folderIndex lock outside that, and the trash overloads nest the
		/// trash-folder lock over the trash-document lock. Keeping that order in new code avoids
		/// lock-order deadlocks.
		/// </summary>
		private void DeleteChachedPM(PMDocument document, bool destroy)
		{
			if (document == null)
				return;

			lock (documentIndex)
			{
				if (documentIndex.ContainsKey(document.Id))
				{
					documentIndex.Remove(document.Id);
					document.Dispose();

					foreach (PMRelease release in document.Releases)
						DeleteChachedPM(release, destroy);

					if (destroy)
						Root.CacheManager.Remove(CacheType.Document, document.Id);
				}
			}
		}

		/// <summary>
		/// Only the release id is known, so every document's inner dictionary is scanned until one
		/// holds it. An inner dictionary left empty stays in releaseIndex.
		/// </summary>
		private void DeleteChachedPM(PMRelease release, bool destroy)
		{
			if (release == null)
				return;

			lock (releaseIndex)
			{
				Dictionary<Guid, PMRelease> releases = null;
				foreach (Dictionary<Guid, PMRelease> r in releaseIndex.Values)
					if (r.ContainsKey(release.Id)) { releases = r; break; }
				if (releases != null)
				{
					releases.Remove(release.Id);
					release.Dispose();

					if (destroy)
						Root.CacheManager.Remove(CacheType.Release, release.Id);
				}
			}
		}
		
		/// <summary>
		/// Recurses through the documents and subfolders, then clears both collections. The nested
		/// calls take the folderIndex lock again on the same thread, which is allowed because
		/// Monitor locks are reentrant.
		/// </summary>
		private void DeleteChachedPM(PMFolder folder, bool destroy)
		{
			if (folder == null) return;

			lock (folderIndex)
			{
				if (folderIndex.ContainsKey(folder.Id))
				{
					folderIndex.Remove(folder.Id);
					folder.Dispose();

					foreach (PMDocument child in folder.Documents)
						DeleteChachedPM(child, destroy);

					folder.Documents.Clear();

					foreach (PMFolder child in folder.Folders)
						DeleteChachedPM(child, destroy);

					folder.Folders.Clear();

					if (destroy)
						Root.CacheManager.Remove(CacheType.folder, folder.Id);
				}
			}
		}

		/// <summary>
		/// Trash counterpart of the folder overload. Its documents are purged from
		/// trashDocumentIndex and its subfolders from trashFolderIndex.
		/// </summary>
		private void DeleteChachedPM(PMTrashFolder folder, bool destroy)
		{
			if (folder == null) return;

			lock (trashFolderIndex)
			{
				if (trashFolderIndex.ContainsKey(folder.Id))
				{
					trashFolderIndex.Remove(folder.Id);
					folder.Dispose();

					foreach (PMTrashDocument child in folder.Documents)
						DeleteChachedPM(child, destroy);

					folder.Documents.Clear();

					foreach (PMTrashFolder child in folder.Folders)
						DeleteChachedPM(child, destroy);

					folder.Folders.Clear();

					if (destroy)
						Root.CacheManager.Remove(CacheType.folder, folder.Id);
				}

			}
		}

		/// <summary>
		/// Returns null when either the document level or the release level is missing.
		/// </summary>
		public PMRelease GetCachedRelease(Guid releaseId, Guid documentId)
		{
			PMRelease pmRelease = null;
			lock (releaseIndex)
			{
				if (releaseIndex.ContainsKey(documentId))
				{
					Dictionary<Guid, PMRelease> releases = releaseIndex[documentId];
					if (releases.ContainsKey(releaseId))
						pmRelease = releases[releaseId];
				}
			}

			return pmRelease;
		}

		public PMDocument GetCachedPMDocument(Guid documentId)
		{
			PMDocument document = null;
			lock (documentIndex)
			{
				if (documentIndex.ContainsKey(documentId))
					document = documentIndex[documentId];
			}

			return document;
		}

		public PMTrashDocument GetCachedPMTrashDocument(Guid documentId)
		{
			PMTrashDocument document = null;
			lock (trashDocumentIndex)
			{
				if (trashDocumentIndex.ContainsKey(documentId))
					document = trashDocumentIndex[documentId];
			}

			return document;
		}

		/// <summary>
		/// A get-or-create done under one lock, so two threads asking for the same id get the same
		/// instance. It only registers the object; callers put it into a folder's collection
		/// themselves.
		/// </summary>
		public PMDocument CreatePMDocument(Guid documentId)
		{
			PMDocument document;
			lock (documentIndex)
			{
				if (documentIndex.ContainsKey(documentId))
					document = documentIndex[documentId];
				else
				{
					document = new PMDocument(documentId);
					documentIndex.Add(documentId, document);
				}
			}

			return document;
		}

		public PMTrashDocument CreatePMTrashDocument(Guid documentId)
		{
			PMTrashDocument document;
			lock (trashDocumentIndex)
			{
				if (trashDocumentIndex.ContainsKey(documentId))
					document = trashDocumentIndex[documentId];
				else
				{
					document = new PMTrashDocument(documentId);
					trashDocumentIndex.Add(documentId, document);
				}
			}

			return document;
		}

		/// <summary>
		/// The first release of a document creates that document's inner dictionary, and later
		/// releases reuse it.
		/// </summary>
		public PMRelease CreatePMRelease(Guid releaseId, Guid documentId)
		{
			PMRelease pmRelease;
			lock (releaseIndex)
			{
				Dictionary<Guid, PMRelease> releases;
				if (releaseIndex.ContainsKey(documentId))
					releases = releaseIndex[documentId];
				else
				{
					releases = new Dictionary<Guid, PMRelease>();
					releaseIndex.Add(documentId, releases);
				}

				if (releases.ContainsKey(releaseId))
					pmRelease = releases[releaseId];
				else
				{
					pmRelease = new PMRelease(releaseId, documentId);
					releases.Add(releaseId, pmRelease);
				}
			}

			return pmRelease;
		}

		/// <summary>
		/// Keyed by group.Id, then peer.Id. The peer and group given on the first call are the ones
		/// kept; later calls return that member unchanged.
		/// </summary>
		public PMMember CreatePMMember(XPeer peer, PMGroup group)
		{
			PMMember member;
			lock (membersIndex)
			{
				Dictionary<Guid, PMMember> members;
				if (membersIndex.ContainsKey(group.Id))
					members = membersIndex[group.Id];
				else
				{
					members = new Dictionary<Guid, PMMember>();
					membersIndex.Add(group.Id, members);
				}

				if (members.ContainsKey(peer.Id))
					member = members[peer.Id];
				else
				{
					member = new PMMember(peer, group);
					members.Add(peer.Id, member);
				}
			}

			return member;
		}

		public PMGroup CreatePMGroup(Guid groupId)
		{
			PMGroup pmGroup;
			lock (groupIndex)
			{
				if (groupIndex.ContainsKey(groupId))
					pmGroup = groupIndex[groupId];
				else
				{
					pmGroup = new PMGroup(groupId);
					groupIndex.Add(groupId, pmGroup);
				}
			}
			return pmGroup;
		}

		/// <summary>
		/// Get-or-create by message id. The message handlers in this class build PMMessage objects
		/// directly, so this index only holds messages created through this method.
		/// </summary>
		public PMMessage CreatePMMessage(XInstantMessage message)
		{
			PMMessage pmMessage;
			lock (messageIndex)
			{
				if (messageIndex.ContainsKey(message.Id))
					pmMessage = messageIndex[message.Id];
				else
				{
					pmMessage = new PMMessage(message);
					messageIndex.Add(message.Id, pmMessage);
				}
			}
			return pmMessage;
		}

		/// <summary>
		/// parent is used only when the contact is first created. Later calls return the existing
		/// contact whatever parent they pass.
		/// </summary>
		public PMContact CreatePMContact(XPeer peer, object parent)
		{
			PMContact pmPeer;
			lock (contactIndex)
			{
				if (contactIndex.ContainsKey(peer.Id))
					pmPeer = contactIndex[peer.Id];
				else
				{
					pmPeer = new PMContact(peer.Id, parent);
					contactIndex.Add(peer.Id, pmPeer);
				}
			}
			return pmPeer;
		}

		public PMTrashFolder CreatePMTrashFolder(Guid folderId)
		{
			PMTrashFolder pmFolder;
			lock (trashFolderIndex)
			{
				if (trashFolderIndex.ContainsKey(folderId))
					pmFolder = trashFolderIndex[folderId];
				else
				{
					pmFolder = new PMTrashFolder(folderId);
					trashFolderIndex.Add(folderId, pmFolder);
				}
			}
			return pmFolder;
		}

		/// <summary>
		/// With backFolder true, every call returns a new instance that is not in folderIndex.
		/// GetChachedPMFolder cannot find it, and DeleteChachedPM for folders skips it.
		/// </summary>
		public PMFolder CreatePMFolder(Guid folderId, bool backFolder)
		{
			PMFolder pmFolder;
			if (backFolder)
			{
				pmFolder = new PMFolder(folderId, backFolder);
			}
			else
			{
				lock (folderIndex)
				{
					if (folderIndex.ContainsKey(folderId))
						pmFolder = folderIndex[folderId];
					else
					{
						pmFolder = new PMFolder(folderId, backFolder);
						folderIndex.Add(folderId, pmFolder);
					}
				}
			}
			return pmFolder;
		}
		#endregion

		public PMZalreTix(ClientObserver observer, IRemoteServer remoteServer, PromptFactory promptFactory)
		{
			// Stores the observer's Id as AppDomain data, so other code in the process can read it
			// with GetData and the same key.
			AppDomain.CurrentDomain.SetData("TOTO", observer.Id);

			if (observer == null) throw new ArgumentNullException("observer");
			if (promptFactory == null) throw new ArgumentNullException("promptFactory");
			if (remoteServer == null) throw new ArgumentNullException("remoteServer");

			this.observer = observer;
			this.remoteServer = remoteServer;
			this.promptFactory = promptFactory;

			// Messages
			this.observer.Subcribe2Event(EventType.PeerMessageReceived, MessageReceived);
			this.observer.Subcribe2Event(EventType.PeerMessageDeleted, MessageDeleted);
			this.observer.Subcribe2Event(EventType.PeerMessageSent, MessageSent);

			// Peers events
			this.observer.Subcribe2Event(EventType.PeerDeleted, PeerDeleted);
			this.observer.Subcribe2Event(EventType.PeerAcceptRemote, PeerAcceptRemote);
			this.observer.Subcribe2Event(EventType.PeerAcceptationRequest, PeerAcceptRequest);
			this.observer.Subcribe2Event(EventType.PeerCreatedOrModified, PeerCreatedOrModified);

			// Documents events
			this.observer.Subcribe2Event(EventType.Document_Indexed, new EventHandler(this.DocumentIndexed));

			// Groups event
			this.observer.Subcribe2Event(EventType.GroupMessageReceived, GroupMessageReceived);
			this.observer.Subcribe2Event(EventType.GroupCreated, GroupCreated);
			this.observer.Subcribe2Event(EventType.GroupDeleted, GroupDeleted);
			this.observer.Subcribe2Event(EventType.GroupStateChanged, GroupStateChanged);
			this.observer.Subcribe2Event(EventType.GroupPeerJoined, GroupPeerJoined);
			this.observer.Subcribe2Event(EventType.GroupPeerLeaved, GroupLeaved);
			this.observer.Subcribe2Event(EventType.GroupPeerRevoked, GroupPeerRevoked);
			this.observer.Subcribe2Event(EventType.GroupPeerUnrevoked, GroupPeerUnrevoked);
			this.observer.Subcribe2Event(EventType.GroupDelegationChanged, GroupDelegationChanged);
			this.observer.Subcribe2Event(EventType.GroupPeerJoinAsked, GroupPeerJoinAsked);
			this.observer.Subcribe2Event(EventType.GroupDataChanged, GroupDataChanged);

			// Folders
			this.Observer.Subcribe2Event(EventType.FolderCreatedOrModified, FolderCreatedOrModified);
			this.Observer.Subcribe2Event(EventType.FolderMoved, FolderMoved);
			this.Observer.Subcribe2Event(EventType.FolderDeleted, FolderDeleted);
			this.Observer.Subcribe2Event(EventType.FolderUndeleted, FolderUndeleted);
			this.Observer.Subcribe2Event(EventType.FolderDestroyed, FolderDestroyed);
			this.Observer.Subcribe2Event(EventType.FolderDataChanged, FolderDataChanged);

			this.Observer.Subcribe2Event(EventType.Document_ConflictsFound, DocumentConflictsFound);
			
			this.Observer.Subcribe2Event(EventType.DocumentCreatedOrModified, DocumentCreatedOrModified);
			this.Observer.Subcribe2Event(EventType.DocumentDeleted, DocumentDeleted);
			this.Observer.Subcribe2Event(EventType.DocumentUndeleted, DocumentUndeleted);
			this.Observer.Subcribe2Event(EventType.Document_Moved, DocumentMoved);
			this.Observer.Subcribe2Event(EventType.DocumentDataChanged, DocumentDataChanged);

			this.Observer.Subcribe2Event(EventType.DocumentDestroyed, DocumentDestroyed);

			this.Observer.Subcribe2Event(EventType.ReleaseReused, ReleaseReused);
			this.Observer.Subcribe2Event(EventType.ReleaseChanged, ReleaseChanged);
			this.Observer.Subcribe2Event(EventType.ReleaseDeleted, ReleaseDeleted);


			this.Observer.Subcribe2Event(EventType.DocumentCheckedIn, DocumentCheckedIn);
			this.Observer.Subcribe2Event(EventType.DocumentCheckedOutCancelled, DocumentCheckedOutCancelled);
			this.Observer.Subcribe2Event(EventType.DocumentCheckedOut, DocumentCheckedOut);
			this.Observer.Subcribe2Event(EventType.ProgressChanged, FileFragmentReceived);
			// Counts completed constructions for the whole process. Nothing in this class
			// decrements it.
			n++;
		}

		public static int n = 0;

		#region Pm List
		/// <summary>
		/// Created on first access, and refilled from PeerService whenever it is empty, so removing
		/// the last sent message makes the next read fetch the list from the server again. Sent
		/// messages are not filtered by IsDeleted.
		/// </summary>
		public PMMessagesCollection PMSentMessages
		{
			get
			{
				if (pmSentMsgs == null)
				{
					pmSentMsgs = new PMMessagesCollection();
				}
				if (pmSentMsgs.Count == 0)
				{
					IList<XInstantMessage> list = this.PeerService.GetSentMessages(PeerService.GetLocalPeer().Id);
					foreach (XInstantMessage message in list)
						pmSentMsgs.Add(new PMMessage(message));
				}
				return pmSentMsgs;
			}
		}

		/// <summary>
		/// Same reload-when-empty rule as the sent list, but messages marked IsDeleted are skipped.
		/// For example, three received messages with one deleted give a list of two.
		/// </summary>
		public PMMessagesCollection PMReceivedMessages
		{
			get
			{
				if (pmReceivedMsgs == null)
				{
					pmReceivedMsgs = new PMMessagesCollection();
				}
				if (pmReceivedMsgs.Count == 0)
				{
					IList<XInstantMessage> list = this.PeerService.GetReceivedMessages(PeerService.GetLocalPeer().Id);
					foreach (XInstantMessage message in list)
						if (message.IsDeleted == false)
							pmReceivedMsgs.Add(new PMMessage(message));
				}
				return pmReceivedMsgs;
			}
		}

		/// <summary>
		/// Loaded once with LoadItems(false) when first created. Unlike the message lists, an empty
		/// contact list is not reloaded.
		/// </summary>
		public PMContactsCollection PMContacts
		{
			get
			{
				if (pmContacts == null)
				{
					pmContacts = new PMContactsCollection();
					pmContacts.LoadItems(false);
				}
				return pmContacts;
			}
		}

		/// <summary>
		/// Created empty and never loaded here; the group handlers fill it as notifications arrive.
		/// </summary>
		public PMGroupsCollection PMGroups
		{
			get
			{
				if (pmGroups == null)
				{
					pmGroups = new PMGroupsCollection();
				}
				return pmGroups;
			}
		}
		#endregion

		/// <summary>
		/// Clears the server-side cache and the four lists. It neither unsubscribes the handlers
		/// nor clears the identity indexes, so UnRegisterEvents has to be called separately to stop
		/// further updates.
		/// </summary>
		public void Dispose()
		{
			this.CacheManager.ClearAll();
			if (pmGroups != null)
				pmGroups.Clear();
			if (pmContacts != null)
				pmContacts.Clear();
			if (pmSentMsgs != null)
				pmSentMsgs.Clear();
			if (pmReceivedMsgs != null)
				pmReceivedMsgs.Clear();
		}

		/// <summary>
		/// Detaches each handler the constructor attached. Each call passes a fresh delegate with
		/// the same target and method as the one subscribed, so removal depends on delegate
		/// equality, not on reference identity.
		/// </summary>
		public void UnRegisterEvents()
		{
			this.observer.Unsubcribe2Event(EventType.PeerMessageReceived, MessageReceived);
			this.observer.Unsubcribe2Event(EventType.PeerMessageDeleted, MessageDeleted);
			this.observer.Unsubcribe2Event(EventType.PeerMessageSent, MessageSent);
			this.observer.Unsubcribe2Event(EventType.PeerDeleted, PeerDeleted);
			this.observer.Unsubcribe2Event(EventType.PeerAcceptRemote, PeerAcceptRemote);
			this.observer.Unsubcribe2Event(EventType.PeerAcceptationRequest, PeerAcceptRequest);
			this.observer.Unsubcribe2Event(EventType.PeerCreatedOrModified, PeerCreatedOrModified);

			this.observer.Unsubcribe2Event(EventType.Document_Indexed, new EventHandler(this.DocumentIndexed));

			
			this.observer.Unsubcribe2Event(EventType.GroupMessageReceived, GroupMessageReceived);
			this.observer.Unsubcribe2Event(EventType.GroupCreated, GroupCreated);
			this.observer.Unsubcribe2Event(EventType.GroupDeleted, GroupDeleted);
			this.observer.Unsubcribe2Event(EventType.GroupStateChanged, GroupStateChanged);
			this.observer.Unsubcribe2Event(EventType.GroupDataChanged, GroupDataChanged);
			this.observer.Unsubcribe2Event(EventType.GroupPeerJoined, GroupPeerJoined);
			this.observer.Unsubcribe2Event(EventType.GroupPeerLeaved, GroupLeaved);
			this.observer.Unsubcribe2Event(EventType.GroupPeerRevoked, GroupPeerRevoked);
			this.observer.Unsubcribe2Event(EventType.GroupPeerUnrevoked, GroupPeerUnrevoked);
			this.observer.Unsubcribe2Event(EventType.GroupDelegationChanged, GroupDelegationChanged);
			this.observer.Unsubcribe2Event(EventType.GroupPeerJoinAsked, GroupPeerJoinAsked);

			// Folders
			this.Observer.Unsubcribe2Event(EventType.FolderCreatedOrModified, FolderCreatedOrModified);
			this.Observer.Unsubcribe2Event(EventType.FolderMoved, FolderMoved);
			this.Observer.Unsubcribe2Event(EventType.FolderDeleted, FolderDeleted);
			this.Observer.Unsubcribe2Event(EventType.FolderUndeleted, FolderUndeleted);
			this.Observer.Unsubcribe2Event(EventType.FolderDestroyed, FolderDestroyed);

			// Documents
			this.Observer.Unsubcribe2Event(EventType.Document_ConflictsFound, DocumentConflictsFound);
			this.Observer.Unsubcribe2Event(EventType.DocumentCreatedOrModified, DocumentCreatedOrModified);
			this.Observer.Unsubcribe2Event(EventType.DocumentDeleted, DocumentDeleted);
			this.Observer.Unsubcribe2Event(EventType.DocumentUndeleted, DocumentUndeleted);
			this.Observer.Unsubcribe2Event(EventType.Document_Moved, DocumentMoved);
			this.Observer.Unsubcribe2Event(EventType.DocumentDataChanged, DocumentDataChanged);
			this.Observer.Unsubcribe2Event(EventType.FolderDataChanged, FolderDataChanged);
			this.Observer.Unsubcribe2Event(EventType.DocumentDestroyed, DocumentDestroyed);
			this.Observer.Unsubcribe2Event(EventType.ReleaseReused, ReleaseReused);
			this.Observer.Unsubcribe2Event(EventType.ReleaseChanged, ReleaseChanged);
			this.Observer.Unsubcribe2Event(EventType.ReleaseDeleted, ReleaseDeleted);


			// Releases
			this.Observer.Unsubcribe2Event(EventType.DocumentCheckedIn, DocumentCheckedIn);
			this.Observer.Unsubcribe2Event(EventType.DocumentCheckedOutCancelled, DocumentCheckedOutCancelled);
			this.Observer.Unsubcribe2Event(EventType.DocumentCheckedOut, DocumentCheckedOut);
			this.Observer.Unsubcribe2Event(EventType.ProgressChanged, FileFragmentReceived);
		}
	}
}
