/*
 * Shows one received instant message in a borderless skinned window, with an optional reply box
 * below it. Setting Message grows the window to fit the text and decides whether a reply is
 * possible. The first Answer click opens the 77-pixel reply area, and the second raises
 * SendRequired with the typed text and closes the form. The message box is kept uneditable by
 * swallowing typed keys, while copy and select-all still work.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Com.EltaNex.Common.UI;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.UI;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Localization;

namespace Com.EltaNex.Applications.Forms
{
    public class MessageForm : CustomUIControls.SkinnableForm
    {
        /// <summary>
        /// Set only through Message and null until then, which the answer-enabled checks test for.
        /// </summary>
        private IInstantMessage _srcMessage;
        /// <summary>
        /// Starts true so that the constructor's ShowAnswer(false) call is not skipped and really
        /// collapses the reply area.
        /// </summary>
        private bool _shown=true;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TextBox contentLbl;
        private System.Windows.Forms.PictureBox msgPB;
        private System.Windows.Forms.Button answerBtn;
        private System.Windows.Forms.Button closeWBtn;
        private Com.EltaNex.Common.UI.SkinnablePanel skinnablePanel1;
        private System.Windows.Forms.PictureBox answerPB;
        private System.Windows.Forms.TextBox answerTB;
        private System.Windows.Forms.Label lblFrom;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public MessageForm()
        {
            InitializeComponent();
            // Routes every text change, pasted text included, through the key handler so Answer
            // and the default button follow the reply text; that handler never reads its event
            // argument, so null is passed.
            answerTB.TextChanged += delegate { answerTB_KeyPress(answerTB, null); };
            Icon = ImageHelper.GetIcon("email_open");
            ShowAnswer(false);
            LocalizedString.LocalizeComponents(this);
            msgPB.Image = ImageHelper.GetBitmap("image.Balloon");
            ImageHelper.SetImageToButton(closeWBtn, ZalteVanImageIndex.Cross, ContentAlignment.MiddleLeft);
            answerBtn.TextImageRelation = TextImageRelation.ImageBeforeText;
            answerBtn.TextAlign = ContentAlignment.MiddleLeft;
            answerBtn.Image = ImageHelper.GetBitmap("image.Message.Send");
            // Close starts as the accept button; the reply handler swaps in Answer once there is
            // text to send.
            this.SetDefaultButton(closeWBtn);
        }

        public IInstantMessage Message
        {
            get { return _srcMessage; }
            set
            {
                _srcMessage = value;
                // Setting the same content again returns here, so the window does not grow a
                // second time for text it already fits.
                if (contentLbl.Text == _srcMessage.Content)
                    return;
                int orignHgt = contentLbl.Size.Height;
                using (Graphics g = CreateGraphics())
                {
                    SizeF sfNewSize = g.MeasureString(_srcMessage.Content, contentLbl.Font, contentLbl.Width);
                    // Example: with the box 13 pixels high and the measured text 40, the window
                    // and the splitter distance both grow by 40 - 13 + 10 = 37, and the content
                    // box, anchored on all sides inside the fixed first panel, stretches with it.
                    Size = new Size(Size.Width, Size.Height + (int)(sfNewSize.Height) - orignHgt + 10);
                    splitContainer1.SplitterDistance += (int)(sfNewSize.Height) - orignHgt + 10;
                }
                contentLbl.Text = _srcMessage.Content;
                contentLbl.SelectionStart = 0;
                contentLbl.SelectionLength = 0;
                // Answering needs a sender or a group id; a message with both empty can only be
                // closed.
                answerBtn.Enabled = _srcMessage != null && (_srcMessage.From != Guid.Empty || _srcMessage.GroupId != Guid.Empty);
                //select the answer button if answering is possible, otherwise the close button
                if (answerBtn.Enabled)
                {
                    answerBtn.Select();
                    answerBtn.Focus();
                }
                else
                {
                    closeWBtn.Select();
                    closeWBtn.Focus();
                }
            }
        }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        public string Comment
        {
            get { return lblFrom.Text; }
            set
            {
                // lblFrom auto-sizes, so PreferredWidth is the width it needs; the form widens to
                // the label's right edge plus 10 pixels when the label would otherwise be cut off.
                lblFrom.Text = value;
                //widen the form if the content is wider than it
                if (Width < lblFrom.Left + lblFrom.PreferredWidth)
                    Width = lblFrom.Left + lblFrom.PreferredWidth + 10;
            }
        }

        private void ShowAnswer(bool show)
        {
            // Calls that ask for the current state do nothing, which keeps the 77-pixel grow or
            // shrink from being applied twice.
            if (_shown == show)
                return;
            //resize the form
            Size = new Size(Size.Width, Size.Height + (show ? 1 : -1) * 77);
            _shown = show;
            //change the button
            if (show)
            {
                if (answerPB.Image == null)
                    answerPB.Image = ImageHelper.GetBitmap("image.Down.Right");
                // Answer stays disabled until the reply box holds non-blank text; the text-change
                // handler turns it back on.
                answerBtn.Enabled = false;
                answerTB.TabStop = true;
                answerTB.Select();
                answerTB.Focus();
            }
            else
            {
                // Hiding the reply area restores Answer by the same sender-or-group rule used when
                // Message is set.
                answerBtn.Enabled = _srcMessage != null && (_srcMessage.From != Guid.Empty || _srcMessage.GroupId != Guid.Empty);
                answerTB.TabStop = false;
                answerPB.Image = null;
            }
        }

        /// <summary>
        /// Raised on Answer's second click with the reply text and the source message; it is a
        /// public delegate field, so callers assign or combine it directly.
        /// </summary>
        public EventHandler<MessageAnswerEventArgs> SendRequired;

        private void closeWBtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void answerBtn_Click(object sender, EventArgs e)
        {
            //show the textbox if not shown
            //otherwise send the message
            if (!_shown)
                ShowAnswer(true);
            else
            {
                if (SendRequired != null)
                    SendRequired.BeginInvoke(this, new MessageAnswerEventArgs(answerTB.Text, _srcMessage), null, null);
                // Closes through the close button's own click handler.
                closeWBtn.PerformClick();
            }
        }

        private void answerTB_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Whitespace-only text counts as empty; the form's accept button is then switched to
            // match, and only when it differs from the current one.
            answerBtn.Enabled = !string.IsNullOrEmpty(answerTB.Text.Trim());
            if (answerBtn.Enabled && AcceptButton != answerBtn)
                this.SetDefaultButton(answerBtn);
            else if (!answerBtn.Enabled && AcceptButton == answerBtn)
                this.SetDefaultButton(closeWBtn);
        }

        private void contentLbl_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+C and Ctrl+X both only copy and Ctrl+A selects all, so the message stays
            // unchanged; every key, matched or not, is marked handled.
            TextBox lTextBox = sender as TextBox;
            if (lTextBox == null)
                return;
            if (e.Control && (e.KeyData & Keys.C) == Keys.C)
            {
                lTextBox.Copy();
            }
            else if (e.Control && (e.KeyData & Keys.X) == Keys.X)
            {
                lTextBox.Copy();
            }
            else if (e.Control && (e.KeyData & Keys.A) == Keys.A)
            {
                lTextBox.SelectAll();
            }
            e.Handled = true;
        }

        private void contentLbl_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Swallowing every typed character keeps the shown message from being edited.
            e.Handled = true;
        }

    #region Code generated by Designer

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            // components is null when the designer added no components, so it is disposed only
            // when present.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.skinnablePanel1 = new Com.EltaNex.Common.UI.SkinnablePanel();
            this.contentLbl = new System.Windows.Forms.TextBox();
            this.msgPB = new System.Windows.Forms.PictureBox();
            this.answerTB = new System.Windows.Forms.TextBox();
            this.answerPB = new System.Windows.Forms.PictureBox();
            this.closeWBtn = new System.Windows.Forms.Button();
            this.answerBtn = new System.Windows.Forms.Button();
            this.lblFrom = new System.Windows.Forms.Label();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.skinnablePanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.msgPB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.answerPB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.BackColor = System.Drawing.Color.Gainsboro;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(4, 58);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.skinnablePanel1);
            this.splitContainer1.Panel1.Controls.Add(this.msgPB);
            this.splitContainer1.Panel1.Padding = new System.Windows.Forms.Padding(0, 3, 3, 0);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.Color.Gainsboro;
            this.splitContainer1.Panel2.Controls.Add(this.answerTB);
            this.splitContainer1.Panel2.Controls.Add(this.answerPB);
            this.splitContainer1.Panel2.Controls.Add(this.closeWBtn);
            this.splitContainer1.Panel2.Controls.Add(this.answerBtn);
            this.splitContainer1.Size = new System.Drawing.Size(475, 137);
            this.splitContainer1.SplitterDistance = 28;
            this.splitContainer1.TabIndex = 0;
            this.splitContainer1.TabStop = false;
            // 
            // skinnablePanel1
            // 
            this.skinnablePanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.skinnablePanel1.BackColor = System.Drawing.Color.White;
            this.skinnablePanel1.BorderColor = System.Drawing.Color.DarkGray;
            this.skinnablePanel1.Controls.Add(this.contentLbl);
            this.skinnablePanel1.Location = new System.Drawing.Point(30, 3);
            this.skinnablePanel1.Name = "skinnablePanel1";
            this.skinnablePanel1.Size = new System.Drawing.Size(442, 25);
            this.skinnablePanel1.TabIndex = 2;
            // 
            // contentLbl
            // 
            this.contentLbl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.contentLbl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.contentLbl.Location = new System.Drawing.Point(6, 5);
            this.contentLbl.MaxLength = 255;
            this.contentLbl.Multiline = true;
            this.contentLbl.Name = "contentLbl";
            this.contentLbl.Size = new System.Drawing.Size(424, 13);
            this.contentLbl.TabIndex = 1;
            this.contentLbl.Text = "...";
            this.contentLbl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.contentLbl_KeyDown);
            this.contentLbl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.contentLbl_KeyPress);
            // 
            // msgPB
            // 
            this.msgPB.BackColor = System.Drawing.Color.Gainsboro;
            this.msgPB.Dock = System.Windows.Forms.DockStyle.Left;
            this.msgPB.Location = new System.Drawing.Point(0, 3);
            this.msgPB.Name = "msgPB";
            this.msgPB.Size = new System.Drawing.Size(30, 25);
            this.msgPB.TabIndex = 0;
            this.msgPB.TabStop = false;
            // 
            // answerTB
            // 
            this.answerTB.AcceptsReturn = true;
            this.answerTB.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.answerTB.Location = new System.Drawing.Point(30, 2);
            this.answerTB.MaxLength = 255;
            this.answerTB.Multiline = true;
            this.answerTB.Name = "answerTB";
            this.answerTB.Size = new System.Drawing.Size(441, 73);
            this.answerTB.TabIndex = 0;
            this.answerTB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.answerTB_KeyPress);
            // 
            // answerPB
            // 
            this.answerPB.Location = new System.Drawing.Point(0, 3);
            this.answerPB.Name = "answerPB";
            this.answerPB.Size = new System.Drawing.Size(30, 25);
            this.answerPB.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.answerPB.TabIndex = 2;
            this.answerPB.TabStop = false;
            // 
            // closeWBtn
            // 
            this.closeWBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeWBtn.Location = new System.Drawing.Point(331, 78);
            this.closeWBtn.Name = "closeWBtn";
            this.closeWBtn.Size = new System.Drawing.Size(140, 24);
            this.closeWBtn.TabIndex = 2;
            this.closeWBtn.Text = "Button.Close";
            this.closeWBtn.UseVisualStyleBackColor = true;
            this.closeWBtn.Click += new System.EventHandler(this.closeWBtn_Click);
            // 
            // answerBtn
            // 
            this.answerBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.answerBtn.Location = new System.Drawing.Point(185, 78);
            this.answerBtn.Name = "answerBtn";
            this.answerBtn.Size = new System.Drawing.Size(140, 24);
            this.answerBtn.TabIndex = 1;
            this.answerBtn.Text = "Button.Answer";
            this.answerBtn.UseVisualStyleBackColor = true;
            this.answerBtn.Click += new System.EventHandler(this.answerBtn_Click);
            // 
            // lblFrom
            // 
            this.lblFrom.AutoSize = true;
            this.lblFrom.BackColor = System.Drawing.Color.Gainsboro;
            this.lblFrom.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFrom.ForeColor = System.Drawing.Color.White;
            this.lblFrom.Location = new System.Drawing.Point(4, 33);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.Size = new System.Drawing.Size(51, 16);
            this.lblFrom.TabIndex = 3;
            this.lblFrom.Text = "label1";
            // 
            // MessageForm
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Alert;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.ClientSize = new System.Drawing.Size(483, 200);
            this.Controls.Add(this.lblFrom);
            this.Controls.Add(this.splitContainer1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.HideButtons = true;
            this.HideControlBoxes = true;
            this.Name = "MessageForm";
            this.Text = "Title.MsgForm";
            this.Controls.SetChildIndex(this.splitContainer1, 0);
            this.Controls.SetChildIndex(this.lblFrom, 0);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.skinnablePanel1.ResumeLayout(false);
            this.skinnablePanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.msgPB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.answerPB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }

    /// <summary>
    /// Carries the reply text and the message being answered to SendRequired handlers; both fields
    /// are set once in the constructor.
    /// </summary>
    public class MessageAnswerEventArgs : EventArgs
    {
        public readonly string Content;
        public readonly IInstantMessage Source;

        public MessageAnswerEventArgs(string c, IInstantMessage src)
        {
            Content = c;
            Source = src;
        }
    }
}
