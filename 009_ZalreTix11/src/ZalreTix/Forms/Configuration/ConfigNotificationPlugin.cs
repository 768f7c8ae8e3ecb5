using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Com.EltaNex.UI;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;

using Com.EltaNex.Common.Configuration;
using ZalreTix.Remote.Plugin;
using ZalreTix.Remote.Server;
#if DESKTOP
using SEInterfaces.MsgBox;
using ZalreTix1_1.Configuration;
using ZalreTix1_1.ServerForms;
using IConfigurationPlugin = Com.EltaNex.Common.Configuration.IConfigurationPlugin;
using StateChangedHandler = Com.EltaNex.Common.Configuration.StateChangedHandler;
#else
// the newer client's: the server's settings through the proxy, the presentation model's prompts
using ZalreTix.Client.PM;
using IConfigurationPlugin = ZalreTix.Remote.Plugin.IConfigurationPlugin;
using StateChangedHandler = ZalreTix.Remote.Plugin.StateChangedHandler;
using IInitializable = ZalreTix.Remote.Server.IXInitializable;
#endif

namespace ZalreTix.Forms.Configuration
{
    public class ConfigNotificationPlugin : UserControl, IConfigurationPlugin
    {
        private Button AcceptBtn;
        private Button CancelBtn;
        private Button OKBtn;
        private TaskBarNotifier.SyncTreeView treeNotifications;
        private CheckBox disableAllCB;
        private Label notifMsgLbl;
        private PictureBox pictImage;
        private PictureBox pictBuyIt;
        private PictureBox pictMoreInfo;

        IInitializable m_Initializable = null;

        private System.ComponentModel.IContainer components = null;

        #region Construction
        public ConfigNotificationPlugin()
        {
            InitializeComponent();
            try
            {
                ImageHelper.SetImageToButton(OKBtn, ZalteVanImageIndex.Ok, ContentAlignment.MiddleLeft);
                ImageHelper.SetImageToButton(AcceptBtn, ZalteVanImageIndex.Replace, ContentAlignment.MiddleLeft);
                ImageHelper.SetImageToButton(CancelBtn, ZalteVanImageIndex.Cancel, ContentAlignment.MiddleLeft);

#if DESKTOP
                m_Initializable = Com.EltaNex.Common.Configuration.Initializer.GetIInitializable("Notification");
#else
                m_Initializable = SESrv.Instance.Initializer.GetIInitializable("Notification");
#endif

                BuildNotificationTree();
                disableAllCB.Checked = !SESrv.Instance.NotificationsEnabled;

                treeNotifications.Nodes[0].Expand();

                LocalizedString.LocalizeComponents(this);
            }
            catch(Exception ex)
            {
#if DESKTOP
                MessageBoxHelper.Get().ShowError(ex);
#else
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
#endif
            }
        }

        public void BuildNotificationTree()
        {
            treeNotifications.CheckBoxes = !disableAllCB.Checked;

            treeNotifications.Nodes.Clear();
            treeNotifications.Nodes.Add(new TaskBarNotifier.SyncTreeNode(LocalizedString.Get("Title.General")));

            List<string> list = m_Initializable.GetPropertyKeys();

            foreach (string key in list)
            {
                AddNodeFromKey(key, treeNotifications.Nodes[0]);
            }
        }

        private void AddNodeFromKey(string key, TreeNode root)
        {
            // A key is a group when it has a default_flags attribute. A group's mask comes from
            // @default, and a child's bit position comes from @position. int.Parse throws if
            // either value is missing or not a number.
            bool isGroup = m_Initializable.GetValue(key + "/@default_flags") != null;
            string value;

            NotifTreeNode node = new NotifTreeNode(key, isGroup);
            string text = m_Initializable.GetValue(key + "/@text");
            node.Text = string.IsNullOrEmpty(text) ? string.Empty : LocalizedString.Get(text);

            if (isGroup)
            {
                value = m_Initializable.GetValue(key + "/@default");
                node.Flags = int.Parse(value);
                foreach (NotifTreeNode existing in root.Nodes)
                {
                    if (existing.Key == key)
                    {
                        existing.Flags = node.Flags;
                        existing.Text = node.Text;
                        return;
                    }
                }
                root.Nodes.Add(node);
            }
            else
            {
                value = m_Initializable.GetValue(key + "/@position");
                node.Flags = int.Parse(value);

                // The child is placed under the group named by its @group attribute, and that
                // group node is created on first use.
                NotifTreeNode groupNode = FindOrCreateGroupNode(node, root);
                groupNode.Nodes.Add(node);
            }
        }

