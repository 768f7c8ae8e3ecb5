/*
 * Shows a dialog that asks the local user to accept or refuse a request from a peer, then sends
 * the chosen answer back through that peer. A static dictionary keyed by peer Id holds at most one
 * form per peer. Get either creates and registers a form or returns the one already registered,
 * and the static Closed handler removes it again. Lookups, insertions and removals all run under a
 * lock on that dictionary, so they can come from different threads.
 */
namespace ZalreTix1_1.UI.TODO
{
    using Com.EltaNex.Common.Localization;
    using Com.EltaNex.Common.PeerService;
    using Com.EltaNex.UI;
    using CustomUIControls;
    using SEInterfaces.MsgBox;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class AcceptationRequestForm : SkinnableForm
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Shared registry of forms by peer Id. Entries are added only in Get and removed only in
        /// f_Closed.
        /// </summary>
        private static readonly Dictionary<Guid, AcceptationRequestForm> dict = new Dictionary<Guid, AcceptationRequestForm>();
        private Button btnAgree;
        private Button btnClose;
        private Button btnRefuse;
        private Label contentLbl;
        private Label lblFrom;
        /// <summary>
        /// Peer that sent the request. Get sets it through the object initializer; it is read when
        /// answering and when removing the form from the registry.
        /// </summary>
        private IPeer peer;
        private PictureBox msgPB;
        private Com.EltaNex.Common.UI.SkinnablePanel skinnablePanel1;
        private TableLayoutPanel tableLayoutPanel1;

