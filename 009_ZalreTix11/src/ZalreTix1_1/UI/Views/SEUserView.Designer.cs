namespace ZalreTix1_1.UI.Views
{
    partial class SEUserView
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants Windows Form

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.userName = new System.Windows.Forms.TextBox();
            this.userNameLbl = new System.Windows.Forms.Label();
            this.userdescrLbl = new System.Windows.Forms.Label();
            this.userInfoPanel = new System.Windows.Forms.Panel();
            this.userErrorLbl = new System.Windows.Forms.Label();
            this.userMsgPict = new System.Windows.Forms.PictureBox();
            this.userDescr = new System.Windows.Forms.TextBox();
            this.regLANCB = new System.Windows.Forms.CheckBox();
            this.regRelayCB = new System.Windows.Forms.CheckBox();
            this.restoreProfileBtn = new System.Windows.Forms.Button();
            this.btnRefuse = new System.Windows.Forms.Button();
            this.btnAgree = new System.Windows.Forms.Button();
            this.nbUsersLbl = new System.Windows.Forms.Label();
            this.btnSendAcceptRequest = new System.Windows.Forms.Button();
            this.nbGroupLbl = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.saveBtn = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtSEFolder = new System.Windows.Forms.TextBox();
            this.lblTimeLeft = new System.Windows.Forms.Label();
            this.userPane = new CustomUIControls.CustomPanel();
            this.userInfoPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.userMsgPict)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // userName
            // 
            this.userName.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.userName.Location = new System.Drawing.Point(154, 88);
            this.userName.MaxLength = 255;
            this.userName.Name = "userName";
            this.userName.Size = new System.Drawing.Size(304, 20);
            this.userName.TabIndex = 5;
            // 
            // userNameLbl
            // 
            this.userNameLbl.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.userNameLbl.BackColor = System.Drawing.Color.White;
            this.userNameLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.userNameLbl.Location = new System.Drawing.Point(8, 88);
            this.userNameLbl.Name = "userNameLbl";
            this.userNameLbl.Size = new System.Drawing.Size(140, 21);
            this.userNameLbl.TabIndex = 6;
            this.userNameLbl.Text = "Label.UserName";
            this.userNameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // userdescrLbl
            // 
            this.userdescrLbl.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.userdescrLbl.BackColor = System.Drawing.Color.White;
            this.userdescrLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.userdescrLbl.Location = new System.Drawing.Point(8, 116);
            this.userdescrLbl.Name = "userdescrLbl";
            this.userdescrLbl.Size = new System.Drawing.Size(140, 21);
            this.userdescrLbl.TabIndex = 3;
            this.userdescrLbl.Text = "Label.UserDescritpion";
            this.userdescrLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // userInfoPanel
            // 
            this.userInfoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userInfoPanel.BackColor = System.Drawing.Color.White;
            this.userInfoPanel.Controls.Add(this.userErrorLbl);
            this.userInfoPanel.Controls.Add(this.userMsgPict);
            this.userInfoPanel.Location = new System.Drawing.Point(3, 31);
            this.userInfoPanel.Name = "userInfoPanel";
            this.userInfoPanel.Size = new System.Drawing.Size(454, 51);
            this.userInfoPanel.TabIndex = 4;
            this.userInfoPanel.Visible = false;
            // 
            // userErrorLbl
            // 
            this.userErrorLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userErrorLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.userErrorLbl.Location = new System.Drawing.Point(20, 2);
            this.userErrorLbl.Name = "userErrorLbl";
            this.userErrorLbl.Size = new System.Drawing.Size(442, 40);
            this.userErrorLbl.TabIndex = 0;
            this.userErrorLbl.Text = "Error";
            // 
            // userMsgPict
            // 
            this.userMsgPict.Location = new System.Drawing.Point(0, 0);
            this.userMsgPict.Name = "userMsgPict";
            this.userMsgPict.Size = new System.Drawing.Size(16, 16);
            this.userMsgPict.TabIndex = 0;
            this.userMsgPict.TabStop = false;
            // 
            // userDescr
            // 
            this.userDescr.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.userDescr.Location = new System.Drawing.Point(154, 116);
            this.userDescr.MaxLength = 255;
            this.userDescr.Name = "userDescr";
            this.userDescr.Size = new System.Drawing.Size(304, 20);
            this.userDescr.TabIndex = 8;
            // 
            // regLANCB
            // 
            this.regLANCB.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.regLANCB.BackColor = System.Drawing.Color.White;
            this.regLANCB.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.regLANCB.Checked = true;
            this.regLANCB.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            this.regLANCB.Enabled = false;
            this.regLANCB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.regLANCB.Location = new System.Drawing.Point(8, 142);
            this.regLANCB.Name = "regLANCB";
            this.regLANCB.Size = new System.Drawing.Size(400, 26);
            this.regLANCB.TabIndex = 9;
            this.regLANCB.Text = "Label.Registration.LAN.OK";
            this.regLANCB.ThreeState = true;
            this.regLANCB.UseVisualStyleBackColor = false;
            this.regLANCB.CheckedChanged += new System.EventHandler(this.regLANCB_CheckedChanged);
            // 
            // regRelayCB
            // 
            this.regRelayCB.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.regRelayCB.BackColor = System.Drawing.Color.White;
            this.regRelayCB.CheckAlign = System.Drawing.ContentAlignment.TopRight;
            this.regRelayCB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.regRelayCB.Location = new System.Drawing.Point(8, 168);
            this.regRelayCB.Name = "regRelayCB";
            this.regRelayCB.Size = new System.Drawing.Size(400, 26);
            this.regRelayCB.TabIndex = 7;
            this.regRelayCB.Text = "Label.Registration.Relay.OK";
            this.regRelayCB.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.regRelayCB.UseVisualStyleBackColor = false;
            this.regRelayCB.EnabledChanged += new System.EventHandler(this.regRelayCB_EnabledChanged);
            // 
            // restoreProfileBtn
            // 
            this.restoreProfileBtn.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.restoreProfileBtn.BackColor = System.Drawing.SystemColors.Control;
            this.restoreProfileBtn.Location = new System.Drawing.Point(69, 308);
            this.restoreProfileBtn.Name = "restoreProfileBtn";
            this.restoreProfileBtn.Size = new System.Drawing.Size(170, 24);
            this.restoreProfileBtn.TabIndex = 12;
            this.restoreProfileBtn.Text = "Button.LoadProfile";
            this.restoreProfileBtn.UseVisualStyleBackColor = true;
            this.restoreProfileBtn.Click += new System.EventHandler(this.restoreProfileBtn_Click);
            // 
            // btnRefuse
            // 
            this.btnRefuse.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRefuse.AutoSize = true;
            this.btnRefuse.BackColor = System.Drawing.SystemColors.Control;
            this.btnRefuse.Location = new System.Drawing.Point(258, 18);
            this.btnRefuse.Name = "btnRefuse";
            this.btnRefuse.Size = new System.Drawing.Size(170, 24);
            this.btnRefuse.TabIndex = 7;
            this.btnRefuse.Text = "Button.Refuse";
            this.btnRefuse.UseVisualStyleBackColor = true;
            this.btnRefuse.Click += new System.EventHandler(this.btnRefuse_Click);
            // 
            // btnAgree
            // 
            this.btnAgree.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnAgree.AutoSize = true;
            this.btnAgree.BackColor = System.Drawing.SystemColors.Control;
            this.btnAgree.Location = new System.Drawing.Point(17, 18);
            this.btnAgree.Name = "btnAgree";
            this.btnAgree.Size = new System.Drawing.Size(170, 24);
            this.btnAgree.TabIndex = 8;
            this.btnAgree.Text = "Button.Accept";
            this.btnAgree.UseVisualStyleBackColor = true;
            this.btnAgree.Click += new System.EventHandler(this.btnAgree_Click);
            // 
            // nbUsersLbl
            // 
            this.nbUsersLbl.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.nbUsersLbl.BackColor = System.Drawing.Color.White;
            this.nbUsersLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nbUsersLbl.Location = new System.Drawing.Point(8, 266);
            this.nbUsersLbl.Name = "nbUsersLbl";
            this.nbUsersLbl.Size = new System.Drawing.Size(446, 21);
            this.nbUsersLbl.TabIndex = 15;
            this.nbUsersLbl.Text = "...";
            this.nbUsersLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnSendAcceptRequest
            // 
            this.btnSendAcceptRequest.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnSendAcceptRequest.BackColor = System.Drawing.SystemColors.Control;
            this.btnSendAcceptRequest.Location = new System.Drawing.Point(135, 338);
            this.btnSendAcceptRequest.Name = "btnSendAcceptRequest";
            this.btnSendAcceptRequest.Size = new System.Drawing.Size(215, 24);
            this.btnSendAcceptRequest.TabIndex = 13;
            this.btnSendAcceptRequest.Text = "Button.FindUserAdd";
            this.btnSendAcceptRequest.UseVisualStyleBackColor = true;
            this.btnSendAcceptRequest.Visible = false;
            this.btnSendAcceptRequest.Click += new System.EventHandler(this.btnSendAcceptRequest_Click);
            // 
            // nbGroupLbl
            // 
            this.nbGroupLbl.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.nbGroupLbl.BackColor = System.Drawing.Color.White;
            this.nbGroupLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nbGroupLbl.Location = new System.Drawing.Point(8, 243);
            this.nbGroupLbl.Name = "nbGroupLbl";
            this.nbGroupLbl.Size = new System.Drawing.Size(446, 21);
            this.nbGroupLbl.TabIndex = 14;
            this.nbGroupLbl.Text = "...";
            this.nbGroupLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.groupBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox1.BackColor = System.Drawing.Color.White;
            this.groupBox1.Controls.Add(this.btnAgree);
            this.groupBox1.Controls.Add(this.btnRefuse);
            this.groupBox1.Location = new System.Drawing.Point(22, 339);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(443, 53);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Menu.Accept.User";
            this.groupBox1.Visible = false;
            // 
            // saveBtn
            // 
            this.saveBtn.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.saveBtn.BackColor = System.Drawing.SystemColors.Control;
            this.saveBtn.Location = new System.Drawing.Point(245, 308);
            this.saveBtn.Name = "saveBtn";
            this.saveBtn.Size = new System.Drawing.Size(170, 24);
            this.saveBtn.TabIndex = 11;
            this.saveBtn.Text = "Button.Create";
            this.saveBtn.UseVisualStyleBackColor = true;
            this.saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 196);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 13);
            this.label1.TabIndex = 16;
            this.label1.Text = "Label.SEFolder";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label1.Visible = false;
            // 
            // txtSEFolder
            // 
            this.txtSEFolder.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.txtSEFolder.Enabled = false;
            this.txtSEFolder.Location = new System.Drawing.Point(11, 220);
            this.txtSEFolder.MaxLength = 255;
            this.txtSEFolder.Name = "txtSEFolder";
            this.txtSEFolder.ReadOnly = true;
            this.txtSEFolder.Size = new System.Drawing.Size(447, 20);
            this.txtSEFolder.TabIndex = 17;
            this.txtSEFolder.Visible = false;
            // 
            // lblTimeLeft
            // 
            this.lblTimeLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblTimeLeft.BackColor = System.Drawing.Color.White;
            this.lblTimeLeft.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTimeLeft.Location = new System.Drawing.Point(8, 381);
            this.lblTimeLeft.Name = "lblTimeLeft";
            this.lblTimeLeft.Size = new System.Drawing.Size(446, 21);
            this.lblTimeLeft.TabIndex = 18;
            this.lblTimeLeft.Text = "...";
            this.lblTimeLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // userPane
            // 
            this.userPane.BackColor = System.Drawing.Color.White;
            this.userPane.BorderColor = System.Drawing.Color.Black;
            this.userPane.BorderWidth = 1;
            this.userPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userPane.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.userPane.Location = new System.Drawing.Point(0, 0);
            this.userPane.Margin = new System.Windows.Forms.Padding(0);
            this.userPane.Name = "userPane";
            this.userPane.Size = new System.Drawing.Size(482, 410);
            this.userPane.TabIndex = 0;
            this.userPane.TabStop = false;
            this.userPane.Text = "Title.UserPane";
            this.userPane.TitleBackColor = System.Drawing.Color.White;
            this.userPane.TitleBarHeight = 25;
            this.userPane.TitleFont = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold);
            this.userPane.TitleFontColor = System.Drawing.Color.Black;
            this.userPane.TitleGradientEndColor = System.Drawing.Color.White;
            this.userPane.TitleGradientOffset = 1F;
            this.userPane.TitlePadding = new System.Windows.Forms.Padding(0);
            this.userPane.TitleRadius = 0;
            this.userPane.TitleShown = true;
            // 
            // SEUserView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.lblTimeLeft);
            this.Controls.Add(this.txtSEFolder);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.restoreProfileBtn);
            this.Controls.Add(this.nbUsersLbl);
            this.Controls.Add(this.btnSendAcceptRequest);
            this.Controls.Add(this.nbGroupLbl);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.saveBtn);
            this.Controls.Add(this.userName);
            this.Controls.Add(this.userNameLbl);
            this.Controls.Add(this.userdescrLbl);
            this.Controls.Add(this.userInfoPanel);
            this.Controls.Add(this.userDescr);
            this.Controls.Add(this.regLANCB);
            this.Controls.Add(this.regRelayCB);
            this.Controls.Add(this.userPane);
            this.Name = "SEUserView";
            this.Size = new System.Drawing.Size(482, 410);
            this.Load += new System.EventHandler(this.SEUserView_Load);
            this.userInfoPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.userMsgPict)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private CustomUIControls.CustomPanel userPane;
        private System.Windows.Forms.Label userNameLbl;
        private System.Windows.Forms.TextBox userName;
        private System.Windows.Forms.Panel userInfoPanel;
        private System.Windows.Forms.PictureBox userMsgPict;
        private System.Windows.Forms.Label userdescrLbl;
        private System.Windows.Forms.TextBox userDescr;
        private System.Windows.Forms.CheckBox regRelayCB;
        private System.Windows.Forms.CheckBox regLANCB;
        private System.Windows.Forms.Label userErrorLbl;
        private System.Windows.Forms.Button restoreProfileBtn;
        private System.Windows.Forms.Button btnRefuse;
        private System.Windows.Forms.Button btnAgree;
        private System.Windows.Forms.Label nbUsersLbl;
        private System.Windows.Forms.Button btnSendAcceptRequest;
        private System.Windows.Forms.Label nbGroupLbl;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button saveBtn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtSEFolder;
        private System.Windows.Forms.Label lblTimeLeft;


    }
}
