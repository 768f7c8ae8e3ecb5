/*
 * Shows and edits the access rights of a document, folder or group in three grids: members who
 * follow the default rights, a one-row grid of default-right checkboxes beside them, and members
 * with custom rights. A host calls LoadData to resolve the object, its group, moderator and
 * delegations and to read the default permission, then FillRightTab to fill the grids and snapshot
 * the custom permissions. Save later compares the grids with that snapshot and passes the result
 * to the permission service. Which checkboxes are editable depends on whether the local peer is
 * the moderator or an active delegate, and UpdateMyState recomputes that whenever delegations
 * change. The delegation-changed subscription opens on Load and closes on Dispose.
 */
namespace ZalreTix.Client.UIAdapters.WinForms {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ZalreTix.Client.PM;
    using System.Windows.Forms;
    using ZalreTix.Remote.Dto;
    using System.Drawing;
    using ZalreTix.Remote.EventArgument;
    using ZalreTix.Remote.Server;
    using Com.EltaNex.UI;
    using Com.EltaNex.Applications.Permissions;

    /// <summary>
    /// Access rights UI
    /// </summary>
    public class AccessRightUI : UserControl {
        
        /// <summary>
        /// Folder is an alias with the same value as Directory, so a switch on this enum cannot
        /// tell the two apart.
        /// </summary>
        public enum ContextData { Document, Directory, Group, Folder = Directory }
        
        /// <summary>
        /// Folder whose rights are shown; for a document it is the document's parent folder, loaded
        /// by id in LoadData.
        /// </summary>
        XFolder m_folder        = null;
        /// <summary>
        /// Set only when a document is shown; it selects the document variants of the permission
        /// service calls throughout the class.
        /// </summary>
        XDocument m_doc         = null;
        /// <summary>
        /// Group that owns the shown object; LoadData resets it to null when the group has no
        /// moderator, which turns off the delegation and moderator logic.
        /// </summary>
        XGroup m_grp            = null;
        /// <summary>
        /// Guid.Empty means no moderator is known; AddMod, Remove, RemoveAll and FillRightTab's
        /// creation path also change it.
        /// </summary>
        Guid moderatorId        = Guid.Empty;
        /// <summary>
        /// Local peer, set by LoadData; the setter of RightModificationEnabled and UpdateMyState
        /// read its Id, so LoadData must run before either.
        /// </summary>
        XPeer me=null;

        /// <summary>
        /// Default permission as loaded, used as the baseline by PermissionHasChanged and Save.
        /// </summary>
        XPeerObjectPermission m_initialDefaultPerm;
        /// <summary>
        /// Custom permissions read back from the grid at the end of the first FillRightTab after a
        /// LoadData; null in creation mode, which makes PermissionHasChanged report no change.
        /// </summary>
        List<XPeerObjectPermission> m_initialCustomPerm;
        /// <summary>
        /// Identify the object currently selected
        /// </summary>
        Guid m_current_id = Guid.Empty;
        /// <summary>
        /// Delegations of the current group; null when no moderated group is loaded, and
        /// GroupDelegationChanged then ignores events.
        /// </summary>
        private List<XDelegation> delegations;

        /// <summary>
        /// Set by LoadData and cleared by FillRightTab, so only the first fill after a load
        /// rebuilds the default-right row and takes the custom snapshot.
        /// </summary>
        private bool m_dataLoaded = false;
        /// <summary>
        /// for disabling all controls
        /// </summary>
        private bool enabled;

        /// <summary>
        /// Both flags are derived by UpdateMyState from moderatorId, me and delegations, and must
        /// be recomputed whenever any of these change.
        /// </summary>
        private bool amIModerator;
        private bool amIDelegate = false;

        private System.ComponentModel.IContainer components = null;
        private Button BTNUp;
        private Button BTNDown;
        private DataGridView DataGVCustom;
        private DataGridView DataGVDefaultRight;
        private DataGridView DataGVDefault;
        private HeaderPanel customPanel1;
        private HeaderPanel dirPane;
        private Button btn_Back;
        private Button BTNModify;

        /// <summary>
        /// Raised when the save button is pressed.
        /// </summary>
        public event EventHandler<EventArgs> Modify;

        /// <summary>
        /// Raised when the user wants to go back.
        /// </summary>
        public event EventHandler<EventArgs> Back;

        /// <summary>
        /// Default constructor
        /// </summary>
        public AccessRightUI() {
            // Columns are added after InitializeComponent so the grids exist; the image calls only
            // decorate the four buttons.
            InitializeComponent();
            Com.EltaNex.UI.ImageHelper.SetImageToButton(this.BTNDown, ZalteVanImageIndex.RIGHT_RETURN, System.Drawing.ContentAlignment.MiddleCenter);
            Com.EltaNex.UI.ImageHelper.SetImageToButton(this.BTNUp, ZalteVanImageIndex.LEFT_RETURN, System.Drawing.ContentAlignment.MiddleCenter);
            Com.EltaNex.UI.ImageHelper.SetImageToButton(this.btn_Back, ZalteVanImageIndex.BACK, System.Drawing.ContentAlignment.MiddleLeft);
            Com.EltaNex.UI.ImageHelper.SetImageToButton(this.BTNModify, ZalteVanImageIndex.SAVE, System.Drawing.ContentAlignment.MiddleLeft);

            // The designer stores a localisation key in the pane's Text, which is translated here
            // into the header.
            this.dirPane.HeaderText = Com.EltaNex.Common.Localization.LocalizedString.Get(dirPane.Text);
            this.DataGVDefaultRight.RowsDefaultCellStyle.SelectionBackColor
                = System.Drawing.Color.White;
            // Builds the column layout. DataGVDefault and DataGVCustom get a name column at index
            // 0 and a hidden column at index 1 holding the row's XPeerObjectPermission.
            // DataGVCustom and DataGVDefaultRight then get one checkbox column per right, so a
            // right's cell sits at Position + 2 in the custom grid and at Position in the
            // default-right grid. Every indexed access in the class relies on RightsList being in
            // Position order from 0.
            foreach (Control control in Controls) {
                if (control is DataGridView) {
                    DataGridView dgv = control as DataGridView;
                    if (dgv != DataGVDefaultRight) {
                        dgv.Columns.Add("peerName",
                            Com.EltaNex.Common.Localization.LocalizedString.Get("peer.name")
                        );
                        dgv.Columns.Add("perm", "perm");
                        dgv.Columns[1].Visible = false;
                        dgv.Columns[0].ReadOnly = true;
                    }
                    if (dgv != this.DataGVDefault) {
                        foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                            DataGridViewDisableCheckBoxColumn dgcbc = new DataGridViewDisableCheckBoxColumn();
                            dgcbc.Name = right.name;
                            dgcbc.HeaderText = Com.EltaNex.Common.Localization.LocalizedString.Get(string.Format("right.{0}", right.name));
                            dgcbc.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            // Each right column is 80 pixels wide; the sizing code in Load and
                            // SizeChanged uses the same constant.
                            dgcbc.Width = 80;

                            dgv.Columns.Add(dgcbc);
                            if (dgv == DataGVDefault) dgv.Columns[dgv.Columns.Count - 1].Visible = false;
                        }
                    }
                }
                this.DataGVDefault.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                this.DataGVCustom.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                this.DataGVDefaultRight.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            } // End foreach control
            // Lays out the widths once now that the columns exist; the handler skips the work
            // while either grid has no columns.
            AccessRightUI2_SizeChanged(this, EventArgs.Empty);

        }

        /// <summary>
        /// Clear the rows of all the grids.
        /// </summary>
        public void Clear() {
            // Only the rows go; columns, moderatorId and the loaded snapshots stay as they are.
            foreach (object o in Controls) {
                DataGridView dgv = o as DataGridView;
                if (dgv != null) dgv.Rows.Clear();
            }
        }

