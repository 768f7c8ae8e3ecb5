/*
 * Shows peers, groups and contacts as rows of a two-column grid: a check box in column 0, and a
 * padded name with an optional icon in column 1, with the row's ISEItemNode kept in its Tag.
 * AddObject builds each row and uses CheckStateManager to derive the initial check state and
 * whether the row can be edited; a list of ids rejects duplicates. Text rows from AddText carry no
 * node. Check state is encoded in the check cell itself (its value plus ReadOnly) and decoded by
 * GetItemCheckState, which feeds the ItemCheck event raised on check-box clicks. Several public
 * methods marshal onto the UI thread when called from another thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.UI;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public partial class UserListControl : UserControl
    {
        /// <summary>
        /// Default comparer for Sort(): ascending by the name column.
        /// </summary>
        private readonly RowComparer comparer = new RowComparer(SortOrder.Ascending, 1);
        public UserListControl()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Backing delegate for the ItemCheck event; OnItemCheck invokes it.
        /// </summary>
        private EventHandler<UserListItemCheckedArgs> itemCheck;

        private IXPeerService peerService;
        public IXPeerService PeerService
        {
            get
            {
                return peerService;
            }
            set
            {
                peerService = value;
            }
        }
        
        public bool EnableChangesRaising { get; set; }
        /// <summary>
        /// Ids of the rows added by AddObject. AddObject checks it to skip duplicates, and
        /// RemoveRowAt and Clear keep it in step with the grid. Text rows are not tracked.
        /// </summary>
        readonly List<Guid> guids = new List<Guid>();
        /// <summary>
        /// Counts every row, including text rows added by AddText.
        /// </summary>
        public int Count
        {
            get
            {
                return dataGridView1.Rows.Count;
            }
        }
        public IXPeerMonitor PeerMonitor { get; set; }

        public bool UseCheckBox
        {
            get 
            { 
                return colCheck.Visible; 
            }
            set 
            {
                MethodInvoker m = delegate
                    {
                        colCheck.Visible = value;
                    };
                // Off the UI thread the change is queued with BeginInvoke, so the new visibility
                // may not be in effect when the setter returns.
                if (InvokeRequired)
                    BeginInvoke(m);
                else m();
            }
        }

        public IList<ISEItemNode> CheckedItems
        {
            get 
            {
                List<ISEItemNode> list = new List<ISEItemNode>();
                var rows = dataGridView1.Rows;
                foreach (DataGridViewRow row in rows)
                {
                    var cell = row.Cells[0];
                    // Collects the nodes of rows whose check cell holds true. This includes
                    // read-only Indeterminate rows and skips text rows, whose Tag holds no node.
                    if (cell != null && cell.Value != null && (bool)cell.Value)
                    {
                        ISEItemNode itemNode = row.Tag as ISEItemNode;
                        if (itemNode != null)
                            list.Add(itemNode);
                    }
                }    
                return list;
            }
        }

        public void RemoveObjectAt(int index)
        {
            MethodInvoker del = null;
            // Off the UI thread the removal is queued with BeginInvoke, so the index is resolved
            // when it runs, after any changes queued earlier.
            if (InvokeRequired)
            {
                del = delegate
                    {
                        RemoveRowAt(index);
                    };
                BeginInvoke(del);
            }
            else RemoveRowAt(index);
        }

        private void RemoveRowAt(int index)
        {
            // The id is dropped from guids before the row goes, so the same node can be added
            // again later.
            var itemNode = dataGridView1.Rows[index].Tag as ISEItemNode;
            if (itemNode != null)
                guids.Remove(itemNode.Id);
            dataGridView1.Rows.RemoveAt(index);
        }

        public void Clear()
        {
            // Off the UI thread it calls itself again through BeginInvoke. Both the grid and the
            // id list are emptied, so later AddObject calls are not rejected as duplicates.
            if (InvokeRequired)
            {
                MethodInvoker m = Clear;

                BeginInvoke(m);
            }
            else
            {
                dataGridView1.Rows.Clear();
                guids.Clear();
            }

        }

        public void AddText(string text)
        {
            MethodInvoker del = null;
            // Adds a read-only message row with no check value and no node. Unlike the other
            // marshalled methods it uses Invoke, so the caller waits until the row exists. Nothing
            // is added when the grid has no columns.
            if (InvokeRequired)
            {

                del = delegate
                    {
                        DataGridViewRow row;
                        if (dataGridView1.Columns.Count == 0)
                            return;
                        row = CreateRow();
                        row.Cells[1].Value = text;
                        row.ReadOnly = true;
                        dataGridView1.Rows.Add(row);
                    };
                Invoke(del);
            }
            else
            {
                if (dataGridView1.Columns.Count == 0)
                    return;
                DataGridViewRow row;
                row = CreateRow();
                row.Cells[1].Value = text;
                row.ReadOnly = true;
                dataGridView1.Rows.Add(row);
            }
        }

        public void AddObject(ISEItemNode itemNode, Image image)
        {
            // Skips the local peer itself. Other nodes get the check state derived by
            // CheckStateManager, and the row stays editable unless that manager disables it.
            if (itemNode.Id == PeerService.GetLocalPeer().Id)
                return;
            AddObject(itemNode, image, null, true);
        }

        public void AddObject(ISEItemNode itemNode, Image image, CheckState? chkState, bool enabled)
        {
            // Both services must be assigned before any row is added; a missing one throws
            // NullReferenceException with a message naming it.
            if (PeerService == null)
                throw new NullReferenceException("peerService is not set");
            if (PeerMonitor == null)
                throw new NullReferenceException("PeerMonitor is not set");
            // The first object added switches the list out of message mode: any text rows are
            // cleared and the check column is shown.
            if (!this.UseCheckBox)
            {
                this.Clear();
                UseCheckBox = true;
            }
            DataGridViewRow row = CreateRow();
            // si ze uzivatl je jiz mezi lidma a skupinama neukladej ho.
            if (this.guids.Contains(itemNode.Id))
                return;
            // Only reached for a new id, so each node appears at most once; a row created for a
            // duplicate is discarded.
            guids.Add(itemNode.Id);
            CheckState checkState;
            CheckStateManager csManager = null;
            // Without a caller-supplied state, a node the peer monitor already knows starts
            // Indeterminate (shown checked but locked), and any other node starts Unchecked.
            if (chkState == null)
            {
                csManager = CheckStateManager.CreateManager(itemNode.PMObject.Object, PeerMonitor);
                checkState = csManager.IsKnown ? CheckState.Indeterminate : CheckState.Unchecked;
            }
            else
            {
                checkState = chkState.Value;
            }

            if (row.Cells.Count > 1)
            {
                
                DataGridViewTextAndImageCell toolTipCell = row.Cells[1] as DataGridViewTextAndImageCell;
                if (toolTipCell != null && image != null)
                {
                    toolTipCell.UseNewDraw = true;
                    toolTipCell.Image = image;
                    toolTipCell.ToolTipText = itemNode.ToolTipText;
                }
                row.Cells[1].ToolTipText = itemNode.ToolTipText;
                // The name is built from Name, then " - Description", then " - Email" for
                // contacts, each part only when non-empty; for example, "Ann" with description
                // "Sales" and no email gives "Ann - Sales".
                string name = itemNode.Name;
                if (!string.IsNullOrEmpty(itemNode.Description))
                    name += " - " + itemNode.Description;
                //Look for Email as a name if we have Contact 
                if (itemNode.PMObject is PMContact)
                {
                    var pmCont = (PMContact)itemNode.PMObject;
                    if(!string.IsNullOrEmpty(pmCont.Email))
                    {
                        name += " - " + pmCont.Email;
                    }
                    
                    XPeer xPeer = pmCont.Object as XPeer;
                    // The not-certified marker applies to contact peers that lack an email, or
                    // that have neither IsCertified nor TempCertif set.
                    if (toolTipCell != null && xPeer != null && (string.IsNullOrEmpty(pmCont.Email) || (!xPeer.IsCertified && !xPeer.TempCertif)))
                    {
                        Image notCert = ImageHelper.GetBitmap("not_certify");

                        if(image != null)
                        {
                            // With an icon present, the marker is joined to it as one image. The
                            // text is padded by six spaces here plus five more below, eleven in
                            // all, to leave room for the wider image.
                            toolTipCell.Image = ImageHelper.AppendImages(new[]{notCert, image});
                            name = new string(' ',6) + name;
                            toolTipCell.ToolTipText = LocalizedString.Get("Message.Search.NotCertified") 
                                                      + "\n\n" + itemNode.ToolTipText;
                        }
                        else
                        { 
                            toolTipCell.Image = notCert;
                            toolTipCell.UseNewDraw = true;
                            toolTipCell.ToolTipText = LocalizedString.Get("Message.Search.NotCertified");
                        }

                    }
                }
                
                if (toolTipCell != null)
                {
                    // Leading spaces keep the text clear of the icon drawn in the same cell.
                    // RowComparer trims them, so the padding does not change the sort order.
                    if(toolTipCell.Image != null)
                        name = new string(' ', 5) + name;
                }    
                row.Cells[1].Value = name;
                row.Cells[1].ReadOnly = true;

                row.Tag = itemNode;    
            }
            
            if (row.Cells.Count > 0)
            {
                DataGridViewCheckBoxCell cell = row.Cells[0] as DataGridViewCheckBoxCell;
                if (cell != null)
                {
                    cell.ValueType = typeof (Boolean);
                    // Indeterminate is stored as true plus a read-only cell, the encoding that
                    // GetItemCheckState decodes. A deleted database object is set to false
                    // explicitly. Otherwise an unchecked cell keeps a null value, which
                    // GetItemCheckState also reads as Unchecked and CheckedItems skips.
                    if (checkState == CheckState.Checked || checkState == CheckState.Indeterminate)
                    {
                        cell.Value = true;
                        if (checkState == CheckState.Indeterminate)
                            cell.ReadOnly = true;
                    }
                    else if(itemNode.PMObject.Object.IsDbObject && itemNode.PMObject.IsDeleted)
                    {
                        cell.Value = false;
                    }
                }

                // When the manager chose the state, its Enabled decides whether the row can be
                // edited; when the caller supplied the state, the enabled argument decides. For
                // example, chkState Checked with enabled false gives !(false || false), a
                // read-only row.
                row.ReadOnly = (csManager != null && !csManager.Enabled) || !(csManager != null || enabled);

                dataGridView1.Rows.Add(row);
                // The new row is explicitly deselected after being added.
                row.Selected = false;
            }
        }

        /// <summary>
        /// Creates cells that match the grid's current columns; the name cell starts as an empty
        /// string rather than null.
        /// </summary>
        private DataGridViewRow CreateRow()
        {
            DataGridViewRow row = new DataGridViewRow();
            row.CreateCells(dataGridView1);
            if (row.Cells.Count > 1)
                row.Cells[1].Value = string.Empty;
            return row;
        }
        
        public void Sort(IComparer comparator)
        {

            // Any exception from the grid's sort is caught and ignored, leaving whatever order
            // results.
            try
            {
                if (this.comparer != null)
                {
                    this.dataGridView1.Sort(comparator);
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Sorte using the gloabal row Comparer
        /// </summary>
        public void Sort()
        {
            Sort(comparer);
        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only clicks on the check column in a data row raise ItemCheck. The args carry the
            // state read back from the cell, the check cell's tooltip and read-only flag, and the
            // row's node, which is null for text rows.
            if (e.ColumnIndex == 0 && e.RowIndex >= 0)
            {
                DataGridViewRow row = dataGridView1.Rows[e.RowIndex];
                DataGridViewCell cell = row.Cells[e.ColumnIndex];
                CheckState state = GetItemCheckState(e.RowIndex);
                UserListItemCheckedArgs args = new UserListItemCheckedArgs(state, e.RowIndex, cell.ToolTipText,
                                                                           cell.ReadOnly, row.Tag as ISEItemNode);
                OnItemCheck(args);
            }
        }

        public event EventHandler<UserListItemCheckedArgs> ItemCheck
        
        {
            add
            {
                itemCheck += value;
            }
            remove
            {
                itemCheck -= value;
            }

        }

        private void OnItemCheck(UserListItemCheckedArgs args)
        {
            if (itemCheck != null)
                itemCheck(this, args);
        }

        public CheckState GetItemCheckState(int index)
        {
            // Decodes the check cell: null or false is Unchecked, true on a read-only cell is
            // Indeterminate, and any other true is Checked. Column 0 must be a check-box cell or
            // the cast throws, and an index out of range throws from the row collection.
            CheckState state = CheckState.Unchecked;
            DataGridViewRow row = dataGridView1.Rows[index];
            
            DataGridViewCheckBoxCell cell = (DataGridViewCheckBoxCell)row.Cells[0];
            cell.ValueType = typeof(Boolean);
            if (cell.Value != null)
            {
                if (!(bool)cell.Value)
                    state = CheckState.Unchecked;
                else if (cell.ReadOnly) state = CheckState.Indeterminate;
                else
                    state = CheckState.Checked;
            }
            return state;
        }

        public void SetItemCheckState(int index, CheckState state)
        {
            // The inverse of GetItemCheckState: every state except Unchecked stores true, and only
            // Indeterminate locks the cell.
            DataGridViewRow row = dataGridView1.Rows[index];
            DataGridViewCheckBoxCell cell = (DataGridViewCheckBoxCell)row.Cells[0];
            cell.ValueType = typeof(Boolean);
            cell.Value = !(state == CheckState.Unchecked);
            cell.ReadOnly = (state == CheckState.Indeterminate);
        }

        public int IndexOf(Guid id)
        {

            // A linear scan over the rows that carry a node in their Tag; returns -1 when no row
            // has the id.
            foreach (DataGridViewRow r in dataGridView1.Rows)
            {
                var itmv = r.Tag as ISEItemNode;
                if (itmv == null)
                    continue;
                if (itmv.Id == id)
                    return r.Index;
            }

            return -1;
        }

        #region DataGridViewEvents

        private void dataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // A committed check-box change repaints the grid.
            if (e.ColumnIndex == 0 && e.RowIndex >= 0)
            {
                dataGridView1.Invalidate();
            }
        }

        private void dataGridView1_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commits a check-box toggle as soon as it happens instead of when the cell loses
            // focus, so the cell's Value and CellValueChanged follow each click at once.
            if (dataGridView1.IsCurrentCellDirty)
            {
                dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }
        #endregion

        #region RowComparer
        /// <summary>
        /// Orders rows by the trimmed text of one column using string.Compare. Any failure, such as
        /// a null cell value or an index out of range, makes the pair compare equal.
        /// </summary>
        class RowComparer : IComparer
        {
            private readonly int columnIndex;
            /// <summary>
            /// Static, so the most recently constructed RowComparer sets the direction for every
            /// instance; a sort order of None leaves it unchanged.
            /// </summary>
            static int sortOrderModifier = 1;

            public RowComparer(SortOrder sortOrder, int columnIndex)
            {
                this.columnIndex = columnIndex;

                if (sortOrder == SortOrder.Descending)
                {
                    sortOrderModifier = -1;
                }
                else if (sortOrder == SortOrder.Ascending)
                {
                    sortOrderModifier = 1;
                }
            }

            public int Compare(object x, object y)
            {
                try
                {
                    DataGridViewRow DataGridViewRow1 = (DataGridViewRow)x;
                    DataGridViewRow DataGridViewRow2 = (DataGridViewRow)y;

                    int CompareResult = string.Compare(DataGridViewRow1.Cells[columnIndex].Value.ToString().Trim(),
                                                       DataGridViewRow2.Cells[columnIndex].Value.ToString().Trim());

                    return CompareResult * sortOrderModifier;
                }
                catch
                {
                    return 0;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Immutable payload of ItemCheck. Index is the grid row index at the time of the click.
    /// </summary>
    public class UserListItemCheckedArgs : EventArgs
    {
        private readonly int index;
        private readonly bool isReadOnly;
        private readonly ISEItemNode itemNode;
        private readonly CheckState newValue;
        private readonly string toolTipText;

        /// <summary>
        /// Defaults to an empty tooltip, an editable cell and no node.
        /// </summary>
        public UserListItemCheckedArgs(CheckState newValue, int index)
            : this(newValue, index, String.Empty, false, null)
        {
        }

        public UserListItemCheckedArgs(CheckState newValue, int index, string toolTipText, bool isReadonly,
                                       ISEItemNode itemNode)
        {
            this.newValue = newValue;
            this.index = index;
            this.toolTipText = toolTipText;
            isReadOnly = isReadonly;
            this.itemNode = itemNode;
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
        }

        public ISEItemNode ItemNode
        {
            get { return itemNode; }
        }

        public string ToolTipText
        {
            get { return toolTipText; }
        }

        public CheckState NewValue
        {
            get { return newValue; }
        }

        public int Index
        {
            get { return index; }
        }
    }
}
