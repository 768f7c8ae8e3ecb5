/*
 * A WinForms view that shows one document's properties and lets the user rename it and edit its
 * access rights. UpdateView fills the general tab on the UI thread, then starts worker threads
 * that load the rights grid and the release totals. LoadSummaryData adds up the release history,
 * and SummaryData writes the totals back through BeginInvoke. The rename button, and the rights
 * control's Modify event through it, first save any changed permissions and then rename. The back
 * actions ask the host to reload the parent node's view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.UI;
using Com.EltaNex.Common.Global;
using SEInterfaces.MsgBox;
using Com.EltaNex.Common.DocumentService;
using SEInterfaces.UILogic;

namespace ZalreTix1_1.UI.Views
{
    public class SEFileView : UIItemView
    {
        /// <summary>
        /// Store the Document Interaction UiLogic
        /// </summary>
        private IDocumentLogic m_duil;

        private CustomUIControls.CustomPanel filePanel;
        private System.Windows.Forms.TabControl tabFileProperty;
        private System.Windows.Forms.TabPage General_Properties;
        /// <summary>
        /// Kept as a field so that EnableAccessRight can add this page back after it has been
        /// removed for a group without a moderator.
        /// </summary>
        private System.Windows.Forms.TabPage Access_Right;
        private UILogic.Permissions.AccessRightUI2 accessRightUI1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox fileName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button fileCreateBtn;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label fileCheckOut;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label fileState;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button fileBackBtn;
        private System.Windows.Forms.Button fileRightBtn;
        private System.Windows.Forms.Label fileValLbl;
        private System.Windows.Forms.Label fileVal;
        private System.Windows.Forms.TextBox fileComment;
        private System.Windows.Forms.Label sizeLbl;
        private System.Windows.Forms.Label deltaSizeLbl;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label nbVersionLbl;
        /// <summary>
        /// Typing is blocked by the text_KeyDown and text_KeyPress handlers rather than by
        /// ReadOnly, so only the copy and select-all shortcuts work.
        /// </summary>
        private System.Windows.Forms.TextBox realFilePathTB;
        private System.Windows.Forms.Label filePathLbl;
        private System.Windows.Forms.Button openExplorerBtn;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Getter Document
        /// </summary>
        private IDocument Document
        {
            get
            {
                // A direct cast, so an item whose Object is not an IDocument throws
                // InvalidCastException here.
                return (IDocument)ItemNode.Object;
            }
        }

        /// <summary>
        /// Getter Parent Node
        /// </summary>
        private UIItemNode ParentNode
        {
            get
            {
                // Uses 'as', so any ObjectState that is not a UIItemNode gives null, and
                // UpdateView then leaves the fields unfilled.
                return Properties.ObjectState as UIItemNode;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SEFileView()
        {
            this.InitializeComponent();

            this.sizeLbl.Text = string.Empty;

            //Set Images
            ImageHelper.SetImageToButton(this.fileCreateBtn, ZalteVanImageIndex.Validate, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(this.fileBackBtn, ZalteVanImageIndex.ArrowBack, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(this.openExplorerBtn, "image.Folder.Normal", ContentAlignment.MiddleCenter);

            ToolTip tt = new ToolTip();
            tt.SetToolTip(openExplorerBtn, LocalizedString.Get("Button.OpenFileDirectory"));

            LocalizedString.LocalizeComponents(this);

            // The designer adds the tab control to the view itself, so it is moved into filePanel
            // and docked to fill it. The Contains check stops a second move.
            if (Controls.Contains(this.tabFileProperty))
            {
                this.tabFileProperty.Dock = DockStyle.Fill;
                Controls.Remove(this.tabFileProperty);

                this.filePanel.Controls.Add(this.tabFileProperty);
            }
        }

        /// <summary>
        /// Display the size, number of versions, and delta size for this document
        /// </summary>
        /// <param name="documentSize">the document size</param>
        /// <param name="deltaSize">the delta size of all releases</param>
        /// <param name="docsSizes">the size that would have used without delta</param>
        /// <param name="numberOfReleases">number of releases</param>
        private void SummaryData(long documentSize, long deltaSize, long docsSizes, long numberOfReleases)
        {
            // LoadSummaryData runs on a worker thread, so the label updates are queued to the UI
            // thread. BeginInvoke does not block the worker.
            if (this.InvokeRequired)
            {
                MethodInvoker Del = delegate { SummaryData(documentSize, deltaSize, docsSizes, numberOfReleases); };
                this.BeginInvoke(Del);
            }
            else
            {
                sizeLbl.Text = FileHelper.GetSizeUFDisplay(documentSize);
                nbVersionLbl.Text = numberOfReleases.ToString();
                // The second value is the difference between the full sizes and the delta sizes.
                // For example, with delta sizes 10 and 30 and full sizes 100 and 120, it shows 40
                // and 180.
                deltaSizeLbl.Text = LocalizedString.Get("Label.SumDeltaSize",
                        FileHelper.GetSizeUFDisplay(deltaSize),
                        FileHelper.GetSizeUFDisplay(docsSizes - deltaSize));
            }
        }

        /// <summary>
        /// Load the Document/Releases to get the sums
        /// </summary>
        /// <param name="doc">the document</param>
        public void LoadSummaryData(IDocument doc)
        {
            List<IRelease> histo = doc.ReleaseHistory;

            long documentSize = doc.Size;
            long countReleases = 0;
            long deltaSize = 0;
            long docsSizes = 0;
            
            // countReleases goes up once per iteration, so it ends equal to histo.Count, and an
            // empty history gives zeros. The sums are long, so large histories add up without int
            // overflow.
            for (int i = 0; i < histo.Count; i++, countReleases++)
            {
                deltaSize += histo[i].Size;
                docsSizes += histo[i].DocumentSize;
            }

            SummaryData(documentSize, deltaSize, docsSizes, countReleases);
        }

        /// <summary>
        /// Update view
        /// </summary>
        /// <param name="force">force update</param>
        public override void UpdateView(bool force)
        {
            // Re-entered on the UI thread when called from another thread, because every statement
            // below touches controls.
            if (this.InvokeRequired)
            {
                MethodInvoker Del = delegate { UpdateView(force); };
                this.BeginInvoke(Del);
            }
            else
            {
                // Cleared first so that the size from a previously shown document does not stay
                // visible until the background summary arrives.
                sizeLbl.Text = string.Empty;
                this.filePanel.Text = Properties.Title;
                if (Properties.TitleImage != null)
                    this.filePanel.TitleImage = Properties.TitleImage;

                // A null parent node skips all filling, so only the title and image change.
                if (ParentNode != null)
                {
                    m_duil = UILogic.UILogicSingleton.GetDocumentLogic();
                    tabFileProperty.SelectedIndex = 0;

                    // This must run before the rights button state and the fileName enabling
                    // below. It can re-enable every panel1 control, and the next lines narrow
                    // fileRightBtn and fileName from that state.
                    EnableAccessRight();

                    // The rights grid is only loaded for groups with a moderator, which matches
                    // the tab being present only for them.
                    if (Document.Group.HasModerator)
                    {
                        MethodInvoker del = delegate
                        {
                            accessRightUI1.LoadData(Document, UILogic.Permissions.AccessRightUI2.ContextData.Document);
                            accessRightUI1.FillRightTab(true);
                        };
                        AsyncHelper.LaunchInNewThread(del);
                    }

                    MethodInvoker delSummary = delegate
                    {
                        LoadSummaryData(Document);
                    };
                    AsyncHelper.LaunchInNewThread(delSummary);

                    //Rights visibility. If there is only 1 tab (rights), button only shown on collaborative groups.
                    // Personnal group can't have any rights.
                    fileRightBtn.Enabled = (tabFileProperty.TabCount == 2);
                    tabFileProperty.SelectedIndex = 0;
                    fileName.Text = Document.Name;
                    //Can't modify param of checkedOut file
                    fileName.Enabled = !Document.IsCheckedOut && this.fileName.Enabled;

                    bool isCheckedOut = Document.IsCheckedOut;
                    // A check-out takes precedence over a conflict, so a file that is both shows
                    // the check-out label.
                    fileState.Text = LocalizedString.Get(isCheckedOut ? "Label.File.Checkout" : Document.IsInConflict ? "Label.File.InConflict" : "Label.File.Normal");

                    //If we are in SE_Folder (physical Location open & delete false) it means that we don't want to display the real file path
                    if (isCheckedOut || !Document.IsInSEFolder())
                    {
                        realFilePathTB.Text = Document.FullPath;
                        // Puts the caret just before the last character, so a long path scrolls to
                        // show its end.
                        realFilePathTB.Select(realFilePathTB.Text.Length - 1, 0);
                        openExplorerBtn.Enabled = true;
                    }
                    else
                    {
                        realFilePathTB.Text = LocalizedString.Get("Message.FileInSE");
                        openExplorerBtn.Enabled = false;
                    }

                    //Display peers on the same line
                    if (!Document.IsCheckedOut)
                    {
                        fileCheckOut.Text = "-";
                    }
                    else
                    {
                        // Builds a comma-separated list of peer names. For example, check-outs by
                        // peers P1 and P2 give "P1, P2".
                        List<CheckOut> chk = Document.CheckOuts;
                        fileCheckOut.Text = string.Empty;
                        for (int i = 0; i < chk.Count; ++i)
                            fileCheckOut.Text += (i > 0 ? ", " : "") + chk[i].Peer.Name;
                    }

                    fileComment.Text = Document.Description;
                    // The validation label and comment are shown only when a current release
                    // exists and has a validating id set.
                    if (Document.Release != null && Document.Release.ReleaseValidateId != Guid.Empty)
                    {
                        fileValLbl.Visible = true;
                        fileVal.Visible = true;
                        fileVal.Text = Document.Release.Comment;
                    }
                    else
                    {
                        fileValLbl.Visible = false;
                        fileVal.Visible = false;
                    }
                    fileCreateBtn.Text = LocalizedString.Get("Button.Modify");

                    fileName.Focus();
                    fileName.Select();
                }
            }
        }

        /// <summary>
        /// Check permissions
        /// </summary>
        private void EnableAccessRight()
        {
            Permission p;
            IGroup group = Document.Group;

            //Check D The tab page is added in case of collaborative group only.
            if (!group.HasModerator && tabFileProperty.TabPages.Count > 1)
                tabFileProperty.TabPages.RemoveAt(1);
            else if (group.HasModerator && tabFileProperty.TabPages.Count == 1)
                tabFileProperty.TabPages.Add(this.Access_Right);

            //Check ACR
            this.accessRightUI1.Enable = false;
            // p is assigned in both branches, so it is always set by the time the delete check
            // below reads it.
            if (Document != null)
            {
                p = PermissionManager.GetPermission(Document.Id, Data.PeerId); ;
                this.accessRightUI1.Enable = p.hasPerm(RightEnum.PERM_E_WRITE);
            }
            else
            {
                p = PermissionManager.GetPermission(group.Id, Data.PeerId);
                this.accessRightUI1.Enable = p.hasPerm(RightEnum.PERM_E_WRITE);
            }

            // Moderators and delegates of the group may edit rights even without write permission
            // on the item.
            this.accessRightUI1.Enable =
                this.accessRightUI1.Enable ||
                (group.IsModerator(ZalreTix1_1.Explorer.ExplorerManager.PeerService.Local) || group.IsDelegate(ZalreTix1_1.Explorer.ExplorerManager.PeerService.Local));

            //Check XD
            if ((group.Type != GroupType.PERSONAL) && (!p.hasPerm(RightEnum.PERM_E_DELETE)))
            {
                foreach (Control c in panel1.Controls)
                {
                    if (c.Name != "fileRightBtn" && c.Name != "fileBackBtn" && c.Name != "btnBack")
                        c.Enabled = false;
                }
            }
            else
            {
                // Controls persist between UpdateView calls, so this branch turns back on whatever
                // an earlier document disabled.
                foreach (Control c in panel1.Controls)
                {
                    c.Enabled = true;
                }
            }
        }

        /// <summary>
        /// On file create button
        /// </summary>
        /// <param name="sender">sender control</param>
        /// <param name="e">change button effect</param>
        private void fileCreateBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Permissions are saved before the name check, so changed rights are kept even
                // when the name is unchanged and the method returns early.
                if (Document != null && Document.Group.HasModerator)
                    if (accessRightUI1.PermissionHasChanged)
                        accessRightUI1.Save2(Document);

                //no document or no change, no worries
                if (Document == null || Document.Name == fileName.Text.Trim())
                    return;                            
               
                // m_duil is assigned in UpdateView. A successful rename reloads the parent node's
                // view.
                if (m_duil.Rename(Document.Id, fileName.Text))
                {
                    OnLoadView(new LoadViewEventArgs(ParentNode, string.Empty));
                }
            }
            catch (Exception ex)
            {
                // Any failure from saving or renaming is shown in an error box owned by this
                // control's handle.
                MessageBoxHelper.Get().ShowError(Handle, ex.Message);
            }
        }

        /// <summary>
        /// On File right btn
        /// </summary>
        /// <param name="sender">sender control</param>
        /// <param name="e">change button effect</param>
        private void fileRightBtn_Click(object sender, EventArgs e)
        {
            tabFileProperty.SelectedIndex = 1;
        }

        private void accessRightUI1_Back(object sender, EventArgs e)
        {
            tabFileProperty.SelectedIndex = 0;
        }

        private void accessRightUI1_Modify(object sender, EventArgs e)
        {
            // Runs the save and rename path, then always goes back to the parent view, even when
            // nothing was renamed.
            this.fileCreateBtn_Click(accessRightUI1, new EventArgs());
            this.fileBackBtn_Click(sender, e);
        }

        /// <summary>
        /// On file back btn
        /// </summary>
        /// <param name="sender">sender control</param>
        /// <param name="e">change button effect</param>
        private void fileBackBtn_Click(object sender, EventArgs e)
        {
            OnLoadView(new LoadViewEventArgs(ParentNode, string.Empty));
        }

        /// <summary>
        /// On Text Box KeyDown
        /// </summary>
        /// <param name="sender">sender control</param>
        /// <param name="e">key down args</param>
        private void text_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;

            // Only TextBox senders are handled. Setting Handled at the end suppresses every other
            // key, so the box cannot be edited.
            if (tb == null)
            {
                return;
            }
            else if (e.Control && (e.KeyData & Keys.C) == Keys.C)
            {
                tb.Copy();
            }
            else if (e.Control && (e.KeyData & Keys.X) == Keys.X)
            {
                // Ctrl+X only copies and does not remove text, so the box's content stays the
                // same.
                tb.Copy();
            }
            else if (e.Control && (e.KeyData & Keys.A) == Keys.A)
            {
                tb.SelectAll();
            }

            e.Handled = true;
        }

        /// <summary>
        /// On Text Box KeyPress
        /// </summary>
        /// <param name="sender">sender control</param>
        /// <param name="e">key press args</param>
        private void text_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Suppresses every typed character, which together with text_KeyDown makes the path
            // box non-editable.
            e.Handled = true;
        }

        /// <summary>
        /// On openExplorer_Priroro button click
        /// </summary>
        /// <param name="sender">sender control</param>
        /// <param name="e">button click event</param>
        private void openExplorerBtn_Click(object sender, EventArgs e)
        {
            string physicalPath = string.Empty;

            try
            {
                // Computed first so that the error message can name the directory. If this call
                // throws, the message gets the empty string.
                physicalPath = System.IO.Path.GetDirectoryName(Document.FullPath);
                // Explorer's /e and /select switches open a window with the file itself selected.
                // The path is quoted so spaces do not split it.
                System.Diagnostics.Process.Start("explorer", "/e,/select,\"" + Document.FullPath + "\"");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("!> OpenExplorer: " + ex);
                MessageBoxHelper.Get().ShowError("Message.CannotOpenDir", new string[] { physicalPath });
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components stays null unless the designer adds container-owned components, so the
            // check avoids a null dereference.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.filePanel = new CustomUIControls.CustomPanel();
            this.tabFileProperty = new System.Windows.Forms.TabControl();
            this.General_Properties = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.openExplorerBtn = new System.Windows.Forms.Button();
            this.realFilePathTB = new System.Windows.Forms.TextBox();
            this.filePathLbl = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.nbVersionLbl = new System.Windows.Forms.Label();
            this.deltaSizeLbl = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.sizeLbl = new System.Windows.Forms.Label();
            this.fileComment = new System.Windows.Forms.TextBox();
            this.fileValLbl = new System.Windows.Forms.Label();
            this.fileVal = new System.Windows.Forms.Label();
            this.fileBackBtn = new System.Windows.Forms.Button();
            this.fileRightBtn = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.fileCheckOut = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.fileState = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.fileCreateBtn = new System.Windows.Forms.Button();
            this.fileName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Access_Right = new System.Windows.Forms.TabPage();
            this.accessRightUI1 = new UILogic.Permissions.AccessRightUI2();
            this.tabFileProperty.SuspendLayout();
            this.General_Properties.SuspendLayout();
            this.panel1.SuspendLayout();
            this.Access_Right.SuspendLayout();
            this.SuspendLayout();
            // 
            // filePanel
            // 
            this.filePanel.BackColor = System.Drawing.Color.White;
            this.filePanel.BorderColor = System.Drawing.Color.Black;
            this.filePanel.BorderWidth = 1;
            this.filePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.filePanel.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.filePanel.Location = new System.Drawing.Point(0, 0);
            this.filePanel.Name = "filePanel";
            this.filePanel.Size = new System.Drawing.Size(576, 452);
            this.filePanel.TabIndex = 0;
            this.filePanel.TabStop = false;
            this.filePanel.Text = "customPanel1";
            this.filePanel.TitleBackColor = System.Drawing.Color.White;
            this.filePanel.TitleBarHeight = 25;
            this.filePanel.TitleFont = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold);
            this.filePanel.TitleFontColor = System.Drawing.Color.Black;
            this.filePanel.TitleGradientEndColor = System.Drawing.Color.White;
            this.filePanel.TitleGradientOffset = 0.5F;
            this.filePanel.TitlePadding = new System.Windows.Forms.Padding(0);
            this.filePanel.TitleRadius = 0;
            this.filePanel.TitleShown = true;
            // 
            // tabFileProperty
            // 
            this.tabFileProperty.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabFileProperty.Controls.Add(this.General_Properties);
            this.tabFileProperty.Controls.Add(this.Access_Right);
            this.tabFileProperty.Location = new System.Drawing.Point(0, 29);
            this.tabFileProperty.Name = "tabFileProperty";
            this.tabFileProperty.SelectedIndex = 0;
            this.tabFileProperty.Size = new System.Drawing.Size(573, 423);
            this.tabFileProperty.TabIndex = 1;
            // 
            // General_Properties
            // 
            this.General_Properties.BackColor = System.Drawing.Color.White;
            this.General_Properties.Controls.Add(this.panel1);
            this.General_Properties.Location = new System.Drawing.Point(4, 22);
            this.General_Properties.Name = "General_Properties";
            this.General_Properties.Padding = new System.Windows.Forms.Padding(3);
            this.General_Properties.Size = new System.Drawing.Size(565, 397);
            this.General_Properties.TabIndex = 0;
            this.General_Properties.Text = "Title.General_Properties";
            // 
            // panel1
            // 
            this.panel1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.openExplorerBtn);
            this.panel1.Controls.Add(this.realFilePathTB);
            this.panel1.Controls.Add(this.filePathLbl);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.nbVersionLbl);
            this.panel1.Controls.Add(this.deltaSizeLbl);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.sizeLbl);
            this.panel1.Controls.Add(this.fileComment);
            this.panel1.Controls.Add(this.fileValLbl);
            this.panel1.Controls.Add(this.fileVal);
            this.panel1.Controls.Add(this.fileBackBtn);
            this.panel1.Controls.Add(this.fileRightBtn);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.fileCheckOut);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.fileState);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.fileCreateBtn);
            this.panel1.Controls.Add(this.fileName);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(13, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(540, 348);
            this.panel1.TabIndex = 0;
            // 
            // openExplorerBtn
            // 
            this.openExplorerBtn.BackColor = System.Drawing.SystemColors.Control;
            this.openExplorerBtn.Location = new System.Drawing.Point(458, 51);
            this.openExplorerBtn.Name = "openExplorerBtn";
            this.openExplorerBtn.Size = new System.Drawing.Size(25, 25);
            this.openExplorerBtn.TabIndex = 22;
            this.openExplorerBtn.UseVisualStyleBackColor = false;
            this.openExplorerBtn.Click += new System.EventHandler(this.openExplorerBtn_Click);
            // 
            // realFilePathTB
            // 
            this.realFilePathTB.BackColor = System.Drawing.SystemColors.Control;
            this.realFilePathTB.Location = new System.Drawing.Point(99, 54);
            this.realFilePathTB.Name = "realFilePathTB";
            this.realFilePathTB.Size = new System.Drawing.Size(353, 20);
            this.realFilePathTB.TabIndex = 21;
            this.realFilePathTB.KeyDown += new System.Windows.Forms.KeyEventHandler(this.text_KeyDown);
            this.realFilePathTB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_KeyPress);
            // 
            // filePathLbl
            // 
            this.filePathLbl.AutoSize = true;
            this.filePathLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.filePathLbl.Location = new System.Drawing.Point(13, 57);
            this.filePathLbl.Name = "filePathLbl";
            this.filePathLbl.Size = new System.Drawing.Size(91, 13);
            this.filePathLbl.TabIndex = 20;
            this.filePathLbl.Text = "Label.Location";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(13, 154);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(100, 13);
            this.label6.TabIndex = 19;
            this.label6.Text = "Label.NbVersion";
            // 
            // nbVersionLbl
            // 
            this.nbVersionLbl.AutoSize = true;
            this.nbVersionLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nbVersionLbl.Location = new System.Drawing.Point(154, 154);
            this.nbVersionLbl.Name = "nbVersionLbl";
            this.nbVersionLbl.Size = new System.Drawing.Size(16, 13);
            this.nbVersionLbl.TabIndex = 18;
            this.nbVersionLbl.Text = "...";
            // 
            // deltaSizeLbl
            // 
            this.deltaSizeLbl.AutoSize = true;
            this.deltaSizeLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.deltaSizeLbl.Location = new System.Drawing.Point(13, 178);
            this.deltaSizeLbl.Name = "deltaSizeLbl";
            this.deltaSizeLbl.Size = new System.Drawing.Size(120, 13);
            this.deltaSizeLbl.TabIndex = 17;
            this.deltaSizeLbl.Text = "Label.SumDeltaSize";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(13, 130);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(66, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "Label.Size";
            // 
            // sizeLbl
            // 
            this.sizeLbl.AutoSize = true;
            this.sizeLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sizeLbl.Location = new System.Drawing.Point(206, 130);
            this.sizeLbl.Name = "sizeLbl";
            this.sizeLbl.Size = new System.Drawing.Size(16, 13);
            this.sizeLbl.TabIndex = 14;
            this.sizeLbl.Text = "...";
            // 
            // fileComment
            // 
            this.fileComment.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.fileComment.Location = new System.Drawing.Point(116, 224);
            this.fileComment.Multiline = true;
            this.fileComment.Name = "fileComment";
            this.fileComment.ReadOnly = true;
            this.fileComment.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.fileComment.Size = new System.Drawing.Size(300, 65);
            this.fileComment.TabIndex = 13;
            // 
            // fileValLbl
            // 
            this.fileValLbl.AutoSize = true;
            this.fileValLbl.Location = new System.Drawing.Point(176, 201);
            this.fileValLbl.Name = "fileValLbl";
            this.fileValLbl.Size = new System.Drawing.Size(16, 13);
            this.fileValLbl.TabIndex = 12;
            this.fileValLbl.Text = "...";
            // 
            // fileVal
            // 
            this.fileVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fileVal.Location = new System.Drawing.Point(11, 201);
            this.fileVal.Name = "fileVal";
            this.fileVal.Size = new System.Drawing.Size(159, 13);
            this.fileVal.TabIndex = 11;
            this.fileVal.Text = "Label.File.Validated";
            this.fileVal.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fileBackBtn
            // 
            this.fileBackBtn.BackColor = System.Drawing.SystemColors.Control;
            this.fileBackBtn.Location = new System.Drawing.Point(16, 314);
            this.fileBackBtn.Name = "fileBackBtn";
            this.fileBackBtn.Size = new System.Drawing.Size(113, 25);
            this.fileBackBtn.TabIndex = 10;
            this.fileBackBtn.Text = "Menu.Back.Document";
            this.fileBackBtn.UseVisualStyleBackColor = false;
            this.fileBackBtn.Click += new System.EventHandler(this.fileBackBtn_Click);
            // 
            // fileRightBtn
            // 
            this.fileRightBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.fileRightBtn.BackColor = System.Drawing.SystemColors.Control;
            this.fileRightBtn.Location = new System.Drawing.Point(414, 314);
            this.fileRightBtn.Name = "fileRightBtn";
            this.fileRightBtn.Size = new System.Drawing.Size(113, 25);
            this.fileRightBtn.TabIndex = 9;
            this.fileRightBtn.Text = "Modif.Rights";
            this.fileRightBtn.UseVisualStyleBackColor = false;
            this.fileRightBtn.Click += new System.EventHandler(this.fileRightBtn_Click);
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(11, 224);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(145, 13);
            this.label7.TabIndex = 7;
            this.label7.Text = "Label.File.Comment";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fileCheckOut
            // 
            this.fileCheckOut.AutoSize = true;
            this.fileCheckOut.Location = new System.Drawing.Point(305, 105);
            this.fileCheckOut.Name = "fileCheckOut";
            this.fileCheckOut.Size = new System.Drawing.Size(35, 13);
            this.fileCheckOut.TabIndex = 6;
            this.fileCheckOut.Text = "label4";
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(13, 105);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(281, 13);
            this.label5.TabIndex = 5;
            this.label5.Text = "Label.ChkOutBy";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fileState
            // 
            this.fileState.AutoSize = true;
            this.fileState.Location = new System.Drawing.Point(145, 82);
            this.fileState.Name = "fileState";
            this.fileState.Size = new System.Drawing.Size(35, 13);
            this.fileState.TabIndex = 4;
            this.fileState.Text = "label3";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(13, 82);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Label.State";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fileCreateBtn
            // 
            this.fileCreateBtn.BackColor = System.Drawing.SystemColors.Control;
            this.fileCreateBtn.Location = new System.Drawing.Point(313, 11);
            this.fileCreateBtn.Name = "fileCreateBtn";
            this.fileCreateBtn.Size = new System.Drawing.Size(113, 25);
            this.fileCreateBtn.TabIndex = 2;
            this.fileCreateBtn.Text = "button1";
            this.fileCreateBtn.UseVisualStyleBackColor = false;
            this.fileCreateBtn.Click += new System.EventHandler(this.fileCreateBtn_Click);
            // 
            // fileName
            // 
            this.fileName.Location = new System.Drawing.Point(66, 13);
            this.fileName.Name = "fileName";
            this.fileName.Size = new System.Drawing.Size(228, 20);
            this.fileName.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(13, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(94, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Label.FileName";
            // 
            // Access_Right
            // 
            this.Access_Right.Controls.Add(this.accessRightUI1);
            this.Access_Right.Location = new System.Drawing.Point(4, 22);
            this.Access_Right.Name = "Access_Right";
            this.Access_Right.Padding = new System.Windows.Forms.Padding(3);
            this.Access_Right.Size = new System.Drawing.Size(565, 397);
            this.Access_Right.TabIndex = 1;
            this.Access_Right.Text = "Title.Access_Rights";
            this.Access_Right.UseVisualStyleBackColor = true;
            // 
            // accessRightUI1
            // 
            this.accessRightUI1.BackColor = System.Drawing.Color.White;
            this.accessRightUI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.accessRightUI1.Enable = false;
            this.accessRightUI1.Location = new System.Drawing.Point(3, 3);
            this.accessRightUI1.Name = "accessRightUI1";
            this.accessRightUI1.Size = new System.Drawing.Size(559, 391);
            this.accessRightUI1.TabIndex = 0;
            this.accessRightUI1.Modify += new System.EventHandler<System.EventArgs>(this.accessRightUI1_Modify);
            this.accessRightUI1.Back += new System.EventHandler<System.EventArgs>(this.accessRightUI1_Back);
            // 
            // SEFileView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tabFileProperty);
            this.Controls.Add(this.filePanel);
            this.Name = "SEFileView";
            this.Size = new System.Drawing.Size(576, 452);
            this.tabFileProperty.ResumeLayout(false);
            this.General_Properties.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.Access_Right.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
