/*
 * Provides the WinForms pieces for a tree of item nodes: a drag-and-drop data object, a bag that
 * links each item node to a TreeNode, and an image-list helper. ShellDataObject keeps a count of
 * the dropped files set by SetData, and uses it to hide the FileDrop format from GetFormats and
 * GetData when no files remain. Outside the shell's drag loop, its first FileDrop read with drops
 * enabled saves the dragged documents and releases into a temp folder. TreeNodeBag attaches to a
 * TreeNode through the node's Tag and Name, inserts children in sorted order, and repopulates them
 * with a mark-and-sweep pass. When called off the UI thread, it moves the work onto that thread
 * through Invoke or BeginInvoke. SEImageListHelper loads icons into an ImageList under keys
 * prefixed by icon type and stores composite keys for overlays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZalreTix.Client.PM;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using ZalreTix.Client.UIAdapters;
using System.Collections;
using ZalreTix.Common;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    /// <summary>
    /// ShellDataObject
    /// </summary>
    public class ShellDataObject : System.Windows.Forms.DataObject
    {
        /// <summary>
        ///     Get or Set a boolean for knowing if the TreeView has download the file to the FS 
        /// </summary>
        public bool Downloaded
        {
            get
            {
                return downloaded;
            }
            set
            {
                downloaded = value;
            }
        }

        /// <summary>
        /// Gets or sets the can drop into explorer.
        /// </summary>
        /// <value><c>true</c> if [can drop into explorer]; otherwise, <c>false</c>.</value>
        public bool CanDropIntoExplorer
        {
            get { return canDropIntoExplorer; }
            set { canDropIntoExplorer = value; }
        }
        
        /// <summary>
        /// Defaults to false, so GetData hands back the stored file list without saving anything
        /// until a caller enables dropping into the shell.
        /// </summary>
        private bool canDropIntoExplorer = false;

        /// <summary>
        /// Set in the finally block of GetData after the first save attempt, even a failed one, so
        /// later FileDrop reads do not save again unless the property is reset.
        /// </summary>
        bool downloaded = false;

        ///<summary>
        /// nbFileDrop
        ///</summary>
        private int nbFileDrop = 0;

        /// <summary>
        /// The count comes from the last string array given to SetData for FileDrop; GetFormats and
        /// both GetData overloads use it to hide that format when it is zero.
        /// </summary>
        private bool InternalContainsFileDrop()
        {
            return nbFileDrop > 0;
        }

        /// <summary>
        /// SetData
        /// </summary>
        /// <param name="format"></param>
        /// <param name="data"></param>
        public override void SetData(string format, object data)
        {
            // Only a FileDrop given as a string array is counted; any other format or data type
            // goes straight to the base class.
            if (format == DataFormats.FileDrop && data is string[])
            {
                // The old count shows a change from some files to none; an empty array when the
                // count was already zero is dropped without being stored.
                int pNbFiles = nbFileDrop;
                nbFileDrop = ((string[])data).Length;

                // Remove stuff in innerData if all files are removed
                if (pNbFiles > 0 && nbFileDrop == 0)
                {
                    // Reaches through reflection into DataObject's non-public innerData field,
                    // then that object's data field, to remove the FileDrop entry from its
                    // Hashtable; if any lookup fails, execution falls through and the empty array
                    // is stored by base.SetData.
                    System.Reflection.FieldInfo fi = typeof(System.Windows.Forms.DataObject).GetField("innerData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (fi != null)
                    {
                        object innvalue = fi.GetValue(this);
                        if (innvalue != null)
                        {
                            fi = innvalue.GetType().GetField("data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                            if (fi != null)
                            {
                                object o = fi.GetValue(innvalue);
                                if (o != null && o is Hashtable)
                                {
                                    ((Hashtable)o).Remove(format);
                                    // Returning here skips base.SetData, so the removed entry is
                                    // not written back as an empty array.
                                    return;
                                }
                            }
                        }
                    }
                }
                else if (nbFileDrop == 0)
                    return;
            }
            // Reached for other formats, for non-empty file lists, and when the reflection path
            // found no Hashtable.
            base.SetData(format, data);
        }

        /// <summary>
        /// GetFormats
        /// </summary>
        /// <param name="autoConvert"></param>
        /// <returns></returns>
        public override string[] GetFormats(bool autoConvert)
        {
            // Filters the base list so consumers that enumerate formats do not see FileDrop when
            // the count is zero.
            string[] formats = base.GetFormats(autoConvert);
            if (!InternalContainsFileDrop())
            {
                int i = Array.IndexOf(formats, DataFormats.FileDrop);
                if (i >= 0)
                {
                    // Rebuilds the array without index i; for example, {A, FileDrop, B} with i = 1
                    // copies A, then one element from index 2, giving {A, B}.
                    string[] pdesformats = new string[formats.Length - 1];
                    Array.Copy(formats, 0, pdesformats, 0, i);
                    Array.Copy(formats, i + 1, pdesformats, i, formats.Length - i - 1);
                    return pdesformats;
                }
            }
            return formats;
        }

        /// <summary>
        /// GetData
        /// </summary>
        /// <param name="format"></param>
        /// <param name="autoConvert"></param>
        /// <returns></returns>
        public override object GetData(string format, bool autoConvert)
        {
            // Matches the single-argument overload, so FileDrop reads as null from either path
            // when no files are counted.
            if (DataFormats.FileDrop == format && !InternalContainsFileDrop())
                return null;
            return base.GetData(format, autoConvert);
        }

        /// <summary>
        /// GetData
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public override object GetData(string format)
        {
            if (DataFormats.FileDrop == format && !InternalContainsFileDrop())
                return null;

            // The stored value is fetched before any saving, and this same object is what the
            // method returns afterward.
            object pResult = base.GetData(format);

            // If file drop to outside process insert SE.Client to 
            if (DataFormats.FileDrop == format && !InDragLoop() && !downloaded)
            {
                // With dropping disabled, the method returns early and the downloaded flag stays
                // false.
                if (canDropIntoExplorer == false)
                    return pResult;
                try
                {
                    // Saved files go under the "temp" subfolder of the folder returned by the data
                    // service.
                    string pSeRootFolder = PMZalreTix.Root.DataService.GetSEFolder();
                    //get current items from data object
                    List<IPMObject> items = base.GetData(typeof(List<IPMObject>).FullName) as List<IPMObject>;
                    // The dragged items are expected under the full type name of List<IPMObject>;
                    // if that entry is missing, nothing is saved, but downloaded still becomes
                    // true.
                    if (items != null)
                    {
                        foreach (IPMObject item in items)
                        {
                            if (item is PMDocument)
                            {
                                // A document is saved as its latest release under its RealName,
                                // then its last-update time is set to the document's DateUpdate.
                                string pFullPath = Path.Combine(Path.Combine(pSeRootFolder, "temp"), item.RealName);
                                PMZalreTix.Root.DocumentService.SaveLatestReleaseOnFS(item.Id, pFullPath, false);
                                Com.EltaNex.Common.ToolBox.FileHelper.SetSecureLastUpdateDate(pFullPath, ((PMDocument)item).DateUpdate);
                            }
                            else if (item is PMRelease)
                            {
                                // A release keeps the file-name part of its FullPath and gets its
                                // DateCreate as the last-update time; items of any other type are
                                // skipped.
                                string pFullPath = Path.Combine(Path.Combine(pSeRootFolder, "temp"), Path.GetFileName(((PMRelease)item).FullPath));
                                PMZalreTix.Root.DocumentService.SaveReleaseOnFS(item.Id, pFullPath, false);
                                Com.EltaNex.Common.ToolBox.FileHelper.SetSecureLastUpdateDate(pFullPath, ((PMRelease)item).DateCreate);
                            }
                        }
                    }
                }
                catch (Exception p)
                {
                    // Failures are only traced; the caller still receives pResult.
                    Trace.WriteLine("GetData: " + p);
                }
                finally
                {
                    // Set in finally so that a failed save is not retried on the next read in the
                    // same drag.
                    downloaded = true;
                }
            }
            return pResult;
        }

        private bool InDragLoop()
        {
            // Reads the "InShellDragLoop" entry and unboxes it as an int; a nonzero value means
            // the shell is still in its drag loop, so no files are saved yet.
            return (int)base.GetData("InShellDragLoop") != 0;
        }
    }
    /// <summary>
    /// TreeNodeBag
    /// </summary>
    public class TreeNodeBag : INodeBag, IDisposable, IComparable<TreeNodeBag>
    {
        /// <summary>
        /// Never null, enforced by the constructor; almost every member delegates to it.
        /// </summary>
        private readonly ISEItemNode itemNode;
        /// <summary>
        /// The last icon and overlay arguments that were applied, compared in LoadIconOverlay so
        /// that image keys are rebuilt only when they change.
        /// </summary>
        private IconArg m_picon;
        private IconArg m_poverlay;
        /// <summary>
        /// Set during PopulateNode and recomputed at its end from the child count, so a node with
        /// no children is reloaded on the next call.
        /// </summary>
        private bool populated;
        /// <summary>
        /// Null until the private AddNode attaches the bag; PopulateNode, ClearNodes and UpdateData
        /// return early while it or its TreeView is missing.
        /// </summary>
        private TreeNode treeNode;

        /// <summary>
        ///     Create a TreeNodeBag
        /// </summary>
        public TreeNodeBag(ISEItemNode itemNode)
        {
            if (itemNode == null) throw new ArgumentNullException("itemNode");
            this.itemNode = itemNode;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TreeNodeBag"/> is populated.
        /// </summary>
        /// <value><c>true</c> if populated; otherwise, <c>false</c>.</value>
        public bool Populated
        {
            get { return populated; }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TreeNodeBag"/> is obsolete.
        /// </summary>
        /// <value><c>true</c> if obsolete; otherwise, <c>false</c>.</value>
        public bool Obsolete { get => obsolete; set => obsolete = value; }

        /// <summary>
        ///     Get the itemNode wich is represented by this TreeNodeBag
        /// </summary>
        public ISEItemNode ItemNode
        {
            get { return itemNode; }
        }

        /// <summary>
        ///     Get the treenode bag treenode
        /// </summary>
        public TreeNode TreeNode
        {
            set { treeNode = value; }
            get { return treeNode; }
        }

        /// <summary>
        /// Gets the tree view.
        /// </summary>
        /// <value>The tree view.</value>
        private TreeView TreeView
        {
            get
            {
                if (treeNode != null)
                    return treeNode.TreeView;
                return null;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Occurs when [disposed].
        /// </summary>
        public event EventHandler Disposed;
        /// <summary>
        /// Used only as a mark during the sweep in PopulateNode.
        /// </summary>
        private bool obsolete;

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose only raises Disposed; the static Delete calls it after the node has been
            // removed from the tree.
            if (Disposed != null)
                Disposed(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        ///     Get the bags of the child TreeNodeBag if populated
        /// </summary>
        /// <returns></returns>
        public List<TreeNodeBag> Bags
        {
            get
            {
                // Returns the bags of the current child nodes whatever the populated flag says;
                // children whose Tag is not a TreeNodeBag are skipped.
                return treeNode.Nodes.Cast<TreeNode>().Select(node => node.Tag).OfType<TreeNodeBag>().ToList();
            }
        }

        /// <summary>
        /// Add the node.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="itemNode">The itemnode</param>
        /// <param name="style">The style.</param>
        public static void AddNode(TreeNode parent, ISEItemNode itemNode, PMAddItemStyle style)
        {
            // Passes false for expandParent.
            AddNode(parent, itemNode, style, false);
        }
        /// <summary>
        /// Add the node.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="itemNode">The itemnode</param>
        /// <param name="style">The style.</param>
        /// <param name="expandParent">if set to <c>true</c> [expand parent].</param>
        public static void AddNode(TreeNode parent, ISEItemNode itemNode, PMAddItemStyle style, bool expandParent)
        {
            // A null style always goes ahead; a style whose Target does not mention "tree" is
            // meant for another view and is ignored.
            if ((style != null) && !style.Target.Contains("tree"))
                return;

            // Detached parents and null items are skipped silently.
            if (parent == null || parent.TreeView == null || itemNode == null) return;
            if (parent.TreeView.InvokeRequired)
            {
                // Synchronous Invoke runs the add on the UI thread before returning, re-entering
                // through the three-argument overload.
                parent.TreeView.Invoke((MethodInvoker)delegate 
                {
                    TreeNodeBag.AddNode(parent, itemNode, style);
                });
            }
            else
            {
                // Searches only direct children by Key; the private overload sets each node's Name
                // to the item Key, which makes this the duplicate check.
                TreeNode[] itemNodeCollection = parent.Nodes.Find(itemNode.Key, false);
                if (itemNodeCollection.Length == 0)
                {
                    // New items go through the private overload, which picks a sorted position.
                    var node = new TreeNodeBag(itemNode);
                    AddNode(parent, node, style);
                }
                else
                {
                    // An existing node is refreshed instead of duplicated; clearing SelectedNode
                    // before setting it again makes the reassignment a real change, not a no-op,
                    // and PopulateNode(true) then reloads its children.
                    var existing = itemNodeCollection[0].Tag as TreeNodeBag;
                    if (existing != null)
                    {
                        existing.UpdateData();
                        if (style != null && style.SelectTreeNode)
                        {
                            if (itemNodeCollection[0].TreeView.SelectedNode == itemNodeCollection[0])
                                itemNodeCollection[0].TreeView.SelectedNode = null;
                            itemNodeCollection[0].TreeView.SelectedNode = itemNodeCollection[0];
                            existing.PopulateNode(true);
                        }
                    } 
                }
            }
        }

        /// <summary>
        /// Adds the node.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="treeNodeBag">The TreeNodeBag.</param>
        /// <param name="style">The style.</param>
        private static void AddNode(TreeNode parent, TreeNodeBag treeNodeBag, PMAddItemStyle style)
        {
            // Scans for the first bag that compares as 1 against the new one; nodes without a bag
            // are skipped but still counted. With children Alpha and Delta, Beta stops at i = 1
            // and is inserted between them. Without a break, position ends at Count and the node
            // is appended.
            int position = 0;
            for (int i = 0; i < parent.Nodes.Count; i++, position++)
            {
                TreeNodeBag currentnodebag = parent.Nodes[i].Tag as TreeNodeBag;
                if (currentnodebag == null) continue;
                if (currentnodebag.CompareTo(treeNodeBag) == 1)
                {
                    break;
                }
            }
            // The text is set from the name column; UpdateData sets it again just below.
            TreeNode treeNode = parent.Nodes.Insert(position, treeNodeBag.GetColumnValue(SEColumnType.Column_Name).ToString());

            // Links bag and node both ways, and the Key used as Name lets Find and ContainsKey
            // locate this node later.
            treeNodeBag.TreeNode = treeNode;
            treeNode.Tag = treeNodeBag;
            treeNode.Name = treeNodeBag.ItemNode.Key;

            // Called only after attaching, because UpdateData returns early while the bag has no
            // TreeView.
            treeNodeBag.UpdateData();
            if (style != null && style.SelectTreeNode)
            {
                // Children are loaded without forcing before the node is selected.
                treeNodeBag.PopulateNode(false);
                treeNode.TreeView.SelectedNode = treeNode;
            }
        }
        /// <summary>
        /// Populates the node.
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        public void PopulateNode(bool force)
        {
            // A bag that is not attached to a visible tree has nothing to populate.
            if (treeNode == null || ItemNode == null || treeNode.TreeView == null) return;
            if (treeNode.TreeView.InvokeRequired)
            {
                // Re-runs the whole method on the UI thread and waits for it.
                treeNode.TreeView.Invoke((MethodInvoker)delegate 
                {
                    this.PopulateNode(force);
                });
            }
            else
            {
                // The lock stops two populate passes on the same bag from overlapping, and
                // BeginUpdate holds repainting until the finally block calls EndUpdate.
                lock (this)
                {
                    treeNode.TreeView.BeginUpdate();
                    try
                    {
                        // Locked items keep their children as they are; the finally block still
                        // ends the update.
                        if (ItemNode.SupportAttribute(SEItemAttribute.ItemLocked)) return;
                        if (ItemNode.Browsable)
                        {

                            // Events are registered on every pass over a browsable item.
                            ItemNode.RegisterEvents();
                            // Forcing, or a node with no children, clears the flag so the children
                            // are fetched again.
                            if (force || treeNode.Nodes.Count == 0)
                            {
                                populated = false;
                            }

                            if (!populated)
                            {

                                populated = true;
                                var childs = ItemNode.GetTreeChildren(force);

                                if (childs != null && childs.Count > 0)
                                {
                                    //Set All Nodes to obsolete
                                    foreach (TreeNode currNode in treeNode.Nodes)
                                    {
                                        // Mark and sweep: every current bag is marked obsolete,
                                        // children that are returned again are unmarked below, and
                                        // the rest are deleted. With existing A and B and returned
                                        // B and C, B is updated, C is added and A is removed.
                                        TreeNodeBag currBag = currNode.Tag as TreeNodeBag;
                                        // If node is different, set to true
                                        if (currBag != null)
                                            currBag.Obsolete = true;
                                    }

                                    foreach (ISEItemNode child in childs)
                                    {
                                        if (treeNode.Nodes.ContainsKey(child.Key))
                                        {
                                            TreeNodeBag childBag = treeNode.Nodes[child.Key].Tag as TreeNodeBag;
                                            if (childBag != null)
                                            {
                                                childBag.UpdateData();
                                                childBag.Obsolete = false;
                                            }
                                        }
                                        else
                                            AddNode(treeNode, child, null);
                                    }

                                    // A snapshot is taken because Delete removes nodes from the
                                    // collection being walked.
                                    foreach (TreeNode currNode in treeNode.Nodes.Cast<TreeNode>().ToList())
                                    {
                                        TreeNodeBag currBag = currNode.Tag as TreeNodeBag;
                                        if (currBag != null && currBag.Obsolete)
                                            Delete(currNode);
                                    }
                                }
                                else
                                {
                                    // An empty or null child list clears all existing children.
                                    populated = false;
                                    ClearNodes();
                                }

                            }
                            // Recomputed from the real child count, so an empty node stays
                            // unpopulated; a non-browsable item has its children cleared instead.
                            populated = (TreeNode.Nodes.Count > 0);
                        }
                        else
                            if (TreeNode.Nodes.Count > 0) ClearNodes();

                        // Children of an item with ExpandChildren are populated without forcing,
                        // and each child applies the same rule to its own children.
                        if (ItemNode.SupportAttribute(SEItemAttribute.ExpandChildren))
                        {
                            foreach (TreeNode node in treeNode.Nodes)
                            {
                                TreeNodeBag iNodeBag = node.Tag as TreeNodeBag;
                                if (iNodeBag != null)
                                    iNodeBag.PopulateNode(false);
                            }
                        }
                    }
                    catch { }
                    finally
                    {
                        // Runs on every exit path, including the early return for locked items.
                        treeNode.TreeView.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        ///     Delete
        /// </summary>
        public void Delete()
        {
            // Marshals onto the UI thread when needed, then removes this bag's node and its
            // subtree; errors are only traced.
            try
            {
                if ((treeNode != null) && (treeNode.TreeView != null) && (treeNode.TreeView.InvokeRequired))
                {
                    MethodInvoker method = () => Delete();
                    treeNode.TreeView.Invoke(method);
                }
                else
                {
                    Delete(treeNode);
                }

            }
            catch (Exception p)
            {
                System.Diagnostics.Trace.WriteLine(p);
            }
        }

        /// <summary>
        /// Clears the nodes.
        /// </summary>
        public void ClearNodes()
        {
            // Returns when the bag is not attached; otherwise it removes every child subtree but
            // keeps this node.
            if (treeNode == null) return;
            else if (treeNode.TreeView.InvokeRequired)
            {
                treeNode.TreeView.Invoke((MethodInvoker)ClearNodes);
            }
            else
            {
                // A snapshot list allows Delete to remove nodes while the loop runs.
                foreach (TreeNode node in treeNode.Nodes.Cast<TreeNode>().ToList())
                {
                    Delete(node);
                }
            }
        }

        /// <summary>
        ///     Delete internal
        /// </summary>
        /// <param name="node"></param>
        private static void Delete(TreeNode node)
        {
            // Works depth-first: child bags are deleted first, then the node is removed if it is
            // still in a tree, then Disposed is raised. Nodes whose Tag is not a TreeNodeBag are
            // left in place with their subtrees.
            if (node == null) return;
            TreeNodeBag itemNode = node.Tag as TreeNodeBag;
            if (itemNode == null) return;
            foreach (TreeNode childnode in node.Nodes.Cast<TreeNode>().ToList())
            {
                Delete(childnode);
            }
            if (itemNode.TreeNode != null && itemNode.TreeNode.TreeView != null)
                itemNode.TreeNode.Remove();
            itemNode.Dispose();
        }

        /// <summary>
        /// Invokes the specified invoker.
        /// </summary>
        /// <param name="invoker">The invoker.</param>
        /// <param name="method">The method.</param>
        /// <param name="async">if set to <c>true</c> [async].</param>
        private static void Invoke(Control invoker, Delegate method, bool async)
        {
            // When no marshaling is needed, the delegate's method is run through reflection with a
            // null target and no arguments.
            if (invoker.InvokeRequired)
            {
                if (async) invoker.Invoke(method);
                else invoker.Invoke(method);
            }
            else
                method.Method.Invoke(null, null);
        }

        /// <summary>
        /// Get the Context menus
        /// </summary>
        public IList<PMMenu> GetContextMenus(IList<ISEItemNode> nodes)
        {
            return this.itemNode.GetContextMenus(nodes);
        }

        /// <summary>
        /// Gets the colum 1 value.
        /// </summary>
        public Object GetColumnValue(SEColumnType columnType)
        {
            // Both this method and UpdateData read the display values through the item node's
            // GetColmunValue.
            return itemNode.GetColmunValue(columnType);
        }

        /// <summary>
        /// Updates the data.
        /// </summary>
        public void UpdateData()
        {
            try
            {
                // Nothing can be updated until the bag is attached to a tree.
                if (TreeView == null) return;

                if (this.TreeView.InvokeRequired)
                {
                    // From another thread, BeginInvoke queues the update on the UI thread and
                    // returns at once, so the change shows up later.
                    MethodInvoker method = this.UpdateData;
                    if (TreeView.InvokeRequired)
                    {
                        TreeView.BeginInvoke(method);
                        return;
                    }
                }

                // Locked items keep their current icon, text and color.
                if (ItemNode.SupportAttribute(SEItemAttribute.ItemLocked)) return; // Do not update etc
                // The icon is resolved first, then the text and tooltip come from the item node.
                LoadIconOverlay();
                this.treeNode.Text = ItemNode.GetColmunValue(SEColumnType.Column_Name).ToString();
                this.treeNode.ToolTipText = this.ItemNode.ToolTipText;
                // Color is taken from the item only when its font style can change, and it is
                // assigned only when it differs.
                if (ItemNode.FontStyleIsChangeable)
                {
                    if (treeNode.ForeColor != ItemNode.ForeColor)
                        treeNode.ForeColor = ItemNode.ForeColor;
                }
            }
            catch (Exception p)
            {
                Trace.WriteLine(p.ToString());
            }
        }

        /// <summary>
        /// Reloads this instance.
        /// </summary>
        public void Reload()
        {
            // Refreshes this node's own display, forces a reload of its children, then reloads the
            // right pane through SetCurrentNode if this node is the owning SETreeView's current
            // node.
            UpdateData();
            PopulateNode(true);
            SETreeView setv = this.TreeView.Tag as SETreeView;
            if (setv != null)
            {
                if (setv.CurrentNode == this.TreeNode)
                    setv.SetCurrentNode(this.TreeNode, true, true);
            }
        }

        /// <summary>
        /// Loads the view.
        /// </summary>
        /// <param name="e">The <see cref="ZalreTix.Client.UIAdapters.WinForms.LoadViewEventArgs"/> instance containing the event data.</param>
        public void LoadView(LoadViewEventArgs e)
        {
            // The SETreeView is found through the TreeView's Tag; the right pane is refreshed for
            // this bag with the requested view name.
            SETreeView etv = this.TreeView.Tag as SETreeView;
            if (etv != null)
            {
                etv.RefreshRightPane(this, e.ViewName, true);
            }
        }

        private void LoadIconOverlay()
        {
            // The item node fills both arguments; the overlay starts with an empty-string
            // argument.
            var icon = new IconArg();
            var overLay = new IconArg(string.Empty);
            this.itemNode.GetIconAndOverLay(icon, overLay);
            // Image keys are rebuilt only when the pair differs from the last applied pair by
            // IconArg's inequality operator.
            if (icon != this.m_picon || overLay != this.m_poverlay)
            {
                // AddIcon returns an empty key when nothing could be resolved; a non-empty overlay
                // key turns the base key into a composite overlay key.
                string key = SEImageListHelper.AddIcon(icon, this.TreeView.ImageList);
                string overLayKey = SEImageListHelper.AddIcon(overLay, this.TreeView.ImageList);
                if (!string.IsNullOrEmpty(overLayKey))
                    key = SEImageListHelper.SetOverlay(key, overLayKey, this.TreeView.ImageList);
                // The image is set only for a non-empty key that differs from the current one, and
                // the same key is used for the selected state.
                if (!string.IsNullOrEmpty(key))
                    if (key != treeNode.ImageKey)
                    {
                        treeNode.ImageKey = key;
                        treeNode.SelectedImageKey = key;
                    }

                // Stored after the update so the next call can compare against them.
                m_picon = icon;
                m_poverlay = overLay;
            }
        }

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public int CompareTo(TreeNodeBag other)
        {
            // RecycleBin always sorts after other bags: it returns 1 when it is this bag and -1
            // when it is the other, and a null other also sorts after this one. All other items
            // use culture-sensitive string comparison of Name.
            if (this.ItemNode.NodeType == SEItemNodeType.RecycleBin) return 1;
            if (other == null || other.ItemNode == null) return -1;
            if (other.ItemNode.NodeType == SEItemNodeType.RecycleBin) return -1;
            return this.ItemNode.Name.CompareTo(other.ItemNode.Name);
        }


    }

    /// <summary>
    /// Loads icons into any ImageList under keys built from the icon type and argument, so each
    /// image is loaded once per list, and combines base and overlay images under composite keys.
    /// </summary>
    public class SEImageListHelper
    {
        /// <summary>
        /// A shared list created on the first read of ImageList.
        /// </summary>
        private static ImageList imageList = null;

        /// <summary>
        /// Gets the image list.
        /// </summary>
        /// <value>The image list.</value>
        public static ImageList ImageList
        {
            get
            {
                // Double-checked locking on the type object creates one 16x16, 32-bit list even
                // when several threads read it at once.
                if (imageList == null)
                    lock (typeof(SEImageListHelper))
                    {
                        if (imageList == null)
                        {
                            imageList = new ImageList();
                            imageList.ImageSize = new Size(16, 16);
                            imageList.ColorDepth = ColorDepth.Depth32Bit;
                            imageList.TransparentColor = Color.Transparent;
                        }
                    }
                return imageList;
            }
        }

        /// <summary>
        /// Adds the icon.
        /// </summary>
        /// <param name="iconArgs">The icon args <see cref="IconArg"/>.</param>
        /// <returns></returns>
        public static string AddIcon(IconArg iconArgs, ImageList imgList)
        {
            // An empty result means no image: a null list, a null argument or an unknown icon type
            // all return it.
            string result = string.Empty;
            if (imgList == null) return result;

            if (iconArgs.Argument != null)
            {
                switch (iconArgs.IconType)
                {
                    // The argument must parse as an int shell icon index; "3" gives the key
                    // "system_3", and the large or small shell icon is chosen by whether the list
                    // is wider than 16 pixels.
                    case SEIconType.SystemIcon:
                        string iconIndex = iconArgs.Argument.ToString();
                        int index;
                        if (!string.IsNullOrEmpty(iconIndex) && int.TryParse(iconIndex, out index))
                        {
                            result = "system_" + iconIndex;
                            if (!imgList.Images.ContainsKey(result))
                            {
                                System.Drawing.Icon largeIcon;
                                System.Drawing.Icon smallIcon;
                                global::Windows.FileAssociationHelper.GetShellIcons(index, out largeIcon, out smallIcon);
                                if (imgList.ImageSize.Width > 16)
                                    imgList.Images.Add(result, largeIcon);
                                else
                                    imgList.Images.Add(result, smallIcon);
                            }
                        }
                        break;
                    // The argument is a path relative to the executing assembly's folder; the key
                    // is returned even if the file is missing, in which case no image is added.
                    case SEIconType.IconFile:
                        iconIndex = iconArgs.Argument.ToString();
                        if (!string.IsNullOrEmpty(iconIndex))
                        {
                            result = "IconFile_" + iconIndex;
                            if (!imgList.Images.ContainsKey(result))
                            {
                                var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                                path = Path.Combine(path, iconArgs.Argument.ToString());
                                if (File.Exists(path))
                                {
                                    var icon = new System.Drawing.Icon(path, imgList.ImageSize);
                                    imgList.Images.Add(result, icon);
                                }
                            }
                        }
                        break;
                    // An empty extension gets ".afg" as its key suffix; icons are large when the
                    // list is wider than 16 pixels.
                    case SEIconType.Extension:
                        iconIndex = iconArgs.Argument.ToString();
                        if (string.IsNullOrEmpty(iconIndex)) iconIndex = ".afg";
                        if (!string.IsNullOrEmpty(iconIndex))
                        {
                            result = "EXT_" + iconIndex;
                            if (!imgList.Images.ContainsKey(result))
                            {
                                var iconSizeType = Com.EltaNex.UI.ImageHelper.IconSize.Small;
                                if (imgList.ImageSize.Width > 16)
                                    iconSizeType = Com.EltaNex.UI.ImageHelper.IconSize.Large;
                                var icon = Com.EltaNex.UI.ImageHelper.GetIconOfFileExt(iconArgs.Argument.ToString(), iconSizeType);
                                imgList.Images.Add(result, icon);
                            }
                        }
                        break;
                    // Embedded bitmaps are scaled to the list's image size, and embedded icons are
                    // loaded as they are; a null image is not added, but its key is still
                    // returned.
                    case SEIconType.EmbededBitmap:
                    case SEIconType.EmbededIcon:
                        iconIndex = iconArgs.Argument.ToString();
                        if (!string.IsNullOrEmpty(iconIndex))
                        {
                            if (iconArgs.IconType == SEIconType.EmbededBitmap)
                            {
                                result = "eBitmap_" + iconIndex;
                                if (!imgList.Images.ContainsKey(result))
                                {
                                    var bitmap = Com.EltaNex.UI.ImageHelper.GetBitmap(iconIndex, imgList.ImageSize.Width, imgList.ImageSize.Height);
                                    if (bitmap != null)
                                        imgList.Images.Add(result, bitmap);
                                }
                            }
                            else if (iconArgs.IconType == SEIconType.EmbededIcon)
                            {
                                result = "eIcon_" + iconIndex;
                                if (!imgList.Images.ContainsKey(result))
                                {
                                    var icon = Com.EltaNex.UI.ImageHelper.GetIcon(iconIndex);
                                    if (icon != null)
                                        imgList.Images.Add(result, icon);
                                }
                            }
                        }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the overlay.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="overlayKey">The overlay key.</param>
        /// <param name="imageList">The image list.</param>
        public static string SetOverlay(string key, string overlayKey, ImageList imageList)
        {
            // The base key is returned unchanged when the list is null, the overlay key is empty,
            // or either image is missing from the list.
            string result = key;
            if (imageList != null)
                if (string.IsNullOrEmpty(overlayKey))
                    return result;
                else
                    lock (imageList)
                        if (imageList.Images.ContainsKey(key) && imageList.Images.ContainsKey(overlayKey))
                        {
                            // The composite key joins both keys with '#', for example
                            // "system_3#IconFile_lock.ico", so each base and overlay pair is built
                            // once.
                            result = key + "#" + overlayKey;
                            if (!imageList.Images.ContainsKey(result))
                            {
                                // The base image has the overlay drawn on by
                                // ImageHelper.SetOverlay, then is added under the composite key,
                                // while the lock on the list stops two threads from building the
                                // same composite.
                                var cleanIcon = imageList.Images[key];
                                var overlayIcon = imageList.Images[overlayKey];
                                Com.EltaNex.UI.ImageHelper.SetOverlay(cleanIcon, overlayIcon, imageList.ImageSize);
                                imageList.Images.Add(result, cleanIcon);
                            }
                        }
            return result;
        }

    }


}