        private NotifTreeNode FindOrCreateGroupNode(NotifTreeNode childNode, TreeNode root)
        {
            string grp = m_Initializable.GetValue(childNode.Key + "/@group");
            if (string.IsNullOrEmpty(grp))
                throw new Exception("Grp not found for " + childNode.Name);

            // Reuses a group node that is already there, so every child of one group ends up under
            // a single node.
            foreach (NotifTreeNode node in root.Nodes)
            {
                if (node.Key == grp)
                    return node;
            }

            string value = m_Initializable.GetValue(grp + "/@default_flags");
            int defaultFlags;

            // A group made here takes its starting mask from default_flags, not from @default.
            if (value == null || !int.TryParse(value, out defaultFlags))
                throw new Exception("Invalid Group: " + grp);

            NotifTreeNode groupNode = new NotifTreeNode(grp, true);
            groupNode.Flags = defaultFlags;
            root.Nodes.Add(groupNode);

            return groupNode;
        }

        /// <summary>
        /// this() runs first and builds the tree from the service's "Notification" initializable.
        /// Only after that is init stored for later reads and saves.
        /// </summary>
        public ConfigNotificationPlugin(IInitializable init)
            : this()
		{
			Assert.IsValid(init);
			m_Initializable = init;
        }

        #endregion

        #region IConfigurationPlugin Members
        public IEnumerable<IInitializable> Initializables
        {
            get { return new IInitializable[] { m_Initializable }; }
        }

        public event EventHandler<ErrorOccuredArgs> ErrorOccured;
        public event EventHandler<MessageEventArgs> MessageRaised;

        /// <summary>
        /// The getter always returns null, and anything assigned is ignored.
        /// </summary>
        public IXInitializer Initializer
        {
            get { return null; }
            set { }
        }
        public Control UIControl { get { return this; } }
        public string Title
        {
            get { return LocalizedString.Get("Title.Notification"); }
            set { throw new NotSupportedException(); }
        }

        public event StateChangedHandler StateChanged;
        public void FillUI()
        {
            // Unhook AfterCheck while checks are set from stored flags, so filling the tree does
            // not count as a user edit and enable Save. Removing a handler that was never added
            // does nothing, so the first call is fine. It is hooked again at the end.
            treeNotifications.AfterCheck -= treeNotifications_AfterCheck;

            if (treeNotifications.Nodes.Count == 0)
                return;

            TreeNode root = treeNotifications.Nodes[0];

            foreach (NotifTreeNode grpNode in root.Nodes)
            {
                if (!grpNode.IsGroup)
                    continue;

                int grpFlags = grpNode.Flags;

                foreach (TreeNode tNode in grpNode.Nodes)
                {
                    NotifTreeNode node = tNode as NotifTreeNode;

                    if (node != null && !node.IsGroup)
                    {
                        // A child's Flags holds a bit position, while its group's Flags holds the
                        // mask. For example, position 2 gives the flag 1 << 2 = 4, and it is
                        // checked when the mask 5 (binary 101) has that bit.
                        int flag = 1 << node.Flags;
                        node.Checked = (grpFlags & flag) == flag ? true : false;
                    }
                }
            }

            TaskBarNotifier.SyncTreeNode sync_root = treeNotifications.Nodes[0] as TaskBarNotifier.SyncTreeNode;
            if (sync_root != null)
            {
                // Lets the root bring its own check state into line with the children it now
                // holds.
                sync_root.SynchronizeState();
            }

            AcceptBtn.Enabled = false;
            treeNotifications.AfterCheck += treeNotifications_AfterCheck;
        }
        
