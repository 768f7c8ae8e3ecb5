namespace ZalreTix.Explorer.Views
{
    partial class SEFindPeerView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.findResultLbl = new System.Windows.Forms.Label();
            this.findLbl = new System.Windows.Forms.Label();
            this.findSaveBtn = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.findCnclBtn = new System.Windows.Forms.Button();
            this.InternetCB = new System.Windows.Forms.CheckBox();
            this.LANCB = new System.Windows.Forms.CheckBox();
            this.findText = new System.Windows.Forms.TextBox();
            this.findStartBtn = new System.Windows.Forms.Button();
            this.infoLbl = new System.Windows.Forms.Label();
            this.userListControl1 = new ZalreTix.Client.UIAdapters.WinForms.UserListControl();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // findResultLbl
            // 
            this.findResultLbl.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.findResultLbl.BackColor = System.Drawing.Color.Transparent;
            this.findResultLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.findResultLbl.Location = new System.Drawing.Point(97, 121);
            this.findResultLbl.Name = "findResultLbl";
            this.findResultLbl.Size = new System.Drawing.Size(230, 18);
            this.findResultLbl.TabIndex = 41;
            this.findResultLbl.Text = "....";
            this.findResultLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // findLbl
            // 
            this.findLbl.BackColor = System.Drawing.Color.Transparent;
            this.findLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.findLbl.Location = new System.Drawing.Point(9, 12);
            this.findLbl.Name = "findLbl";
            this.findLbl.Size = new System.Drawing.Size(82, 21);
            this.findLbl.TabIndex = 32;
            this.findLbl.Text = "Label.Find";
            this.findLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // findSaveBtn
            // 
            this.findSaveBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.findSaveBtn.BackColor = System.Drawing.SystemColors.Control;
            this.findSaveBtn.Location = new System.Drawing.Point(211, 288);
            this.findSaveBtn.Name = "findSaveBtn";
            this.findSaveBtn.Size = new System.Drawing.Size(216, 26);
            this.findSaveBtn.TabIndex = 39;
            this.findSaveBtn.Text = "Button.FindUserAdd";
            this.findSaveBtn.UseVisualStyleBackColor = true;
            this.findSaveBtn.Click += new System.EventHandler(this.findSaveBtn_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.BackColor = System.Drawing.SystemColors.Control;
            this.progressBar.Location = new System.Drawing.Point(23, 263);
            this.progressBar.Name = "progressBar";
            this.progressBar.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.progressBar.Size = new System.Drawing.Size(405, 17);
            this.progressBar.TabIndex = 30;
            this.progressBar.TabStop = false;
            // 
            // findCnclBtn
            // 
            this.findCnclBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.findCnclBtn.BackColor = System.Drawing.SystemColors.Control;
            this.findCnclBtn.Location = new System.Drawing.Point(23, 288);
            this.findCnclBtn.Name = "findCnclBtn";
            this.findCnclBtn.Size = new System.Drawing.Size(200, 26);
            this.findCnclBtn.TabIndex = 40;
            this.findCnclBtn.Text = "Button.FindDone";
            this.findCnclBtn.UseVisualStyleBackColor = true;
            this.findCnclBtn.Visible = false;
            // 
            // InternetCB
            // 
            this.InternetCB.AutoSize = true;
            this.InternetCB.BackColor = System.Drawing.Color.Transparent;
            this.InternetCB.Location = new System.Drawing.Point(100, 89);
            this.InternetCB.Name = "InternetCB";
            this.InternetCB.Size = new System.Drawing.Size(91, 17);
            this.InternetCB.TabIndex = 34;
            this.InternetCB.Text = "Label.Internet";
            this.InternetCB.UseVisualStyleBackColor = false;
            // 
            // LANCB
            // 
            this.LANCB.AutoSize = true;
            this.LANCB.BackColor = System.Drawing.Color.Transparent;
            this.LANCB.Checked = true;
            this.LANCB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.LANCB.Location = new System.Drawing.Point(100, 67);
            this.LANCB.Name = "LANCB";
            this.LANCB.Size = new System.Drawing.Size(76, 17);
            this.LANCB.TabIndex = 33;
            this.LANCB.Text = "Label.LAN";
            this.LANCB.UseVisualStyleBackColor = false;
            // 
            // findText
            // 
            this.findText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.findText.Location = new System.Drawing.Point(97, 11);
            this.findText.MaxLength = 50;
            this.findText.Name = "findText";
            this.findText.Size = new System.Drawing.Size(330, 21);
            this.findText.TabIndex = 31;
            this.findText.TextChanged += new System.EventHandler(this.findText_TextChanged);
            this.findText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.findText_KeyPress);
            // 
            // findStartBtn
            // 
            this.findStartBtn.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.findStartBtn.BackColor = System.Drawing.SystemColors.Control;
            this.findStartBtn.Location = new System.Drawing.Point(305, 81);
            this.findStartBtn.Name = "findStartBtn";
            this.findStartBtn.Size = new System.Drawing.Size(122, 26);
            this.findStartBtn.TabIndex = 35;
            this.findStartBtn.Text = "Button.FindStart";
            this.findStartBtn.UseVisualStyleBackColor = true;
            this.findStartBtn.Click += new System.EventHandler(this.findStartBtn_Click);
            // 
            // infoLbl
            // 
            this.infoLbl.AutoSize = true;
            this.infoLbl.BackColor = System.Drawing.Color.Transparent;
            this.infoLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.infoLbl.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.infoLbl.Location = new System.Drawing.Point(98, 35);
            this.infoLbl.Name = "infoLbl";
            this.infoLbl.Size = new System.Drawing.Size(101, 12);
            this.infoLbl.TabIndex = 37;
            this.infoLbl.Text = "invalid_search_req";
            this.infoLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // userListControl1
            // 
            this.userListControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.userListControl1.BackColor = System.Drawing.Color.White;
            this.userListControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.userListControl1.EnableChangesRaising = false;
            this.userListControl1.Location = new System.Drawing.Point(23, 142);
            this.userListControl1.Name = "userListControl1";
            this.userListControl1.PeerMonitor = null;
            this.userListControl1.PeerService = null;
            this.userListControl1.Size = new System.Drawing.Size(404, 116);
            this.userListControl1.TabIndex = 42;
            this.userListControl1.UseCheckBox = true;
            this.userListControl1.ItemCheck += new System.EventHandler<ZalreTix.Client.UIAdapters.WinForms.UserListItemCheckedArgs>(this.userListControl1_ItemCheck);
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 50000;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.ShowAlways = true;
            // 
            // SEFindPeerView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.userListControl1);
            this.Controls.Add(this.findResultLbl);
            this.Controls.Add(this.findLbl);
            this.Controls.Add(this.findSaveBtn);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.findCnclBtn);
            this.Controls.Add(this.InternetCB);
            this.Controls.Add(this.LANCB);
            this.Controls.Add(this.findText);
            this.Controls.Add(this.findStartBtn);
            this.Controls.Add(this.infoLbl);
            this.Name = "SEFindPeerView";
            this.Size = new System.Drawing.Size(437, 324);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label findResultLbl;
        private System.Windows.Forms.Label findLbl;
        private System.Windows.Forms.Button findSaveBtn;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button findCnclBtn;
        private System.Windows.Forms.CheckBox InternetCB;
        private System.Windows.Forms.CheckBox LANCB;
        private System.Windows.Forms.TextBox findText;
        private System.Windows.Forms.Button findStartBtn;
        private System.Windows.Forms.Label infoLbl;
        private ZalreTix.Client.UIAdapters.WinForms.UserListControl userListControl1;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
