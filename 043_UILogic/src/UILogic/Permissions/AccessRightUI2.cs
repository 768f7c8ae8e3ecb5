/*
 * Shows and edits the access rights of a document, folder or group in three grids: peers on the
 * default rights, one shared row of default right checkboxes, and peers with their own custom
 * rights. LoadData must run first to set the object, group, moderator and delegate ids.
 * FillRightTab then fills the grids from PermissionManager, and on its first run after LoadData it
 * records the initial permissions. The arrow buttons move peers between the default and custom
 * grids, and RightModificationEnabled decides which checkbox cells may change depending on whether
 * the viewer is the moderator or a delegate. Save2 reads the grids back into Permission objects,
 * works out which group peers changed and calls SavePermission2 on the object, while
 * PermissionHasChanged compares the grids with the recorded values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.UI;
using Com.EltaNex.Common.FolderService;
using System.Threading;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.ToolBox;

using Com.EltaNex.Applications.Permissions;


namespace UILogic.Permissions
{
    public partial class AccessRightUI2 : UserControl
    {

        /// <summary>
        /// Explorer is an alias of Directory with the same underlying value, so LoadData's
        /// Directory case also handles it.
        /// </summary>
        public enum ContextData { Document, Directory, Group, Explorer = Directory };
        #region Events
        /// <summary>
        /// Raised when the save button is clicked; the control itself saves nothing on that click.
        /// </summary>
        public event EventHandler<EventArgs> Modify;
        /// <summary>
        /// Raised by the back button; exceptions thrown by handlers are caught and shown in a
        /// message box.
        /// </summary>
        public event EventHandler<EventArgs> Back;
        #endregion

        #region Fields
        /// <summary>
        /// Default permission read from the grids on the first FillRightTab after LoadData;
        /// PermissionHasChanged and Save2 compare against it.
        /// </summary>
        private Permission m_initialDefaultPerm;
        /// <summary>
        /// Custom permissions recorded at the same moment; while null, PermissionHasChanged returns
        /// false.
        /// </summary>
        private List<Permission> m_initialCustomPerm;
        /// <summary>
        /// Backing value of Enable; it only takes effect when FillRightTab applies it through
        /// RightModificationEnabled.
        /// </summary>
        private bool enabled;
        private ISEObject m_current = null;
        /// <summary>
        /// Id of the shown object, or Guid.Empty when LoadData gets no file system object.
        /// </summary>
        private Guid concernedObject;
        private SEObjectTypes concernedObjectType;
        /// <summary>
        /// Local peer, set by LoadData; FillRightTab does nothing while it is null, so LoadData
        /// must come first.
        /// </summary>
        private IPeer p = null;
        /// <summary>
        /// Group owning the shown object; null when there is none, which turns off moderator and
        /// delegate handling.
        /// </summary>
        private IGroup g;
        /// <summary>
        /// Moderator id of g, or Guid.Empty when the group has no moderator; AddMod, RemoveAll and
        /// the blank form in FillRightTab also change it.
        /// </summary>
        private Guid modId = Guid.Empty;
        /// <summary>
        /// Ids of g's delegates, rebuilt by LoadData and kept current by the group delegation
        /// event.
        /// </summary>
        private List<Guid> lstDelegId = new List<Guid>();

        /// <summary>
        /// Set by LoadData and cleared by FillRightTab once the initial values are recorded, so
        /// only the first fill after each load records them.
        /// </summary>
        private bool m_dataLoaded = false;
        #endregion

        #region Properties
        /// <summary>
        /// Turns editing on or off for all grids and the move and save buttons; the getter reports
        /// only the up button's state.
        /// </summary>
        private bool RightModificationEnabled
        {
            get
            {
                return BTNUp.Enabled;
            }
            set
            {
                DataGVCustom.ReadOnly = !value;
                DataGVDefaultRight.ReadOnly = !value;

                BTNModify.Enabled = value;
                BTNDown.Enabled = value;
                BTNUp.Enabled = value;
                if (value)
                {
                    // Enabled state: white styling is restored, then each checkbox is given its
                    // own rule for whether it may be clicked.
                    DataGVDefault.RowsDefaultCellStyle.BackColor = Color.White;
                    DataGVDefault.BackgroundColor = Color.White;
                    DataGVDefault.ForeColor = Color.Black;
                    DataGVDefault.RowsDefaultCellStyle.SelectionForeColor = Color.White;
                    DataGVDefault.RowsDefaultCellStyle.SelectionBackColor = SystemColors.Highlight;

                    DataGVDefaultRight.RowsDefaultCellStyle.SelectionForeColor = Color.White;
                    DataGVDefaultRight.RowsDefaultCellStyle.SelectionBackColor = Color.White;
                    DataGVDefaultRight.RowsDefaultCellStyle.BackColor = Color.White;
                    DataGVDefaultRight.BackgroundColor = Color.White;

                    DataGVCustom.RowsDefaultCellStyle.SelectionForeColor = Color.White;
                    DataGVCustom.RowsDefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
                    DataGVCustom.RowsDefaultCellStyle.BackColor = Color.White;
                    DataGVCustom.BackgroundColor = Color.White;
                    DataGVCustom.ForeColor = Color.Black;
                    // Checkbox columns in DataGVCustom start at index 2, after the name and hidden
                    // Permission columns, while DataGVDefaultRight holds only checkbox columns;
                    // hence Position + 2 here and Position below.
                    foreach (Rights r in Rights.RightsList)
                    {
                        foreach (DataGridViewRow row in this.DataGVCustom.Rows)
                        {
                            var turnOn = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position + 2];
                            // This local p is the row's Permission and hides the peer field of the
                            // same name.
                            var p = (Permission)row.Cells[1].Value;
                            // When Data.PeerId equals modId every cell is enabled except the
                            // moderator's own row at position 3. Otherwise a cell is enabled only
                            // if the row is not the moderator's, belongs either to Data.PeerId or
                            // to a non-delegate, and is not position 3. Example: a delegate
                            // viewing a plain peer's row can tick rights other than position 3,
                            // but nothing on another delegate's row.
                            turnOn.Enabled = ((Data.PeerId == modId || (p.ConcernedPeer != modId
                                && (Data.PeerId == p.ConcernedPeer || !lstDelegId.Contains(p.ConcernedPeer))
                                && r.Position != 3)))
                                && !(p.ConcernedPeer == modId && r.Position == 3);

                        }
                        foreach (DataGridViewRow row in this.DataGVDefaultRight.Rows)
                        {
                            var turnOn = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position];
                            // In the default row only the right at position 3 depends on the
                            // viewer; it can be changed only when Data.PeerId is the moderator.
                            turnOn.Enabled = (r.Position != 3 || Data.PeerId == modId);
                        }
                    }
                }
                else
                {

                    // Disabled state: grey styling, and every checkbox cell of both grids is
                    // disabled whoever the viewer is.
                    DataGVDefault.RowsDefaultCellStyle.BackColor = Color.Gainsboro;
                    DataGVDefault.BackgroundColor = Color.Gainsboro;
                    DataGVDefault.ForeColor = Color.Gray;
                    DataGVDefault.RowsDefaultCellStyle.SelectionForeColor = Color.Gray;
                    DataGVDefault.RowsDefaultCellStyle.SelectionBackColor = Color.Gainsboro;

                    DataGVDefaultRight.RowsDefaultCellStyle.SelectionBackColor = Color.Gainsboro;
                    DataGVDefaultRight.RowsDefaultCellStyle.BackColor = Color.Gainsboro;
                    DataGVDefaultRight.BackgroundColor = Color.Gainsboro;

                    DataGVCustom.RowsDefaultCellStyle.BackColor = Color.Gainsboro;
                    DataGVCustom.BackgroundColor = Color.Gainsboro;
                    DataGVCustom.ForeColor = Color.Gray;
                    DataGVCustom.RowsDefaultCellStyle.SelectionForeColor = Color.Gray;
                    DataGVCustom.RowsDefaultCellStyle.SelectionBackColor = Color.Gainsboro;
                    foreach (Rights r in Rights.RightsList)
                    {
                        foreach (DataGridViewRow row in this.DataGVCustom.Rows)
                        {
                            var turnOn = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position + 2];
                            turnOn.Enabled = false;



                        }
                        foreach (DataGridViewRow row in this.DataGVDefaultRight.Rows)
                        {
                            var turnOn = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position];
                            turnOn.Enabled = false;

                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Hands the save button to FormHelper.SetDefaultButton for this control.
        /// </summary>
        public void ActivateDefaultButton()
        {
            FormHelper.SetDefaultButton(this, BTNModify);
        }

        /// <summary>
        /// Only stored; FillRightTab passes it to RightModificationEnabled after filling the grids,
        /// so a change shows on the next fill.
        /// </summary>
        public bool Enable
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>
        /// The grid columns are built here in code, after InitializeComponent has created the
        /// grids.
        /// </summary>
        public AccessRightUI2()
        {
            InitializeComponent();
            Thread.Sleep(100);

            // Down moves peers from the default grid into the custom grid and up moves them back,
            // matching the arrow images.
            ImageHelper.SetImageToButton(BTNDown, ZalteVanImageIndex.ArrowRight);
            ImageHelper.SetImageToButton(BTNUp, ZalteVanImageIndex.ArrowLeft);
            ImageHelper.SetImageToButton(btn_Back, ZalteVanImageIndex.ArrowUp, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(BTNModify, ZalteVanImageIndex.Save, ContentAlignment.MiddleLeft);

            DataGVDefaultRight.RowsDefaultCellStyle.SelectionBackColor = Color.White;
            // DataGVDefault and DataGVCustom get a name column and a hidden column holding the
            // row's Permission object; DataGVCustom and DataGVDefaultRight get one 80 pixel
            // checkbox column per right. DataGVCustom thus ends up as name, Permission, then
            // rights, and DataGVDefault has no checkbox columns.
            foreach (Control control in this.Controls)
            {
                if (control is DataGridView)
                {
                    DataGridView dataGridView = control as DataGridView;

                    if (dataGridView != DataGVDefaultRight)
                    {
                        dataGridView.Columns.Add("peerName", LocalizedString.Get("peer.name"));
                        dataGridView.Columns.Add("perm", "perm");
                        dataGridView.Columns[1].Visible = false;
                        dataGridView.Columns[0].ReadOnly = true;
                    }
                    if (dataGridView != DataGVDefault)
                    {
                        foreach (Rights r in Rights.RightsList)
                        {
                            DataGridViewDisableCheckBoxColumn newCol = new DataGridViewDisableCheckBoxColumn();
                            newCol.Name = r.name;
                            newCol.HeaderText = LocalizedString.Get(String.Format("right.{0}", r.name));
                            newCol.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            newCol.Width = 80;
                            dataGridView.Columns.Add(newCol);

                            if (dataGridView == DataGVDefault) dataGridView.Columns[dataGridView.Columns.Count - 1].Visible = false;
                        }
                    }
                }

                // These three assignments sit inside the control loop and repeat on each pass with
                // the same values.
                DataGVDefault.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                DataGVCustom.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                DataGVDefaultRight.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            }
            // Applies the width layout now that the columns exist; the handler does nothing while
            // either grid has no columns.
            AccessRightUI2_SizeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only changes for the group of the shown object are kept; the grids are not refilled
        /// here, so the new list shows on the next FillRightTab.
        /// </summary>
        private void AccessRightUI_GroupDelegationChanged(object sender, GroupDelegationEventArgs e)
        {
            // keeps the delegate list up to date so that delegates always get the correct rights
            try
            {
                if (g != null && e.Group != null && e.Group.Id == g.Id)
                {
                    if (e.Peer != null)
                    {
                        if (e.TypeOfChange == ChangeType.Add)
                        {
                            lstDelegId.Add(e.Peer.Id);
                        }
                        else
                        {
                            // List.Remove does nothing when the id is absent.
                            lstDelegId.Remove(e.Peer.Id);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are traced and swallowed.
                System.Diagnostics.Trace.WriteLine("!> ARUI_GDChgd: " + exc);
            }
        }

        /// <summary>
        /// Subscribes to delegation changes outside the designer, then lays out the columns and
        /// header heights.
        /// </summary>
        private void AccessRightUI2_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
                GroupServiceSingleton.Get().GroupDelegationChanged += new EventHandler<GroupDelegationEventArgs>(AccessRightUI_GroupDelegationChanged);

            #region colonne
            // Example with four rights and DataGVCustom 472 pixels wide: the custom name column is
            // 472 - 320 = 152, the default name column 153, DataGVDefault becomes 153 wide and
            // DataGVDefaultRight 320 wide at x = 152, overlapping one pixel so the two grids read
            // as one table.
            DataGVDefault.Columns[0].Width = DataGVCustom.Width
                    - Rights.RightsList.Count * 80 + 1;
            DataGVCustom.Columns[0].Width = DataGVCustom.Width
                    - Rights.RightsList.Count * 80;
            DataGVDefault.Width = DataGVDefault.Columns[0].Width;
            DataGVDefaultRight.Width = Rights.RightsList.Count * 80;
            DataGVDefaultRight.Left = DataGVDefault.Width - 1;

            #region First check
            // The two side by side grids size their headers on their own; both are set to the
            // larger height and frozen so their rows line up. Example: 23 and 40 become 40 and 40.
            if (DataGVDefault.ColumnHeadersHeight != DataGVDefaultRight.ColumnHeadersHeight)
            {
                var tmpColHeaderHeight = (DataGVDefault.ColumnHeadersHeight > DataGVDefaultRight.ColumnHeadersHeight) ?
                                            DataGVDefault.ColumnHeadersHeight : DataGVDefaultRight.ColumnHeadersHeight;
                //to freeze header height and prevent autoresizing
                DataGVDefault.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                DataGVDefaultRight.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                DataGVDefault.ColumnHeadersHeight = tmpColHeaderHeight;
                DataGVDefaultRight.ColumnHeadersHeight = tmpColHeaderHeight;
            }
            #endregion

            #endregion
        }
        /// <summary>
        /// Greys a DataGVCustom row the viewer may not change, makes it read-only and disables each
        /// of its checkbox cells at Position + 2.
        /// </summary>
        private static void DisableRow(DataGridViewRow r)
        {
            r.DefaultCellStyle.BackColor = Color.Gainsboro;
            r.DefaultCellStyle.SelectionBackColor = Color.Gainsboro;
            r.DefaultCellStyle.ForeColor = Color.Gray;
            r.DefaultCellStyle.SelectionForeColor = Color.Gray;
            r.ReadOnly = true;
            // Must be readonly
            foreach (Rights right in Rights.RightsList)
            {
                var checkCell = (DataGridViewDisableCheckBoxCell)r.Cells[right.Position + 2];
                checkCell.Enabled = false;
            }
        }

        /// <summary>
        /// Call before FillRightTab; sets the object, the local peer, the group, the moderator and
        /// delegates, and arms the recording of initial values.
        /// </summary>
        public void LoadData(ISEObject elt, ContextData ctxData)
        {

            m_current = elt;
            p = PeerServiceSingleton.Get().Local;
            // Only file system objects supply an id and group; anything else, including null, is
            // treated as a folder with Guid.Empty and no group.
            if (m_current != null && m_current as IFSObject != null)
            {
                concernedObject = m_current.Id;
                if (m_current as IDocument != null)
                    concernedObjectType = SEObjectTypes.AFDocument;
                else
                    concernedObjectType = SEObjectTypes.AFFolder;

                g = ((IFSObject)m_current).MyGroup;
            }
            else
            {
                concernedObjectType = SEObjectTypes.AFFolder;
                concernedObject = Guid.Empty;
                g = null;
            }
            // Group context labels the back button for users; Document and Directory, and so
            // Explorer, label it for properties.
            switch (ctxData)
            {
                case ContextData.Document:
                case ContextData.Directory:
                    btn_Back.Text = LocalizedString.Get("Button.Properties");
                    break;
                case ContextData.Group:
                    btn_Back.Text = LocalizedString.Get("Button.Users");
                    break;
            }
            // find moderator
            if (g == null || !g.HasModerator)
            {
                // Without a moderator no delegates are tracked either.
                modId = Guid.Empty;
                lstDelegId.Clear();
            }
            else
            {
                // Delegations are collected into a fresh list and only their peer ids are kept.
                modId = g.GetModerator().Id;
                List<IDelegation> delegations = new List<IDelegation>();
                g.FindDelegations(delegations);
                lstDelegId.Clear();
                foreach (IDelegation d in delegations)
                {
                    lstDelegId.Add(d.PeerId);
                }
            }

            // m_initialCustomPerm is reset so PermissionHasChanged returns false until the next
            // FillRightTab records it again.
            m_initialCustomPerm = null;
            m_initialCustomPerm = null;
            m_dataLoaded = true;
        }

        /// <summary>
        /// One Permission per custom row for object oid, each read through GetPermFromRow.
        /// </summary>
        private List<Permission> GetCustomPerm(Guid oid)
        {
            List<Permission> permCustomList = new List<Permission>();
            foreach (DataGridViewRow row in DataGVCustom.Rows)
            {
                permCustomList.Add(GetPermFromRow(row, oid));
            }
            return permCustomList;
        }

        /// <summary>
        /// With created false and no current object it shows a blank form; otherwise it rebuilds
        /// all grids from stored permissions. It can be called from any thread because it re-posts
        /// itself to the grid's thread.
        /// </summary>
        public void FillRightTab(bool created)
        {
            if (p == null)
                return;
            if (DataGVDefault.InvokeRequired)
            {
                // BeginInvoke returns at once; the fill runs later on the grid's thread.
                DataGVDefault.BeginInvoke((MethodInvoker)delegate
                {
                    FillRightTab(created);
                });
            }
            else
            {
                // This can only keep or turn off the save button; RightModificationEnabled later
                // sets it again.
                BTNModify.Enabled = created && BTNModify.Enabled;
                // No object yet: one default row with every right ticked except position 3, empty
                // peer lists and no moderator.
                if (!created && m_current == null)
                {
                    DataGVDefault.Rows.Clear();
                    DataGVCustom.Rows.Clear();
                    DataGVDefaultRight.Rows.Clear();

                    DataGVDefaultRight.Rows.Add();
                    RightModificationEnabled = true;

                    foreach (Rights r in Rights.RightsList)
                    {
                        if (r.Position != 3)
                            DataGVDefaultRight.Rows[0].Cells[r.Position].Value = true;
                    }
                    modId = Guid.Empty;

                    DataGVCustom.ClearSelection();
                    DataGVDefault.ClearSelection();
                }
                else
                {
                    // Peers with stored custom permissions, keyed by peer id; they, the moderator
                    // and the delegates are kept out of the default grid.
                    Dictionary<Guid, PeerName_Permission> permCustomList
                        = PermissionManager.GetCustomPermPeers(concernedObject, concernedObjectType);
                    
                    List<IPeer> lstPeer = new List<IPeer>();
                    if (g != null)
                        g.GetPeers(lstPeer);
                    // Guid.Empty as peer id asks for the object's default permission.
                    Permission permDefault = PermissionManager.GetPermission(concernedObject, Guid.Empty);

                    Permission defaultPerm = permDefault;

                    DataGVDefault.Rows.Clear();
                    DataGVDefaultRight.Rows.Clear();
                    DataGVDefaultRight.Rows.Add();

                    foreach (IPeer peer in lstPeer)
                    {
                        if (peer.Id != modId && !lstDelegId.Contains(peer.Id)
                            && !permCustomList.ContainsKey(peer.Id))
                        {
                            // Each default row stores its own Permission with the peer id and the
                            // default bits, which Remove, BTNDown_Click and Add read back.
                            DataGVDefault.Rows.Add(new object[]
                        {
                            peer.Name, 
                            new Permission( defaultPerm.ConcernedObject, 
                                            peer.Id,
                                            defaultPerm.Perm)

                        });
                        }
                    }
                    foreach (Rights r in Rights.RightsList)
                    {
                        // The right's position doubles as its RightEnum value.
                        DataGVDefaultRight.Rows[0].Cells[r.Position].Value = permDefault.hasPerm((RightEnum)r.Position); ;
                    }
                    // Only the moderator may change the default right at position 3.
                    if (Data.PeerId != modId)
                    {

                        var turnOn = (DataGridViewDisableCheckBoxCell)DataGVDefaultRight.Rows[0].Cells[3];
                        turnOn.Enabled = false;
                        turnOn.ReadOnly = true;
                    }


                    DataGVCustom.Rows.Clear();

                    bool isInCustom = false;
                    // Custom entries for delegates other than the moderator are skipped here,
                    // because the delegate loop below adds each delegate with its stored
                    // permission.
                    foreach (KeyValuePair<Guid, PeerName_Permission> peerName_Permission in permCustomList)
                    {
                        PeerName_Permission tempPnP = peerName_Permission.Value;
                        if (tempPnP.Perm.ConcernedPeer == modId
                            || !lstDelegId.Contains(tempPnP.Perm.ConcernedPeer))
                        {
                            DataGVCustom.Rows.Add(new object[]
                            {
                                tempPnP.Name,                                 tempPnP.Perm
                            });

                            // Column 5 is the checkbox of the right at position 3 (3 + 2), locked
                            // for anyone but the moderator.
                            if (Data.PeerId != modId)
                            {
                                var turnOn = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                                turnOn.Enabled = false;
                                turnOn.ReadOnly = true;
                            }

                            // Records that the moderator already has a row, so the fallback
                            // moderator row below is not added.
                            if (g != null && tempPnP.Perm.ConcernedPeer == modId)
                            {
                                isInCustom = true;
                                if (modId == Data.PeerId)
                                {
                                    var turnOn = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                                    turnOn.Enabled = false;
                                }
                                // Viewers who are not the moderator, or whose local peer is a
                                // delegate, see the moderator row greyed and read-only.
                                if (!g.IsModerator(Data.PeerId) || g.IsDelegate(p))
                                {
                                    DisableRow(DataGVCustom.Rows[DataGVCustom.Rows.Count - 1]);
                                }
                            }

                            DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true;
                            foreach (Rights r in Rights.RightsList)
                            {
                                DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[r.Position + 2].Value
                                    = tempPnP.Perm.hasPerm((RightEnum)r.Position);
                            }

                            // The moderator row always shows the position 3 right ticked, whatever
                            // is stored.
                            if (tempPnP.Perm.ConcernedPeer == modId)
                            {
                                DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5].Value = true;
                            }
                        }
                    }

                    // A moderator without stored custom permissions still gets a row, filled from
                    // PermissionManager with position 3 forced on.
                    if (!isInCustom && g != null && modId != Guid.Empty)
                    {
                        IPeer mod = g.GetModerator();
                        Permission PermMod = PermissionManager.GetPermission(concernedObject, mod.Id);
                        DataGVCustom.Rows.Add(new object[]
                        {
                            mod.Name, 
                            PermMod
                        });
                        DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true;
                        if (!g.IsModerator(Data.PeerId) || g.IsDelegate(p))
                        {
                            DisableRow(DataGVCustom.Rows[DataGVCustom.Rows.Count - 1]);
                        }

                        foreach (Rights r in Rights.RightsList)
                        {
                            DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[r.Position + 2].Value
                                = r.Position != 3 ? PermMod.hasPerm((RightEnum)r.Position) : true;
                        }
                        if (mod.Id == Data.PeerId)
                        {
                            var turnOn = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                            turnOn.Value = true;
                            turnOn.Enabled = false;
                            turnOn.ReadOnly = true;
                        }

                    }

                    // Delegates are loaded from the peer service by id and the moderator id is
                    // skipped, since that row exists already. lstDelegId is only filled while g is
                    // set, as both LoadData and the delegation handler check g, so g is non-null
                    // inside this loop.
                    foreach (Guid id in lstDelegId)
                    {
                        if (id != modId) // to prevent duplicate
                        {
                            IPeer peerDeleg = PeerServiceSingleton.Get().LoadPeerById(id);
                            Permission permDeleg = PermissionManager.GetPermission(concernedObject, peerDeleg.Id);
                            DataGVCustom.Rows.Add(new object[]
                            {
                                peerDeleg.Name, 
                                permDeleg
                            });
                            DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true;
                            // A delegate's own row stays editable for that delegate; other
                            // delegate rows are greyed unless the viewer is the moderator and not
                            // a delegate.
                            if (id != Data.PeerId)
                                if (!g.IsModerator(Data.PeerId) || g.IsDelegate(p))
                                {
                                    DisableRow(DataGVCustom.Rows[DataGVCustom.Rows.Count - 1]);
                                }
                            DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true;
                            foreach (Rights r in Rights.RightsList)
                            {
                                DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[r.Position + 2].Value
                                    = permDeleg.hasPerm((RightEnum)r.Position);
                            }
                            // A delegate cannot change their own position 3 right.
                            if (id == Data.PeerId)
                            {
                                var turnOn = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                                turnOn.Enabled = false;
                                turnOn.ReadOnly = true;
                            }

                        }
                    }
                    // The setter recomputes Enabled on every checkbox from its own rule, replacing
                    // the Enabled values set above; ReadOnly flags set above remain.
                    RightModificationEnabled = Enable;
                    DataGVCustom.ClearSelection();
                    DataGVDefault.ClearSelection();

                    // Recorded only on the first fill after LoadData; later fills keep the first
                    // values.
                    if (m_dataLoaded)
                    {
                        m_initialDefaultPerm = GetDefaultPerm(concernedObject);
                        m_initialCustomPerm = GetCustomPerm(concernedObject);
                        m_dataLoaded = false;
                    }

                    // The default panel title gains a note when the default permission is
                    // inherited from the parent.
                    if (PermissionManager.IsInheritPermission(concernedObject, Guid.Empty))
                    {
                        this.customPanel1.Text = LocalizedString.Get("Title.Default.Right")
                            + "  -" + LocalizedString.Get("Message.InheritFromParent") + "  -";
                    }
                    else
                        this.customPanel1.Text = LocalizedString.Get("Title.Default.Right");
                }
            }
        }

        /// <summary>
        /// Compares the grids with the recorded values: default bits, number of custom rows, then
        /// whether each current custom Permission is in the recorded list, which depends on how
        /// Permission defines equality. Without recorded values it reports no change.
        /// </summary>
        public bool PermissionHasChanged
        {
            get
            {
                Permission newDefaultPerm = GetDefaultPerm(concernedObject);
                List<Permission> newCustomPerm = GetCustomPerm(concernedObject);
                if (m_initialCustomPerm == null || m_initialDefaultPerm == null)
                    return false;
                if (m_initialDefaultPerm.Perm != newDefaultPerm.Perm)
                    return true;
                if (m_initialCustomPerm.Count != newCustomPerm.Count)
                    return true;
                foreach (Permission perm in newCustomPerm)
                {
                    if (!m_initialCustomPerm.Contains(perm))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Adds a peer to the default grid unless it is the moderator or already listed there; the
        /// new row gets an empty object id and no rights, not the default bits. Exceptions only go
        /// to the console.
        /// </summary>
        public void Add(IPeer peer)
        {
            if (peer.Id != modId)
            {
                try
                {
                    foreach (DataGridViewRow row in DataGVDefault.Rows)
                    {
                        if (((Permission)row.Cells[1].Value).ConcernedPeer == peer.Id)
                            return;
                    }
                    Permission perm = new Permission(Guid.Empty, peer.Id, 0);
                    DataGVDefault.Rows.Add(new object[]
                    {
                        peer.Name, 
                        perm
                    });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
        /// <summary>
        /// Adds a custom row with every right ticked and makes the peer the moderator, without
        /// checking for an existing row.
        /// </summary>
        public void AddMod(IPeer peer)
        {
            Permission perm = new Permission(Guid.Empty, peer.Id, 0);
            DataGVCustom.Rows.Add(new object[]
            {
                peer.Name, 
                perm
            });
            DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true;

            foreach (Rights r in Rights.RightsList)
            {
                DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[r.Position + 2].Value
                    = true;
            }
            modId = peer.Id;
        }
        /// <summary>
        /// The moderator is never removed. The peer's row is removed from the default grid, and the
        /// custom grid is searched only when no default row matched, because the flag stays true
        /// only in that case.
        /// </summary>
        public void Remove(IPeer peer)
        {
            if (peer.Id != modId)
            {
                bool rowRemoved = true;
                foreach (DataGridViewRow row in DataGVDefault.Rows)
                {
                    Permission perm = row.Cells[1].Value as Permission;
                    if (perm != null && perm.ConcernedPeer == peer.Id)
                    {
                        DataGVDefault.Rows.Remove(row);
                        rowRemoved = false;
                    }
                }
                if (rowRemoved)
                {
                    // try delegate

                    foreach (DataGridViewRow row in DataGVCustom.Rows)
                    {
                        Permission perm = row.Cells[1].Value as Permission;
                        if (perm != null && perm.ConcernedPeer == peer.Id)
                            DataGVCustom.Rows.Remove(row);
                    }
                }
            }
        }

        /// <summary>
        /// DataGVDefaultRight keeps its single row.
        /// </summary>
        public void RemoveAll()
        {
            DataGVDefault.Rows.Clear();
            DataGVCustom.Rows.Clear();
            modId = Guid.Empty;
        }

        /// <summary>
        /// Builds the default Permission for object obId from the single default row; an unset
        /// checkbox counts as false.
        /// </summary>
        private Permission GetDefaultPerm(Guid obId)
        {
            Permission defaultPermission = new Permission(obId, Guid.Empty, 0);
            foreach (Rights r in Rights.RightsList)
            {
                defaultPermission.setPerm((RightEnum)r.Position,
                                          (bool)(DataGVDefaultRight.Rows[0].Cells[r.Position].Value ?? false));
            }
            return defaultPermission;
        }

        /// <summary>
        /// For each right, an enabled checkbox gives the value, with null read as false; a disabled
        /// one takes the stored value from PermissionManager, fetched at most once per row.
        /// Example: when a non-moderator saves, a row's position 3 right keeps its stored value
        /// whatever its box shows.
        /// </summary>
        private static Permission GetPermFromRow(DataGridViewRow row, Guid obId)
        {
            bool HasLoadedDefaultPermission = false;
            Permission rowPerm = (Permission)row.Cells[1].Value;
            Permission perm = new Permission(obId, rowPerm.ConcernedPeer, 0);
            foreach (Rights r in Rights.RightsList)
            {
                if (((DataGridViewDisableCheckBoxCell)row.Cells[r.Position + 2]).Enabled)
                {
                    DataGridViewCell checkCell = row.Cells[r.Position + 2];
                    if (checkCell.Value == null)
                        perm.setPerm((RightEnum)r.Position, false);
                    else
                        perm.setPerm((RightEnum)r.Position, (bool)checkCell.Value);
                }
                else
                {
                    if (!HasLoadedDefaultPermission)
                    {
                        rowPerm = PermissionManager.GetPermission(obId, rowPerm.ConcernedPeer);
                        HasLoadedDefaultPermission = true;
                    }
                    perm.setPerm((RightEnum)r.Position, rowPerm.hasPerm((RightEnum)r.Position));
                }
            }
            return perm;
        }

        /// <summary>
        /// The object id is that of the current file system object, or Guid.Empty otherwise.
        /// </summary>
        public List<Permission> LstCustomPerm
        {
            get
            {
                Guid temp = Guid.Empty;
                if (m_current != null)
                {
                    IFSObject currentObj = m_current as IFSObject;
                    if (currentObj != null)
                        temp = currentObj.Id;
                }
                List<Permission> permCustom = new List<Permission>();
                foreach (DataGridViewRow row in DataGVCustom.Rows)
                {
                    permCustom.Add(GetPermFromRow(row, temp));
                }
                return permCustom;
            }
        }

        /// <summary>
        /// Same reading as GetDefaultPerm but with Guid.Empty as object id.
        /// </summary>
        public Permission NewDefaultPerm
        {
            get
            {
                Permission newPerm = new Permission(Guid.Empty, Guid.Empty, 0);
                foreach (Rights r in Rights.RightsList)
                {
                    newPerm.setPerm((RightEnum)r.Position,
                                     (bool)(DataGVDefaultRight.Rows[0].Cells[r.Position].Value ?? false));
                }
                return newPerm;
            }
        }

        /// <summary>
        /// Only folders, groups and documents are saved. m_initialDefaultPerm is dereferenced
        /// below, so a FillRightTab after LoadData must have recorded it or a
        /// NullReferenceException follows.
        /// </summary>
        public void Save2(IFSObject fsObject)
        {
            if ((fsObject != null) && ((fsObject is IFolder) || (fsObject is IGroup) || (fsObject is IDocument)))
            {
                Permission defaultPerm = GetDefaultPerm(fsObject.Id);
                List<Permission> customPerm = GetCustomPerm(fsObject.Id);
                SEInterfaces.Permissions.SavePermissionContext spc = new SEInterfaces.Permissions.SavePermissionContext(m_initialDefaultPerm);

                // Changes are passed down to children only when the object inherits its default
                // and the default bits are unchanged.
                bool applySon = (PermissionManager.IsInheritPermission(fsObject.Id, Guid.Empty)
                                 && defaultPerm.Perm == m_initialDefaultPerm.Perm);
                spc.ApplySon = applySon;
                // Holds the initial custom list; a peer found in it had custom rights before.
                List<Permission> previousDefaultPerm = m_initialCustomPerm;

                // Find peer that have their permission changed in order to apply to their documents/directories
                IGroup g;
                // This local g hides the field and is taken from the object being saved.
                if (fsObject is IFolder)
                    g = ((IFolder)fsObject).Group;
                else if (fsObject is IGroup)
                    g = (IGroup)fsObject;
                else
                    g = ((IDocument)fsObject).Group;

                List<IPeer> allPeers = new List<IPeer>();
                g.GetPeers(allPeers);
                // A group peer is marked changed when its custom rights were removed, added or
                // altered, or when it had none before or after and the default bits changed.
                // Example: a peer still on defaults while the default changes is added; a peer
                // whose custom bits are the same as before is not.
                foreach (IPeer p in allPeers)
                {
                    if (p != null)
                    {
                        Permission prev;
                        Permission cur;
                        bool ispreviousDefaultPerm = Permission.ContainsPeer(previousDefaultPerm, p.Id, out prev);
                        bool iscustomPerm = Permission.ContainsPeer(customPerm, p.Id, out cur);

                        if (ispreviousDefaultPerm && !iscustomPerm)
                        {
                            // apply on sons
                            spc.ChangedPeers.Add(p);
                        }
                        else
                            if (!ispreviousDefaultPerm && !iscustomPerm)
                        {
                            // if the default perm of the folder has changed, apply on sons
                            if (m_initialDefaultPerm.Perm != defaultPerm.Perm)
                                spc.ChangedPeers.Add(p);
                        }
                        else
                            if (ispreviousDefaultPerm && iscustomPerm)
                        {
                            if (prev.Perm != cur.Perm)
                            {
                                // if it has been changed, apply on his sons
                                spc.ChangedPeers.Add(p);
                            }
                        }
                        else
                            if (!ispreviousDefaultPerm && iscustomPerm)
                        {
                            spc.ChangedPeers.Add(p);
                        }
                    }
                }


                // Saving happens only when some peer changed or the default differs from the one
                // passed into the context; the object's own SavePermission2 receives both lists
                // and the context.
                if (spc != null && (spc.ChangedPeers.Count > 0
                                     || spc.PreviousDefaultPermission != defaultPerm))
                {
                    if (fsObject is IFolder)
                    {
                        ((IFolder)fsObject).SavePermission2(customPerm, defaultPerm, spc);
                    }
                    else
                        if (fsObject is IGroup)
                    {
                        ((IGroup)fsObject).SavePermission2(customPerm, defaultPerm, spc);
                    }
                    else
                        if (fsObject is IDocument)
                    {
                        (fsObject as IDocument).SavePermission2(customPerm, defaultPerm, spc);
                    }
                }
            }
        }


        #region event
        /// <summary>
        /// Saving itself is left to Modify handlers.
        /// </summary>
        private void BTNModify_Click(object sender, EventArgs e)
        {
            if (Modify != null)
                Modify(this, new EventArgs());
        }

        /// <summary>
        /// Each selected default peer goes to the top of the custom grid with the current default
        /// boxes as its starting rights; read-only rows are skipped.
        /// </summary>
        private void BTNDown_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in DataGVDefault.SelectedRows)
            {
                if (row.ReadOnly == true)
                {
                    // Do nothing because the permission cannot be set (moderator or delegate)
                }
                else
                {
                    DataGVCustom.Rows.Insert(0, 1);
                    DataGVCustom.Rows[0].Cells[0].Value = row.Cells[0].Value;
                    DataGVCustom.Rows[0].Cells[0].ReadOnly = true;
                    DataGVCustom.Rows[0].Cells[1].Value = row.Cells[1].Value;
                    foreach (Rights r in Rights.RightsList)
                    {
                        DataGVCustom.Rows[0].Cells[r.Position + 2].Value
                            = DataGVDefaultRight.Rows[0].Cells[r.Position].Value;
                    }

                    DataGVDefault.Rows.Remove(row);
                }
            }
            // After the move only the first custom row stays selected.
            foreach (DataGridViewRow row in DataGVCustom.SelectedRows)
            {
                row.Selected = false;

            }


            if (DataGVCustom.Rows.Count > 0)
                DataGVCustom.Rows[0].Selected = true;
        }
        private void BTNUp_Click(object sender, EventArgs e)
        {


            // Peers moved back take the stored default bits, not the boxes currently shown.
            Permission permDef = PermissionManager.GetPermission(concernedObject, Guid.Empty);
            foreach (DataGridViewRow row in DataGVCustom.SelectedRows)
            {

                Permission curentPerm = (Permission)row.Cells[1].Value;
                // Only editable rows whose peer is neither the moderator nor a delegate go back;
                // editable moderator or delegate rows raise a message instead, and read-only rows
                // are ignored silently.
                if (row.ReadOnly == false && (curentPerm.ConcernedPeer == Guid.Empty
                                              || curentPerm.ConcernedPeer != modId)
                                          && !lstDelegId.Contains(curentPerm.ConcernedPeer))
                {
                    DataGVDefault.Rows.Insert(0, 1);
                    DataGVDefault.Rows[0].Cells[0].Value = row.Cells[0].Value;
                    DataGVCustom.Rows[0].Cells[0].ReadOnly = true;
                    Permission permN = (Permission)row.Cells[1].Value;
                    // This changes the Permission object held by the row, which then goes into the
                    // default grid.
                    permN.Perm = permDef.Perm;

                    DataGVDefault.Rows[0].Cells[1].Value = permN;

                    DataGVCustom.Rows.Remove(row);
                }
                else
                    if (row.ReadOnly == false &&
                         (curentPerm.ConcernedPeer == modId || lstDelegId.Contains(curentPerm.ConcernedPeer)))
                {
                    SEMessageBox.ShowMessage(LocalizedString.Get("CannotMove_ModeratorOrDelegate_to_DefaultRight"));
                }
            }
        }

        private void btn_Back_Click(object sender, EventArgs e)
        {
            try
            {
                if (Back != null)
                    Back(this, new EventArgs());
            }
            catch (Exception ex)
            {
                SEMessageBox.ShowError(ex);
            }
        }
        #endregion
        #region resizeable
        /// <summary>
        /// Keeps the default rights row as tall as the default peer list.
        /// </summary>
        private void DataGVDefault_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            DataGVDefault_RowsChange();
        }
        /// <summary>
        /// Height is row count times the first row's height, capped at four rows. Example with rows
        /// 22 high: 2 peers give 44, 7 peers give 88.
        /// </summary>
        private void DataGVDefault_RowsChange()
        {
            // Recreates the single default row after a clear, so code indexing Rows[0] keeps
            // working.
            if (DataGVDefaultRight.Rows.Count == 0)
                DataGVDefaultRight.Rows.Add();

            if (DataGVDefault.Rows.Count != 0)
            {
                if (DataGVDefault.Rows.Count <= 4)
                {
                    DataGVDefaultRight.Rows[0].Height
                        = DataGVDefault.Rows.Count * DataGVDefault.Rows[0].Height;
                }
                else
                {
                    DataGVDefaultRight.Rows[0].Height = 4 * DataGVDefault.Rows[0].Height;
                }
            }
        }
        /// <summary>
        /// Same resizing when peers leave the default grid.
        /// </summary>
        private void DataGVDefault_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            DataGVDefault_RowsChange();
        }

        /// <summary>
        /// Same layout as in the load handler; skipped until the constructor has added the columns.
        /// </summary>
        private void AccessRightUI2_SizeChanged(object sender, EventArgs e)
        {
            if (DataGVDefault.Columns.Count > 0 && DataGVCustom.Columns.Count > 0)
            {
                DataGVDefault.Columns[0].Width = DataGVCustom.Width
                        - Rights.RightsList.Count * 80 + 1;
                DataGVCustom.Columns[0].Width = DataGVCustom.Width
                        - Rights.RightsList.Count * 80;
                DataGVDefault.Width = DataGVDefault.Columns[0].Width;
                DataGVDefaultRight.Width = Rights.RightsList.Count * 80;
                DataGVDefaultRight.Left = DataGVDefault.Width - 1;
            }
        }
        #endregion


        /// <summary>
        /// Hand cursor and a border mark the picture as clickable.
        /// </summary>
        private void pict_hover(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
            var pict = sender as PictureBox;
            if (pict != null)
                pict.BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// Restores the arrow cursor and removes the border.
        /// </summary>
        private void pict_Leave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            var pict = sender as PictureBox;
            if (pict != null)
                pict.BorderStyle = BorderStyle.None;
        }

        /// <summary>
        /// Opens the buy or information page depending on the picture clicked; errors are shown in
        /// a box and the cursor is restored in every case.
        /// </summary>
        private void pict_Click(object sender, EventArgs e)
        {
            Cursor oldCursor = Cursor;
            try
            {
                Cursor = Cursors.WaitCursor;
                if (sender == this.pictBuyIt)
                    WebSiteNavigator.OpenPage(WebSiteNavigator.Page.Buy);
                else if (sender == this.pictMoreInfo)
                    WebSiteNavigator.OpenPage(WebSiteNavigator.Page.EltaNexSE);
            }
            catch (Exception ex)
            {
                SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(Handle, ex.Message);
            }
            finally
            {
                Cursor = oldCursor;
            }
        }
    }
}