        public void Close()
        {

        }

        public void OnStateChanged(Exit i)
        {
            if (StateChanged != null)
                StateChanged(this, new StateChangedArgs(i));
        }
        #endregion

        #region Event handler
        private void AcceptBtn_Click(object sender, EventArgs e)
        {
            AcceptBtn.Enabled = false;

            SESrv.Instance.NotificationsEnabled = !disableAllCB.Checked;
            if (!disableAllCB.Checked)
                SaveValues();

            // When sender is null the call came from OK, which raises its own Exit.OK, so
            // Exit.Save is not raised here.
            if (sender != null)
                OnStateChanged(Exit.Save);
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            // Puts the checks back from the Flags held on the nodes, dropping any edits not yet
            // saved.
            FillUI();
            OnStateChanged(Exit.Cancel);
        }

        private void OKBtn_Click(object sender, EventArgs e)
        {
            // Saves only when there are changes not yet saved, which is shown by Save being
            // enabled.
            if (AcceptBtn.Enabled)
            {
                AcceptBtn_Click(null, EventArgs.Empty);
            }

            OnStateChanged(Exit.OK);
        }

        private void SaveValues()
        {
            foreach (TreeNode tNode in treeNotifications.Nodes)
            {
                SaveValues(tNode);
            }
        }

        private void SaveValues(TreeNode tNode)
        {
            // The top node is a plain SyncTreeNode, not a NotifTreeNode, so it is only walked
            // through to reach the group nodes.
            NotifTreeNode node = tNode as NotifTreeNode;

            if (node == null)
            {
                foreach (TreeNode child in tNode.Nodes)
                {
                    SaveValues(child);
                }
            }
            else
            {
                if (node.IsGroup)
                {
                    // Builds the group mask from the checked children. For example, children at
                    // positions 0 and 2 both checked give 1 + 4 = 5. Each position is expected to
                    // be unique within its group, because += would carry into another bit if two
                    // children shared one.
                    int flags = 0;
                    foreach (NotifTreeNode item in node.Nodes)
                    {
                        if (item.Checked)
                        {
                            flags += (1 << item.Flags);
                        }
                    }
                    // Makes up to three attempts. After each RemotingException the service object
                    // is fetched again before the next attempt. If all three fail, the loop ends
                    // and this group is not written.
                    int count = 3;
                    do
                    {
                        try
                        {
                            m_Initializable.SetValue(node.Key, flags.ToString());
                            node.Flags = flags;
                        }
                        catch (System.Runtime.Remoting.RemotingException)
                        {
#if DESKTOP
                            m_Initializable = Com.EltaNex.Common.Configuration.Initializer.GetIInitializable("Notification");
#else
                            m_Initializable = SESrv.Instance.Initializer.GetIInitializable("Notification");
#endif
                            count--;
                            // In a do-while, continue jumps to the count check, not back to the
                            // top of the loop.
                            continue;
                        }
                        break;
                    } while (count > 0);
                }
            }
        }
        #endregion

        #region Event handler
        private void disableAllCB_CheckedChanged(object sender, EventArgs e)
        {
            // Checking CheckBoxes keeps each branch from running again when the tree already
            // matches the box. The setting itself is written by Save (AcceptBtn_Click), so Cancel
            // leaves it as it was.
            if (disableAllCB.Checked && treeNotifications.CheckBoxes)
            {
                treeNotifications.CheckBoxes = false;

                if (treeNotifications.Nodes.Count > 0)
                    treeNotifications.Nodes[0].Expand();
            }
            else if (!disableAllCB.Checked && !treeNotifications.CheckBoxes)
            {
                // The tree is rebuilt and refilled because turning CheckBoxes back on needs the
                // check states set again.
                BuildNotificationTree();
                FillUI();

                if (treeNotifications.Nodes.Count > 0)
                    treeNotifications.Nodes[0].Expand();
            }

            AcceptBtn.Enabled = true;
        }