        /// <summary>
        /// For freeing up resources taken.
        /// </summary>
        void FreeResources() {
            // Builds a new delegate from the same method and target, which compares equal to the
            // one subscribed in Load, so the unsubscription matches it.
            if (PMZalreTix.Root != null && PMZalreTix.Root.Observer != null) 
                PMZalreTix.Root.Observer.Unsubcribe2Event(EventType.XDelegationChanged, 
                    new EventHandler(GroupDelegationChanged));
        }

        /// <summary>
        /// Called if the directory changed user sharing rights
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void GroupDelegationChanged(object sender, EventArgs e) {
            // Nothing is tracked when no moderated group is loaded, since delegations is then
            // null.
            if (!(e is XDelegationChangedArgs) || this.delegations == null) return;
            XDelegationChangedArgs args = e as XDelegationChangedArgs;
            try {
                // Events for other groups are ignored.
                if (this.m_grp != null 
                    && args.Delegation.GroupId == this.m_grp.Id) {
                    // A Created change appends the delegation; every other change type removes the
                    // entry with the same Id. When no entry matches, Remove receives null and
                    // simply returns false.
                    if (args.ChangeType == XChangeType.Created) {
                        delegations.Add(args.Delegation);                                    
                    } else {
                        XDelegation toRemove = null;
                        foreach (XDelegation d in delegations) {
                            if (d.Id == args.Delegation.Id) {
                                toRemove = d;
                                break;
                            }
                        }
                        delegations.Remove(toRemove);
                    }
                    // Only the moderator and delegate flags are refreshed; the grids are not
                    // refilled, so a new FillRightTab is needed to show the change.
                    UpdateMyState();
                }
            } catch (Exception ex) {
                // Errors are only traced, so a failing event leaves the list partly updated
                // without telling the user.
                System.Diagnostics.Trace.WriteLine("!> ARUI_GDChgd: " + ex);
            }
        }

        /// <summary>
        /// Set <see cref="enabled"/>
        /// </summary>
        public bool Enable {
            // Reading and writing only touch the flag; the grids follow it at the next
            // FillRightTab.
            get {
                return enabled;
            }
            set {
                enabled = value;
            }
        }

        /// <summary>
        /// Set the <see cref="BTNModify"/> as the active button.
        /// </summary>
        public void ActivateDefaultButton() {
            // Makes the save button the default button of the hosting form.
            Com.EltaNex.Common.ToolBox.FormHelper.SetDefaultButton(this, BTNModify);
        }

