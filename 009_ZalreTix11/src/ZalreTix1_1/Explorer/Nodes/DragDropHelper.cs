/*
 * Drag-and-drop rules for folder and recycle-bin targets: the Enter and Over methods set
 * DragDropEffects while a drag hovers, and the DropFromInternal methods carry out a drop of
 * explorer nodes. Internal drags are read from the data object as a List<UIItemNode> stored under
 * that type's full name. A folder drop collects the dragged node Ids and passes them to
 * RightLogic.MoveList, after warning about conflicts or incomplete documents and confirming a move
 * that leaves its group. A bin drop passes the document and directory Ids to
 * RightLogic.DeleteList.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.UI.NextUI;
using System.Windows.Forms;
using ZalreTix1_1.Explorer.Nodes.Grp;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.UI;
using SEInterfaces.MsgBox;
using Com.EltaNex.Common.CalneDex.Permissions;
using UILogic;

namespace ZalreTix1_1.Explorer.Nodes
{
    public static class DragDropHelper
    {
        #region static members

        /// <summary>
        /// Moves the dragged items into the destination folder
        /// </summary>
        /// <param name="destNode">node destination</param>
        /// <param name="destObj">destination object</param>
        /// <param name="itemsDragged">dragged nodes</param>
        /// <param name="handle"></param>
        public static void FolderDropFromInternal(UIItemNode destNode, Com.EltaNex.Common.CalneDex.IFSObject destObj, IList<UIItemNode> itemsDragged, IntPtr handle) {
            // A null or empty drag does nothing.
            if (itemsDragged != null && itemsDragged.Count > 0) {
                List<Guid> li = new List<Guid>();
                bool bNeededGroupChange = false;
                string strConflicts = string.Empty;
                string strIncomplete = string.Empty;
                foreach (UIItemNode item in itemsDragged) {
                    // li both collects the Ids to move and filters duplicates, so a node dragged
                    // twice is examined and moved once.
                    if(li.Contains(item.Id) == false) {
                        // A FolderBinNode always counts as a group change; a directory or document
                        // counts only when its GroupId differs from destObj.MyGroup.Id.
                        if (item.NodeType == Com.EltaNex.UI.NodeType.FolderBinNode)
                        {
                            bNeededGroupChange = true;
                        } else if (item.NodeType == Com.EltaNex.UI.NodeType.DirectoryNode)
                        {
                            DirectoryNode dn = item as DirectoryNode;
                            if (dn.Folder.GroupId != destObj.MyGroup.Id)
                            {
                                bNeededGroupChange = true;
                                // For a directory, the conflict and incomplete lists come from
                                // ContainsInvalidDoc and are assigned, not appended.
                                SEInterfaces.UILogic.InvalidDocs p = ExplorerManager.FolderUILogic.ContainsInvalidDoc(dn.Folder.Id);
                                if (p != null)
                                {
                                    strConflicts = p.Conflicts;
                                    strIncomplete = p.Incompletes;
                                }
                            }
                        } else if (item.NodeType == Com.EltaNex.UI.NodeType.DocumentNode)
                        {
                            DocumentNode dn = item as DocumentNode;
                            if (dn.Document.GroupId != destObj.MyGroup.Id)
                            {
                                bNeededGroupChange = true;
                                if (dn.Document.IsInConflict)
                                    strConflicts += dn.Document.Name + "\n";
                                if (!dn.Document.IsComplete)
                                    strIncomplete += dn.Document.Name + "\n";
                            }
                        }
                        li.Add(item.Id);
                    }
                }
                // Conflicts are reported first, then incomplete items, and either one cancels the
                // whole move. Otherwise a group change needs a Yes answer. For example, two
                // documents already in the destination group move at once, with no prompt.
                if (bNeededGroupChange && strConflicts != string.Empty) {
                    MessageBoxHelper.Get().ShowAlert("Message.CopyContainsConflict", strConflicts);
                } else if (bNeededGroupChange && strIncomplete != string.Empty)
                {
                    MessageBoxHelper.Get().ShowAlert("Message.CopyContainsIncomplete", strIncomplete);
                }
                else
                {
                    if (bNeededGroupChange && MessageBoxHelper.Get().AskConfirm("Message.MoveOutsideGroup") != System.Windows.Forms.DialogResult.Yes)
                        return;
                    RightLogic.Get().MoveList(li, destObj.Id);
                }

            }
        }

        /// <summary>
        /// The effect starts at None and changes only for a group with access granted: external
        /// data is copied and internal nodes are moved. destination is not used.
        /// </summary>
        public static void FolderEnter(UIDragEventArgs e, IGroup grp, UIItemNode destination)
        {
            e.DragArgs.Effect = DragDropEffects.None;
            if (grp != null && grp.AccessGranted)
            {
                if (e.FromExternal(e.DragArgs.Data))
                    e.DragArgs.Effect = DragDropEffects.Copy;
                else
                    e.DragArgs.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// The bin accepts only internal drags, as Move, and only when its group has access
        /// granted.
        /// </summary>
        public static void RecycleBinEnter(UIDragEventArgs e, RecycleNode bin)
        {
            e.DragArgs.Effect = DragDropEffects.None;
            if (bin.Group != null && bin.Group.AccessGranted)
            {

                if (!e.FromExternal(e.DragArgs.Data))
                    e.DragArgs.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Only documents and directories are deleted; other node types are skipped, and DeleteList
        /// is not called when none remain. node is not used, and any exception is shown against
        /// handle.
        /// </summary>
        public static void BinDropFromInternal(RecycleNode node, IList<UIItemNode> children, IntPtr handle)
        {
            try
            {
                List<Guid> li = new List<Guid>();
                foreach (UIItemNode child in children)
                {
                    if (child.NodeType == Com.EltaNex.UI.NodeType.DocumentNode || child.NodeType == Com.EltaNex.UI.NodeType.DirectoryNode)
                    {
                        li.Add(child.Id);
                    }
                }
                if(li.Count > 0)
                    RightLogic.Get().DeleteList(handle, li);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(handle, ex, false);
            }
        }

        /// <summary>
        /// Adds to RecycleBinEnter a group check on the first dragged node only: its GroupId, taken
        /// from an IDocument or IFolder object, must equal the bin's group Id.
        /// </summary>
        public static void RecycleBinOver(UIDragEventArgs e, RecycleNode bin)
        {
            e.DragArgs.Effect = DragDropEffects.None;
            if (bin.Group != null && bin.Group.AccessGranted)
            {

                if (!e.FromExternal(e.DragArgs.Data))
                {
                    IList<UIItemNode> li = e.DragArgs.Data.GetData(typeof(List<UIItemNode>).FullName) as List<UIItemNode>;
                    if (li != null && li.Count > 0)
                    {
                        Guid grpOrigin = Guid.Empty;
                        if (li[0].Object is IDocument)
                            grpOrigin = (li[0].Object as IDocument).GroupId;
                        else if (li[0].Object is IFolder)
                            grpOrigin = (li[0].Object as IFolder).GroupId;
                            
                        if(bin.Group.Id == grpOrigin)
                            e.DragArgs.Effect = DragDropEffects.Move;
                    }
                }
            }
        }

        /// <summary>
        /// The local peer must have ReadObject permission on the destination before anything else
        /// is checked.
        /// </summary>
        public static void FolderOver(UIDragEventArgs e, IGroup grp, UIItemNode destination)
        {
            e.DragArgs.Effect = DragDropEffects.None;

            Permission p = PermissionManager.GetPermission(destination.Id, Com.EltaNex.Common.Global.Data.PeerId);
            if (!p.hasPerm(RightEnum.ReadObject))
                return;
            if (grp != null && grp.AccessGranted)
            {
                if (e.DragArgs.Data.GetDataPresent(typeof(List<UIItemNode>).FullName))
                {
                    List<UIItemNode> nodes = e.DragArgs.Data.GetData(typeof(List<UIItemNode>).FullName) as List<UIItemNode>;
                    if (nodes != null && nodes.Count > 0)
                    {
                        UIItemNode firstChild = nodes[0];

                        // Dropping into the folder that already holds the first dragged node is
                        // refused.
                        if(firstChild.Parent.Id == destination.Id)
                            return;

                        //Seeking in parents
                        UIItemNode itmNode = destination.Parent;
                        bool bRecurrenceDone = true;
                        do
                        {
                            foreach (UIItemNode dragged in nodes)
                            {
                                if(itmNode.Id == dragged.Id)
                                    return;
                            }

                            if(itmNode.SupportAttribute(UIItemAttribute.Paste) == false)
                                return;

                            itmNode = itmNode.Parent;
                            bRecurrenceDone = itmNode != null && itmNode.Object != null;
                        } while (bRecurrenceDone);

                        //Seeking in children
                        foreach (UIItemNode node in nodes)
                        {
                            // A dragged node cannot be dropped onto itself.
                            if (node.Id == destination.Id)
                                return;
                        }
                        

                        e.DragArgs.Effect = DragDropEffects.Move;
                    }
                }

                // External data is allowed as Move whenever the internal checks left the effect at
                // None.
                if (e.FromExternal(e.DragArgs.Data) && e.DragArgs.Effect == DragDropEffects.None)
                    e.DragArgs.Effect = DragDropEffects.Move;
            }
        }

        #endregion static members
    }
}
