/*
 * Handles explorer items dropped from within the explorer itself. A drop onto a folder or group
 * moves the dragged items there through RightUILogic.MoveList, after warning about or confirming
 * moves that cross group boundaries. A drop onto any other node type is treated as a deletion
 * request. Dragging a group aborts with an ExplorerException.
 */
using System;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.CalneDex.Permissions;
using ZalreTixWinExplorer.Helper.Forms;
using SEInterfaces.UILogic;
using GalleNia.EZNamespaceExtensions;

namespace ZalreTixWinExplorer.Helper.DragDrop
{
	class OneExplorerDragDropHelper : DragDropHelper
	{
		public OneExplorerDragDropHelper(SEFolderNode seNode)
			: base(seNode)
		{
		}

		/// <summary>
		/// manage dragdrop management
		/// </summary>
		/// <param name="e"></param>
		protected override void DragDropFromInternal(NSEDragEventArgs e)
		{
			// Children holds the explorer items in the drag data; when it is null or empty, as
			// with files from outside, nothing is done.
			var dragged = e.Data.Children;
			bool sameGroup = false;
			string conflictDocuments = string.Empty;
			string incompleteDocuments = string.Empty;

			if (dragged != null && dragged.Length > 0)
			{
				// Create files and folder list
				var listOfIds = new System.Collections.Generic.List<Guid>();
				for (int i = 0; i < dragged.Length; i++)
				{
					NSEItem se_item = dragged[i];
					if (se_item is SEItemInterface)
						listOfIds.Add((se_item as SEItemInterface).Id);

					// A dragged group stops the whole drop by throwing before anything is moved.
					if (se_item is SEGroup)
					{
						var seGroup = (SEGroup) se_item;
						throw new ExplorerException(
							LocalizedString.Get("Message.cannot_move_to_anothergroup",
							                    new object[] {seGroup.RemoteGroup.Name}));
					}
					// sameGroup becomes true when a dragged folder lies outside the target's
					// group; the folder's invalid documents are then fetched, and the conflict and
					// incomplete lists are taken from them.
					if (se_item is SEFolder)
					{
						var seFolder = (SEFolder) se_item;
						// Folder is in another group
						if (seFolder.RemoteFolder.GroupId != GroupId)
						{
							sameGroup = true;
							SEInterfaces.UILogic.InvalidDocs invalidDocs =
								FolderUILogic.ContainsInvalidDoc(seFolder.Id);

							if (invalidDocs != null)
							{
								conflictDocuments = invalidDocs.Conflicts;
								incompleteDocuments = invalidDocs.Incompletes;
							}
						}
					}
					else if (se_item is SEDocument)
					{
						// A document from another group adds its name, on its own line, to
						// conflictDocuments when it is in conflict or not complete.
						var seDocument = (SEDocument) se_item;
						// Document is in another group                            
						if (seDocument.RemoteDocument.GroupId != GroupId)
						{
							sameGroup = true;
							if (seDocument.RemoteDocument.IsInConflict)
								conflictDocuments += seDocument.RemoteDocument.Name + "\n";
							if (!seDocument.RemoteDocument.IsComplete)
								conflictDocuments += seDocument.RemoteDocument.Name + "\n";
						}
					}
				}

				// Only folder and group targets accept moves; every other node type, such as a
				// recycle bin, sends the items to DeleteList.
				if (item.Type == ItemType.Folder || item.Type == ItemType.Group)
				{
					DialogResult dialogResult = DialogResult.OK;

					// For a drop across groups, any conflicts or incompletes show a message and
					// cancel the move; otherwise the user must confirm, and only OK or Yes lets
					// MoveList run.
					if (sameGroup)
					{
						dialogResult = DialogResult.Cancel;
						if (!string.IsNullOrEmpty(conflictDocuments))
							MessageBoxHelper.ShowMessage("Message.CopyContainsConflict", conflictDocuments);
						else if (!string.IsNullOrEmpty(incompleteDocuments))
							MessageBoxHelper.ShowMessage("Message.CopyContainsConflict", incompleteDocuments);
						else
							dialogResult = MessageBoxHelper.AskConfirm("Message.MoveOutsideGroup");
					}

					// DragDropMoveFolder and DragDropMoveDocument
					if (dialogResult == DialogResult.OK || dialogResult == DialogResult.Yes)
						remoteHelper.RightUILogic.MoveList(listOfIds, item.Id);
				}
				else
					DeleteList(dragged, e);
			}
		}

		/// <summary>
		/// Asks for confirmation, then deletes the dragged documents and folders through
		/// RightUILogic.DeleteList; other item types are left out of the id list.
		/// </summary>
		private void DeleteList(NSEItem[] dragged, NSEDragEventArgs e)
		{
			try
			{
				DialogResult answer =
					MessageBoxHelper.AskConfirm(IntPtr.Zero, "se_confirm_suppr_msg");
				if (answer == DialogResult.Yes || answer == DialogResult.OK)
				{
					var listOfIds = new System.Collections.Generic.List<Guid>();
					// Delete permission is checked up front only when a single item is dragged;
					// the failure text is a localized string keyed by the deletion right for that
					// item type.
					bool selectionForDelete = dragged.Length == 1;
					foreach (NSEItem se_item in dragged)
					{
						var item = se_item as SEItemInterface;
						if (item != null)
						{
							if (item.Type == ItemType.Document)
								listOfIds.Add(item.Id);
							else if (item.Type == ItemType.Folder)
								listOfIds.Add(item.Id);

							if (selectionForDelete)
							{
								Permission perm = PermissionService.GetPermission(item.Id);
								if (!perm.hasPerm(RightEnum.Delete))
								{
									throw new ExplorerException(
										string.Format(
											LocalizedString.Get(item.Type == ItemType.Document
											                    	? RightsEventCauses.RIGHT_DOCUMENT_DELETION.ToString()
											                    	: RightsEventCauses.RIGHT_FOLDER_DELETION.ToString())));
								}
							}
						}
					}

					remoteHelper.RightUILogic.DeleteList(e.HWnd, listOfIds);
				}
			}
			catch (RemotingException)
			{
				// Remoting errors keep their type; everything else, including the permission
				// ExplorerException thrown above, is rewrapped as an ExplorerException with the
				// same message.
				throw;
			}
			catch (Exception exception)
			{
				throw new ExplorerException(exception.Message, exception);
			}
		}
	}

}