        /// <summary>
        /// Set the autorisation to modify the Right data for the current user.
        /// </summary>
        bool RightModificationEnabled {
            // Applies the editable or read-only look to all three grids and sets the Enabled state
            // of every right checkbox in the custom and default-right grids. Row-level ReadOnly
            // and colours set by DisableRow are not undone here.
            set {
                DataGVCustom.ReadOnly = !value;
                DataGVDefaultRight.ReadOnly = !value;
                BTNModify.Enabled = value;
                BTNDown.Enabled = value;
                BTNUp.Enabled = value;

                // Both this.DataGVDefault or this.DataGVDefaultRight 
                // have the same number of rows.
                // Loop for all Rights.

                if (value) {
                    // Editable look: white backgrounds, and highlighted selections in the two peer
                    // grids.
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

                    // Recomputes each custom cell from the moderator and delegate rules, replacing
                    // any Enabled flags set before. The moderator can edit every cell except
                    // position 3 of the moderator's own row. Anyone else loses the moderator's
                    // row, other peers' active-delegate rows and position 3 on every row. Example:
                    // a non-moderator looking at a plain member row gets positions 0 to 2 enabled
                    // and position 3 disabled.
                    foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                        Com.EltaNex.Common.CalneDex.Permissions.Rights r = right;
                        foreach (DataGridViewRow row in DataGVCustom.Rows) {
                            DataGridViewDisableCheckBoxCell from = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position + 2];
                            XPeerObjectPermission peerPerm = ((XPeerObjectPermission)row.Cells[1].Value);
                            // Reads the peer id from the hidden column 1, so every custom row must
                            // carry an XPeerObjectPermission there.
                            from.Enabled = !(me.Id != moderatorId && (peerPerm.PeerId == moderatorId ||
                                (me.Id != peerPerm.PeerId && IsDelegatePeer(peerPerm.PeerId)) ||
                                r.Position == 3
                                ))
                                && !(peerPerm.PeerId == this.moderatorId && r.Position == 3);
                        }

                        foreach (DataGridViewRow row in DataGVDefaultRight.Rows) {
                            DataGridViewDisableCheckBoxCell from = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position];
                            // In the default-right row, position 3 is editable only by the
                            // moderator.
                            from.Enabled = r.Position != 3 || this.me.Id == this.moderatorId;
                        }
                    }
                } else {
                    // Read-only look: grey backgrounds and selections that blend into them, with
                    // every right checkbox disabled.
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

                    foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                        Com.EltaNex.Common.CalneDex.Permissions.Rights r = right;
                        foreach (DataGridViewRow row in DataGVCustom.Rows) {
                            DataGridViewDisableCheckBoxCell from = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position + 2];
                            from.Enabled = false;
                        }
                        foreach (DataGridViewRow row in DataGVDefaultRight.Rows) {
                            DataGridViewDisableCheckBoxCell from = (DataGridViewDisableCheckBoxCell)row.Cells[r.Position];
                            from.Enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initialise the Rights Tab with local computer peer.
        /// Make the optionnel default permissions modification disable.
        /// </summary>
        /// <param name="e"></param>
        void AccessRightUI2_Load(object sender, EventArgs e) {
            // Opens the subscription that FreeResources closes on Dispose.
            if (PMZalreTix.Root != null && PMZalreTix.Root.Observer != null) 
                PMZalreTix.Root.Observer.Subcribe2Event(EventType.XDelegationChanged, 
                    new EventHandler(GroupDelegationChanged));

            // Gives the peer-name columns the width left over by the right columns, then places
            // the default-right grid just right of the default grid with one pixel of overlap. For
            // example, with four rights and a 472-pixel custom grid, the default name column is
            // 472 - 320 + 1 = 153, the custom one 152, and the default-right grid is 320 wide
            // starting at x = 152.
            this.DataGVDefault.Columns[0].Width = this.DataGVCustom.Width
              - Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList.Count * 80 + 1;
            this.DataGVCustom.Columns[0].Width = this.DataGVCustom.Width
              - Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList.Count * 80;
            this.DataGVDefault.Width = this.DataGVDefault.Columns[0].Width;
            this.DataGVDefaultRight.Width = Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList.Count * 80;
            this.DataGVDefaultRight.Left = this.DataGVDefault.Width - 1;

            // Both grids auto-size their headers and can end up with different heights. Fixing
            // both to the larger one keeps their rows level side by side.
            if (DataGVDefault.ColumnHeadersHeight != DataGVDefaultRight.ColumnHeadersHeight) {
                int newHeight = DataGVDefault.ColumnHeadersHeight > DataGVDefaultRight.ColumnHeadersHeight ?
                    DataGVDefault.ColumnHeadersHeight : DataGVDefaultRight.ColumnHeadersHeight;
                DataGVDefault.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                DataGVDefaultRight.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                DataGVDefault.ColumnHeadersHeight = newHeight;
                DataGVDefaultRight.ColumnHeadersHeight = newHeight;
            }

        }

        /// <summary>
        /// Disable a grid row.
        /// </summary>
        /// <param name="r">the row to disabled</param>
        static void DisableRow(DataGridViewRow r) {
            // Greys the row, makes it ReadOnly and disables each right checkbox. BTNDown and BTNUp
            // skip ReadOnly rows.
            r.DefaultCellStyle.BackColor = Color.Gainsboro;
            r.DefaultCellStyle.SelectionBackColor = Color.Gainsboro;
            r.DefaultCellStyle.ForeColor = Color.Gray;
            r.DefaultCellStyle.SelectionForeColor = Color.Gray;
            r.ReadOnly = true;
            foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                DataGridViewDisableCheckBoxCell dcbcell =
                    (DataGridViewDisableCheckBoxCell)r.Cells[right.Position + 2];
                dcbcell.Enabled = false;
            }
        }

        /// <summary>
        /// True if this UI is meant to create the dir. False if it is for changing its rights
        /// afterwards.
        /// </summary>
        public bool IsCreation {
            get {
                // True after LoadData(null, ...), or after loading a group whose root folder came
                // back null.
                return this.m_doc == null && this.m_folder == null;
            }
        }

        /// <summary>
        /// Load all UI data.
        /// No need to call the <see cref="FillRightTab"/> or the <see cref="Clear"/>.
        /// </summary>
        /// <param name="elt">to show right of</param>
        /// <param name="ctxData">type of element as shown on the left panel</param>
        public void LoadData(IPMObject elt, ContextData ctxData) {
            // Grid and control access has to happen on the UI thread, so calls from other threads
            // are marshalled and run synchronously.
            if (this.InvokeRequired) {
                MethodInvoker kiLoadRigth = delegate {
                    LoadData(elt, ctxData);
                };
                this.Invoke(kiLoadRigth);
                return;
            }

            // Every field that depends on the previous object is reset first, so nothing from the
            // last load survives a null or unsupported element.
            me = PMZalreTix.Root.PeerService.GetLocalPeer();
            m_doc = null;
            m_folder = null;
            m_grp = null;
            m_current_id = Guid.Empty;
            if (elt != null) {
                // Each element type leads to the folder whose group decides the rights. A document
                // uses its FolderId, a folder or group content uses itself, and a group uses its
                // RootFolderId. Any other type throws NotSupportedException before anything else
                // is loaded.
                if (elt is PMDocument) {
                    m_doc = (elt as PMDocument).Object as XDocument;
                    m_current_id = m_doc.Id;
                    m_folder = PMZalreTix.Root.FolderService.LoadFolderById(m_doc.FolderId);
                } else if (elt is PMFolder) {
                    m_folder = (elt as PMFolder).Object as XFolder;
                    m_current_id = m_folder.Id;
                } else if (elt is PMGroupContent) {
                    m_folder = (elt as PMGroupContent).RootFolder.Object as XFolder;
                    m_current_id = m_folder.Id;
                } else if (elt is PMGroup) {
                    m_grp = (elt as PMGroup).Object as XGroup;
                    m_current_id = m_grp.Id;
                    m_folder = PMZalreTix.Root.FolderService.LoadFolderById(m_grp.RootFolderId);
                } else throw new NotSupportedException();

                // For a group element the group is already known; in all other cases it is read
                // through the folder.
                if (m_grp == null)
                    m_grp = PMZalreTix.Root.GroupService.LoadGroupById(m_folder.GroupId);
            }
            // Without a moderator, the group and delegation data are dropped and the default
            // permission starts with no rights and an empty object id. The button text is not
            // updated on this path.
            if (m_grp == null || !m_grp.HasModerator) {
                moderatorId = Guid.Empty;
                m_grp = null;
                delegations = null;
                m_initialCustomPerm = null;
                // With moderatorId empty, this sets amIModerator only if the local peer's id is
                // also empty, and amIDelegate is false because delegations is null.
                UpdateMyState();
                XPeerObjectPermission newDefaultPerm = new XPeerObjectPermission(
                    Guid.Empty, Guid.Empty,
                    new XPermission(false, false, false, false));
                m_initialDefaultPerm = newDefaultPerm;
                m_dataLoaded = true;
            } else {
                // Set moderator
                moderatorId = PMZalreTix.Root.GroupService.GetModerator(m_grp.Id).Id;
                delegations = PMZalreTix.Root.GroupService.FindDelegations(m_grp.Id);
                UpdateMyState();
                // The custom snapshot is cleared here and retaken at the end of the next
                // FillRightTab.
                m_initialCustomPerm = null;
                XPermission defaultPerm;
                // A peer id of Guid.Empty asks the service for the object's default permission
                // rather than one peer's.
                if (m_doc != null)
                    defaultPerm = PMZalreTix.Root.PermissionService.GetDocumentPermission(m_current_id, Guid.Empty);
                else if (m_folder != null)
                    defaultPerm = PMZalreTix.Root.PermissionService.GetFolderPermission(m_current_id, Guid.Empty);
                else 
                    defaultPerm = PMZalreTix.Root.PermissionService.GetFolderPermission(m_current_id, Guid.Empty);
                XPeerObjectPermission defPerm = new XPeerObjectPermission(m_current_id, Guid.Empty, defaultPerm);
                m_initialDefaultPerm = defPerm;
                m_dataLoaded = true;
                ChangeButtonsText(ctxData);
            }
        }

        /// <summary>
        /// Relabels the back button: "Users" for a group, "Properties" for anything else.
        /// </summary>
        void ChangeButtonsText(ContextData ctxData) {
            if (this.InvokeRequired) {
                MethodInvoker kiChgText = delegate {
                    ChangeButtonsText(ctxData);
                };
                this.Invoke(kiChgText);
                return;
            }
            switch (ctxData) {
                case ContextData.Group:
                    this.btn_Back.Text = Com.EltaNex.Common.Localization.LocalizedString.Get("Button.Users");
                    break;

                case ContextData.Document:
                case ContextData.Directory:
                default:
                    this.btn_Back.Text = Com.EltaNex.Common.Localization.LocalizedString.Get("Button.Properties");
                    break;
            }
        }

        /// <summary>
        /// Re-compute the values of <see cref="amIModerator"/> and
        /// <see cref="amIDelegate"/>
        /// </summary>
        private void UpdateMyState() {
            // Compares with the local peer loaded in LoadData; an active delegation gives the
            // delegate flag even to the moderator.
            amIModerator = (moderatorId == me.Id);
            amIDelegate = IsDelegatePeer(me.Id);
        }

        /// <summary>
        /// Get the custom perms from the grid
        /// </summary>
        /// <param name="oid">at the given folder/group</param>
        /// <returns>custom perms</returns>
        private List<XPeerObjectPermission> GetCustomPerm(Guid oid) {
            // Produces one entry per custom row, in grid order, with the object id set to oid;
            // LstCustomPerm does the same with m_current_id.
            List<XPeerObjectPermission> customPerm
                = new List<XPeerObjectPermission>();
            foreach (DataGridViewRow row in DataGVCustom.Rows) {
                customPerm.Add(GetPermFromRow(row, oid));
            }
            return customPerm;
        }


        /// <summary>
        /// Fill the right tab.
        /// </summary>
        /// <param name="created">True if the dir is already created as on the server.</param>
        public void FillRightTab(bool created) {
            // Nothing can be shown before LoadData has set the local peer.
            if (this.me == null) return;
            if (this.InvokeRequired) {
                MethodInvoker kiFillRight = delegate {
                    FillRightTab(created);
                };
                this.Invoke(kiFillRight);
                return;
            }
            // This can only turn the save button off; RightModificationEnabled at the end of the
            // method sets it again from Enable.
            this.BTNModify.Enabled = created && this.BTNModify.Enabled;

            // The header notes whether the object inherits its default permission from its parent.
            if (PMZalreTix.Root.PermissionService.IsInheritPermission(this.m_current_id, Guid.Empty))
                customPanel1.HeaderText = Com.EltaNex.Common.Localization.LocalizedString.Get("Title.Default.Right")
                              + "  -" + Com.EltaNex.Common.Localization.LocalizedString.Get("Message.InheritFromParent") + "  -";
            else customPanel1.HeaderText = Com.EltaNex.Common.Localization.LocalizedString.Get("Title.Default.Right");

            // The default-right row is rebuilt only after a fresh load. Later fills keep whatever
            // checkboxes the user changed.
            if (m_dataLoaded) {
                DataGVDefaultRight.Rows.Clear();
                DataGVDefaultRight.Rows.Add();
                XPermission perm = this.m_initialDefaultPerm.Perm;
                foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                    Com.EltaNex.Common.CalneDex.Permissions.Rights r = right;
                    // Each right's checkbox gets its state from the loaded default permission,
                    // using the Position as both cell index and RightEnum value.
                    DataGVDefaultRight.Rows[0].Cells[r.Position].Value = perm.HasPerm((Com.EltaNex.Common.CalneDex.Permissions.RightEnum)r.Position);
                }
            }

            // Creation mode: with no object loaded yet, both peer grids are emptied and left
            // editable. The method returns before the snapshot is taken, so m_initialCustomPerm
            // stays null.
            if (!created && this.IsCreation) {
                DataGVDefault.Rows.Clear();
                DataGVCustom.Rows.Clear();
                RightModificationEnabled = true;
                moderatorId = Guid.Empty;
                // Coloured selected rows by the clear function disturb the design of the window.
                DataGVCustom.ClearSelection();
                DataGVDefault.ClearSelection();
                m_dataLoaded = false;
                return;
            }

            // User rights on this folder.
            Dictionary<Guid, XPeerObjectPermission> customs = null;
            // Peers that have their own permission on the object, keyed by peer id.
            if (m_doc != null)
                customs = PMZalreTix.Root.PermissionService.GetCustomPeersDocPermission(m_current_id);
            else
                customs = PMZalreTix.Root.PermissionService.GetCustomPeersFolderPermission(m_current_id);

            // All members of the curent Directory
            IList<XPeer> members = null;
            if (m_grp != null)
                members = PMZalreTix.Root.GroupService.GetPeers(m_grp.Id);

            // The default grid lists members that are not the moderator, not an active delegate
            // and have no custom entry. Each row holds the default permission currently ticked in
            // the default-right row.
            DataGVDefault.Rows.Clear();
            if (members != null) {
                XPeerObjectPermission defaultPerm = GetDefaultPerm(m_current_id);
                foreach (XPeer peer in members)
                    if (peer.Id != moderatorId
                        && !IsDelegatePeer(peer.Id) // no inherited permissions adder
                        && !customs.ContainsKey(peer.Id)) {
                        DataGVDefault.Rows.Add(peer.Name,
                            new XPeerObjectPermission(m_current_id, peer.Id, defaultPerm.Perm)
                        );
                    }
            }

            // Outside the moderator's view, the default-right position 3 cell is locked.
            if (!amIModerator) {
                DataGridViewDisableCheckBoxCell dcb = (DataGridViewDisableCheckBoxCell)DataGVDefaultRight.Rows[0].Cells[3];
                dcb.Enabled = false; // don't break on useless modifications
                dcb.ReadOnly = true;
            }

            // Fill the DataGVCustom values
            DataGVCustom.Rows.Clear();
            bool modsSet = false;
            foreach (KeyValuePair<Guid, XPeerObjectPermission> peer in customs) {
                XPeerObjectPermission permission = peer.Value;
                // Active delegates other than the moderator are left out here; the delegation loop
                // below adds them.
                if (permission.PeerId == moderatorId || !IsDelegatePeer(permission.PeerId)) {
                    XPeer currentPeer = PMZalreTix.Root.PeerService.LoadPeerById(permission.PeerId);
                    DataGVCustom.Rows.Add(currentPeer.Name, permission);
                    if (!amIModerator) {
                        // Cell 5 is position 3 (Position + 2), which only the moderator may
                        // change.
                        DataGridViewDisableCheckBoxCell dcb = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                        dcb.Enabled = false; // don't break on useless modifications
                        dcb.ReadOnly = true;
                    }
                    // Records that the moderator already has a row, so the fallback below does not
                    // add a second one.
                    if (m_grp != null && permission.PeerId == moderatorId) {
                        modsSet = true;
                        if (amIModerator) {
                            DataGridViewDisableCheckBoxCell dcb = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                            dcb.Enabled = false; // don't break on modifi
                        }
                        // The moderator's row is greyed out for anyone but the moderator, and also
                        // when the moderator is an active delegate.
                        if (!amIModerator || IsDelegatePeer(permission.PeerId)) {
                            DisableRow(DataGVCustom.Rows[DataGVCustom.Rows.Count - 1]);
                        }
                    }
                    DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true; // peer name not modifiable
                    foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                        Com.EltaNex.Common.CalneDex.Permissions.Rights r = right;
                        DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[r.Position + 2].Value = permission.Perm.HasPerm((Com.EltaNex.Common.CalneDex.Permissions.RightEnum)r.Position);

                    }

                    // The moderator's row always shows position 3 as granted, whatever the stored
                    // permission says.
                    if (permission.PeerId == moderatorId) {
                        DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5].Value = true;
                    }
                }
            }

            // add default moderator rights if the mod if not among the loaded rights
            if (!modsSet && m_grp != null && moderatorId != Guid.Empty) {
                // With no custom entry for the moderator, a row is built from the moderator's
                // effective permission on the object, with position 3 forced to true.
                XPermission perm;
                if (m_doc != null)
                    perm = PMZalreTix.Root.PermissionService.GetDocumentPermission(
                        m_current_id, moderatorId);
                else perm = PMZalreTix.Root.PermissionService.GetFolderPermission(
                        m_current_id, moderatorId);
                XPeer currentPeer = PMZalreTix.Root.PeerService.LoadPeerById(moderatorId);
                DataGVCustom.Rows.Add(currentPeer.Name, new XPeerObjectPermission(m_current_id, moderatorId, perm));
                DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true; // peer name not modifiable
                if (!amIModerator || amIDelegate) {
                    DisableRow(DataGVCustom.Rows[DataGVCustom.Rows.Count - 1]);
                }
                foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                    Com.EltaNex.Common.CalneDex.Permissions.Rights r = right;
                    DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[r.Position + 2].Value =
                        r.Position != 3 ? perm.HasPerm((Com.EltaNex.Common.CalneDex.Permissions.RightEnum)r.Position) : true;
                }
                if (amIModerator) {
                    DataGridViewDisableCheckBoxCell dcb = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                    dcb.Value = true;
                    dcb.Enabled = false;
                    dcb.ReadOnly = true;
                }
            }

            // Adds a row for each entry in the delegation list except those with an empty or
            // moderator peer id; the entry's dates are not checked here. A delegate's row stays
            // editable only for that delegate, or for the moderator when the peer is not an active
            // delegate.
            if (delegations != null) {
                foreach (XDelegation d in delegations) {
                    Guid dper = d.PeerId;
                    if (dper == Guid.Empty || dper == moderatorId) continue; 
                    XPeer currentPeer = PMZalreTix.Root.PeerService.LoadPeerById(dper);
                    XPermission perm;
                    if (m_doc != null) {
                        perm = PMZalreTix.Root.PermissionService.GetDocumentPermission(m_current_id, currentPeer.Id);
                    } else perm = PMZalreTix.Root.PermissionService.GetFolderPermission(m_current_id, currentPeer.Id);
                    DataGVCustom.Rows.Add(currentPeer.Name, new XPeerObjectPermission(m_current_id, currentPeer.Id, perm));
                    DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true; // peer name not modifiable
                    if (dper != me.Id && (!amIModerator || IsDelegatePeer(dper))) {
                        DisableRow(DataGVCustom.Rows[DataGVCustom.Rows.Count - 1]);
                    }
                    DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true; // peer name not modifiable
                    foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                        Com.EltaNex.Common.CalneDex.Permissions.Rights r = right;
                        DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[r.Position + 2].Value = perm.HasPerm((Com.EltaNex.Common.CalneDex.Permissions.RightEnum)r.Position);
                    }

                    // A delegate cannot change position 3 on their own row.
                    if (dper == me.Id) {
                        DataGridViewDisableCheckBoxCell dcb = (DataGridViewDisableCheckBoxCell)DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[5];
                        dcb.Enabled = false; // don't break on useless modifications
                        dcb.ReadOnly = true;
                    }
                }
            } // end if there are delegates


            // Coloured selected rows by the clear function disturb the design of the window.
            RightModificationEnabled = Enable;
            DataGVCustom.ClearSelection();
            DataGVDefault.ClearSelection();
            if (m_dataLoaded) {
                // Snapshot of the custom permissions as first displayed, used as the baseline by
                // PermissionHasChanged and Save.
                m_initialCustomPerm = GetCustomPerm(m_current_id);
                m_dataLoaded = false;
            }
        }

        /// <summary>
        /// Whether The rigths (default and custom) have been changed.
        /// </summary><br />
        /// On this UI, as well as when it is used to modify an existing directory rights
        /// as when it is used to create one.<br />
        public bool PermissionHasChanged {
            get {
                // Reads the default-right row and every custom row; disabled custom cells can each
                // cost a permission service call through GetPermFromRow.
                XPeerObjectPermission NewDefaultPerm = GetDefaultPerm(m_current_id);
                List<XPeerObjectPermission> NewCustomPerm = GetCustomPerm(m_current_id);

                // Reports no change until a non-creation FillRightTab has taken the custom
                // snapshot.
                if (m_initialCustomPerm == null || m_initialDefaultPerm == null)
                    return false;
                if (!(m_initialDefaultPerm.Perm == NewDefaultPerm.Perm))
                    return true;
                // A different row count counts as a change. Otherwise each current entry must be
                // found in the snapshot through Contains, which uses the type's own Equals.
                if (!(m_initialCustomPerm.Count == NewCustomPerm.Count))
                    return true;
                foreach (XPeerObjectPermission perm in NewCustomPerm) {
                    if (!m_initialCustomPerm.Contains(perm))
                        return true;
                }
                return false;
            }
        }


        /// <summary >
        /// Add a peer to the DataGVDefault.
        /// </summary>
        /// <param Name="peer">the peer to add</param>
        public void Add(XPeer peer) {
            // The moderator is never listed among default-rights members, and a peer already in
            // the default grid is not added twice.
            if (peer.Id == moderatorId) return;
            try {
                foreach (DataGridViewRow row in DataGVDefault.Rows) {
                    // Don't add peer with the same ID several times
                    if (((XPeerObjectPermission)row.Cells[1].Value).PeerId == peer.Id) return;
                }
                // The row's permission starts with no rights and an empty object id; Save and
                // GetCustomPerm ignore default-grid rows.
                XPeerObjectPermission defaultPer = new XPeerObjectPermission(Guid.Empty, peer.Id, ZalreTix.Remote.Dto.XPermission.NONE);
                DataGVDefault.Rows.Add(peer.Name, defaultPer);
            } catch (Exception e) { System.Diagnostics.Trace.WriteLine(e); }
        }

        /// <summary>
        /// Add a mods to the DataGVCustom with modarator status.
        /// </summary>
        /// <param Name="peer">the peer to add</param>
        public void AddMod(XPeer peer) {
            // The peer becomes moderator with every right ticked. There is no duplicate check, so
            // calling it twice for the same peer adds two rows.
            XPeerObjectPermission defaultPer = new XPeerObjectPermission(Guid.Empty, peer.Id, ZalreTix.Remote.Dto.XPermission.NONE);
            this.DataGVCustom.Rows.Add(peer.Name, defaultPer);
            this.DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[0].ReadOnly = true; // peer name not modifiable
            foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                DataGVCustom.Rows[DataGVCustom.Rows.Count - 1].Cells[right.Position + 2].Value = true;
            }
            this.moderatorId = peer.Id;
        }

        /// <summary>
        /// Remove a peer for the UI, both in default and custom lists.
        /// </summary>
        /// <param Name="peer">the peer to remove</param>
        public void Remove(XPeer peer) {
            // The moderator's row cannot be removed this way; RemoveAll clears it.
            if (peer.Id == moderatorId) return; // Can't remove a moderator
            // Despite its name, found stays true only when the peer was not in the default grid,
            // and only then is the custom grid searched.
            bool found = true;
            foreach (object o in DataGVDefault.Rows) {
                DataGridViewRow row = (DataGridViewRow)o;
                ZalreTix.Remote.Dto.XPeerObjectPermission perm =
                    row.Cells[1].Value as ZalreTix.Remote.Dto.XPeerObjectPermission;
                if (perm != null && perm.PeerId == peer.Id) {
                    DataGVDefault.Rows.Remove(row);
                    found = false; // if the peer was in default list, can't be in custom
                }
            }
            if (found) foreach (object o in DataGVCustom.Rows) {
                DataGridViewRow row = (DataGridViewRow)o;
                ZalreTix.Remote.Dto.XPeerObjectPermission perm =
                    row.Cells[1].Value as ZalreTix.Remote.Dto.XPeerObjectPermission;
                if (perm != null && perm.PeerId == peer.Id) DataGVCustom.Rows.Remove(row);
            }
            if (moderatorId == peer.Id) moderatorId = Guid.Empty;
        }

        /// <summary>
        /// Remove all the listed peers.
        /// </summary>
        public void RemoveAll() {
            // Empties both peer grids and forgets the moderator; the default-right row and the
            // snapshots are kept.
            DataGVDefault.Rows.Clear();
            DataGVCustom.Rows.Clear();
            this.moderatorId = Guid.Empty;
        }

        /// <summary>
        /// Get XPeerObjectPermission from the current UI for DefaultRight
        /// </summary>
        /// <returns>XPeerObjectPermission from Default Right</returns>
        ZalreTix.Remote.Dto.XPeerObjectPermission GetDefaultPerm(Guid obId) {
            // Only the four named rights are read, by their enum value used as the cell index; an
            // unset cell counts as false. The result has an empty peer id, marking it as the
            // default permission of obId.
            ZalreTix.Remote.Dto.XPermission perm = new ZalreTix.Remote.Dto.XPermission(
                 IsDefaultRightSelected(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.Read),
                 IsDefaultRightSelected(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.Add),
                 IsDefaultRightSelected(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.Delete),
                 IsDefaultRightSelected(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.Modify));
            return new ZalreTix.Remote.Dto.XPeerObjectPermission(obId, Guid.Empty, perm);
        }

        /// <summary>
        /// Check if the row has the given perm in the DataGVDefaultRight, selected.
        /// </summary>
        /// <param name="right">the right to check</param>
        /// <returns>whether it is checked or not</returns>
        bool IsDefaultRightSelected(Com.EltaNex.Common.CalneDex.Permissions.RightEnum right) {
            // A checkbox that was never set holds null, which is treated as unchecked.
            return (bool)(DataGVDefaultRight.Rows[0].Cells[(int)right].Value ?? false);
        }

        /// <summary>
        /// Extracts peer and object perm from row
        /// </summary>
        /// <param name="row">to extract from</param>
        /// <param name="obId">the object id</param>
        /// <returns>the permissions</returns>
        ZalreTix.Remote.Dto.XPeerObjectPermission GetPermFromRow(DataGridViewRow row, Guid obId) {
            // Enabled checkboxes give the user's choice, with null read as false. Disabled ones
            // keep the peer's current permission from the service, fetched at most once per row.
            // For example, a non-moderator's row with position 3 disabled takes positions 0 to 2
            // from the grid and position 3 from the server. The result is locked before it is
            // returned.
            XPeerObjectPermission xo = (XPeerObjectPermission)row.Cells[1].Value;
            ZalreTix.Remote.Dto.XPermission hPerms = null; // for fetching inherited permissions only once if needed
            XPeerObjectPermission customPer = new XPeerObjectPermission(obId, xo.PeerId,
                new ZalreTix.Remote.Dto.XPermission(false, false, false, false, false));
            foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                if (((DataGridViewDisableCheckBoxCell)row.Cells[right.Position + 2]).Enabled) {
                    DataGridViewCell dgvRowCell = row.Cells[right.Position + 2];
                    if (dgvRowCell.Value == null) customPer.Perm.SetPerm(
                          (Com.EltaNex.Common.CalneDex.Permissions.RightEnum)right.Position, false);
                    else customPer.Perm.SetPerm(
                          (Com.EltaNex.Common.CalneDex.Permissions.RightEnum)right.Position, (bool)dgvRowCell.Value);
                } else { // if the component is disabled:
                    // something was disabled because it should not be changed: the value
                    // is to be taken from take the previous perms:
                    if (hPerms == null) {
                        // lazily fetch the perm
                        if (m_doc != null)
                            hPerms = PMZalreTix.Root.PermissionService.GetDocumentPermission(obId, xo.PeerId);
                        else hPerms = PMZalreTix.Root.PermissionService.GetFolderPermission(obId, xo.PeerId);
                    }
                    customPer.Perm.SetPerm((Com.EltaNex.Common.CalneDex.Permissions.RightEnum)right.Position,
                        hPerms.HasPerm((Com.EltaNex.Common.CalneDex.Permissions.RightEnum)right.Position));
                }
            } // end for each custom perm in the grid
            // Locking the result here also covers the permission of every caller: GetCustomPerm,
            // LstCustomPerm and the snapshot.
            customPer.Perm.Locked = true;
            return customPer;
        }

        /// <summary>
        /// Get <see cref="System.Collections.Generic.List{XPeerObjectPermission}"/> for CustomRight
        /// </summary>
        /// <returns><see cref="System.Collections.Generic.List{XPeerObjectPermission}"/> for CustomRight</returns>
        public List<ZalreTix.Remote.Dto.XPeerObjectPermission> LstCustomPerm {
            // Same result as GetCustomPerm(m_current_id).
            get {
                List<ZalreTix.Remote.Dto.XPeerObjectPermission> customPerm = new List<ZalreTix.Remote.Dto.XPeerObjectPermission>();
                foreach (DataGridViewRow row in DataGVCustom.Rows) {
                    customPerm.Add(GetPermFromRow(row, m_current_id));
                }
                return customPerm;
            }
        }

        /// <summary>
        /// Get a new <see cref="ZalreTix.Remote.Dto.XPeerObjectPermission"/> for DefaultRight
        /// </summary>
        /// <returns>a new <see cref="ZalreTix.Remote.Dto.XPeerObjectPermission"/> for DefaultRight</returns>
        public ZalreTix.Remote.Dto.XPeerObjectPermission NewDefaultPerm {
            get {
                // Unlike GetDefaultPerm, this reads every right in RightsList and leaves the
                // object id empty; the result is locked.
                XPeerObjectPermission defaultPer = new XPeerObjectPermission(
                    Guid.Empty, Guid.Empty, new ZalreTix.Remote.Dto.XPermission(false, false, false, false, false));
                foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                    Com.EltaNex.Common.CalneDex.Permissions.Rights r = right;
                    defaultPer.Perm.SetPerm((Com.EltaNex.Common.CalneDex.Permissions.RightEnum)r.Position, (bool)(DataGVDefaultRight.Rows[0].Cells[r.Position].Value ?? false));
                }
                defaultPer.Perm.Locked = true;
                return defaultPer;
            }
        }

        /// <summary>
        /// Update the permission according to the data displayed on the UI.
        /// </summary>
        /// <param name="xObject">the folder/group/document to change</param>
        public void Save(IXObject xObject) {
            // Only folders, groups and documents are accepted; anything else, or null, throws
            // ArgumentException.
            if (xObject == null || !(xObject is XFolder || xObject is XGroup || xObject is XDocument))
                throw new ArgumentException();
            XPeerObjectPermission NewDefaultPerm = GetDefaultPerm(xObject.Id);
            List<XPeerObjectPermission> NewCustomPerm = GetCustomPerm(xObject.Id);

            // The context carries the old default permission and the peers whose effective rights
            // change.
            XSavePermissionContext ctx = new XSavePermissionContext(m_initialDefaultPerm);
            // Apply without question only if no default change
            bool applySon = (PMZalreTix.Root.PermissionService.IsInheritPermission(xObject.Id, Guid.Empty)
                && NewDefaultPerm.Perm == m_initialDefaultPerm.Perm);
            ctx.ApplySon = applySon;

            List<XPeerObjectPermission> oldCustomPerm = m_initialCustomPerm;

            // Requires a moderated group loaded by LoadData, since m_grp is null otherwise.
            IList<XPeer> members = PMZalreTix.Root.GroupService.GetPeers(m_grp.Id);
            foreach (XPeer peer in members) {
                if (peer == null) continue; // probably removed peers that are in the loaded rights list?!
                XPeerObjectPermission oldcps;
                // Each member falls into one of four cases by whether it had a custom entry before
                // and after. Losing or gaining a custom entry always marks the peer as changed.
                // Keeping one marks it only if the permission differs. Having none before or after
                // marks it only if the default permission changed.
                bool oldCustom = XPeerObjectPermission.ContainsPeer(oldCustomPerm, peer.Id, out oldcps);
                XPeerObjectPermission newcps;
                bool newCustom = XPeerObjectPermission.ContainsPeer(NewCustomPerm, peer.Id, out newcps);

                if (oldCustom && !newCustom) {
                    ctx.ChangedPeers.Add(peer.Id);
                }
                else if (!oldCustom && !newCustom) {
                    if (m_initialDefaultPerm.Perm != NewDefaultPerm.Perm)
                        ctx.ChangedPeers.Add(peer.Id);
                }
                else if (oldCustom && newCustom) {
                    if (oldcps.Perm != newcps.Perm)
                        ctx.ChangedPeers.Add(peer.Id);
                }
                else if (!oldCustom && newCustom) {
                    ctx.ChangedPeers.Add(peer.Id);
                }
            }
            // The service is called only when a member's effective rights changed or the new
            // default differs from the previous one.
            if (ctx.ChangedPeers.Count > 0 ||
                ctx.PreviousDefaultPermission != NewDefaultPerm) {
                PMZalreTix.Root.PermissionService.SavePermission(
                    xObject.Id, xObject.ObjectType, NewCustomPerm, NewDefaultPerm, ctx);
            }
        }

        /// <summary>
        /// The moficiation button is pressed and raises <see cref="Modify"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTNModify_Click(object sender, EventArgs e) {
            // Saving is left to the Modify subscribers, which can call Save.
            if (Modify != null) Modify(this, new EventArgs());
        }

        /// <summary>
        /// Modify the DefaultRighth. Add users.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTNDown_Click(object sender, EventArgs e) {
            // Moves each selected, editable default row to the top of the custom grid, taking the
            // ticks of the default-right row as its starting custom rights. Removing the row fires
            // RowsRemoved, which resizes the default-right row. The first custom row ends up as
            // the only selection.
            foreach (DataGridViewRow dRow in DataGVDefault.SelectedRows) {
                if (!dRow.ReadOnly) {
                    DataGVCustom.Rows.Insert(0, 1);
                    DataGVCustom.Rows[0].Cells[0].Value = dRow.Cells[0].Value;
                    DataGVCustom.Rows[0].Cells[0].ReadOnly = true; // peer name not modifiable
                    DataGVCustom.Rows[0].Cells[1].Value = dRow.Cells[1].Value;
                    foreach (Com.EltaNex.Common.CalneDex.Permissions.Rights right in Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList) {
                        DataGVCustom.Rows[0].Cells[right.Position + 2].Value = DataGVDefaultRight.Rows[0].Cells[right.Position].Value;
                    }

                    DataGVDefault.Rows.Remove(dRow);
                }
            }
            foreach (DataGridViewRow dRow in DataGVCustom.SelectedRows) dRow.Selected = false;
            if (DataGVCustom.Rows.Count > 0) DataGVCustom.Rows[0].Selected = true;
        }

        /// <summary>
        /// Modify the DefaultRighth. Remove users.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTNUp_Click(object sender, EventArgs e) {
            // The server's default permission, not the ticks in the grid, becomes the stored
            // permission of each row moved back.
            XPermission defaultPerms;

            if (m_doc != null) defaultPerms = PMZalreTix.Root.PermissionService.GetDocumentPermission(m_current_id, Guid.Empty);
            else defaultPerms = PMZalreTix.Root.PermissionService.GetFolderPermission(m_current_id, Guid.Empty);

            foreach (DataGridViewRow dRow in DataGVCustom.SelectedRows) {
                XPeerObjectPermission xpermDgv = (XPeerObjectPermission)dRow.Cells[1].Value;
                // Only editable rows of peers that are neither the moderator nor an active
                // delegate go back to the default grid. Trying to move the moderator or a delegate
                // shows a message and leaves the row in place.
                if (!dRow.ReadOnly && (xpermDgv.PeerId == Guid.Empty || xpermDgv.PeerId != moderatorId)
                    && !IsDelegatePeer(xpermDgv.PeerId)) {
                    DataGVDefault.Rows.Insert(0, 1);
                    DataGVDefault.Rows[0].Cells[0].Value = dRow.Cells[0].Value;
                    DataGVCustom.Rows[0].Cells[0].ReadOnly = true; // peer name not modifiable
                    XPeerObjectPermission xperm = (XPeerObjectPermission)dRow.Cells[1].Value;
                    DataGVDefault.Rows[0].Cells[1].Value = new XPeerObjectPermission(
                        xperm.ObjectId, xperm.PeerId, defaultPerms);
                    DataGVCustom.Rows.Remove(dRow);
                } else if (!dRow.ReadOnly && (xpermDgv.PeerId == moderatorId || IsDelegatePeer(xpermDgv.PeerId))) {
                    Com.EltaNex.Common.ToolBox.SEMessageBox.ShowMessage(Com.EltaNex.Common.Localization.LocalizedString.Get("CannotMove_ModeratorOrDelegate_to_DefaultRight"));
                }
            }
        }

        /// <summary>
        /// User want to go back. It will close the UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Back_Click(object sender, EventArgs e) {
            GoBack();
        }

        public void GoBack() {
            try {
                // An exception thrown by a Back handler is shown in an error box and does not
                // reach the caller.
                if (Back != null) Back(this, new EventArgs());
            } catch (Exception ex) {
                Com.EltaNex.Common.ToolBox.SEMessageBox.ShowError(ex);
            }
        }

        /// <summary>
        /// Called when new row is added. Update the rows' heights.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DataGVDefault_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e) {
            // Runs for every add, including the one-by-one adds in FillRightTab.
            DataGVDefault_RowsChange();
        }

        /// <summary>
        /// Called when the row changed. Update the rows' heights.
        /// </summary>
        void DataGVDefault_RowsChange() {

            // The default-right grid must have its single row before it can be resized; this can
            // add it during construction or loading.
            if (DataGVDefaultRight.Rows.Count == 0)
                DataGVDefaultRight.Rows.Add();
            // The default-right row grows with the default grid up to four rows, then stops, since
            // the default grid scrolls from there. For example, with 22-pixel rows, two members
            // give 44 pixels and seven members give 88.
            if (DataGVDefault.Rows.Count != 0) {
                if (DataGVDefault.Rows.Count <= 4) {
                    DataGVDefaultRight.Rows[0].Height = DataGVDefault.Rows.Count * DataGVDefault.Rows[0].Height;
                } else {
                    DataGVDefaultRight.Rows[0].Height = 4 * DataGVDefault.Rows[0].Height;
                }
            }
        }

        /// <summary>
        /// Called when row is removed. Update the rows' heights.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DataGVDefault_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e) {
            DataGVDefault_RowsChange();
        }

        /// <summary>
        /// Resize according to the control size.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AccessRightUI2_SizeChanged(object sender, EventArgs e) {
            // The same layout as in Load, skipped while the columns do not exist yet, as during
            // InitializeComponent.
            if (this.DataGVDefault.Columns.Count > 0 && this.DataGVCustom.Columns.Count > 0) {
                this.DataGVDefault.Columns[0].Width = this.DataGVCustom.Width
                  - Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList.Count * 80 + 1;
                this.DataGVCustom.Columns[0].Width = this.DataGVCustom.Width
                  - Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList.Count * 80;
                this.DataGVDefault.Width = this.DataGVDefault.Columns[0].Width;
                this.DataGVDefaultRight.Width = Com.EltaNex.Common.CalneDex.Permissions.Rights.RightsList.Count * 80;
                this.DataGVDefaultRight.Left = this.DataGVDefault.Width - 1;
            }
        }

        #region Delegation things

        /// <summary>
        /// A delegation counts only while the current time lies between its Begin and End, both
        /// inclusive; with no delegation list, no peer is a delegate.
        /// </summary>
        bool IsDelegatePeer(Guid pid) {
            if (this.delegations == null) return false;
            foreach (XDelegation d in this.delegations) {
                if (d.PeerId == pid && d.Begin <= DateTime.Now && d.End >= DateTime.Now) return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// The delegation subscription is released even when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            FreeResources();
            // Mono's grids clear their rows as they are disposed: the member grid's removal must not
            // refill the default-rights grid disposed before it.
            this.DataGVDefault.RowsRemoved -= new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.DataGVDefault_RowsRemoved);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: positions, anchors and handlers for the buttons, the three grids and
        /// the two header panels. Texts are localisation keys, translated in the constructor or in
        /// ChangeButtonsText.
        /// </summary>
        private void InitializeComponent() {
            this.BTNUp = new System.Windows.Forms.Button();
            this.BTNDown = new System.Windows.Forms.Button();
            this.DataGVCustom = new System.Windows.Forms.DataGridView();
            this.DataGVDefaultRight = new System.Windows.Forms.DataGridView();
            this.DataGVDefault = new System.Windows.Forms.DataGridView();
            this.btn_Back = new System.Windows.Forms.Button();
            this.BTNModify = new System.Windows.Forms.Button();
            this.customPanel1 = new HeaderPanel();
            this.dirPane = new HeaderPanel();
            ((System.ComponentModel.ISupportInitialize)(this.DataGVCustom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGVDefaultRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGVDefault)).BeginInit();
            this.SuspendLayout();
            // 
            // BTNUp
            // 
            this.BTNUp.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.BTNUp.BackColor = System.Drawing.SystemColors.Control;
            this.BTNUp.Location = new System.Drawing.Point(236, 146);
            this.BTNUp.Name = "BTNUp";
            this.BTNUp.Size = new System.Drawing.Size(50, 25);
            this.BTNUp.TabIndex = 47;
            this.BTNUp.UseVisualStyleBackColor = true;
            this.BTNUp.Click += new System.EventHandler(this.BTNUp_Click);
            // 
            // BTNDown
            // 
            this.BTNDown.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.BTNDown.BackColor = System.Drawing.SystemColors.Control;
            this.BTNDown.Location = new System.Drawing.Point(186, 146);
            this.BTNDown.Name = "BTNDown";
            this.BTNDown.Size = new System.Drawing.Size(50, 25);
            this.BTNDown.TabIndex = 46;
            this.BTNDown.UseVisualStyleBackColor = true;
            this.BTNDown.Click += new System.EventHandler(this.BTNDown_Click);
            // 
            // DataGVCustom
            // 
            this.DataGVCustom.AllowDrop = true;
            this.DataGVCustom.AllowUserToAddRows = false;
            this.DataGVCustom.AllowUserToDeleteRows = false;
            this.DataGVCustom.AllowUserToResizeColumns = false;
            this.DataGVCustom.AllowUserToResizeRows = false;
            this.DataGVCustom.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DataGVCustom.BackgroundColor = System.Drawing.Color.White;
            this.DataGVCustom.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.DataGVCustom.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGVCustom.Location = new System.Drawing.Point(0, 198);
            this.DataGVCustom.Name = "DataGVCustom";
            this.DataGVCustom.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.DataGVCustom.RowHeadersVisible = false;
            this.DataGVCustom.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.DataGVCustom.Size = new System.Drawing.Size(472, 77);
            this.DataGVCustom.TabIndex = 45;
            // 
            // DataGVDefaultRight
            // 
            this.DataGVDefaultRight.AllowUserToAddRows = false;
            this.DataGVDefaultRight.AllowUserToDeleteRows = false;
            this.DataGVDefaultRight.AllowUserToResizeColumns = false;
            this.DataGVDefaultRight.AllowUserToResizeRows = false;
            this.DataGVDefaultRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DataGVDefaultRight.BackgroundColor = System.Drawing.Color.White;
            this.DataGVDefaultRight.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.DataGVDefaultRight.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGVDefaultRight.Location = new System.Drawing.Point(291, 27);
            this.DataGVDefaultRight.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.DataGVDefaultRight.Name = "DataGVDefaultRight";
            this.DataGVDefaultRight.RowHeadersVisible = false;
            this.DataGVDefaultRight.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.DataGVDefaultRight.Size = new System.Drawing.Size(181, 108);
            this.DataGVDefaultRight.TabIndex = 44;
            // 
            // DataGVDefault
            // 
            this.DataGVDefault.AllowDrop = true;
            this.DataGVDefault.AllowUserToAddRows = false;
            this.DataGVDefault.AllowUserToDeleteRows = false;
            this.DataGVDefault.AllowUserToResizeColumns = false;
            this.DataGVDefault.AllowUserToResizeRows = false;
            this.DataGVDefault.BackgroundColor = System.Drawing.Color.White;
            this.DataGVDefault.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.DataGVDefault.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGVDefault.Location = new System.Drawing.Point(0, 27);
            this.DataGVDefault.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.DataGVDefault.Name = "DataGVDefault";
            this.DataGVDefault.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.DataGVDefault.RowHeadersVisible = false;
            this.DataGVDefault.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.DataGVDefault.Size = new System.Drawing.Size(237, 108);
            this.DataGVDefault.TabIndex = 41;
            this.DataGVDefault.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.DataGVDefault_RowsAdded);
            this.DataGVDefault.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.DataGVDefault_RowsRemoved);
            // 
            // btn_Back
            // 
            this.btn_Back.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_Back.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Back.Location = new System.Drawing.Point(10, 283);
            this.btn_Back.Name = "btn_Back";
            this.btn_Back.Size = new System.Drawing.Size(140, 24);
            this.btn_Back.TabIndex = 40;
            this.btn_Back.Text = "Menu.Back.Document";
            this.btn_Back.UseVisualStyleBackColor = true;
            this.btn_Back.Click += new System.EventHandler(this.btn_Back_Click);
            // 
            // BTNModify
            // 
            this.BTNModify.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.BTNModify.BackColor = System.Drawing.SystemColors.Control;
            this.BTNModify.Location = new System.Drawing.Point(168, 283);
            this.BTNModify.Name = "BTNModify";
            this.BTNModify.Size = new System.Drawing.Size(140, 24);
            this.BTNModify.TabIndex = 39;
            this.BTNModify.Text = "Button.Save";
            this.BTNModify.UseVisualStyleBackColor = true;
            this.BTNModify.Click += new System.EventHandler(this.BTNModify_Click);
            // 
            // customPanel1
            // 
            this.customPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.customPanel1.BackColor = System.Drawing.Color.White;
            this.customPanel1.BorderColor = System.Drawing.Color.Silver;
            this.customPanel1.BorderWidth = 0;
            this.customPanel1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.customPanel1.ForeColor = System.Drawing.Color.Black;
            this.customPanel1.HeaderColor = System.Drawing.Color.Black;
            this.customPanel1.HeaderColor1 = System.Drawing.Color.White;
            this.customPanel1.HeaderColor2 = System.Drawing.Color.White;
            this.customPanel1.HeaderFont = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold);
            this.customPanel1.HeaderHeight = 25;
            this.customPanel1.HeaderText = "Title.Default.Right";
            this.customPanel1.Icon = null;
            this.customPanel1.IconTransparentColor = System.Drawing.Color.White;
            this.customPanel1.Location = new System.Drawing.Point(0, 4);
            this.customPanel1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.customPanel1.Name = "customPanel1";
            this.customPanel1.Padding = new System.Windows.Forms.Padding(5, 29, 5, 4);
            this.customPanel1.Size = new System.Drawing.Size(472, 135);
            this.customPanel1.TabIndex = 43;
            this.customPanel1.Text = "Title.Default.Right";
            // 
            // dirPane
            // 
            this.dirPane.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dirPane.BackColor = System.Drawing.Color.White;
            this.dirPane.BorderColor = System.Drawing.Color.Empty;
            this.dirPane.BorderWidth = 0;
            this.dirPane.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.dirPane.HeaderColor = System.Drawing.Color.Black;
            this.dirPane.HeaderColor1 = System.Drawing.Color.White;
            this.dirPane.HeaderColor2 = System.Drawing.Color.White;
            this.dirPane.HeaderFont = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold);
            this.dirPane.HeaderHeight = 25;
            this.dirPane.HeaderText = "Title.Custom.Right";
            this.dirPane.Icon = null;
            this.dirPane.IconTransparentColor = System.Drawing.Color.White;
            this.dirPane.Location = new System.Drawing.Point(0, 174);
            this.dirPane.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.dirPane.Name = "dirPane";
            this.dirPane.Padding = new System.Windows.Forms.Padding(5, 29, 5, 4);
            this.dirPane.Size = new System.Drawing.Size(472, 102);
            this.dirPane.TabIndex = 42;
            this.dirPane.Text = "Title.Custom.Right";
            // 
            // AccessRightUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.BTNUp);
            this.Controls.Add(this.BTNDown);
            this.Controls.Add(this.DataGVCustom);
            this.Controls.Add(this.DataGVDefaultRight);
            this.Controls.Add(this.DataGVDefault);
            this.Controls.Add(this.customPanel1);
            this.Controls.Add(this.dirPane);
            this.Controls.Add(this.btn_Back);
            this.Controls.Add(this.BTNModify);
            this.Name = "AccessRightUI";
            this.Size = new System.Drawing.Size(472, 314);
            this.Load += new System.EventHandler(this.AccessRightUI2_Load);
            this.SizeChanged += new System.EventHandler(this.AccessRightUI2_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.DataGVCustom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGVDefaultRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGVDefault)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
