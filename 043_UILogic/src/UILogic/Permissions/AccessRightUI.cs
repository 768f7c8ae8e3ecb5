/*
 * Lets a user view and edit the permissions that the peers of a group hold on a document, folder
 * or group, using three grids. DataGVDefault lists the peers that follow the default permission,
 * DataGVDefaultRight holds the single row of default rights beside it, and DataGVCustom lists the
 * peers that have their own rights. A caller runs LoadData to bind an element and read its group's
 * moderator and delegates, then runs FillRightTab to fill the grids from PermissionManager; the
 * first fill after LoadData also takes a snapshot of what is shown. The arrow buttons move peers
 * between the default and custom grids, RightModificationEnabled decides which checkboxes the
 * local viewer may edit, and PermissionHasChanged compares the grids with the snapshot. Save2
 * turns the grids into Permission objects, works out whose rights changed and passes them to the
 * object's SavePermission2, while the Save and Back clicks are only forwarded to subscribers of
 * Modify and Back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Applications.Permissions;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Localization;
using System.Diagnostics;
using Com.EltaNex.Common.VirtualSpaceService;
using SEInterfaces.MsgBox;
using SEInterfaces.Permissions;

namespace UILogic.Permissions
{
    public partial class AccessRightUI : UserControl
    {
        /// <summary>
        /// Get or Set Enable instance variable
        /// </summary>
        public bool Enable
        {
            // Plain backing field: setting it changes nothing on screen until the next
            // FillRightTab, which passes it to RightModificationEnabled.
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>
        /// Activates button Modify as the support's default button
        /// </summary>
        public void ActivateDefaultButton()
        {
            // Passes this control and BTNModify to FormHelper.SetDefaultButton.
            FormHelper.SetDefaultButton(this, BTNModify);
        }

        /// <summary>
        /// Indicate if the user allows to modify the rights
        /// </summary>
        private bool RightModificationEnabled
        {
            // Reads the state back from BTNUp, which the setter switches together with the other
            // editing controls, so getter and setter stay in step.
            get { return BTNUp.Enabled; }
            set
            {
                // The setter recomputes Enabled on every checkbox cell in DataGVCustom and
                // DataGVDefaultRight, so per-cell Enabled flags set earlier are replaced by the
                // rules below; ReadOnly flags already set on rows or cells are left as they are.
                DataGVCustom.ReadOnly = !value;
                DataGVDefaultRight.ReadOnly = !value;
                BTNModify.Enabled = value;
                BTNDown.Enabled = value;
                BTNUp.Enabled = value;

                if (value == true)
                {
                    #region DISPLAY MODE
                    DataGVDefault.RowsDefaultCellStyle.BackColor = Color.White;
                    DataGVDefault.BackgroundColor = Color.White;
                    DataGVDefault.ForeColor = Color.Black;
                    DataGVDefault.RowsDefaultCellStyle.SelectionForeColor = Color.White;
                    DataGVDefault.RowsDefaultCellStyle.SelectionBackColor = SystemColors.Highlight;

                    // The selection colours of DataGVDefaultRight match its white cells, so its
                    // single row does not look selected.
                    DataGVDefaultRight.RowsDefaultCellStyle.SelectionForeColor = Color.White;
                    DataGVDefaultRight.RowsDefaultCellStyle.SelectionBackColor = Color.White;
                    DataGVDefaultRight.RowsDefaultCellStyle.BackColor = Color.White;
                    DataGVDefaultRight.BackgroundColor = Color.White;

                    DataGVCustom.RowsDefaultCellStyle.SelectionForeColor = Color.White;
                    DataGVCustom.RowsDefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
                    DataGVCustom.RowsDefaultCellStyle.BackColor = Color.White;
                    DataGVCustom.BackgroundColor = Color.White;
                    DataGVCustom.ForeColor = Color.Black;

                    // Checkbox cells sit at r.Position + 2 in DataGVCustom, after the name and
                    // hidden permission columns, and at r.Position in DataGVDefaultRight, which
                    // has neither; this relies on each right's Position matching the order in
                    // which the constructor added its column.
                    foreach (Rights r in Rights.RightsList)
                    {
                        foreach (DataGridViewRow row in DataGVCustom.Rows)
                        {
                            DataGridViewDisableCheckBoxCell cbRight = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position + 2];
                            Permission perm = (Permission)row.Cells[1].Value;
                            // A custom cell is editable when the viewer is the moderator, or when
                            // the row is not the moderator's, belongs to the viewer or to a
                            // non-delegate, and the right is not position 3; the final clause
                            // keeps the moderator's own position-3 cell locked in every case.
                            // Example: a non-moderator viewer sees every cell of another
                            // delegate's row disabled, while their own row is editable except
                            // position 3.
                            cbRight.Enabled = ((Data.PeerId == modId) ||
                                             ((perm.ConcernedPeer != modId) &&
                                             ((Data.PeerId == perm.ConcernedPeer) || (!lstDelegId.Contains(perm.ConcernedPeer))) &&
                                             (r.Position != 3))) && ((perm.ConcernedPeer != modId) || (r.Position != 3));
                        }
                        foreach (DataGridViewRow row in DataGVDefaultRight.Rows)
                        {
                            // In the default row, position 3 is editable only for the moderator,
                            // except while m_current is null, when every right stays editable.
                            DataGridViewDisableCheckBoxCell cbRight = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position];
                            //Test to see if the custom rights have not been yet saved
                            cbRight.Enabled = (!((r.Position == 3) && (Data.PeerId != modId))) || (m_current == null);
                        }

                    }
                    #endregion
                }
                else
                {
                    #region UNABLE MODE
                    //Default rights
                    DataGVDefault.RowsDefaultCellStyle.BackColor = Color.Gainsboro;
                    // Disabled look: grey cells whose selection colours equal the cell colours, so
                    // a selection does not show.
                    DataGVDefault.BackgroundColor = Color.Gainsboro;
                    DataGVDefault.ForeColor = Color.Gray;
                    DataGVDefault.RowsDefaultCellStyle.SelectionForeColor = Color.Gray;
                    DataGVDefault.RowsDefaultCellStyle.SelectionBackColor = Color.Gainsboro;

                    DataGVDefaultRight.RowsDefaultCellStyle.SelectionBackColor = Color.Gainsboro;
                    DataGVDefaultRight.RowsDefaultCellStyle.BackColor = Color.Gainsboro;
                    DataGVDefaultRight.BackgroundColor = Color.Gainsboro;
                    //Custom rights
                    DataGVCustom.RowsDefaultCellStyle.BackColor = Color.Gainsboro;
                    DataGVCustom.BackgroundColor = Color.Gainsboro;
                    DataGVCustom.ForeColor = Color.Gray;
                    DataGVCustom.RowsDefaultCellStyle.SelectionForeColor = Color.Gray;
                    DataGVCustom.RowsDefaultCellStyle.SelectionBackColor = Color.Gainsboro;
                    // Every checkbox cell in both grids is disabled, whatever its row.
                    foreach (Rights r in Rights.RightsList)
                    {
                        foreach (DataGridViewRow row in DataGVCustom.Rows)
                        {
                            DataGridViewDisableCheckBoxCell cbRight = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position + 2];
                            cbRight.Enabled = false;
                        }
                        foreach (DataGridViewRow row in DataGVDefaultRight.Rows)
                        {
                            DataGridViewDisableCheckBoxCell cbRight = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position];
                            cbRight.Enabled = false;
                        }
                    }

                    #endregion
                }
            }
        }

        #region fields

        /// <summary>
        /// events
        /// </summary>
        private EventHandler<EventArgs> modifyHandler;

        /// <summary>
        /// Subscribers of the Back event, invoked by btn_Back_Click.
        /// </summary>
        private EventHandler<EventArgs> backHandler;

        /// <summary>
        /// unique identifier of the concerned object
        /// </summary>
        private Guid concernedObjectId;

        /// <summary>
        /// the type of the object
        /// </summary>
        private SEObjectTypes concernedObjectType;

        /// <summary>
        /// the group
        /// </summary>
        private IGroup concernedGroup;

        /// <summary>
        /// Backing field of Enable. It defaults to false, so after FillRightTab fills the grids
        /// from an element they are read-only unless a caller has set Enable.
        /// </summary>
        private bool enabled;

        /// <summary>
        /// UIElement (folder, document)
        /// </summary>
        private IUIElement m_current = null;

        /// <summary>
        /// the default permission of the object being 'initialized'
        /// </summary>
        private Permission m_initialDefaultPerm = null;

        /// <summary>
        /// the custom permissions of the object being 'NOT' initialized
        /// </summary>
        private List<Permission> m_initialCustomPerm = null;

        /// <summary>
        /// Id of the group's moderator, or Guid.Empty when there is none. LoadData, AddMod and
        /// RemoveAll set it, FillRightTab clears it for an unbound element, and the enabling rules
        /// compare rows and Data.PeerId against it.
        /// </summary>
        private Guid modId = Guid.Empty;

        /// <summary>
        /// contains ID's of all delegates of the group of the current object
        /// </summary>
        private readonly List<Guid> lstDelegId = new List<Guid>();

        /// <summary>
        /// local peer
        /// </summary>
        private IPeer localPeer = null;

        /// <summary>
        /// for modificationn detection
        /// </summary>
        private bool m_dataLoaded = false;

        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Builds the column layout once. DataGVDefault gets only the name and hidden permission
        /// columns, DataGVDefaultRight only one checkbox column per right, and DataGVCustom both;
        /// the constructor then subscribes to delegation changes from the group service.
        /// </summary>
        public AccessRightUI()
        {
            InitializeComponent();
            ImageHelper.SetImageToButton(BTNDown, ZalteVanImageIndex.ArrowRight, ContentAlignment.MiddleCenter);
            ImageHelper.SetImageToButton(BTNUp, ZalteVanImageIndex.ArrowLeft, ContentAlignment.MiddleCenter);
            ImageHelper.SetImageToButton(btn_Back, ZalteVanImageIndex.Return, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(BTNModify, ZalteVanImageIndex.Save, ContentAlignment.MiddleLeft);

            DataGVDefaultRight.RowsDefaultCellStyle.SelectionBackColor = Color.White;

            //Aways add peer name column first in the grid
            foreach (object c in Controls)
            {
                // Only direct child controls are visited; InitializeComponent adds all three grids
                // straight to this control.
                if (c is DataGridView)
                {
                    DataGridView _gv = c as DataGridView;
                    if (!ReferenceEquals(_gv, DataGVDefaultRight))
                    {
                        // Column 0 shows the peer name and column 1 holds the row's Permission
                        // object, hidden; the rest of the class reads Cells[1] as a Permission.
                        _gv.Columns.Add("peerName", LocalizedString.Get("peer.name"));
                        _gv.Columns.Add("perm", "perm");
                        _gv.Columns[1].Visible = false;
                        _gv.Columns[0].ReadOnly = true;
                    }

                    //Put rights columns header in the grids
                    if (!ReferenceEquals(_gv, DataGVDefault))
                    {
                        // One checkbox column 80 pixels wide per right; the width calculations in
                        // AccessRightUI_Load and AccessRightUI_SizeChanged use the same 80.
                        foreach (Rights r in Rights.RightsList)
                        {
                            DataGridViewDisableCheckBoxColumn c1 = new DataGridViewDisableCheckBoxColumn();

                            c1.Name = r.name;
                            c1.HeaderText = LocalizedString.Get(string.Format("right.{0}", r.name));
                            c1.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            c1.Width = 80;

                            _gv.Columns.Add(c1);
                            if (ReferenceEquals(_gv, DataGVDefault))
                                _gv.Columns[_gv.Columns.Count - 1].Visible = false;
                        }
                    }
                }
                // These assignments run once for each child control inside the loop; repeating
                // them only sets the same values again.
                DataGVDefault.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                DataGVCustom.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                DataGVDefaultRight.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            }

            // A failure to reach the group service is swallowed, and the control then gets no
            // delegation updates.
            try
            {
                GroupServiceSingleton.Get().GroupDelegationChanged += AccessRightUI_GroupDelegationChanged;
            }
            catch
            {
            }
        }


        /// <summary>
        /// updates the UI on group change delegation event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arg</param>
        private void AccessRightUI_GroupDelegationChanged(object sender, Com.EltaNex.Common.GroupService.GroupDelegationEventArgs e)
        {
            // Keeps lstDelegId in step for the group currently shown. It only edits the list and
            // does not refill the grids, so the change affects which cells are enabled only when
            // FillRightTab or RightModificationEnabled runs again.
            try
            {
                if (concernedGroup != null && e.Group != null && e.Group.Id == concernedGroup.Id)
                {//if peer delegation has been granted to a member(certainly the same group as the one of the displayed object)
                    if (e.Peer != null)//peer can be not null while delegate can be
                    {
                        // Add appends without checking for an existing entry, and Remove drops one
                        // matching occurrence.
                        if (e.TypeOfChange == Com.EltaNex.Common.GroupService.ChangeType.Add)
                        {
                            lstDelegId.Add(e.Peer.Id);
                        }
                        else
                        {
                            lstDelegId.Remove(e.Peer.Id);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Exceptions are only traced, so they do not propagate out of this handler into
                // the group service.
                Trace.WriteLine("!> ARUI_GDChgd: " + exp);
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// disables the given row
        /// </summary>
        /// <param name="r">the row to disable</param>
        private static void disableRow(DataGridViewRow r)
        {
            // Greys the row, with selection colours equal to its cell colours, makes it read-only
            // and disables each right's checkbox; it assumes DataGVCustom's layout, with rights at
            // Position + 2.
            r.DefaultCellStyle.BackColor = Color.Gainsboro;
            r.DefaultCellStyle.SelectionBackColor = Color.Gainsboro;
            r.DefaultCellStyle.ForeColor = Color.Gray;
            r.DefaultCellStyle.SelectionForeColor = Color.Gray;
            r.ReadOnly = true;

            foreach (Rights right in Rights.RightsList)
            {
                DataGridViewDisableCheckBoxCell box = (DataGridViewDisableCheckBoxCell)r.Cells[right.Position + 2];
                box.Enabled = false;
            }
        }

        /// <summary>
        /// Put Data  in the bottom right DataGridView : the Custom right
        /// </summary>
        public void LoadData(IUIElement elt)
        {
            // Must run before FillRightTab: it sets localPeer, without which FillRightTab returns
            // at once, and the object id, type and group that FillRightTab reads.
            m_current = elt;
            localPeer = PeerServiceSingleton.Get().Local;
            // A null element, or one whose object is not an IFSObject, is treated as a directory
            // with an empty id and no group.
            if ((m_current != null) && (m_current.Object is IFSObject))
            {
                concernedObjectId = m_current.Object.Id;
                // Only IDocument maps to Document; every other IFSObject is stored as Directory.
                if (m_current.Object is IDocument) concernedObjectType = SEObjectTypes.Document; else concernedObjectType = SEObjectTypes.Directory;
                concernedGroup = (m_current.Object as IFSObject).MyGroup;
            }
            else
            {
                concernedObjectId = Guid.Empty;
                concernedObjectType = SEObjectTypes.Directory;
                concernedGroup = null;
            }

            // Without a moderator no delegates are tracked either.
            if ((concernedGroup == null) || (!concernedGroup.HasModerator))
            {
                modId = Guid.Empty;
                lstDelegId.Clear();
            }
            else
            {
                // Delegate ids are rebuilt from the group's current delegations; the delegate loop
                // in FillRightTab skips any id equal to modId.
                modId = concernedGroup.GetModerator().Id;

                //retrieve delegates' Ids
                List<IDelegation> delegs = new List<IDelegation>();
                concernedGroup.FindDelegations(delegs);
                lstDelegId.Clear();
                foreach(IDelegation deleg in delegs)
                {
                    lstDelegId.Add(deleg.PeerId);
                }

            }

            //store unchanged settings then. for modification detection
            m_initialDefaultPerm = null; //udpate, force init
            // Clearing both snapshots and setting m_dataLoaded makes the next FillRightTab capture
            // a fresh snapshot for PermissionHasChanged and Save2; until then PermissionHasChanged
            // returns false.
            m_initialCustomPerm = null; //udpate, force init
            m_dataLoaded = true; //init, relevant
        }

        /// <summary>
        /// Builds one Permission for each DataGVCustom row through GetPermFromRow, in row order,
        /// for the given object id; an empty grid gives an empty list.
        /// </summary>
        private List<Permission> GetCustomPerm(Guid oid)
        {
            List<Permission> lstPerm = new List<Permission>();
            foreach (DataGridViewRow row in DataGVCustom.Rows)
            {
                lstPerm.Add(GetPermFromRow(row, oid));
            }
            return lstPerm;
        }

        /// <summary>
        /// Loads permissions from the model and fills the gridviews
        /// </summary>
        /// <param name="created">new object is being created</param>
        public void FillRightTab(bool created)
        {
            // Does nothing until LoadData has set localPeer.
            if (localPeer == null) return;
            // A call from another thread is posted to the UI thread with BeginInvoke and returns
            // before the grids are filled.
            if (DataGVDefault.InvokeRequired)
            {
                DataGVDefault.BeginInvoke((MethodInvoker)delegate() { FillRightTab(created); });
                return;
            }

            // Clears BTNModify unless created is true; both later exit paths assign
            // RightModificationEnabled, which sets the button again.
            BTNModify.Enabled = created && BTNModify.Enabled;
            // Without an element, and when not creating, the grids show a blank state: one
            // editable default row with every right ticked except position 3, and no moderator.
            if ((!created) && ((m_current == null) || (m_current.Object == null)))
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
                //custom right will be set after folder creation
                modId = Guid.Empty;

                DataGVCustom.ClearSelection();
                DataGVDefault.ClearSelection();
                return;
            }

            // Custom permissions are keyed by peer id; any peer found here is kept out of
            // DataGVDefault.
            Dictionary<Guid, PeerName_Permission> dicCustomPermPeers = PermissionManager.GetCustomPermPeers(concernedObjectId, concernedObjectType);
            List<IPeer> peers = new List<IPeer>();
            if (concernedGroup != null) concernedGroup.GetPeers(peers);
            // Guid.Empty as the peer id selects the object's default permission, the same
            // convention GetDefaultPerm and NewDefaultPerm use when they build one.
            Permission defPerm = PermissionManager.GetPermission(concernedObjectId, Guid.Empty);
            Permission tmp = defPerm; //default perm

            DataGVDefault.Rows.Clear();
            DataGVDefaultRight.Rows.Clear();
            DataGVDefaultRight.Rows.Add();
            foreach (IPeer peer in peers)
            {
                // A peer goes into the default grid only if it is not the moderator, not a
                // delegate and has no custom entry; each such peer gets its own Permission
                // carrying the default Perm bits, tagged with its id.
                if ((peer.Id != modId) && (!lstDelegId.Contains(peer.Id)) && !dicCustomPermPeers.ContainsKey(peer.Id))
                {
                    DataGVDefault.Rows.Add(new object[] {
                        peer.Name,
                        new Permission(tmp.ConcernedObject, peer.Id, tmp.Perm)
                        });
                }
            }

            foreach (Rights r in Rights.RightsList)
            {
                DataGVDefaultRight.Rows[0].Cells[r.Position].Value = defPerm.hasPerm((RightEnum)r.Position);
            }

            // Position 3 of the default row is locked for anyone but the moderator; with no
            // moderator, modId is Guid.Empty, so the cell is locked unless Data.PeerId is also
            // Guid.Empty.
            if (Data.PeerId != modId)
            {
                DataGridViewDisableCheckBoxCell box = (DataGridViewDisableCheckBoxCell)DataGVDefaultRight.Rows[0].Cells[3];
                box.Enabled = false;
                box.ReadOnly = true;
            }

            DataGVCustom.Rows.Clear();
            // Records whether the moderator already came back as a custom entry, so the block
            // after the loop does not add a second moderator row.
            bool modif = false;

            // custom permission
            foreach (KeyValuePair<Guid, PeerName_Permission> pair in dicCustomPermPeers)
            {
                PeerName_Permission peerName_Permission = pair.Value;
                // Delegates other than the moderator are skipped here because the delegate loop
                // below adds a row for each of them.
                if ((peerName_Permission.Perm.ConcernedPeer == modId) || (!lstDelegId.Contains(peerName_Permission.Perm.ConcernedPeer)))
                {
                    DataGVCustom.Rows.Add(new object[] {
                    peerName_Permission.Name,
                    peerName_Permission.Perm
                    });
                    //disable moderator fullrights checkbox for any user but him
                    if (Data.PeerId != modId)
                    {
                        // Cell 5 is the position-3 right (3 + 2).
                        DataGridViewDisableCheckBoxCell box = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                        box.Enabled = false;
                        box.ReadOnly = true;
                    }

                    if ((concernedGroup != null) && (peerName_Permission.Perm.ConcernedPeer == modId)) //group and moderator are not null
                    {
                        modif = true;
                        if (modId == Data.PeerId)
                        {
                            DataGridViewDisableCheckBoxCell box = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                            box.Enabled = false;
                        }

                        //disable access control disabled but mebers
                        if ((!concernedGroup.IsModerator(Data.PeerId)) || (concernedGroup.IsDelegate(localPeer)))
                        {
                            // The moderator's row is frozen when the viewer is not the moderator
                            // or when the local peer is a delegate.
                            disableRow(DataGVCustom.Rows[DataGVCustom.Rows.Count - 1]);
                        }
                    }

                    DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true;
                    foreach (Rights r in Rights.RightsList)
                    {
                        // Ticks are copied bit by bit from the stored custom permission.
                        DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[r.Position + 2].Value = peerName_Permission.Perm.hasPerm((RightEnum)r.Position);
                    }
                    if (peerName_Permission.Perm.ConcernedPeer == modId)
                    {
                        // The moderator's position-3 right is always shown ticked, whatever the
                        // stored permission says.
                        DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5].Value = true;
                    }
                }


            }
            // When the group has a moderator but no custom entry for them, a moderator row is
            // built from the stored permission, with position 3 forced to true.
            if ((!modif) && (concernedGroup != null) && (modId != Guid.Empty))
            {
                IPeer moderator = concernedGroup.GetModerator();
                Permission perm = PermissionManager.GetPermission(concernedObjectId, moderator.Id);
                DataGVCustom.Rows.Add(new object[] {
                    moderator.Name,
                    perm
                });
                DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true;

                //disable access control disabled but mebers
                if ((!concernedGroup.IsModerator(Data.PeerId)) || (concernedGroup.IsDelegate(localPeer)))
                {
                    disableRow(DataGVCustom.Rows[DataGVCustom.Rows.Count - 1]);
                }

                foreach (Rights r in Rights.RightsList)
                {
                    DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[r.Position + 2].Value = (r.Position != 3) ? perm.hasPerm((RightEnum)r.Position) : true;
                }
                if (moderator.Id == Data.PeerId)
                {
                    DataGridViewDisableCheckBoxCell box = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                    box.Value = true;
                    box.Enabled = false;
                    box.ReadOnly = true;
                }
            }

            // Every delegate except the moderator gets a custom row built from its stored
            // permission, with the peer loaded by id. concernedGroup is used here without a null
            // test, which holds because lstDelegId is only filled while a group is set: LoadData
            // clears the list otherwise, and the delegation handler adds ids only for the group
            // shown.
            foreach (Guid idP in lstDelegId)
            {
                if (idP != modId)
                {//skip moderator
                    IPeer delegatePeer = PeerServiceSingleton.Get().LoadPeerById(idP);

                    //retrieve the custom rights of the delegate
                    Permission oldModPerm = PermissionManager.GetPermission(concernedObjectId, delegatePeer.Id);

                    DataGVCustom.Rows.Add(new object[] {
                        delegatePeer.Name,
                        oldModPerm
                    });
                    DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true;

                    //disable access control disabled but mebers
                    if ((idP != Data.PeerId) && ((!concernedGroup.IsModerator(Data.PeerId)) || (concernedGroup.IsDelegate(localPeer))))
                    {
                        // A delegate row stays editable for that delegate, and for a moderator
                        // viewer whose local peer is not a delegate; otherwise it is frozen.
                        disableRow(DataGVCustom.Rows[DataGVCustom.Rows.Count - 1]);
                    }

                    DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true;
                    foreach (Rights r in Rights.RightsList)
                    {
                        DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[r.Position + 2].Value = oldModPerm.hasPerm((RightEnum)r.Position);
                    }
                    // A delegate cannot change their own position-3 right.
                    if (idP == Data.PeerId)
                    {
                        DataGridViewDisableCheckBoxCell box = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                        box.Enabled = false;
                        box.ReadOnly = true;
                    }
                }
            }

            // Enable is applied last, once all rows exist, so the enabling rules cover the final
            // rows and replace the per-cell Enabled flags set above.
            RightModificationEnabled = Enable;
            DataGVCustom.ClearSelection();
            DataGVDefault.ClearSelection();

            //store unchanged settings then. for modification detection
            if (m_dataLoaded)
            {
                // The snapshot must come after RightModificationEnabled, because GetPermFromRow
                // reads the checkbox Enabled flags to choose between grid values and stored ones.
                m_initialDefaultPerm = GetDefaultPerm(concernedObjectId);
                m_initialCustomPerm = GetCustomPerm(concernedObjectId);
                m_dataLoaded = false; //done
            }

            if (PermissionManager.IsInheritPermission(concernedObjectId, Guid.Empty))
            {
                // The title tells the user when the default permission is inherited from the
                // parent.
                customPanel1.Text = LocalizedString.Get("Title.Default.Right") + "  -" + LocalizedString.Get("Message.InheritFromParent") + "  -";
            }
            else customPanel1.Text = LocalizedString.Get("Title.Default.Right");
        }

        /// <summary>
        /// Compares the grids with the snapshot taken by the first FillRightTab after LoadData, and
        /// returns false while no snapshot exists.
        /// </summary>
        public bool PermissionHasChanged
        {
            get
            {
                // The current values are built before the snapshot check, so this getter reads the
                // grids, and may query PermissionManager, even when it then returns false.
                Permission defPerm2 = GetDefaultPerm(concernedObjectId);
                List<Permission> customPerm2 = GetCustomPerm(concernedObjectId);
                if (m_initialCustomPerm == null || m_initialDefaultPerm == null) return false;            //init
                else if (m_initialDefaultPerm.Perm != defPerm2.Perm) return true; //default changed
                else if (m_initialCustomPerm.Count != customPerm2.Count) return true; //custom size changed
                else //maybe just an element inside
                {
                    // With equal counts, each current entry is looked up with List.Contains, so
                    // this step depends on how Permission defines equality.
                    foreach (Permission p in customPerm2)
                    {
                        if (!m_initialCustomPerm.Contains(p)) return true; //perhaps a diff inside
                    }
                    return false; //really nothing changed
                }
            }
        }

        /// <summary>
        /// Add a peer to the permission list
        /// </summary>
        /// <param name="peer"></param>
        public void Add(IPeer peer)
        {
            // The moderator is never put in the default grid, and a peer already there is not
            // added twice; the custom grid is not checked. The new row's permission has no object
            // id and a Perm of 0.
            if (peer.Id != modId)
            {
                try
                {
                    foreach (DataGridViewRow row in DataGVDefault.Rows)
                    {
                        if (((Permission)row.Cells[1].Value).ConcernedPeer == peer.Id)
                            return; //peer alRdy exists in default perms
                    }
                    Permission perm = new Permission(Guid.Empty, peer.Id, 0);
                    DataGVDefault.Rows.Add(new object[] { peer.Name, perm });
                }
                catch (Exception e)
                {
                    // Errors, such as a row whose cell 1 is empty, are only written to the
                    // console.
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// change the displayed moderator
        /// </summary>
        /// <param name="peer">the new moderator</param>
        public void AddMod(IPeer peer)
        {
            // Appends a custom row with every right ticked and makes the peer the moderator; a row
            // for a previous moderator stays in the grid.
            Permission perm = new Permission(Guid.Empty, peer.Id, 0);
            DataGVCustom.Rows.Add(new object[] { peer.Name, perm });
            DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true;

            foreach (Rights r in Rights.RightsList)
            {
                DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[r.Position + 2].Value = true;
            }
            modId = peer.Id;
        }

        /// <summary>
        /// Remove the peer from the list
        /// </summary>
        /// <param name="peer"></param>
        public void Remove(IPeer peer)
        {
            // The moderator is never removed. The peer is looked for in the default grid first,
            // and the custom grid is searched only when no default row matched, which is what
            // exists == true means.
            if (peer.Id != modId)
            {
                bool exists = true;
                foreach (DataGridViewRow gvr in DataGVDefault.Rows)
                {
                    Permission perm = gvr.Cells[1].Value as Permission;
                    if ((perm != null) && (perm.ConcernedPeer == peer.Id))
                    {
                        DataGVDefault.Rows.Remove(gvr);
                        exists = false;
                    }
                }
                if (exists)
                {
                    foreach (DataGridViewRow gvr in DataGVCustom.Rows)
                    {
                        Permission perm = gvr.Cells[1].Value as Permission;
                        if ((perm != null) && (perm.ConcernedPeer == peer.Id))
                            DataGVCustom.Rows.Remove(gvr);
                    }
                }
                if (modId == peer.Id)
                    modId = Guid.Empty;
            }
        }

        /// <summary>
        /// Remove all peer to the list
        /// </summary>
        public void RemoveAll()
        {
            // Empties both peer grids and forgets the moderator; the single row of default rights
            // stays.
            DataGVDefault.Rows.Clear();
            DataGVCustom.Rows.Clear();
            modId = Guid.Empty;
        }

        /// <summary>
        /// Returns the permission inside the row
        /// </summary>
        /// <param name="row">the current row</param>
        /// <param name="obId">the concerned object id</param>
        private static Permission GetPermFromRow(DataGridViewRow row, Guid obId)
        {
            // Builds a new Permission for the row's peer on obId, starting from Perm 0. Enabled
            // checkboxes supply their own value, with an unset one counting as false; disabled
            // ones take the stored right from PermissionManager, fetched at most once per row.
            // Example: with position 3 disabled, positions 0 to 2 come from the grid and position
            // 3 from the stored permission, after a single lookup.
            bool m = false;
            Permission p = (Permission)row.Cells[1].Value;
            Permission per = new Permission(obId, p.ConcernedPeer, 0);
            foreach (Rights r in Rights.RightsList)
            {
                if (((DataGridViewDisableCheckBoxCell)row.Cells[r.Position + 2]).Enabled)
                {
                    DataGridViewCell c = row.Cells[r.Position + 2];
                    if (c.Value == null)
                        per.setPerm((RightEnum)r.Position, false);
                    else
                        per.setPerm((RightEnum)r.Position, (Boolean)c.Value);
                }
                else
                {
                    if (!m)
                    {
                        p = PermissionManager.GetPermission(obId, p.ConcernedPeer);
                        m = true;
                    }
                    per.setPerm((RightEnum)r.Position, p.hasPerm((RightEnum)r.Position));
                }
            }
            return per;
        }

        /// <summary>
        /// Returns the default permission
        /// </summary>
        /// <param name="obId">The concerned object ID</param>
        /// <returns>The default permission</returns>
        private Permission GetDefaultPerm(Guid obId)
        {
            // Reads row 0 of DataGVDefaultRight, which FillRightTab and DataGVDefault_RowsChange
            // create; a blank cell counts as false.
            Permission def = new Permission(obId, Guid.Empty, 0);
            foreach (Rights r in Rights.RightsList)
            {
                def.setPerm((RightEnum)r.Position, (Boolean)(DataGVDefaultRight.Rows[0].Cells[r.Position].Value ?? false));
            }
            return def;
        }

        /// <summary>
        /// View the custom right list
        /// </summary>
        public List<Permission> LstCustomPerm
        {
            get
            {
                // Same rows as GetCustomPerm, but the object id comes from m_current and is
                // Guid.Empty when no IFSObject is bound.
                Guid id = Guid.Empty;
                IFSObject folder;
                if (m_current != null)
                {
                    folder = m_current.Object as IFSObject;
                    if (folder != null) id = folder.Id;
                }
                List<Permission> lst_perm = new List<Permission>();
                foreach (DataGridViewRow row in DataGVCustom.Rows)
                {
                    lst_perm.Add(GetPermFromRow(row, id));
                }
                return lst_perm;
            }
        }

        /// <summary>
        /// Method for getting the default permission corresponding to the define rights in the permission tab
        /// </summary>
        public Permission NewDefaultPerm
        {
            get
            {
                // Same reading as GetDefaultPerm, but tagged with Guid.Empty for both the object
                // and the peer.
                Permission perm = new Permission(Guid.Empty, Guid.Empty, 0);
                foreach (Rights r in Rights.RightsList)
                {
                    perm.setPerm((RightEnum)r.Position, (Boolean)(DataGVDefaultRight.Rows[0].Cells[r.Position].Value ?? false));
                }
                return perm;
            }
        }

        /// <summary>
        /// Save the permission from the authorization tab
        /// </summary>
        /// <param name="fsObject"></param>
        public void Save2(IFSObject fsObject)
        {
            // Only folders, groups and documents are saved; null or any other object is ignored.
            // m_initialDefaultPerm and m_initialCustomPerm must hold the snapshot taken by
            // FillRightTab after LoadData.
            if ((fsObject != null) &&
                (fsObject is IFolder || fsObject is IGroup || fsObject is IDocument))
            {
                Permission newDefPerm = this.GetDefaultPerm(fsObject.Id);
                List<Permission> newCustomPerms= this.GetCustomPerm(fsObject.Id);
                
                SavePermissionContext cxt = new SavePermissionContext(m_initialDefaultPerm);
                bool appliyToSons= false;
                
                // ApplySon is set only when the default permission is inherited and its bits are
                // unchanged since the snapshot.
                if(PermissionManager.IsInheritPermission(fsObject.Id,Guid.Empty) && newDefPerm.Perm == m_initialDefaultPerm.Perm)
                    appliyToSons= true;
                
				cxt.ApplySon = appliyToSons;
				
				List<Permission> oldCustomPerms= m_initialCustomPerm;
                
                IGroup group;
                
                // The peers to check come from the folder's or document's Group, or from the
                // object itself when it is a group.
                if (fsObject is IFolder) group = (fsObject as IFolder).Group;
                else if (fsObject is IGroup) group = fsObject as IGroup;
                else group = (fsObject as IDocument).Group;
                
                List<IPeer> peers = new List<IPeer>();
                group.GetPeers(peers);

                // Each peer is classed by whether it had a custom entry in the snapshot and
                // whether it has one now. With neither, it counts only if the default bits
                // changed; a new or removed custom entry always counts; an entry in both counts
                // when its bits differ. Example: a default peer counts when the default Perm goes
                // from 1 to 3, while a peer whose custom entry is unchanged does not.
                foreach (IPeer concernedPeer in peers)
                {
                    if (concernedPeer != null)
					{
						Permission pOld, pNew;
						bool containsOld= Permission.ContainsPeer(oldCustomPerms, concernedPeer.Id, out pOld);
                        bool containsNew= Permission.ContainsPeer(newCustomPerms, concernedPeer.Id, out pNew);
                        
                        //default
                        if(!containsOld && !containsNew)
						{
							//and persist default changed
							if(m_initialDefaultPerm.Perm != newDefPerm.Perm)
								cxt.ChangedPeers.Add(concernedPeer);
						}
						//custom was created
						else if(!containsOld && containsNew)
						{
						   cxt.ChangedPeers.Add(concernedPeer);
						}
						//custom was overridden
						else if(containsOld && containsNew)
						{
							if(pOld.Perm != pNew.Perm)
								//overridden now
								cxt.ChangedPeers.Add(concernedPeer);
						}
						else if(containsOld && !containsNew)
						{
							//custom removed
							cxt.ChangedPeers.Add(concernedPeer);
						}
					}
                }
				
                // Saves when at least one peer changed, or when the context's previous default
                // differs from the new default under Permission's != operator; the object's type
                // picks which SavePermission2 is called.
                if (cxt != null && (cxt.ChangedPeers.Count > 0 || cxt.PreviousDefaultPermission != newDefPerm))
                {
                    if (fsObject is IFolder)
                    {
                        (fsObject as IFolder).SavePermission2(newCustomPerms, newDefPerm, cxt);
                    }
                    else if (fsObject is IGroup)
                    {
                        (fsObject as IGroup).SavePermission2(newCustomPerms, newDefPerm, cxt);
                    }
                    else if (fsObject is IDocument)
                    {
                        (fsObject as IDocument).SavePermission2(newCustomPerms, newDefPerm, cxt);
                    }

                }
            }
        }

        #endregion

        #region buttons
        /// <summary>
        /// Event handler for Button BtnModify
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTNModify_Click(object sender, EventArgs e)
        {
            // Raises Modify with this control as the sender; nothing is saved here.
            if (modifyHandler != null)
                modifyHandler(this, new EventArgs());
        }
        /// <summary>
        /// Event to call when the button Save or the Menu is click
        /// </summary>
        public event EventHandler<EventArgs> Modify
        {
            // Custom accessors keep subscribers in modifyHandler, which BTNModify_Click invokes.
            add { modifyHandler += value; }
            remove { modifyHandler -= value; }
        }

        /// <summary>
        /// Loading of the DataGridView and the Panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AccessRightUI_Load(object sender, EventArgs e)
        {
            // Sizes the name columns so that the names plus one 80-pixel column per right fill
            // DataGVCustom's width. Example with a 472-pixel DataGVCustom and four rights: the
            // custom name column is 152 wide, the default name column and DataGVDefault are 153,
            // and DataGVDefaultRight is 320 wide and starts at 152, overlapping DataGVDefault by
            // one pixel.
            DataGVDefault.Columns[0].Width = DataGVCustom.Width - Rights.RightsList.Count * 80 + 1;
            DataGVCustom.Columns[0].Width = DataGVCustom.Width - Rights.RightsList.Count * 80;
            DataGVDefault.Width = DataGVDefault.Columns[0].Width;
            DataGVDefaultRight.Width = Rights.RightsList.Count * 80;
            DataGVDefaultRight.Left = DataGVDefault.Width - 1;
        }

        /// <summary>
        /// Handler that allow to remove peer to the auuthorisation list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTNDown_Click(object sender, EventArgs e)
        {
            // Each selected peer that is not read-only moves from the default grid to the top of
            // the custom grid, keeping its Permission object and starting with the current
            // default-row ticks; because rows are inserted at index 0, the last one processed ends
            // up on top.
            foreach (DataGridViewRow row in DataGVDefault.SelectedRows)
            {
                if (!row.ReadOnly)
                {
                    DataGVCustom.Rows.Insert(0, 1);
                    DataGVCustom.Rows[0].Cells[0].Value = row.Cells[0].Value;
                    DataGVCustom.Rows[0].Cells[0].ReadOnly = true;
                    DataGVCustom.Rows[0].Cells[1].Value = row.Cells[1].Value;
                    foreach (Rights r in Rights.RightsList)
                    {
                        DataGVCustom.Rows[0].Cells[r.Position + 2].Value = DataGVDefaultRight.Rows[0].Cells[r.Position].Value;
                    }
                    DataGVDefault.Rows.Remove(row);
                }
            }
            // Afterwards only the top custom row is selected.
            foreach (DataGridViewRow row in DataGVCustom.SelectedRows)
            {
                row.Selected = false;
            }
            if (DataGVCustom.Rows.Count > 0)
                DataGVCustom.Rows[0].Selected = true;

        }

        /// <summary>
        /// Handler that allow to add peer to the auuthorisation list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTNUp_Click(object sender, EventArgs e)
        {
                // Selected custom rows go back to the top of the default grid unless they are
                // read-only or belong to the moderator or a delegate; each keeps its Permission
                // object, but its Perm is overwritten in place with the stored default bits.
                Permission def = PermissionManager.GetPermission(concernedObjectId, Guid.Empty);
                    
                Permission tmp;
                foreach (DataGridViewRow row in DataGVCustom.SelectedRows)
                {
                    tmp = (Permission)row.Cells[1].Value;
                    if (!row.ReadOnly && ((tmp.ConcernedPeer == Guid.Empty) || (tmp.ConcernedPeer != modId))
                        && (!lstDelegId.Contains(tmp.ConcernedPeer)))
                    {
                        DataGVDefault.Rows.Insert(0, 1);
                        DataGVDefault.Rows[0].Cells[0].Value = row.Cells[0].Value;
                        DataGVCustom.Rows[0].Cells[0].ReadOnly = true;
                        Permission p = (Permission)row.Cells[1].Value;
                        p.Perm = def.Perm;
                        DataGVDefault.Rows[0].Cells[1].Value = p;
                        DataGVCustom.Rows.Remove(row);
                    }
                    else if (!row.ReadOnly && ((tmp.ConcernedPeer == modId) || (lstDelegId.Contains(tmp.ConcernedPeer))))
                    {
                        // Moderator and delegate rows that are not read-only get a message
                        // instead; read-only rows are skipped without one.
                        SEMessageBox.ShowMessage(LocalizedString.Get("CannotMove_ModeratorOrDelegate_to_DefaultRight"));
                    }

                }
        }

        /// <summary>
        /// Event to use when the "Back" button is clicked
        /// </summary>
        public event EventHandler<EventArgs> Back
        {
            // Custom accessors keep subscribers in backHandler, which btn_Back_Click invokes.
            add { backHandler += value; }
            remove { backHandler -= value; }
        }


        /// <summary>
        /// Event that occurs when the Back button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Back_Click(object sender, EventArgs e)
        {
            try
            {
                // Errors thrown by Back subscribers are shown to the user instead of leaving the
                // click handler.
                if (backHandler != null)
                    backHandler(this, new EventArgs());
            }
            catch (Exception ex)
            {
                SEMessageBox.ShowError(ex);
            }
        }

        #endregion

        #region actions

        private void DataGVDefault_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Adding and removing default rows both lead to the same height adjustment.
            DataGVDefault_RowsChange();
        }

        /// <summary>
        /// Keeps one row in DataGVDefaultRight and stretches it to cover the visible default rows,
        /// up to four. Example: with rows 22 pixels high, 3 peers give 66 and 6 peers give 88.
        /// </summary>
        private void DataGVDefault_RowsChange()
        {
            // Recreates the default row if it is missing, so GetDefaultPerm finds row 0 again.
            if (DataGVDefaultRight.Rows.Count == 0)
                DataGVDefaultRight.Rows.Add();
            // With no peers, the row keeps its last height.
            if (DataGVDefault.Rows.Count != 0)
            {
                if (DataGVDefault.Rows.Count <= 4)
                {
                    DataGVDefaultRight.Rows[0].Height = DataGVDefault.Rows.Count * DataGVDefault.Rows[0].Height;
                }
                else
                {
                    DataGVDefaultRight.Rows[0].Height = 4 * DataGVDefault.Rows[0].Height;
                }
            }
        }

        private void DataGVDefault_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            DataGVDefault_RowsChange();
        }

        private void AccessRightUI_SizeChanged(object sender, EventArgs e)
        {
            // Same layout rule as AccessRightUI_Load, applied again on every resize.
            DataGVDefault.Columns[0].Width = DataGVCustom.Width - Rights.RightsList.Count * 80 + 1;
            DataGVCustom.Columns[0].Width = DataGVCustom.Width - Rights.RightsList.Count * 80;
            DataGVDefault.Width = DataGVDefault.Columns[0].Width;
            DataGVDefaultRight.Width = Rights.RightsList.Count * 80;
            DataGVDefaultRight.Left = DataGVDefault.Width - 1;
        }
        #endregion

        #region pictures
        /// <summary>
        /// For add the Normal Border when the picture is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pict_hover(object sender, EventArgs e)
        {
            // Hovering shows a hand cursor and a border on the picture; pict_Leave undoes both.
            Cursor = Cursors.Hand;
            PictureBox pc = sender as PictureBox;
            if (pc != null)
                pc.BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// For remove the border when the mouse move of the picture
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pict_Leave(object sender, EventArgs e)
        {

            Cursor = Cursors.Arrow;
            PictureBox pc = sender as PictureBox;
            if (pc != null)
                pc.BorderStyle = BorderStyle.None;
        }

        /// <summary>
        /// For Managed when the picture is clicked(BuyIt and More Info)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pict_Click(object sender, EventArgs e)
        {
            // Opens the home page for pictBuyIt and the services page for pictMoreInfo under a
            // wait cursor, and restores the previous cursor even when opening fails.
            Cursor old_cursor = Cursor; // backup old cursor
            try
            {
                Cursor = Cursors.WaitCursor;
                if (sender == pictBuyIt)
                    WebSiteNavigator.OpenPage(WebSiteNavigator.Page.Home);
                else if (sender == pictMoreInfo)
                    WebSiteNavigator.OpenPage(WebSiteNavigator.Page.Services);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(this.Handle, ex.Message);
            }
            finally
            {
                Cursor = old_cursor; // set back the cursor to the previous one
            }
        }
        #endregion

        #region IDisposable Membres

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes from the group service first, so the service no longer holds a
            // reference to this control or calls its handler after disposal.
            GroupServiceSingleton.Get().GroupDelegationChanged -= AccessRightUI_GroupDelegationChanged;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
