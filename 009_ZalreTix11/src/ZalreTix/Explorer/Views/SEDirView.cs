/*
 * A WinForms view that either creates a new folder or edits an existing folder's name, description
 * and access rights, choosing the mode from Properties.ViewName. UpdateView fills the form for the
 * current mode and starts two worker-thread jobs: the recursive size count and the loading of
 * access-right data. EnableAccessRight decides whether the rights tab is present and whether the
 * general-tab controls can be edited. btnOK_Click validates the name, then calls UpdateFolder when
 * editing or the folder service's add methods when creating, and goes back to the previous view
 * only when bToMove is still true. The numOfFolders and numOfFiles counters are written by the
 * background size walk and read on the UI thread by PrintData.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Client.PM;
using System.IO;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client;
using ZalreTix.Remote;
using Com.EltaNex.Common.Exceptions;
using ZalreTix.Remote.Dto;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.CalneDex.Permissions;
using ZalreTix.Explorer.Views;
using DrareNor.Search.Index;
using Com.EltaNex.UI;

namespace ZalreTix.Explorer.Views
{
    /// <summary>
    /// The view displayed when user tries to explore a directory
    /// </summary>
    public class SEDirView : SEItemView
    {
        #region Properties

        /// <summary>
        /// Are we in creation mode ?
        /// </summary>
        private bool IsCreation
        {
            get
            {
                // Every other property here branches on this flag, so the same control serves both
                // the create dialog and the edit dialog.
                return Properties.ViewName == ViewType.CreateDirView;
            }
        }
        /// <summary>
        /// Current folder in view
        /// </summary>
        private PMFolder Folder
        {
            get
            {
                // Null in creation mode, so code that dereferences Folder (the edit branch of
                // UpdateView, btnOK_Click and txtDirName_TextChanged) sits behind a !IsCreation
                // check.
                return IsCreation ? null : Properties.PMObject as PMFolder;
            }
        }
        /// <summary>
        /// Returns the parent folder
        /// </summary>
        private PMFolder ParentFolder
        {
            get
            {
                // In creation mode PMObject is where the user started: either a group content,
                // whose root folder becomes the parent, or a folder that becomes the parent
                // itself.
                if (IsCreation)
                {
                    // We are in creation mode (parent folder => current folder)
                    if (Properties.PMObject is PMGroupContent)
                        return (Properties.PMObject as PMGroupContent).RootFolder;
                    else // User right click in a folder => new (parent folder => Current folder)    
                        return Properties.PMObject as PMFolder;
                }
                else
                {
                    // We are not in creation mode => update mode
                    return Folder.Parent;
                }
            }
        }
        /// <summary>
        /// Parent group of the operation
        /// </summary>
        private XGroup Group
        {
            get
            {
                // The group is reloaded through the service on every read, and ParentFolder is
                // recomputed each time it is used.
                if (ParentFolder == null) return null;
                
                return PMZalreTix.Root.GroupService.LoadGroupById(ParentFolder.GroupId);
            }
        }
        /// <summary>
        /// Parent of the current folder
        /// </summary>
        private IPMObject ParentObject
        {
            get
            {
                if (IsCreation)
                {
                    // Unlike ParentFolder, this returns the raw PMObject in creation mode, which
                    // may be a PMGroupContent rather than a folder.
                    return Properties.PMObject;
                }
                else
                {
                    return Folder == null ? null : Folder.Parent;
                }
            }
        }
        /// <summary>
        /// Server parent folder
        /// </summary>
        private XFolder SEParent
        {
            get
            {
                // Null when there is no parent folder or its Object is not an XFolder; the
                // creation branch of btnOK_Click stops early in that case.
                return ParentFolder == null ? null : ParentFolder.Object as XFolder;
            }
        }
        /// <summary>
        /// Number of folders
        /// </summary>
        int numOfFolders = 0;
        /// <summary>
        /// Number of files
        /// </summary>
        int numOfFiles = 0;
        #endregion

        #region C'Tor

        /// <summary>
        /// Default C'Tor
        /// </summary>
        public SEDirView()
        {
            // Must run first, because localization, images and the default button all act on
            // controls that InitializeComponent creates.
            InitializeComponent();

            LocalizedString.LocalizeComponents(this);

            pictureBox1.Image = ImageHelper.GetBitmap("image.Info");
            ImageHelper.SetImageToButton(btnOK, ZalteVanImageIndex.AcceptIcon, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(btnBack, ZalteVanImageIndex.BackArrow, ContentAlignment.MiddleLeft);

            // OK is the default button while the general tab is shown;
            // tabControl1_SelectedIndexChanged restores it when the user returns to tab 0.
            FormHelper.SetDefaultButton(this, btnOK);
        }
        #endregion

        #region View management overrides
        /// <summary>
        /// Run folder size calculation
        /// </summary>
        /// <param name="f"></param>
        private void LoadFolderSize(PMFolder f)
        {
            // FolderSize only ever increments the counters, so they are reset here; without this,
            // a second UpdateView would add to the old totals.
            numOfFolders = numOfFiles = 0;
            long size = FolderSize(f);
            // This runs on a worker thread started by UpdateView, so the labels are not touched
            // here directly but through PrintData.
            PrintData(size);
        }

        /// <summary>
        /// Print file size data whenever we find a
        /// proper time to do it
        /// </summary>
        /// <param name="size">total size of folders and files</param>
        private void PrintData(long size)
        {
            // BeginInvoke queues the label update on the UI thread and returns without waiting;
            // the counters are read when the delegate runs.
            this.BeginInvoke(new MethodInvoker(delegate()
            {
                lblSize.Text = FileHelper.GetSizeUFDisplay(size);
                lblContentValue.Text = String.Format("{0} {1}, {2} {3}", numOfFolders, LocalizedString.Get("files_node"), numOfFiles, LocalizedString.Get("file"));
            }));
        }
        /// <summary>
        /// Size of folder
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        private long FolderSize(PMFolder f)
        {
            long size = 0;
            // A null folder adds 0 bytes and no counts.
            if (f == null) return size;

            // Deleted documents add neither to the size nor to the file count.
            foreach (PMDocument d in f.Documents)
                if (d.IsDeleted == false) {
                    size += d.Size;
                    numOfFiles++;
                }

            // Recursion counts every subfolder at any depth once; for A containing B containing C,
            // FolderSize(A) leaves numOfFolders at 2, because the starting folder itself is not
            // counted.
            foreach (PMFolder fl in f.Folders)
            {
                size += FolderSize(fl);
                numOfFolders++;
            }
            return size;
        }

        /// <summary>
        /// Refresh the view
        /// </summary>
        public override void UpdateView(bool force)
        {
            // The name length limit comes from the parent folder, so ParentFolder must be
            // resolvable in both modes.
            txtDirName.MaxLength = ParentFolder.ChildrenMaxNameSize;
            lblSize.Text = String.Empty;

            // The general tab is selected before EnableAccessRight runs, because that method may
            // remove the second tab.
            tabControl1.SelectedIndex = 0;
            EnableAccessRight(); 
            // The modify-rights button is shown only when EnableAccessRight kept the rights tab,
            // which happens when the group has a moderator.
            this.btnModifyRight.Visible = this.tabControl1.TabCount == 2;
            // If we are in creation mode, just focus on the text box
            bool enable = false;
            PMFolder f = Folder;
            if (!IsCreation)
            {
                lblColSize.Visible = true;
                lblContent.Visible = true;
                lblContentValue.Visible = true;
                lblSize.Visible = true;

                // In edit mode the group comes from the folder's own GroupId, and access-right
                // data is loaded only for moderated groups.
                XGroup g = PMZalreTix.Root.GroupService.LoadGroupById(f.GroupId);

                if (g.HasModerator)
                    enable = true;

                // The size walk runs off the UI thread; its results come back through PrintData.
                MethodInvoker d = new MethodInvoker(delegate {LoadFolderSize(f);});
                AsyncHelper.LaunchInNewThread(d);

                txtDirName.Text = f.Name;
                // Renaming is allowed only while the folder is empty.
                txtDirName.Enabled = f.IsEmpty;
                txtDirDesc.Text = f.Description;
                txtDirName.Select();
            }
            else
            {
                // Creation always loads access-right data; the size and content labels are hidden
                // because there is nothing to count yet.
                enable = true;
                lblColSize.Visible = false;
                lblContent.Visible = false;
                lblContentValue.Visible = false;
                lblSize.Visible = false;

                txtDirName.Text = "";
                txtDirDesc.Text = "";

                txtDirName.Select();
            }
            if (enable)
            {
                MethodInvoker delegFillAccessRight = delegate
                {
                    // In creation mode Folder is null, so the rights are loaded from the parent
                    // folder. This delegate runs on a worker thread.
                    accessRightUI1.LoadData(Folder ?? ParentFolder, AccessRightUI.ContextData.Folder);
                    accessRightUI1.FillRightTab(true);
                };
                AsyncHelper.LaunchInNewThread(delegFillAccessRight);
            }
        }

        /// <summary>
        /// Clean the ui
        /// </summary>
        public override void UnLoadView()
        {
        }

        /// <summary>
        /// Fill right tabs
        /// </summary>
        private void EnableAccessRight()
        {
            // Without a parent folder, the tab layout and the enabled states are left as they are.
            if (ParentFolder == null) return;
            XGroup g = Group;

            // Index 1 is tabPage2; it is removed for groups without a moderator and added back for
            // moderated ones, so the tab count is always 1 or 2 after this.
            if (!g.HasModerator)
            {
                if (tabControl1.TabPages.Count > 1)
                {
                    tabControl1.TabPages.RemoveAt(1);
                }
            }
            else
            {
                if (tabControl1.TabPages.Count == 1)
                {
                    tabControl1.TabPages.Add(tabPage2);
                }
            }

            // Hide / Show the right tab according tot the following logic :
            // View the document permission, if he can WRITE =>
            // Lookup parent permissions => If CANT WRITE/CHANGE/ADMIN => Desactivate rights tab
            // IF he can't write => Desactivate the buttons
            // WRITE => Enable buttons

            XPeer p1 = PMZalreTix.Root.PeerService.GetLocalPeer();
            // p2 is the local peer's permission on the parent folder; the read-only decision below
            // depends on it.
            XPermission p2 = PMZalreTix.Root.PermissionService.GetFolderPermission(ParentFolder.Id, p1.Id);

            // Rights editing starts disabled and is then enabled by the Change right or by the
            // moderator or delegate role.
            accessRightUI1.Enable = false;

            if (ItemNode != null && ItemNode.PMObject != null)   //FolderView想修改的时候，ItemNode.PMObject不会为空，而TreeView建立文件夹的时候，ItemNode.PMObject会为空。
            {
                Guid id = ItemNode.PMObject.Id;
                XPermission p3 = PMZalreTix.Root.PermissionService.GetPermission(id, p1.Id);
                accessRightUI1.Enable = p3.HasPerm(RightEnum.Change);
            }
            else
            {
                // When there is no item object, the Change right is checked on the parent server
                // folder instead of the item.
                Guid id = this.SEParent.Id;
                XPermission p3 = PMZalreTix.Root.PermissionService.GetPermission(id, p1.Id);
                accessRightUI1.Enable = p3.HasPerm(RightEnum.Change);
            }

            // A moderator or delegate of the group may edit rights even without the Change
            // permission.
            accessRightUI1.Enable = accessRightUI1.Enable 
                || PMZalreTix.Root.GroupService.IsModerator(p1.Id, g.Id) 
                || PMZalreTix.Root.GroupService.IsDelegate(p1.Id, g.Id);

            // Right
            if (g.GroupType != XGroupType.Public && (p2 == null || p2.CanWrite == false)) // We check the parent right
            {
                // Read Only
                foreach (Control c in tabPage1.Controls)
                {
                    // In a non-public group where the parent permission is missing or not
                    // writable, every general-tab control except one named dirRightBtn is
                    // disabled.
                    if(c.Name != "dirRightBtn")
                        c.Enabled = false;
                }
                return;
            }
            else
            {
                // Read Write
                foreach (Control c in tabPage1.Controls)
                    c.Enabled = true;
            }
        }
        /// <summary>
        /// Back to the last view if we are not in edit mode
        /// </summary>
        public override bool Back()
        {
            // Back on the rights tab only switches to the general tab and reports the back action
            // as handled; on other tabs the base class handles it.
            switch(tabControl1.SelectedIndex)
            {
                case 1: // Right Tab
                    tabControl1.SelectedIndex = 0; // General
                    return true;
            }
               
            return base.Back();
        }

        #region Access Right UI events

        private void accessRightUI1_Back(object sender, EventArgs e)
        {
            // Leaves the rights tab without saving anything.
            tabControl1.SelectedIndex = 0;
        }

        #endregion

        #endregion

        #region Private events

        /// <summary>
        /// Creation / Modification of the folder
        /// 
        /// In modification mode :
        /// if new name => verify uniqueness / move the directory
        /// if new description => update the description
        /// 
        /// In creation mode :
        /// Verify name uniqueness
        /// Create the directory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The cleaned values are written back to the boxes; this fires TextChanged, which
            // recomputes whether OK is enabled.
            string folderName = StringUtilities.Genuine(txtDirName.Text);
            string folderDescription = StringUtilities.Genuine(txtDirDesc.Text);
            txtDirName.Text = folderName;
            txtDirDesc.Text = folderDescription;
            // The finally block leaves the view only if this flag is still true; a successful
            // creation never clears it.
            bool bToMove = true;

            try
            {
                // The exception text is a message key that the generic catch passes to ShowError.
                if (!StringUtilities.IsValidFileName(folderName))
                    throw new Exception("Message.dir_name_invalid");

                if (!IsCreation) // Modification
                {
                    XFolder folder = this.Folder.Object as XFolder;
                    XGroup grp = PMZalreTix.Root.GroupService.LoadGroupById(folder.GroupId);

                    // UpdateFolder returns false when nothing changed. When the sender is
                    // AccessRightUI (see accessRightUI1_Modify), the view is left anyway, because
                    // rights may have been saved.
                    bToMove = UpdateFolder(folder.Id, folderName, folderDescription);
                    bToMove = bToMove || (sender is AccessRightUI);

                    // Rights are saved only for moderated groups, and only after the name and
                    // description update succeeded.
                    if (grp.HasModerator)
                        accessRightUI1.Save(folder);
                }
                else  // Creation
                {
                    XFolder parent = this.SEParent;
                    // A return inside try still runs finally with bToMove true, so the view closes
                    // without creating a folder.
                    if (parent == null) return;

                    XGroup grp = PMZalreTix.Root.GroupService.LoadGroupById(parent.GroupId);

                    // Custom permissions are sent only when the group has a moderator and the
                    // local peer has Change on the parent; otherwise the folder is added with
                    // null.
                    if (grp.HasModerator && PMZalreTix.Root.PermissionService.GetFolderPermission(parent.Id, PMZalreTix.Root.PeerService.GetLocalPeer().Id).CanChange)
                        PMZalreTix.Root.FolderService.AddFolderMode(parent.Id, folderName, folderDescription,
                            "properties", accessRightUI1.LstCustomPerm, accessRightUI1.NewDefaultPerm);
                    else
                        PMZalreTix.Root.FolderService.AddFolder(parent.Id, folderName, folderDescription, null);
                }
            }
            catch (NotUniqueException)
            {
                // There is already a folder with the same name
                PMZalreTix.Root.PromptFactory.ShowError("Message.duplicate_dirname", folderName, ParentFolder.Name);
                
                // A duplicate name keeps the view open so the user can correct it.
                bToMove = false;
            }
            catch (Exception ex)
            {
                // Any other failure also keeps the view open and shows the error.
                bToMove = false;
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
            finally
            {
                if(bToMove)
                {
                    ViewLoader.Loader.MoveToPreviousView( );
                }
            }
        }

        /// <summary>
        /// Update folder with new name and new description
        /// </summary>
        /// <param name="folderId">target folder id</param>
        /// <param name="name">new name</param>
        /// <param name="description">new description</param>
        /// <exception cref="NotUniqueException"></exception>
        public  bool UpdateFolder(Guid folderId, string name, string description)
        {
            // Preconditions: a non-empty id and a valid name; the description is validated too.
            Assert.IsValid(folderId != Guid.Empty, "folderId");
            Assert.IsValid(name, "name");
            Assert.IsValid(description);
            bool bToMove = false;

            string trimmedDescription = description.Trim();
            string trimmedName = name.Trim();

            if (!StringUtilities.IsValidFileName(trimmedName))
                throw new Exception(LocalizedString.Get("Message.dir_name_invalid"));

            // An invalid description is stored as an empty string rather than rejected.
            if (!StringUtilities.IsValid(trimmedDescription))
                trimmedDescription = string.Empty; // reset description to empty value

            // Load the folder
            XFolder folder = PMZalreTix.Root.FolderService.LoadFolderById(folderId);
            // The change test below compares the untrimmed inputs, while the duplicate check and
            // the save use the trimmed ones. Example: stored "A", input "A " counts as changed,
            // the duplicate check is skipped because "A" equals the stored name, and Update writes
            // "A".
            Assert.IsValid(folder, "folder");

            // If name or description is changed save folder
            if (folder.Name != name || folder.Description != description)
            {
                // Check for duplication
                if (folder.Name != trimmedName // if name is changed check for dublication
                    && PMZalreTix.Root.FolderService.FolderExists(trimmedName, folder.ParentFolder))
                    throw new NotUniqueException(LocalizedString.Get(
                        "Message.duplicate_dirname", new object[] { name, folder.Name }));

                // Update folder
                PMZalreTix.Root.FolderService.Update(trimmedName, trimmedDescription, folder.Id);
                // Returns true only when Update was called.
                bToMove = true;
            }
            return bToMove;
        }

        /// <summary>
        /// Display the change right tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnModifyRight_Click(object sender, EventArgs e)
        {
             // Changing the index raises SelectedIndexChanged, which refills the rights tab.
             if (tabControl1.SelectedIndex != 1)
                 tabControl1.SelectedIndex = 1;
        }
        private void accessRightUI1_Modify(object sender, EventArgs e)
        {
             tabControl1.SelectedIndex = 0;
            // Runs the same save path as OK, passing accessRightUI1 as sender so that btnOK_Click
            // leaves the view even if only the rights changed.
            this.btnOK_Click(accessRightUI1, new EventArgs());
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each tab gets its own default button: the rights control's button on tab 1, and OK
            // on tab 0.
            if (tabControl1.SelectedIndex == 1)
            {
                accessRightUI1.ActivateDefaultButton();

                // The rights tab is refilled only when both the parent object and the server
                // parent folder exist.
                if (this.ParentObject != null && SEParent != null)
                {
                    accessRightUI1.FillRightTab(true);                
                }

            }
            else if (tabControl1.SelectedIndex == 0)
            {
                FormHelper.SetDefaultButton(this, btnOK);
            }
        }
        /// <summary>
        /// Cancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, EventArgs e)
        {
            // Cancel goes back without saving the edits.
            ViewLoader.Loader.MoveToPreviousView();
        }

        /// <summary>
        /// Folder name changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtDirName_TextChanged(object sender, EventArgs e)
        {
            // Both text boxes share this handler; in creation mode OK keeps whatever state
            // EnableAccessRight gave it.
            if (!IsCreation)
            {// In modification mode, OK is enabled only when the name or the description has changed
                // && binds tighter than ||: OK is enabled if a non-empty name differs from the
                // stored one, or a non-empty description differs from the stored one. Clearing the
                // description with the name unchanged disables OK.
                this.btnOK.Enabled = !string.IsNullOrEmpty(StringUtilities.Genuine(this.txtDirName.Text)) && this.txtDirName.Text != this.Folder.Name
                    || (!string.IsNullOrEmpty(StringUtilities.Genuine(this.txtDirDesc.Text)) && this.txtDirDesc.Text != this.Folder.Description);
            }
        }
        #endregion

        #region Designer generated code

        private TabControl tabControl1;
        private TabPage tabPage1;
        private Label lblContentValue;
        private Label lblContent;
        private Label lblSize;
        private Label lblColSize;
        private Button btnBack;
        private Button btnModifyRight;
        private Button btnOK;
        private TextBox txtDirDesc;
        private TextBox txtDirName;
        private Label label3;
        private Label label2;
        private Label label1;
        private PictureBox pictureBox1;
        /// <summary>
        /// Kept as a field so EnableAccessRight can add this page back after removing it.
        /// </summary>
        private TabPage tabPage2;
        private AccessRightUI accessRightUI1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer-owned components only on explicit disposal, then lets the base
            // class release the controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.lblContentValue = new System.Windows.Forms.Label();
            this.lblContent = new System.Windows.Forms.Label();
            this.lblSize = new System.Windows.Forms.Label();
            this.lblColSize = new System.Windows.Forms.Label();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnModifyRight = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtDirDesc = new System.Windows.Forms.TextBox();
            this.txtDirName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.accessRightUI1 = new ZalreTix.Client.UIAdapters.WinForms.AccessRightUI();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(556, 381);
            this.tabControl1.TabIndex = 5;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.Color.White;
            this.tabPage1.Controls.Add(this.lblContentValue);
            this.tabPage1.Controls.Add(this.lblContent);
            this.tabPage1.Controls.Add(this.lblSize);
            this.tabPage1.Controls.Add(this.lblColSize);
            this.tabPage1.Controls.Add(this.btnBack);
            this.tabPage1.Controls.Add(this.btnModifyRight);
            this.tabPage1.Controls.Add(this.btnOK);
            this.tabPage1.Controls.Add(this.txtDirDesc);
            this.tabPage1.Controls.Add(this.txtDirName);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.pictureBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(548, 355);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Title.General_Properties";
            // 
            // lblContentValue
            // 
            this.lblContentValue.AutoSize = true;
            this.lblContentValue.Location = new System.Drawing.Point(179, 227);
            this.lblContentValue.Name = "lblContentValue";
            this.lblContentValue.Size = new System.Drawing.Size(0, 13);
            this.lblContentValue.TabIndex = 3;
            // 
            // lblContent
            // 
            this.lblContent.AutoSize = true;
            this.lblContent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblContent.Location = new System.Drawing.Point(86, 224);
            this.lblContent.Name = "lblContent";
            this.lblContent.Size = new System.Drawing.Size(75, 13);
            this.lblContent.TabIndex = 11;
            this.lblContent.Text = "File.Content";
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.Location = new System.Drawing.Point(179, 204);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(0, 13);
            this.lblSize.TabIndex = 2;
            // 
            // lblColSize
            // 
            this.lblColSize.AutoSize = true;
            this.lblColSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblColSize.Location = new System.Drawing.Point(86, 200);
            this.lblColSize.Name = "lblColSize";
            this.lblColSize.Size = new System.Drawing.Size(53, 13);
            this.lblColSize.TabIndex = 9;
            this.lblColSize.Text = "File.sum";
            // 
            // btnBack
            // 
            this.btnBack.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnBack.BackColor = System.Drawing.SystemColors.Control;
            this.btnBack.Location = new System.Drawing.Point(216, 324);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(113, 25);
            this.btnBack.TabIndex = 6;
            this.btnBack.Text = "Menu.Back.Document";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Visible = false;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnModifyRight
            // 
            this.btnModifyRight.BackColor = System.Drawing.SystemColors.Control;
            this.btnModifyRight.Location = new System.Drawing.Point(298, 252);
            this.btnModifyRight.Name = "btnModifyRight";
            this.btnModifyRight.Size = new System.Drawing.Size(113, 25);
            this.btnModifyRight.TabIndex = 5;
            this.btnModifyRight.Text = "Modif.Rights";
            this.btnModifyRight.UseVisualStyleBackColor = true;
            this.btnModifyRight.Click += new System.EventHandler(this.btnModifyRight_Click);
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.SystemColors.Control;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(164, 252);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(113, 25);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "Button.Save";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // txtDirDesc
            // 
            this.txtDirDesc.Location = new System.Drawing.Point(182, 110);
            this.txtDirDesc.MaxLength = 255;
            this.txtDirDesc.Multiline = true;
            this.txtDirDesc.Name = "txtDirDesc";
            this.txtDirDesc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDirDesc.Size = new System.Drawing.Size(263, 87);
            this.txtDirDesc.TabIndex = 1;
            this.txtDirDesc.TextChanged += new System.EventHandler(this.txtDirName_TextChanged);
            // 
            // txtDirName
            // 
            this.txtDirName.Location = new System.Drawing.Point(182, 84);
            this.txtDirName.MaxLength = 255;
            this.txtDirName.Name = "txtDirName";
            this.txtDirName.Size = new System.Drawing.Size(263, 20);
            this.txtDirName.TabIndex = 0;
            this.txtDirName.TextChanged += new System.EventHandler(this.txtDirName_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(86, 114);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(87, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Label.DirDesc";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(86, 88);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(90, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Label.DirName";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(50, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(113, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Message.ModifyFolder";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(25, 34);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.accessRightUI1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(548, 355);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Title.Access_Rights";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // accessRightUI1
            // 
            this.accessRightUI1.BackColor = System.Drawing.Color.White;
            this.accessRightUI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.accessRightUI1.Enable = false;
            this.accessRightUI1.Location = new System.Drawing.Point(3, 3);
            this.accessRightUI1.Name = "accessRightUI1";
            this.accessRightUI1.Size = new System.Drawing.Size(542, 349);
            this.accessRightUI1.TabIndex = 0;
            this.accessRightUI1.Modify += new System.EventHandler<System.EventArgs>(this.accessRightUI1_Modify);
            this.accessRightUI1.Back += new System.EventHandler<System.EventArgs>(this.accessRightUI1_Back);
            // 
            // SEDirView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.tabControl1);
            this.Name = "SEDirView";
            this.Size = new System.Drawing.Size(556, 381);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

    }
}
