/*
 * Presents one stored folder record as a node in the client's PM tree and list views, and holds
 * static helpers for folder-level file operations. The constructor loads the folder from the
 * folder service, and most properties read straight from that record. Permission-based properties,
 * attribute checks and menus each ask the permission service about the local peer. Menu verbs go
 * through ExecuteVerb to tasks, views or the static helpers. Adding, pasting, archiving, deleting,
 * moving and creating items all call the root services, and the long-running imports and archives
 * run on BackgroundWorker threads that report to a Progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;

using Com.DrareNor.Common.Global;

using ZalreTix.Client.Commands;
using ZalreTix.Client.PM.Task;
using ZalreTix.Client.PM.Task.Common;
using ZalreTix.Client.UIAdapters;

using ZalreTix.Remote;
using ZalreTix.Remote.Dto;

using Windows;
namespace ZalreTix.Client.PM
{
	public class PMFolder : PMObject
	{
		/// <summary>
		/// Holds the most recent shell menu from NewItem, so that menu is still referenced while
		/// the user picks an item; a later NewItem call replaces it.
		/// </summary>
		private static SHContextMenu shCtxMenu = null;

		/// <summary>
		/// Counts nesting of AddFilesAndFoldersInternal. Because it is ThreadStatic, each worker
		/// thread has its own counter, so imports running on different threads do not change each
		/// other's depth.
		/// </summary>
		[ThreadStatic]
		private static int addDepth;

		public string GroupName
		{
			get
			{
				XGroup currentGroup = PMZalreTix.Root.GroupService.LoadGroupById(folder.GroupId);
				if (currentGroup != null)
					return currentGroup.Name;
				return string.Empty;
			}
		}

		public override int MaximumNameSize
		{
			get
			{
				PMFolder parentFolder = PMZalreTix.Root.GetChachedPMFolder(ParentId);
				if (parentFolder == null)
					return base.MaximumNameSize;
				// Caps a name so that the parent's path plus this name fit in 254 characters,
				// clamped at zero. For example, a parent path of 200 characters gives 54, and a
				// path of 260 gives 0. A folder with no cached parent falls back to the base
				// limit.
				int length = Math.Max(254 - parentFolder.FullPath.Length, 0);
				return length;
			}
		}

		public int ChildrenMaxNameSize
		{
			// Uses the same 254-character budget, but measures this folder's own path because it
			// applies to names created inside it.
			get { return Math.Max(254 - this.FullPath.Length, 0); }
		}

		private readonly PMDocumentsCollection documents;
		private readonly XFolder folder;
		private readonly PMFoldersCollection folders;
		private bool backFolder;
		private PMFolder parent;

		internal PMFolder( Guid folderId, bool backFolder)
		{
			this.backFolder = backFolder;
			this.folder = PMZalreTix.Root.FolderService.LoadFolderById(folderId);
			// Back folders never subscribe to Changed, so they do not raise change notifications.
			if (!this.backFolder)
				folder.Changed += folder_Changed;

			folders = new PMFoldersCollection(this);
			documents = new PMDocumentsCollection(this);
		}

		public PMFoldersCollection Folders
		{
			get { return folders; }
		}

		public PMDocumentsCollection Documents
		{
			get { return documents; }
		}

		public override Guid GroupId
		{
			get { return folder.GroupId; }
		}


		public Guid ParentFolderId
		{
			get { return folder.ParentFolder; }
		}

		public bool BackFolder
		{
			get { return backFolder; }
			set { backFolder = value; }
		}

		public bool IsEmpty
		{
			get { return Folders.Count == 0 && Documents.Count == 0; }
		}

		public DateTime DateCreate
		{
			get { return folder.DateCreate; }
		}

		public DateTime DateUpdate
		{
			get { return folder.DateUpdate; }
		}

		public PMFolder Parent
		{
			get
			{
				// Creates the parent once and caches it. A root folder, whose parent id is
				// Guid.Empty, returns null on every call.
				if (parent == null && ParentFolderId != Guid.Empty)
				{
					parent = PMZalreTix.Root.CreatePMFolder(ParentFolderId, false);
				}
				return parent;
			}
		}

		public override Guid ParentId
		{
			get { return ParentFolderId; }
		}

		public override bool IsDeleted
		{
			get { return folder.IsDeleted; }
		}

		#region IPMObject Members

		public override bool UseListGrouping
		{
			get { return true; }
		}

		public override string Description
		{
			get { return folder.Description; }
		}

		public override IXObject Object
		{
			get { return folder; }
		}

		public override string Name
		{
			get { return folder.Name; }
		}

		public override string RealName
		{
			get { return Name; }
		}

		public override PMIconInfo IconInfo
		{
			get
			{
				IconName normal = IconName.Folder;
				IconName addition = IconName.None;
				// A back folder always shows the back-folder icon with no overlay, even when
				// deleted. Only ordinary folders get the delete bullet.
				if (BackFolder)
					normal = IconName.BackFolder;
				else if (folder.IsDeleted)
					addition = IconName.BulletDelete;
				return new PMIconInfo(normal, addition);
			}
		}

		public override bool CanDelete
		{
			get
			{
				Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
				XPermission permission = PMZalreTix.Root.PermissionService.GetFolderPermission(Id, localPeerId);
				return permission.CanDelete;
			}
		}

		public override string InfoTip
		{
			get { return string.Empty; }
		}

		public override Guid Id
		{
			get { return folder.Id; }
		}

		public override bool Browsable
		{
			get
			{
				Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
				XPermission permission = PMZalreTix.Root.PermissionService.GetFolderPermission(Id, localPeerId);
				return permission.CanRead;
			}
		}

		public override string ListGroupName
		{
			get
			{
				if (BackFolder)
					return "parentFolder";
				else
					return "files_node";
			}
		}

		public override string FullPath
		{
			get { return folder.FullPath; }
		}

		public override bool IsFolder
		{
			get { return true; }
		}


		public override bool Rename(string newName)
		{
			bool result = false;
			try
			{
				// Passing null makes Trim throw; the catch below shows that error and the method
				// returns false.
				string correctName = newName.Trim();
				// The comparison ignores case, so a rename that only changes letter case skips the
				// duplicate check against sibling folders.
				if (!correctName.Equals(folder.Name, StringComparison.OrdinalIgnoreCase) &&
					PMZalreTix.Root.FolderService.FolderExists(correctName, folder.ParentFolder))
				{
					throw new Exception(LocalizedString.Get("Message.duplicate_dirname", correctName, folder.Name));
				}
				PMZalreTix.Root.FolderService.Rename(correctName, folder.Id);
				result = true;
			}
			catch (Exception ex)
			{
				PMZalreTix.Root.PromptFactory.ShowError(ex, false);
			}

			return result;
		}

		public override IEnumerable<string> GetListGroupingTypes()
		{
			// The first two keys match what ListGroupName returns for back folders and ordinary
			// folders.
			return new string[] { "parentFolder", "files_node", "file" };
		}

		public override bool SupportAttribute(SEItemAttribute attribute)
		{
			Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
			// Fetches the permission once, before the switch, even for attributes that do not use
			// it.
			XPermission permission = PMZalreTix.Root.PermissionService.GetFolderPermission(Id, localPeerId);
			switch (attribute)
			{
				case SEItemAttribute.SelectWithAll:
					return !backFolder;
				case SEItemAttribute.ExpandOnPopulate:
					return true;
				case SEItemAttribute.Browsable:
					return Browsable;
				case SEItemAttribute.SyncTreeViewOnDoubleClick:
					return true;
				case SEItemAttribute.CanRename:
					// Renaming needs write permission, and the folder service must also report
					// this folder as empty.
					return permission.CanWrite && PMZalreTix.Root.FolderService.IsEmpty(Id);
				case SEItemAttribute.CanMove:
				case SEItemAttribute.CanCopy:
					return !BackFolder && permission.CanRead;
				case SEItemAttribute.DropTarget:
					return permission.CanWrite;
				case SEItemAttribute.CanDelete:
					return !BackFolder && permission.CanDelete;
				case SEItemAttribute.ItemLocked:
					return PMZalreTix.Root.GroupService.IsLocked(GroupId);
				case SEItemAttribute.IsGroupItem:
					return true;
				default:
					return false;
			}
		}

		public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state)
		{
			// Verbs on folders whose group is not accepted are ignored without any message.
			if (!PMGroup.IsAccepted(folder.GroupId))
				return;

			switch (verb)
			{
				case PMMenuVerb.ShowCheckOutFiles:
				case PMMenuVerb.FileCheckOut:
					OnLoadView(ViewType.FileCheckOut);
					break;
				case PMMenuVerb.Delete:
					TaskPlayer.Register(FileFolderDeletingTask.CreateTask(GroupId, nodes));
					break;
				case PMMenuVerb.Paste:
					Paste(this);
					break;
				case PMMenuVerb.GroupProperties:
					OnLoadView(ViewType.DirectoryUpdateView);
					break;
				case PMMenuVerb.AddFiles:
					// A null selection, a selection of more than one node, or a non-folder node
					// shows an error instead of opening the file picker.
					if (nodes == null || nodes.Count > 1 || !(nodes[0] is PMFolder))
					{
						PMZalreTix.Root.PromptFactory.ShowError(new Exception("Error.OperationNotSupported"), false);
					}
					else
						AddFiles(nodes[0] as PMFolder);
					break;
				case PMMenuVerb.NewFolder:
					OnLoadView(ViewType.DirectoryCreateView);
					break;
				case PMMenuVerb.MarkAsRead:
					MarkAsRead(this);
					break;
				case PMMenuVerb.ForceFolderSynchronization:
					ForceFolderSynchronization(nodes);
					break;
				case PMMenuVerb.NewItem:
					NewItem(this);
					break;
				case PMMenuVerb.Refresh:					
					Update(PMObjectUpdateStyle.populate | PMObjectUpdateStyle.selectTreeNode);
					break;
			}
		}

		public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects)
		{

			Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
			XPermission permission = PMZalreTix.Root.PermissionService.GetFolderPermission(Id, localPeerId);
			// All returns true for an empty list, so fileSelected means no object other than a
			// folder is selected.
			bool fileSelected = objects.All(o => o is PMFolder);
			List<PMMenu> menus = new List<PMMenu>();
			// Back folders and folders in unaccepted groups get no menus at all. The permission
			// used for every entry below belongs to this folder, not to each selected object.
			if (BackFolder || !PMGroup.IsAccepted(folder.GroupId))
				return menus;
			PMMenu menu = new PMMenu("folder_refresh", "Menu.Refresh", string.Empty, PMMenuVerb.Refresh);
			menu.Enabled = objects.Count == 1;
			menus.Add(menu);
			// Properties, new folder, add files and paste are offered only for a single selection.
			if (objects.Count == 1)
			{
				menu = new PMMenu("folder_prop", "Menu.Modif.Dir", "Menu.Modif.Dir", PMMenuVerb.GroupProperties);
				menus.Add(menu);
				if (permission.CanWrite)
				{
					menu = new PMMenu("folder_new", "Menu.New.Dir", "Menu.New.Dir", PMMenuVerb.NewFolder);
					menus.Add(menu);

					menu = new PMMenu("folder_add_doc", "Menu.Add.File", "Menu.New.File", PMMenuVerb.AddFiles);
					menus.Add(menu);

					menu = new PMMenu("folder_paste", "Menu.Paste", PMMenuVerb.Paste);
					// Paste is enabled only when the clipboard holds file-drop data, which is the
					// same format Paste reads.
					IDataObject data = Clipboard.GetDataObject();
					if (data != null)
						menu.Enabled = data.GetDataPresent(DataFormats.FileDrop) && objects.Count == 1;
					menus.Add(menu);
				}
			}
			// Delete is offered for any selection size when this folder grants delete.
			if (permission.CanDelete)
			{
				menu = new PMMenu("folder_delete", "Menu.Del.Dir", "Menu.Del.Dir", PMMenuVerb.Delete);
				menus.Add(menu);
			}

			// Check-out listing requires exactly one selected object that is a folder.
			if (objects.Count == 1 && fileSelected)
			{
				menu = new PMMenu("folder_chk_out_file;grp_chk_out_file", "Menu.ChkOutFiles",
					"Menu.ChkOutFiles", PMMenuVerb.ShowCheckOutFiles);
				menus.Add(menu);
			}
			if (permission.CanWrite && objects.Count == 1)
			{
				menu = new PMMenu("folder_new_item", "Menu.NewItem", string.Empty, PMMenuVerb.NewItem);
				menus.Add(menu);
			}
			menu = new PMMenu("folder_mark_read", "Menu.MarkAsRead", string.Empty, PMMenuVerb.MarkAsRead);
			menu.Enabled = objects.Count == 1;
			menus.Add(menu);
			// Forced synchronization is offered for any number of selected objects, provided all
			// of them are folders.
			if (fileSelected)
			{
				menu = new PMMenu("folder_force_synchro", "Menu.ForceSynchro.Folder", string.Empty, PMMenuVerb.ForceFolderSynchronization);
				menus.Add(menu);
			}
			return menus;
		}

		public override IList<PMMenu> GetDynamicMenus(IList<IPMObject> objects)
		{
			return GetContextMenus(objects);
		}

		#endregion

		public override void Dispose()
		{
			// Removing a handler that was never added, as for back folders, has no effect in C#,
			// so this line is harmless for them.
			folder.Changed -= folder_Changed;
			Folders.UnRegisterEvents();
			Documents.UnRegisterEvents();
		}

		private void folder_Changed(object sender, DtoChangedArgs e)
		{
			// Forwards every record change to the root with no update style, so the root decides
			// how to refresh.
			PMZalreTix.Root.OnPMChanged(this, PMObjectUpdateStyle.None);
		}

		internal static void MarkAsRead(IPMObject folder)
		{
			if (folder != null)
			{
				PMZalreTix.Root.FolderService.MarkAsRead(folder.Id);
			}
		}

		internal static void ForceFolderSynchronization(IEnumerable<IPMObject> nodes)
		{
			// Keeps only folder and group-content nodes; other node kinds are dropped. The task is
			// registered even when no ids remain.
			List<Guid> selectedIds = nodes.Where( o => o is PMFolder || o is PMGroupContent).Select(o => o.Id).ToList();
			TaskPlayer.Register(AskForSynchronizationTask.CreateTask(selectedIds));
		}

		public static void Archive( List<Guid> guids, bool askQuestion, bool reverseButton, object state, string message, string nextAction)
		{
			// A null or empty id list returns before any prompt.
			if (guids == null || guids.Count == 0)
				return;
			bool result = true;
			string msgKey = string.IsNullOrEmpty(message) ? "Message.Confirm.Archive" : message;
			// When askQuestion is false, archiving starts without confirmation. With
			// reverseButton, the AskConfirm2 dialog must return 1 to proceed; otherwise AskConfirm
			// must return 0.
			if (askQuestion)
			{
				if (reverseButton)
					result = PMZalreTix.Root.PromptFactory.AskConfirm2(msgKey, null) == 1;
				else
					result = PMZalreTix.Root.PromptFactory.AskConfirm(msgKey, null) == 0;
			}

			if (result)
			{
				try
				{
					// A dialog result of 0 means the user picked a target .zip file; any other
					// result ends the archive quietly.
					FileBox fb = PMZalreTix.Root.PromptFactory.CreateSaveBox(".zip", "Title.Archive");
					if (fb.ShowDialog(state) == 0)
					{
						List<IXObject> fsos = new List<IXObject>();
						// Each id is tried first as a group, then as a folder, then as a document.
						// Ids that match none of these are skipped.
						foreach (Guid id in guids)
						{
							XGroup group = PMZalreTix.Root.GroupService.LoadGroupById(id);
							if (group != null)
								fsos.Add(group);
							else
							{
								XFolder folder = PMZalreTix.Root.FolderService.LoadFolderById(id);
								if (folder != null)
									fsos.Add(folder);
								else
								{
									XDocument document = PMZalreTix.Root.DocumentService.LoadDocumentById(id);
									if (document != null)
										fsos.Add(document);
								}
							}
						}

						if (fsos.Count > 0)
						{
							// The nextAction string travels with the progress in the worker state,
							// and archiveBGW_DoWork reads it once the zip is written.
							Progress progress = ProgressManager.Instance.FindOrCreateProgress();
							progress.Min = -1;
							progress.ProgressTitle = LocalizedString.Get("Message.ArchiveInProgress");
							ArchiveArgument archiveArg = new ArchiveArgument(fb.FileName, fsos,
								new ZalreTixPair<Progress, string>(progress, nextAction));

							BackgroundWorker archiveBGW = new BackgroundWorker();
							archiveBGW.DoWork += archiveBGW_DoWork;
							archiveBGW.RunWorkerAsync(archiveArg);
							archiveBGW.RunWorkerCompleted += archiveBGW_RunWorkerCompleted;
						}
					}
				}
				catch (Exception ex)
				{
					PMZalreTix.Root.PromptFactory.ShowError(ex, false);
				}
			}
		}

		//Display a context menu to create a new folder or document
		private static void NewItem(PMFolder folder)
		{
			// New shell items are created under the SE data folder, in temp, in a subfolder named
			// after the observer id.
			string shellPath = Path.Combine(PMZalreTix.Root.DataService.GetSEFolder(), "temp");
			shellPath = Path.Combine(shellPath, PMZalreTix.Root.Observer.Id.ToString());

			shCtxMenu = new SHContextMenu(shellPath, true);
			shCtxMenu.Tag = folder;
			shCtxMenu.ShellItemCreated += shMenu_ShellItemCreated;
			// A result of 0 disposes the menu at once. Otherwise the menu stays alive, and
			// shMenu_ShellItemCreated disposes it.
			if (shCtxMenu.ShowNewContextMenu(Cursor.Position.X, Cursor.Position.Y) == 0)
				shCtxMenu.Dispose();
		}

		/// <summary>
		/// After renaming the created file or folder, creates a document / folder
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void shMenu_ShellItemCreated(object sender, ShellItemCreatedArgs e)
		{
			lock (typeof(SHContextMenu))
			{
				SHContextMenu menu = sender as SHContextMenu;
				if (menu != null)
				{
					// Detaching and disposing first means each menu is handled by this method only
					// once.
					menu.ShellItemCreated -= shMenu_ShellItemCreated;
					menu.Dispose();
					string path = e.Path;
					string workingDir = string.Empty;
					// For a folder, the path is split into its containing directory and its bare
					// name. A document keeps its full path.
					if (!e.IsDocument)
					{
						DirectoryInfo di = new DirectoryInfo(e.Path);
						if (di.Parent != null)
							workingDir = di.Parent.FullName;
						path = di.Name;
					}

					try
					{
						PMFolder parentFolder = menu.Tag as PMFolder;
						if (parentFolder != null)
						{

							// The resolved name is only a proposal shown in the rename form; the
							// user's answer decides the final name.
							string correctName = PMZalreTix.Root.FolderService.ResolveCollusion(parentFolder.Id, path,
								!e.IsDocument);

							RenameBox rename = PMZalreTix.Root.PromptFactory.CreateRenameForm(correctName, (XFolder)parentFolder.Object, e.IsDocument);
							if (rename.ShowDialog(null) == 0)
							{
								// The confirmed name is rebuilt from the directory of the form's
								// full path plus the chosen file name.
								correctName = Path.Combine(Path.GetDirectoryName(rename.FullPath), rename.FileName);
								if (!correctName.Equals(path, StringComparison.OrdinalIgnoreCase))
								{
									if (e.IsDocument)
									{
										// The target file is made writable and deleted first, so
										// MoveTo does not fail because a file already exists
										// there.
										FileHelper.SetReadWrite(correctName);
										FileHelper.SecureFileDelete(correctName);
										FileInfo fi = new FileInfo(path);
										fi.MoveTo(correctName);
									}
									else
									{
										// Path.Combine returns correctName unchanged when it is
										// already rooted; otherwise the destination lies under the
										// working directory.
										string dest = Path.Combine(workingDir, correctName);
										FileHelper.SecureDirDelete(dest, false);

										DirectoryInfo dir = new DirectoryInfo(Path.Combine(workingDir, path));
										dir.MoveTo(dest);
									}

									// Errors while clearing the old location are ignored, so a
									// leftover temp item does not block adding the item.
									try
									{
										if (e.IsDocument)
											FileHelper.SecureFileDelete(path);
										else
											FileHelper.SecureDirDelete(Path.Combine(workingDir, path), false);
									}
									catch (Exception) { }
									path = correctName;
								}

								// Documents are added from their file path. Folders are added by
								// name with "-" as the second text argument.
								if (e.IsDocument)
									PMZalreTix.Root.FolderService.AddDocument(parentFolder.Id, path, "", "");
								else
									PMZalreTix.Root.FolderService.AddFolder(parentFolder.Id, path, "-", "");
							}
						}
					}
					catch (Exception ex)
					{
						PMZalreTix.Root.PromptFactory.ShowError(ex.Message);
					}
					finally
					{
						// The temp item is always removed, whether the add succeeded, failed or
						// was cancelled. After a rename, path holds the new name, so that renamed
						// copy is the one removed.
						try
						{
							if (e.IsDocument)
							{
								FileHelper.SetFilesReadWrite(path);
								FileHelper.SecureFileDelete(path);
							}
							else
							{
								FileHelper.SecureDirDelete(Path.Combine(workingDir, path), true);
							}
						}
						catch (Exception) { }
					}
				}
			}
		}

		/// <summary>
		/// Paste local files and/or directories
		/// </summary>
		/// <param name="folder"></param>
		public static void Paste(PMFolder folder)
		{

			if (folder == null)
				return;

			// Both a null clipboard object and a clipboard without file-drop data do nothing.
			IDataObject data = Clipboard.GetDataObject();
			if (data != null)
			{
				if (data.GetDataPresent(DataFormats.FileDrop))
				{
					string[] paths = data.GetData(DataFormats.FileDrop) as string[];

					if (paths != null && paths.Length > 0)
					{
						// The clipboard is cleared before the task is registered, so pasting again
						// does not add the same files twice.
						Clipboard.Clear();
						TaskPlayer.Register(FileFolderAddingTask.CreateTask(folder, paths));
					}
				}
			}
		}

		/// <summary>
		/// Asks for confirmation, then collects the selected documents and folders with their
		/// types. Nodes of any other kind are ignored.
		/// </summary>
		public static void Delete(Guid groupId, IList<IPMObject> nodes)
		{
			if (nodes != null)
			{

				List<ZalreTixPair<Guid, XObjectType>> ids = new List<ZalreTixPair<Guid, XObjectType>>();
				string message = null;
				// The confirmation text names the item for a single node and gives the count for
				// several.
				if (nodes.Count > 1)
					message = LocalizedString.Get("Message.Confirm.DestroyMultiple", nodes.Count);
				else if (nodes.Count == 1)
				{
					string objectName = nodes[0].Name;
					message = LocalizedString.Get("Message.Confirm.Destroy", objectName);
				}

				if (PMZalreTix.Root.PromptFactory.AskConfirm(message, null) == 0)
				{
					foreach (IPMObject node in nodes)
					{
						if (node is PMDocument)
							ids.Add(new ZalreTixPair<Guid, XObjectType>(node.Id, XObjectType.Document));
						else if (node is PMFolder)
							ids.Add(new ZalreTixPair<Guid, XObjectType>(node.Id, XObjectType.Folder));
					}
					if (ids.Count > 0)
					{
						// Only items that FindDeletableItems returns with an empty third value are
						// deleted, each with its own Delete call. The rest are skipped silently.
						var checkIds = PMZalreTix.Root.FolderService.FindDeletableItems(ids);
						foreach (var id in checkIds)
						{
							List<ZalreTixPair<Guid, XObjectType>> tempList = new List<ZalreTixPair<Guid, XObjectType>>();
							if (string.IsNullOrEmpty(id.Third))
							{
								tempList.Add(id);
								PMZalreTix.Root.FolderService.Delete(groupId, tempList);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies each item into the destination folder through CopyTo; it never moves the source
		/// item. Each id is tried as a document, then as a folder, and unknown ids are skipped.
		/// </summary>
		private static void MoveToAnotherGroup(IEnumerable<Guid> guids, XFolder destinationFolder)
		{
			foreach (Guid id in guids)
			{
				XDocument doc = PMZalreTix.Root.DocumentService.LoadDocumentById(id);
				if (doc != null)
				{
					try
					{
						PMZalreTix.Root.DocumentService.CopyTo(id, destinationFolder.Id);
					}
					catch (NotUniqueException)
					{
						// When the name already exists in the destination, the user can choose a
						// new name. Cancelling the form skips that item.
						RenameBox rb = PMZalreTix.Root.PromptFactory.CreateRenameForm(doc.FullPath, destinationFolder, true);
						rb.Text = LocalizedString.Get("Title.RenameCopy");
						rb.Message = LocalizedString.Get("Message.ShouldRenameDoc");
						if (rb.ShowDialog(null) == 0)
						{
							PMZalreTix.Root.DocumentService.CopyToWithNewName(id, destinationFolder.Id, rb.FileName);
						}
					}
				}
				else
				{
					XFolder folder = PMZalreTix.Root.FolderService.LoadFolderById(id);
					if (folder != null)
					{
						try
						{
							PMZalreTix.Root.FolderService.CopyTo(id, destinationFolder.Id);
						}
						catch (NotUniqueException)
						{
							RenameBox rb = PMZalreTix.Root.PromptFactory.CreateRenameForm(folder.FullPath, destinationFolder , true);
							rb.Text = LocalizedString.Get("Title.RenameCopy");
							rb.Message = LocalizedString.Get("Message.ShouldRenameDoc");
							if (rb.ShowDialog(null) == 0)
							{
								PMZalreTix.Root.FolderService.CopyToWithNewName(id, destinationFolder.Id, rb.FileName);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps each resolved id to a type tag and its parent id: the parent folder for a folder,
		/// or the containing folder for a document. grp comes from the first item that resolves,
		/// and stays null if none resolve.
		/// </summary>
		public static Dictionary<Guid, ZalreTixPair<string, Guid>> GetList(IList<Guid> listOfElements, out XGroup grp)
		{
			Dictionary<Guid, ZalreTixPair<string, Guid>> lDictonaryObj = new Dictionary<Guid, ZalreTixPair<string, Guid>> { };
			grp = null;
			// Ids must be distinct, because Dictionary.Add throws on a repeated key. Each id is
			// tried as a folder first, then as a document.
			for (int i = 0; i < listOfElements.Count; i++)
			{
				XFolder currentFolder = PMZalreTix.Root.FolderService.LoadFolderById(listOfElements[i]);
				if (currentFolder == null)
				{
					XDocument currentDoc = PMZalreTix.Root.DocumentService.LoadDocumentById(listOfElements[i]);
					if (currentDoc != null)
					{
						if (grp == null)
							grp = PMZalreTix.Root.GroupService.LoadGroupById(currentDoc.GroupId);
						lDictonaryObj.Add(currentDoc.Id, new ZalreTixPair<string, Guid>("Docume", currentDoc.FolderId));
					}
				}
				else
				{
					if (grp == null)
						grp = PMZalreTix.Root.GroupService.LoadGroupById(currentFolder.GroupId);
					lDictonaryObj.Add(currentFolder.Id, new ZalreTixPair<string, Guid>("Folder", currentFolder.ParentFolder));
				}
			}

			return lDictonaryObj;
		}

		public static void MoveItems(List<Guid> guids, XFolder destinationFolder, Guid groupId)
		{
			// Moving across groups goes through the per-item copy path. Moving within a group
			// sends a single MoveListTo call with the map from GetList.
			if (destinationFolder.GroupId != groupId)
			{
				MoveToAnotherGroup(guids, destinationFolder);
			}
			else
			{
				XGroup currentGroup;
				var dic = GetList(guids, out currentGroup);
				try
				{
					PMZalreTix.Root.FolderService.MoveListTo(groupId, destinationFolder.Id, dic);
				}
				catch (Exception ex)
				{
					PMZalreTix.Root.PromptFactory.ShowError(ex, false);
				}
			}
		}
		/// <summary>
		/// Carries the zip name, the resolved objects and an opaque state into the archive worker
		/// through RunWorkerAsync.
		/// </summary>
		private class ArchiveArgument
		{
			private readonly string fileName;
			private readonly List<IXObject> objects;
			private readonly object state;

			public ArchiveArgument(string fileName, List<IXObject> objects, object state)
			{
				this.fileName = fileName;
				this.state = state;
				this.objects = objects;
			}

			public string FileName
			{
				get { return fileName; }
			}

			public List<IXObject> Objects
			{
				get { return objects; }
			}

			public object State
			{
				get { return state; }
			}
		}

		private static void archiveBGW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
				PMZalreTix.Root.PromptFactory.ShowError(e.Error, false);
		}

		private static void archiveBGW_DoWork(object sender, DoWorkEventArgs e)
		{
			ArchiveArgument argument = e.Argument as ArchiveArgument;
			if (argument != null)
			{
				ZalreTixPair<Progress, string> progress = argument.State as ZalreTixPair<Progress, string>;
				try
				{
					if (progress != null)
						progress.First.Start(string.Empty);
					// The finally completes the progress even when archiving throws. That
					// exception then skips the destroy step and reaches RunWorkerCompleted.
					Archive(argument.FileName, argument.Objects);
				}
				finally
				{
					if (progress != null)
						progress.First.Complete("Label.Ok");
				}
				// With nextAction "destroy", the archived objects are destroyed after a successful
				// archive. The group id comes from the first object.
				if (progress != null && progress.Second == "destroy")
				{
					List<Guid> ids = new List<Guid>();
					Guid groupId = Guid.Empty;
					foreach (IXObject obj in argument.Objects)
					{
						if (groupId == Guid.Empty)
							groupId = obj.GroupId;
						ids.Add(obj.Id);
					}
					PMRecycleBin.Destroy(ids, groupId);
				}
			}
		}

		/// <summary>
		/// Builds two parallel lists, so dates[i] is the update time for paths[i], and writes them
		/// into the zip named by name.
		/// </summary>
		public static void Archive(string name, IEnumerable<IXObject> fsos)
		{
			List<string> paths = new List<string>();
			List<DateTime> dates = new List<DateTime>();
			foreach (IXObject fso in fsos)
				FindFilePaths(paths, dates, string.Empty, fso);
			FileHelper.CreateZipFile(paths, dates, name);
		}

		internal static void FindFilePaths(List<string> paths, List<DateTime> dates, string basePath, IXObject fso)
		{
			// A group is archived through its root folder, with "/" plus the group name as the
			// base path inside the archive.
			if (fso is XGroup)
			{
				XFolder fld = PMZalreTix.Root.FolderService.LoadFolderById(((XGroup)fso).RootFolderId);
				FindFilePaths(paths, dates, "/" + ((XGroup)fso).Name, fld);
			}
			else if (fso is XFolder)
			{
				IList<XDocument> docs = PMZalreTix.Root.FolderService.GetDocuments(fso.Id);
				foreach (XDocument doc in docs)
				{
					// Incomplete documents are left out. A complete document missing from disk is
					// saved there first, so the zip can read it.
					if (doc != null && doc.IsComplete)
					{
						if (!File.Exists(doc.FullPath))
							PMZalreTix.Root.DocumentService.SaveDocumentOnFileSystem(doc.Id);
						// Each entry is the local file path, a "|" separator, and its folder
						// inside the archive. For example, a.txt in group Team's root gives
						// "…a.txt|/Team", and b.txt in subfolder Sub gives "…b.txt|/Team/Sub".
						paths.Add(doc.FullPath + "|" + basePath);
						dates.Add(doc.DateUpdate);
					}
				}
				// Subfolders are walked depth first, and each level adds its own name to the base
				// path.
				IList<XFolder> flds = PMZalreTix.Root.FolderService.GetFolders(fso.Id);
				foreach (XFolder fld in flds)
				{
					if (fld != null)
						FindFilePaths(paths, dates, basePath + "/" + fld.Name, fld);
				}
			}
			else if (fso is XDocument)
			{
				XDocument doc = (XDocument)fso;
				if (doc.IsComplete)
				{
					if (!File.Exists(doc.FullPath))
						PMZalreTix.Root.DocumentService.SaveDocumentOnFileSystem(doc.Id);
					paths.Add(fso.FullPath + "|" + basePath);
					dates.Add(doc.DateUpdate);
				}
			}
		}

		internal static void AddFiles(PMFolder folder)
		{
			if (folder == null)
				return;

			try
			{
				SelectFileBox fb = PMZalreTix.Root.PromptFactory.CreateOpenFileBox(".*", null);
				fb.Multiselect = true;
				// Any result other than 0 means the user cancelled, and nothing is added.
				if (fb.ShowDialog(null) != 0)
					return;
				string[] names = fb.FileNames;
				TaskPlayer.Register(FileFolderAddingTask.CreateTask(folder, names));
			}
			catch (Exception ex)
			{
				PMZalreTix.Root.PromptFactory.ShowError(ex, false);
			}
		}

		public static void AddFilesAndFolders(PMFolder folder, IList<string> paths)
		{
			Progress progress = ProgressManager.Instance.FindOrCreateProgress(); ;
			try
			{
				// The progress maximum is the number of files and directories under the given
				// paths, with true passed as the recursion flag.
				int totalProgress = FileHelper.GetFilesAndDirectories(paths, true, FilesAndDirectoriesOptions.FilesAndDirectories).Count;
				progress.Min = 0;
				progress.Max = totalProgress;
				BackgroundWorker addFilesBW = new BackgroundWorker();
				addFilesBW.ProgressChanged += addFilesBW_ProgressChanged;
				addFilesBW.DoWork += addFilesBW_DoWork;
				addFilesBW.RunWorkerCompleted += addFilesBW_RunWorkerCompleted;
				addFilesBW.RunWorkerAsync(new ZalreTixTriplet<IList<string>, Guid, Progress>(paths, folder.Id, progress));
			}
			catch (Exception ex)
			{
				PMZalreTix.Root.PromptFactory.ShowError(ex, false);
			}
		}

		private static void addFilesBW_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{

		}

		private static void addFilesBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{

		}

		private static void addFilesBW_DoWork(object sender, DoWorkEventArgs e)
		{
			ZalreTixTriplet<IList<string>, Guid, Progress> arg = e.Argument as ZalreTixTriplet<IList<string>, Guid, Progress>;
			if (arg != null)
			{
				// Starts this progress and makes it the manager's current progress before the
				// import, which reads progress through the same manager.
				arg.Third.Start(LocalizedString.Get ("Label.Add"));
				ProgressManager.Instance.CurrentProgress = arg.Third;
				AddFilesAndFoldersInternal(arg.First, PMZalreTix.Root.FolderService.LoadFolderById( arg.Second) );
			}
		}

		private static void AddFilesAndFoldersInternal(IEnumerable<string> paths, IXObject parentFolder)
		{
			// Each recursion level fetches the current progress; only the outermost level
			// completes it in its finally.
			Progress progress = ProgressManager.Instance.FindOrCreateProgress();
			// This early return comes before addDepth is incremented, so there is nothing to undo.
			if (progress.Cancelled)
				return;
			// The loop's early returns on cancellation still run the finally, so each increment
			// here is matched by a decrement.
			addDepth++;
			try
			{
				foreach (string path in paths)
				{
					if (progress.Cancelled)
						return;
					System.Threading.Thread.Sleep(1000);//For the user to see the progress step.
					// For a directory, a folder is created first, then its files are imported into
					// it, then its subdirectories, one recursion for each group.
					if ((File.GetAttributes(path) & FileAttributes.Directory) != 0)
					{
						//If the user add a folder
						DirectoryInfo di = new DirectoryInfo(path);
						XFolder newFolder = PMZalreTix.Root.FolderService.AddFolder(parentFolder.Id, di.Name, di.Name,
						                                                            "-");
						if( newFolder == null )
							throw new Exception("Error.CannotCreateFolder " + di.Name);
						progress.Next(LocalizedString.Get("Label.AddFolder"), newFolder.Name);
						string[] filePaths = Directory.GetFiles(path, "*");
						if (filePaths.Length > 0)
							AddFilesAndFoldersInternal(filePaths, newFolder);
						string[] folderPaths = Directory.GetDirectories(path, "*");
						if (folderPaths.Length > 0)
							AddFilesAndFoldersInternal(folderPaths, newFolder);
					}
					else
					{
						// Each file is added with the localized baseline comment and the text
						// "properties".
						XDocument newDoc = PMZalreTix.Root.FolderService.AddDocument(parentFolder.Id, path, LocalizedString.Get("Message.BaseLineComment"), "properties");
						if ( newDoc == null)
							throw new Exception("Error.CannotCreateDoc " + path);
						progress.Next(LocalizedString.Get("Label.AddFile"), newDoc.Name);
					}
				}
			}
			catch (Exception ex)
			{
				// A nested call catches its own errors and marks the progress failed. Its caller
				// keeps looping over the remaining paths. Exceptions whose Data has the "normal"
				// key show only their message.
				if (ex is NotUniqueException)
				{
					PMZalreTix.Root.PromptFactory.ShowError(ex, false);
				}
				else
				{
					if (ex.Data.Contains("normal"))
						PMZalreTix.Root.PromptFactory.ShowError(ex.Message);
					else
						PMZalreTix.Root.PromptFactory.ShowError(ex, false);
				}
				progress.Failed(ex.Message);
			}
			finally
			{
				// Only the outermost level completes the progress. After that, the check-in prompt
				// appears only when the progress reports Completed.
				addDepth--;
				if (addDepth == 0)
					progress.Complete("Label.Completed");
			}
			//Ask for check in
			if (addDepth == 0 && progress.State == ProgressState.Completed)
				PMZalreTix.Root.PromptFactory.ShouldAsk("AskFor.CheckInConfirm", "AskFor.CheckInConfirm", "Message.CheckInConfirm", true);
		}
	}
}