        public AcceptationRequestForm()
        {
            this.InitializeComponent();
            // Localizing after InitializeComponent replaces key texts set there, such as
            // "Button.Accept", with localized text.
            LocalizedString.LocalizeComponents(this);
            ImageHelper.SetImageToButton(this.btnClose, ZalteVanImageIndex.ButtonOK, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(this.btnAgree, ZalteVanImageIndex.ButtonOK, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(this.btnRefuse, ZalteVanImageIndex.ButtonCancel, ContentAlignment.MiddleLeft);
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            this.msgPB.Image = ImageHelper.GetBitmap("image.Balloon");
        }

        /// <summary>
        /// When called off the UI thread, it queues itself onto the form's thread with BeginInvoke
        /// and returns at once, so the buttons are disabled later rather than before the call
        /// returns.
        /// </summary>
        public void DisableButtons()
        {
            if (base.InvokeRequired)
            {
                base.BeginInvoke((MethodInvoker)delegate {
                    this.DisableButtons();
                });
            }
            else
            {
                this.btnAgree.Enabled = false;
                this.btnRefuse.Enabled = false;
            }
        }

        /// <summary>
        /// Returns null for a null peer. For an Id already in the registry it returns that form
        /// unchanged, so msg is ignored on a repeat request from the same peer. Otherwise it builds
        /// a form, hooks Closed, registers it and then fills its texts. Showing the form is left to
        /// the caller.
        /// </summary>
        public static AcceptationRequestForm Get(IPeer fProm, string msg)
        {
            bool value = false;
            if (fProm == null)
            {
                return null;
            }
            // A peer without a name triggers an alert that shows its Id, and building the form
            // still goes ahead.
            if (fProm.Name == null)
            {
                MessageBoxHelper.Get().ShowAlert(fProm.Id.ToString(), new string[0]);
            }
            lock (dict)
            {
                AcceptationRequestForm form;
                if (dict.ContainsKey(fProm.Id))
                {
                    form = dict[fProm.Id];
                }
                else
                {
                    form = new AcceptationRequestForm {
                        peer = fProm
                    };
                    // Hooking Closed here keeps the registry in step with open forms: without it,
                    // a closed form would stay registered and be returned again for this peer.
                    form.Closed += new EventHandler(AcceptationRequestForm.f_Closed);
                    dict.Add(fProm.Id, form);
                    form.lblFrom.Text = LocalizedString.Get("Message.UserAcceptRequest", new object[] { form.peer.Name });
                    // A null message becomes an empty label instead of null.
                    if (msg == null)
                    {
                        form.Message = string.Empty;
                    }
                    else
                    {
                        form.Message = msg;
                    }
                }
                if (form == null)
                {
                    MessageBoxHelper.Get().ShowAlert(value.ToString(), new string[0]);
                }
                return form;
            }
        }

        private void btnAgree_Click(object sender, EventArgs e)
        {
            this.ResponseAcceptation(true);
            base.Close();
        }

        /// <summary>
        /// Closes without sending any answer to the peer. The form still leaves the registry
        /// through f_Closed.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void btnRefuse_Click(object sender, EventArgs e)
        {
            this.ResponseAcceptation(false);
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Takes the same lock as Get, so a removal never interleaves with a lookup or insertion
        /// there.
        /// </summary>
        private static void f_Closed(object sender, EventArgs e)
        {
            lock (dict)
            {
                AcceptationRequestForm form = sender as AcceptationRequestForm;
                if (form != null)
                {
                    dict.Remove(form.peer.Id);
                }
            }
        }

        private void InitializeComponent()
        {
            this.msgPB = new PictureBox();
            this.btnClose = new Button();
            this.skinnablePanel1 = new Com.EltaNex.Common.UI.SkinnablePanel();
            this.contentLbl = new Label();
            this.lblFrom = new Label();
            this.btnAgree = new Button();
            this.btnRefuse = new Button();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            ((ISupportInitialize)this.msgPB).BeginInit();
            this.skinnablePanel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)this).BeginInit();
            base.SuspendLayout();
            this.msgPB.BackColor = Color.Gainsboro;
            this.msgPB.Location = new Point(10, 0x3f);
            this.msgPB.Name = "msgPB";
            this.msgPB.Size = new Size(0x20, 0x20);
            this.msgPB.SizeMode = PictureBoxSizeMode.CenterImage;
            this.msgPB.TabIndex = 5;
            this.msgPB.TabStop = false;
            this.btnClose.Anchor = AnchorStyles.Top;
            this.btnClose.DialogResult = DialogResult.OK;
            this.btnClose.Location = new Point(340, 3);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(140, 0x18);
            this.btnClose.TabIndex = 6;
            this.btnClose.Text = "Button.Close";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.skinnablePanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.skinnablePanel1.BackColor = Color.White;
            this.skinnablePanel1.BorderColor = Color.DarkGray;
            this.skinnablePanel1.Controls.Add(this.contentLbl);
            this.skinnablePanel1.Location = new Point(0x2d, 0x3f);
            this.skinnablePanel1.Name = "skinnablePanel1";
            this.skinnablePanel1.Size = new Size(0x1c7, 0x81);
            this.skinnablePanel1.TabIndex = 7;
            this.contentLbl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.contentLbl.Location = new Point(6, 7);
            this.contentLbl.Name = "contentLbl";
            this.contentLbl.Size = new Size(0x1b5, 0x69);
            this.contentLbl.TabIndex = 1;
            this.contentLbl.Text = "label1";
            this.lblFrom.AutoSize = true;
            this.lblFrom.BackColor = Color.Gainsboro;
            this.lblFrom.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblFrom.ForeColor = Color.White;
            this.lblFrom.Location = new Point(10, 0x22);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.Size = new Size(0x33, 0x10);
            this.lblFrom.TabIndex = 8;
            this.lblFrom.Text = "label1";
            this.btnAgree.Anchor = AnchorStyles.Top;
            this.btnAgree.BackColor = Color.Gainsboro;
            this.btnAgree.Location = new Point(12, 3);
            this.btnAgree.Name = "btnAgree";
            this.btnAgree.Size = new Size(140, 0x18);
            this.btnAgree.TabIndex = 10;
            this.btnAgree.Text = "Button.Accept";
            this.btnAgree.UseVisualStyleBackColor = false;
            this.btnAgree.Click += new EventHandler(this.btnAgree_Click);
            this.btnRefuse.Anchor = AnchorStyles.Top;
            this.btnRefuse.BackColor = Color.Gainsboro;
            this.btnRefuse.Location = new Point(0xb0, 3);
            this.btnRefuse.Name = "btnRefuse";
            this.btnRefuse.Size = new Size(140, 0x18);
            this.btnRefuse.TabIndex = 9;
            this.btnRefuse.Text = "Button.Refuse";
            this.btnRefuse.UseVisualStyleBackColor = false;
            this.btnRefuse.Click += new EventHandler(this.btnRefuse_Click);
            this.tableLayoutPanel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333f));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333f));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333f));
            this.tableLayoutPanel1.Controls.Add(this.btnClose, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnAgree, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnRefuse, 1, 0);
            this.tableLayoutPanel1.Location = new Point(8, 0xc3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel1.Size = new Size(0x1ec, 30);
            this.tableLayoutPanel1.TabIndex = 11;
            base.AcceptButton = this.btnClose;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Gainsboro;
            base.ClientSize = new Size(0x1fb, 0xe4);
            base.Controls.Add(this.tableLayoutPanel1);
            base.Controls.Add(this.lblFrom);
            base.Controls.Add(this.skinnablePanel1);
            base.Controls.Add(this.msgPB);
            base.HideButtons = true;
            base.HideControlBoxes = true;
            base.Name = "AcceptationRequestForm";
            this.Text = "msg_title";
            base.Controls.SetChildIndex(this.msgPB, 0);
            base.Controls.SetChildIndex(this.skinnablePanel1, 0);
            base.Controls.SetChildIndex(this.lblFrom, 0);
            base.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            ((ISupportInitialize)this.msgPB).EndInit();
            this.skinnablePanel1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((ISupportInitialize)this).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Does nothing when no peer is set, as for a form made with the public constructor instead
        /// of Get. The second argument is always passed as false.
        /// </summary>
        private void ResponseAcceptation(bool response)
        {
            if (this.peer != null)
            {
                this.peer.SendAcceptationResponse(response, false);
            }
        }

        /// <summary>
        /// Text of the content panel. Get sets it only when it creates the form.
        /// </summary>
        public string Message
        {
            get
            {
                return this.contentLbl.Text;
            }
            set
            {
                this.contentLbl.Text = value;
            }
        }
    }
}
