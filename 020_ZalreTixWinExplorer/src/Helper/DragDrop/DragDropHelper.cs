/*
 * Handles drag and drop onto an explorer node (a folder, group, recycle bin or history entry)
 * backed by remote services. Callers get an instance from CreateDragDropHelper, which wraps the
 * node and the shared SERemoteHelper. DragEnter and DragOver pick the effect from the modifier
 * keys. GetDataObject fills outgoing drag data with local file paths plus a marker format.
 * DragDrop uses that marker to send a drop either to the subclass's internal handling or to the
 * import of outside files. Every service property hands out the same remote helper, seen through a
 * different interface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.CalneDex.Permissions;
using ZalreTixWinExplorer.Helper.Forms;
using SEInterfaces.UILogic;
using GalleNia.EZNamespaceExtensions;
using static global::Windows.WindowsHelper;

namespace ZalreTixWinExplorer.Helper.DragDrop
{
	public enum DragDropType
	{
		Move,
		Copy,
		Link,
		Shortcut
	}

    public abstract class DragDropHelper
    {
        private static readonly bool dragDropInAction = false;
        protected SERemoteHelper remoteHelper;
        /// <summary>
        /// Node the helper acts for; its type decides how drops are routed and which Id is
        /// reported.
        /// </summary>
        protected SEFolderNode item;

        /// <summary>
        /// Called by DragDrop for every drop except on a history node, including drops from
        /// outside, so overrides must cope with data that carries no explorer items.
        /// </summary>
        protected abstract void DragDropFromInternal(NSEDragEventArgs e);

		public SEInterfaces.Remotable.IRemoteGlobalService GlobalService 
		{
			get {return remoteHelper;}	
		}

        public bool DragDropInAction
        {
            get { return dragDropInAction; }
        }

        /// <summary>
        /// Group of the wrapped node, compared against the group of dragged items to detect moves
        /// across groups.
        /// </summary>
        protected Guid GroupId
        {
            get { return item.RemoteGroup.Id; }
        }
        
        protected SEInterfaces.Remotable.IRemoteDocumentService DocumentService
        {
            get { return remoteHelper; }
        }
        
        protected SEInterfaces.Remotable.IRemotePeerService PeerService
        {
            get { return remoteHelper; }
        }
        
        protected SEInterfaces.Remotable.IRemoteFolderService FolderService
        {
            get { return remoteHelper; }
        }
        
        protected SEInterfaces.Remotable.IRemotePermissionManager PermissionService
        {
            get { return remoteHelper; }
        }
        
        protected IFolderLogic FolderUILogic
        {
            get { return remoteHelper.FolderUILogic; }
        }

		/// <summary>
		/// Protected, so instances come from CreateDragDropHelper; the remote helper is taken from
		/// the shared SERemoteHelper.Get().
		/// </summary>
		protected DragDropHelper(SEFolderNode seNode)
		{
			this.item = seNode;
			this.remoteHelper = SERemoteHelper.Get();
		}

        /// <summary>
        /// True when the item and the target folder share a group. The oid is looked up first as a
        /// document and, when none is found, as a folder, so it may name either.
        /// </summary>
        public bool IsMoveAllowed(Guid oid, Guid folderId)
        {
            SEInterfaces.Remotable.IRemoteDocument doc = DocumentService.LoadDocumentById(oid);
            Guid groupId;

            SEInterfaces.Remotable.IRemoteFolder targetFolder = FolderService.GetFolderById(folderId);
            Guid targetGroupId = targetFolder.GroupId;
			
            if (doc == null)
            {
                SEInterfaces.Remotable.IRemoteFolder folder = FolderService.GetFolderById(oid);
                groupId = folder.GroupId;
            }
            else
            {
                groupId = doc.GroupId;
            }
			
		    return targetGroupId == groupId;
        }

        /// <summary>
        /// Every node gets the same concrete helper, whatever its type.
        /// </summary>
        public static DragDropHelper CreateDragDropHelper(SEFolderNode seGroup)
        {
        	return new OneExplorerDragDropHelper(seGroup);
        }

		public void RefreshView()
		{
			item.RefreshView();
		}

        /// <summary>
        /// Only folders and groups have an Id here; any other node type makes the getter throw.
        /// </summary>
        public Guid Id 
        {
            get 
            { 
                if (item is SEFolder)
                    return ((SEFolder)item).Id;
                else if (item is SEGroup)
                    return ((SEGroup)item).Id;
                throw new ArgumentException("Item must be either a SEGroup or a SEFolder");
            }
        }

        /// <summary>
        /// Ctrl with Alt gives Link, Alt alone gives Move, and anything else, including no
        /// modifier, gives Copy.
        /// </summary>
        public void DragEnter(NSEDragEventArgs e)
		{
			if ((e.KeyState & (uint) CustomKeyState.MOD_CONTROL) != 0 &&
				(e.KeyState & (uint) CustomKeyState.MOD_ALT) != 0)
				e.Effect = DragDropEffects.Link;
			else
			if ((e.KeyState & (uint) CustomKeyState.MOD_ALT) != 0) // pour eviter alt-control
				e.Effect = DragDropEffects.Move;
			else
				e.Effect = DragDropEffects.Copy;
		}

		/// <summary>
		/// Repeats the DragEnter rule so the effect follows modifier keys pressed or released
		/// mid-drag.
		/// </summary>
		public void DragOver(NSEDragEventArgs e)
		{
			if ((e.KeyState & (uint) CustomKeyState.MOD_CONTROL) != 0 &&
				(e.KeyState & (uint) CustomKeyState.MOD_ALT) != 0)
				e.Effect = DragDropEffects.Link;
			else
			if ((e.KeyState & (uint) CustomKeyState.MOD_ALT) != 0) // pour eviter alt-control
				e.Effect = DragDropEffects.Move;
			else
				e.Effect = DragDropEffects.Copy;
		}

		/// <summary>
		/// Get standart and custom data objects
		/// </summary>
		/// <param name="e"></param>
		public virtual void GetDataObject(GetDataObjectEventArgs e)
		{
			try
			{
				IList<string> tabAllFiles = new List<string>();
				// Only nodes the user may consult are exported; others are skipped without notice,
				// and children that are not SEItemNode are ignored.
				foreach (NSEItem item in e.Children)
				{
					if (item is SEItemNode)
					{
						var clientItem = (SEItemNode) item;
						var perm = PermissionService.GetPermission(clientItem.Id);
						if (!perm.hasPerm(RightEnum.Consult))
							continue;

						// Documents and releases are exported by their local full path; when that
						// file is not yet on disk, SaveOnFS is asked to write it so the drop
						// target can read it.
						if (clientItem is SEDocument)
						{
							// Get filename
							string sLastFileName = ((SEDocument) clientItem).RemoteDocument.FullPath;

							// Add to filename list 
							tabAllFiles.Add(sLastFileName);

							// If file does not exist then save it.
							if (!File.Exists(sLastFileName))
								DocumentService.SaveOnFS(clientItem.Id);
						}
						else if (clientItem is SERelease)
						{
							// Get filename
							var sLastFileName = ((SERelease) clientItem).RemoteRelease.FullPath;

							// Add to filename list 
							tabAllFiles.Add(sLastFileName);

							// If file does not exist then save it.
							if (!File.Exists(sLastFileName))
								DocumentService.SaveOnFS(clientItem.Id);
						}
					}
				}
				// When no item qualified, nothing is set and the drag carries no file list.
				if (tabAllFiles.Count > 0)
				{
					e.DataObject.PreferredDropEffect = DragDropEffects.Move;
					e.DataObject.SetData(DataFormats.FileDrop, tabAllFiles.ToArray());
					// DragDrop checks for this extra format to recognise data coming from this
					// explorer and skip the external import for it.
					e.DataObject.SetData("ZalreTixWinExplorer", "1"); // Say that is a SE Object
				}
			}
			catch(RemotingException)
			{ 
			}
			catch (Exception ex)
			{
				// Remoting failures above are dropped without notice; any other error is shown to
				// the user instead of propagating.
				MessageBoxHelper.ShowError(ex);
			}
		}

		/// <summary>
		/// Drag drop management
		/// </summary>
		/// <param name="e"></param>
		public virtual void DragDrop(NSEDragEventArgs e)
		{
			if (item.Type != ItemType.History) // Drag drop from internal is disabled for history
				DragDropFromInternal(e);
			// Data without the explorer marker comes from outside, for example files from the
			// desktop, and is imported only onto folder, group, recycle bin or history nodes.
			if (!e.Data.GetDataPresent("ZalreTixWinExplorer"))
			{
				if (item.Type == ItemType.Folder || item.Type == ItemType.Group || item.Type == ItemType.RecycleBin ||
				    item.Type == ItemType.History)
					DragDropFromExternal(e);
			}
			// Reports the chosen effect back to the drag source.
			e.Data.PerformedDropEffect = e.Effect;
		}

		private void DragDropFromExternal(NSEDragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;

			var tabFiles = (e.Data.GetData(DataFormats.FileDrop) as string[]);
			if (tabFiles == null) return;

			// Folders and groups both receive the files through AddFilesAndFolders under the
			// node's Id.
			SEFolderNode destFolder = null;
			if (item is SEFolder)
			{
				destFolder = item as SEFolder;
			}
			else if (item is SEGroup)
			{
				destFolder = item as SEGroup;
			}
			if (destFolder != null)
				FolderUILogic.AddFilesAndFolders(e.HWnd, tabFiles, destFolder.Id);
			else if (item is SEHistory)
			{
                // On a history node the files become new versions of that item; BeginInvoke queues
                // the call on a worker thread so the drop returns without waiting.
                MethodInvoker invoker = () => DocumentUILogic.AddFilesAsNewVersions(item.Id, tabFiles, e.HWnd);
				invoker.BeginInvoke(null, null);
			}
			else
				MessageBox.Show(InternalWin32Window.FromHandle(e.HWnd), "**************************");
        }

        private IDocumentLogic DocumentUILogic
        {
            get { return remoteHelper.DocumentUILogic; }
        }
    }
}
