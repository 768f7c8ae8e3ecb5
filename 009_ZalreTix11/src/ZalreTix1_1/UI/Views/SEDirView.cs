/*
 * Creates a new folder or edits an existing folder or group root folder, using the tree node held
 * in Properties.ObjectState as the parent. UpdateView treats a null ItemNode as creation, fills
 * the name and description boxes, and starts worker threads that load access rights and add up the
 * folder's size. Those threads post their results back through BeginInvoke. EnableAccessRight adds
 * or removes the rights tab and enables controls from the local peer's permissions. btnOK_Click
 * saves through m_fl or the folder objects, then selects ParentNode in the tree; accessRightUI1's
 * Modify event re-enters it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using SEInterfaces.UILogic;
using UILogic;
using UILogic.Permissions;
using ZalreTix1_1.Explorer;
namespace ZalreTix1_1.UI.Views
{
    public partial class SEDirView : UIItemView
    {
        /// <summary>
        /// Obtained once in the constructor and used by btnOK_Click for UpdateFolder and AddFolder.
        /// </summary>
        readonly IFolderLogic m_fl;

        private ISEObject SECurrent
        {
            get { return ItemNode.Object; }
        }

        /// <summary>
        /// Uses an "as" cast, so it is null when ObjectState is not a UIItemNode; UpdateView then
        /// does nothing.
        /// </summary>
        private UIItemNode ParentNode
        {
            get { return Properties.ObjectState as UIItemNode; }
        }

        private ISEObject SEParent
        {
            get { return ParentNode.Object; }
        }

        /// <summary>
        /// Shared between FolderSize on a worker thread and the delegate posted by PrintData.
        /// LoadFolderSize resets them before each count.
        /// </summary>
        private int numOfFolders = 0;
        private int numOfFiles = 0;

        public SEDirView()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
            pictureBox1.Image = ImageHelper.GetBitmap("image.Info");
            ImageHelper.SetImageToButton(btnOK, ZalteVanImageIndex.Add, System.Drawing.ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(btnBack, ZalteVanImageIndex.Previous, System.Drawing.ContentAlignment.MiddleLeft);
            m_fl = UILogicSingleton.GetFolderLogic(UISource.Explorer, this);
            Com.EltaNex.Common.ToolBox.FormHelper.SetDefaultButton(this, btnOK);
            // Moves the tab control from the view itself into msgPane and fills it, so the tabs
            // sit inside the panel's title-bar frame.
            if (this.Controls.Contains(tabControl1))
            {
                this.Controls.Remove(tabControl1);
                tabControl1.Dock = DockStyle.Fill;
                this.msgPane.Controls.Add(tabControl1);
            }
        }


        private bool IsCreation
        {
            get { return ItemNode == null; }
        }

        /// <summary>
        /// Runs on the worker thread that UpdateView starts for an existing folder.
        /// </summary>
        private void LoadFolderSize(IFolder f)
        {
            numOfFolders = 0;
            numOfFiles = 0;
            long size = FolderSize(f);
            PrintData(size);
        }

        private void PrintData(long size)
        {
            // Label text must be set on the UI thread. The delegate reads the counters when it
            // runs, after FolderSize has finished.
            this.BeginInvoke(new MethodInvoker(
            delegate()
            {
                lblSize.Text = FileHelper.GetSizeUFDisplay(size);
                lblContentValue.Text = string.Format("{0} {1}, {2} {3}", numOfFolders, LocalizedString.Get("files_node"), numOfFiles, LocalizedString.Get("file"));
            }));
        }

        /// <summary>
        /// Recursive sum over f and every folder below it. Deleted documents are skipped for both
        /// size and count, and f itself is not counted as a folder. Example: f holds one 100-byte
        /// document and subfolder A; A holds subfolder B, and B has two 50-byte documents. This
        /// returns 200, with numOfFiles 3 and numOfFolders 2 (A counted at f, B counted inside A).
        /// </summary>
        private long FolderSize(IFolder f)
        {
            long size = 0;
            if (f != null)
            {
                foreach (IDocument doc in f.Documents)
                {
                    if (!doc.IsDeleted)
                    {
                        size += doc.Size;
                        numOfFiles++;
                    }
                }
                foreach (IFolder subF in f.Folders)
                {
                    size += FolderSize(subF);
                    numOfFolders++;
                }
            }
            return size;
        }

        /// <summary>
        /// Calls from other threads are posted back to the UI thread and rerun there with the same
        /// force value.
        /// </summary>
        public override void UpdateView(bool force)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(delegate()
                {
                    UpdateView(force);
                }));
            }
            else if (ParentNode != null)
            {
                MethodInvoker folderSizeCalcul = null;
                lblSize.Text = string.Empty;
                // Always reopens on the general tab and clears the old size until the new count
                // arrives.
                tabControl1.SelectedIndex = 0;
                msgPane.Text = Properties.Title;
                if (IsCreation)
                    btnOK.Text = LocalizedString.Get("Button.Create");
                else
                    btnOK.Text = LocalizedString.Get("Button.Modify");
                if (Properties.TitleImage != null)
                    msgPane.TitleImage = Properties.TitleImage;
                EnableAccessRight();
                // Must follow EnableAccessRight, which decides whether the rights tab is present;
                // two tabs means it is.
                if (tabControl1.TabCount == 2)
                    btnModifyRight.Visible = true;
                else
                    btnModifyRight.Visible = false;

                // A group is edited through its root folder; in creation mode f stays null and the
                // else branch runs.
                IFolder f = null;
                if (!IsCreation)
                {
                    if (SECurrent is IFolder)
                        f = (IFolder)SECurrent;
                    else if (SECurrent is IGroup)
                        f = ((IGroup)SECurrent).RootFolder;
                }

                if (f != null)
                {
                    #region IFolder
                    lblColSize.Visible = true;
                    lblContent.Visible = true;
                    lblContentValue.Visible = true;
                    lblSize.Visible = true;
                    // Rights are loaded only for moderated groups, off the UI thread, with
                    // FillRightTab(true) for an existing item.
                    if (f.Group.HasModerator)
                    {
                        MethodInvoker runningRights = delegate()
                        {
                            accessRightUI1.LoadData(SECurrent, AccessRightUI2.ContextData.Explorer);
                            accessRightUI1.FillRightTab(true);
                        };
                        AsyncHelper.LaunchInNewThread(runningRights);
                    }
                    if (folderSizeCalcul == null)
                        folderSizeCalcul = () => LoadFolderSize(f);
                    AsyncHelper.LaunchInNewThread(folderSizeCalcul);

                    txtDirName.Text = f.Name;
                    // The name can be changed only when the folder is empty and btnOK is enabled.
                    // EnableAccessRight may already have disabled btnOK.
                    txtDirName.Enabled = f.IsEmpty && btnOK.Enabled;
                    txtDirDesc.Text = f.Description;
                    txtDirName.Select();
                    #endregion
                }
                else
                {
                    #region !IFolder
                    // For a new folder, rights are loaded from the parent object and FillRightTab
                    // gets false.
                    MethodInvoker _runningRights = delegate()
                    {
                        accessRightUI1.LoadData(SEParent, AccessRightUI2.ContextData.Explorer);
                        accessRightUI1.FillRightTab(false);
                    };
                    Com.EltaNex.Common.ToolBox.AsyncHelper.LaunchInNewThread(_runningRights);
                    lblColSize.Visible = false;
                    lblContent.Visible = false;
                    lblContentValue.Visible = false;
                    lblSize.Visible = false;
                    txtDirName.Text = "";
                    txtDirName.Enabled = true;
                    txtDirDesc.Text = "";
                    txtDirName.Select();
                    #endregion
                }
            }
        }

        private void EnableAccessRight()
        {
            if (ParentNode == null)
                return;
            // SEParent must be an IFolder or an IGroup, since anything else fails this cast.
            IGroup parentGroup = (SEParent is IFolder) ? ((IFolder)SEParent).Group : (IGroup)SEParent;
            // tabPage2 stays referenced by its field, so it can be added back when a later parent
            // has a moderator.
            if (parentGroup.HasModerator == false && tabControl1.TabPages.Count > 1)
            {
                tabControl1.TabPages.RemoveAt(1);
            }
            else if (parentGroup.HasModerator == true && tabControl1.TabPages.Count == 1)
            {
                tabControl1.TabPages.Add(tabPage2);
            }
            accessRightUI1.Enable = false;
            Permission perm;
            if (ItemNode != null && SECurrent != null)
            {
                Guid id = SECurrent.Id;
                // When editing, permission is read on the current item; when creating, it is read
                // on the parent. In both cases it is for the local peer.
                perm = Com.EltaNex.Common.CalneDex.Permissions.PermissionManager.GetPermission(id, ExplorerManager.PeerService.Local.Id);
                accessRightUI1.Enable = perm.hasPerm(RightEnum.SE_FOLDER_GRANT);
            }
            else
            {
                Guid parentId = SEParent.Id;
                perm = Com.EltaNex.Common.CalneDex.Permissions.PermissionManager.GetPermission(parentId, ExplorerManager.PeerService.Local.Id);
                accessRightUI1.Enable = perm.hasPerm(RightEnum.SE_FOLDER_GRANT);
            }

            // A moderator or delegate of the parent group may grant rights even without
            // SE_FOLDER_GRANT.
            accessRightUI1.Enable = accessRightUI1.Enable || (parentGroup.IsModerator(ExplorerManager.PeerService.Local) || parentGroup.IsDelegate(ExplorerManager.PeerService.Local));

            // In non-private groups, lacking SE_FOLDER_CREATE disables every tabPage1 control
            // except one named "dirRightBtn", including btnOK.
            if (parentGroup.Type != GroupType.PrivateGroup && !perm.hasPerm(RightEnum.SE_FOLDER_CREATE))
            {
                foreach (Control control in tabPage1.Controls)
                {
                    if (control.Name != "dirRightBtn")
                        control.Enabled = false;
                }
            }
            else
            {
                foreach (Control control in tabPage1.Controls)
                {
                    control.Enabled = true;
                }
            }
        }

        private void accessRightUI1_Back(object sender, EventArgs e)
        {
            tabControl1.SelectedIndex = 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Read in finally: when true, the view navigates to ParentNode; any exception sets it
            // false.
            bool shouldCloseForm = true;
            try
            {
                IFolder f1 = null;
                if (!IsCreation)
                    f1 = (SECurrent is IGroup) ? ((IGroup)SECurrent).RootFolder : SECurrent as IFolder;
                IFolder f2 = null;
                if (f1 != null)
                {
                    // UpdateFolder runs first with the untrimmed text. Its result, or a call
                    // coming from accessRightUI1, decides whether the view closes.
                    bool changed = m_fl.UpdateFolder(f1.Id, txtDirName.Text, txtDirDesc.Text);
                    shouldCloseForm = changed || (sender is AccessRightUI2);
                    if (f1.Group.HasModerator)
                        accessRightUI1.Save2(f1);
                    // Returns early when nothing differs; finally still runs and navigates if
                    // shouldCloseForm is true.
                    if (f1.Name == txtDirName.Text.Trim() && f1.Description == txtDirDesc.Text)
                        return;
                    // The duplicate-name check runs only when the trimmed name changes, and only
                    // among folders with the same ParentId.
                    if (f1.Name != txtDirName.Text.Trim() && ExplorerManager.FolderService.FolderExists(txtDirName.Text.Trim(), f1.ParentId))
                    {
                        SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError("Message.duplicate_dirname", txtDirName.Text, f1.Name);
                        return;
                    }
                    f1.Name = txtDirName.Text.Trim();
                    f1.Description = txtDirDesc.Text.Trim();
                    // After committing, the node is notified so the tree can show the new name and
                    // description.
                    f1.CommitChanges();
                    ItemNode.NotifyUpdate();
                }
                else if (IsCreation)
                {
                    if (SEParent is IFolder)
                        f2 = (IFolder)SEParent;
                    else if (SEParent is IGroup)
                        f2 = ((IGroup)SEParent).RootFolder;
                    if (f2 != null)
                    {
                        try
                        {
                            // Moderated groups where the local peer holds SE_FOLDER_GRANT create
                            // the folder with the custom and default permissions set in
                            // accessRightUI1. Otherwise a plain AddFolder is used.
                            if (f2.Group.HasModerator && PermissionManager.GetPermission(f2.Id, Com.EltaNex.Common.Global.Data.PeerId).hasPerm(RightEnum.SE_FOLDER_GRANT))
                            {
                                f2.AddFolderMode(txtDirName.Text.Trim(), txtDirDesc.Text, "properties", accessRightUI1.LstCustomPerm, accessRightUI1.NewDefaultPerm);
                            }
                            else
                            {
                                m_fl.AddFolder(f2.Id, txtDirName.Text.Trim(), txtDirDesc.Text);
                            }
                        }
                        catch (NotUniqueException)
                        {
                            SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError("Message.duplicate_dirname", txtDirName.Text, f2.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                shouldCloseForm = false;
                SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(this.Handle, ex, false);
            }
            finally
            {
                if (shouldCloseForm)
                {
                    OnSelectTreeNode(new SelectTreeNodeArgs(ParentNode));
                }
            }
        }

        private void btnModifyRight_Click(object sender, EventArgs e)
        {
            tabControl1.SelectedIndex = 1;
        }

        private void accessRightUI1_Modify(object sender, EventArgs e)
        {
            // Passing accessRightUI1 as sender makes btnOK_Click close the view even when
            // UpdateFolder reports no change.
            btnOK_Click(accessRightUI1, new EventArgs());
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each time the rights tab is shown, it refills its data and takes the default button;
            // going back to tab 0 gives that button back to btnOK.
            if (tabControl1.SelectedIndex == 1)
            {
                accessRightUI1.ActivateDefaultButton();
                if (ParentNode != null && SEParent != null)
                    accessRightUI1.FillRightTab(true);
            }
            else
                if (tabControl1.SelectedIndex == 0)
                {
                    Com.EltaNex.Common.ToolBox.FormHelper.SetDefaultButton(this, btnOK);
                }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // Goes back to the parent's view without saving anything typed here.
            OnLoadView(new LoadViewEventArgs(ParentNode, string.Empty));
        }
    }
}