        private void treeNotifications_AfterCheck(object sender, TreeViewEventArgs e)
        {
            AcceptBtn.Enabled = true;
        }

        private void pictBuyIt_Click(object sender, EventArgs e)
        {
            try
            {
                WebSiteNavigator.OpenPage(WebSiteNavigator.Page.PriroroBuyItNow);
            }
            catch (Exception ex)
            {
#if DESKTOP
                MessageBoxHelper.Get().ShowError(ex);
#else
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
#endif
            }

        }

        private void pict_over(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
            PictureBox pict = sender as PictureBox;
            if (pict != null)
            {
                pict.BorderStyle = BorderStyle.FixedSingle;
            }
        }

        private void pict_leave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            PictureBox pict = sender as PictureBox;
            if (pict != null)
            {
                pict.BorderStyle = BorderStyle.None;
            }
        }

        private void pictBuyIt_Click_1(object sender, EventArgs e)
        {
            // The previous cursor is put back in finally, even when opening the page fails.
            Cursor save_cursor = this.Cursor;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                if (sender == pictBuyIt)
                    WebSiteNavigator.OpenPage(WebSiteNavigator.Page.PriroroBuyItNow);
                else if (sender == pictMoreInfo)
                    WebSiteNavigator.OpenPage(WebSiteNavigator.Page.PriroroMoreInfo);
            }
            catch (Exception ex)
            {
#if DESKTOP
                MessageBoxHelper.Get().ShowError(ex);
#else
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
#endif
            }
            finally
            {
                this.Cursor = save_cursor;
            }
        }
        #endregion

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.AcceptBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.OKBtn = new System.Windows.Forms.Button();
            this.disableAllCB = new System.Windows.Forms.CheckBox();
            this.notifMsgLbl = new System.Windows.Forms.Label();
            this.pictImage = new System.Windows.Forms.PictureBox();
            this.pictBuyIt = new System.Windows.Forms.PictureBox();
            this.pictMoreInfo = new System.Windows.Forms.PictureBox();
            this.treeNotifications = new TaskBarNotifier.SyncTreeView();
            ((System.ComponentModel.ISupportInitialize)(this.pictImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBuyIt)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictMoreInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // AcceptBtn
            // 
            this.AcceptBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.AcceptBtn.Enabled = false;
            this.AcceptBtn.Location = new System.Drawing.Point(235, 394);
            this.AcceptBtn.Name = "AcceptBtn";
            this.AcceptBtn.Size = new System.Drawing.Size(99, 24);
            this.AcceptBtn.TabIndex = 4;
            this.AcceptBtn.Text = "Button.Save";
            this.AcceptBtn.UseVisualStyleBackColor = true;
            this.AcceptBtn.Click += new System.EventHandler(this.AcceptBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.CancelBtn.Location = new System.Drawing.Point(128, 394);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(99, 24);
            this.CancelBtn.TabIndex = 3;
            this.CancelBtn.Text = "Button.Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // OKBtn
            // 
            this.OKBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.OKBtn.Location = new System.Drawing.Point(21, 394);
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.Size = new System.Drawing.Size(99, 24);
            this.OKBtn.TabIndex = 2;
            this.OKBtn.Text = "Button.OK";
            this.OKBtn.UseVisualStyleBackColor = true;
            this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
            // 
            // disableAllCB
            // 
            this.disableAllCB.AutoSize = true;
            this.disableAllCB.Location = new System.Drawing.Point(10, 47);
            this.disableAllCB.Name = "disableAllCB";
            this.disableAllCB.Size = new System.Drawing.Size(126, 17);
            this.disableAllCB.TabIndex = 6;
            this.disableAllCB.Text = "Label.Notif.DisableAll";
            this.disableAllCB.UseVisualStyleBackColor = true;
            this.disableAllCB.CheckedChanged += new System.EventHandler(this.disableAllCB_CheckedChanged);
            // 
            // notifMsgLbl
            // 
            this.notifMsgLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.notifMsgLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.notifMsgLbl.Location = new System.Drawing.Point(10, 9);
            this.notifMsgLbl.Name = "notifMsgLbl";
            this.notifMsgLbl.Size = new System.Drawing.Size(331, 31);
            this.notifMsgLbl.TabIndex = 7;
            this.notifMsgLbl.Text = "Message.Config.Notif";
            // 
            // pictImage
            // 
            this.pictImage.Location = new System.Drawing.Point(7, 75);
            this.pictImage.Name = "pictImage";
            this.pictImage.Size = new System.Drawing.Size(333, 268);
            this.pictImage.TabIndex = 8;
            this.pictImage.TabStop = false;
            this.pictImage.Visible = false;
            // 
            // pictBuyIt
            // 
            this.pictBuyIt.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.pictBuyIt.Location = new System.Drawing.Point(21, 363);
            this.pictBuyIt.Name = "pictBuyIt";
            this.pictBuyIt.Size = new System.Drawing.Size(106, 25);
            this.pictBuyIt.TabIndex = 9;
            this.pictBuyIt.TabStop = false;
            this.pictBuyIt.Visible = false;
            this.pictBuyIt.MouseLeave += new System.EventHandler(this.pict_leave);
            this.pictBuyIt.Click += new System.EventHandler(this.pictBuyIt_Click_1);
            this.pictBuyIt.MouseHover += new System.EventHandler(this.pict_over);
            // 
            // pictMoreInfo
            // 
            this.pictMoreInfo.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.pictMoreInfo.Location = new System.Drawing.Point(151, 363);
            this.pictMoreInfo.Name = "pictMoreInfo";
            this.pictMoreInfo.Size = new System.Drawing.Size(183, 25);
            this.pictMoreInfo.TabIndex = 10;
            this.pictMoreInfo.TabStop = false;
            this.pictMoreInfo.Visible = false;
            this.pictMoreInfo.MouseLeave += new System.EventHandler(this.pict_leave);
            this.pictMoreInfo.Click += new System.EventHandler(this.pictBuyIt_Click_1);
            this.pictMoreInfo.MouseHover += new System.EventHandler(this.pict_over);
            // 
            // treeNotifications
            // 
            this.treeNotifications.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.treeNotifications.Location = new System.Drawing.Point(7, 75);
            this.treeNotifications.Name = "treeNotifications";
            this.treeNotifications.Size = new System.Drawing.Size(334, 269);
            this.treeNotifications.TabIndex = 5;
            // 
            // ConfigNotificationPlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictMoreInfo);
            this.Controls.Add(this.pictBuyIt);
            this.Controls.Add(this.notifMsgLbl);
            this.Controls.Add(this.disableAllCB);
            this.Controls.Add(this.treeNotifications);
            this.Controls.Add(this.AcceptBtn);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.pictImage);
            this.Name = "ConfigNotificationPlugin";
            this.Size = new System.Drawing.Size(350, 421);
            ((System.ComponentModel.ISupportInitialize)(this.pictImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBuyIt)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictMoreInfo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
   
    }

    class NotifTreeNode : TaskBarNotifier.SyncTreeNode
    {
        string key;
        /// <summary>
        /// Stays -1 until it is set to a mask for a group or a bit position for a child.
        /// </summary>
        int flags = -1;
        readonly bool isGroup = false;

        public NotifTreeNode(string key, bool isGroup)
            : base(LocalizedString.Get(key))
        {
            this.key = key;
            this.isGroup = isGroup;
        }

        public string Key
        {
            get { return key; }
        }

        public int Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public bool IsGroup
        {
            get { return isGroup; }
        }

    }
}
