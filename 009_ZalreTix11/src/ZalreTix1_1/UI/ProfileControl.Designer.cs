namespace ZalreTix1_1.UI {
    public partial class ProfileControl {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button browseBtn;
        private System.Windows.Forms.TextBox profilePathTB;
        private System.Windows.Forms.Label userNameLbl;
        private System.Windows.Forms.Label userdescrLbl;
        private System.Windows.Forms.Button saveBtn;
        private System.Windows.Forms.TextBox userName;
        private System.Windows.Forms.TextBox userDescr;
        private System.Windows.Forms.RadioButton createRB;
        private System.Windows.Forms.RadioButton restoreRB;
        private System.Windows.Forms.CheckBox registerCB;
        private System.Windows.Forms.Button restoreProfileBtn;
        private System.Windows.Forms.Panel userInfoPanel;
        private System.Windows.Forms.Label userErrorLbl;
        private System.Windows.Forms.PictureBox userMsgPict;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.panel1 = new System.Windows.Forms.Panel();
            this.browseBtn = new System.Windows.Forms.Button();
            this.profilePathTB = new System.Windows.Forms.TextBox();
            this.userNameLbl = new System.Windows.Forms.Label();
            this.userdescrLbl = new System.Windows.Forms.Label();
            this.saveBtn = new System.Windows.Forms.Button();
            this.userName = new System.Windows.Forms.TextBox();
            this.userDescr = new System.Windows.Forms.TextBox();
            this.createRB = new System.Windows.Forms.RadioButton();
            this.restoreRB = new System.Windows.Forms.RadioButton();
            this.registerCB = new System.Windows.Forms.CheckBox();
            this.restoreProfileBtn = new System.Windows.Forms.Button();
            this.userInfoPanel = new System.Windows.Forms.Panel();
            this.userErrorLbl = new System.Windows.Forms.Label();
            this.userMsgPict = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            this.userInfoPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.userMsgPict)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.LightGray;
            this.panel1.Controls.Add(this.browseBtn);
            this.panel1.Controls.Add(this.profilePathTB);
            this.panel1.Controls.Add(this.userNameLbl);
            this.panel1.Controls.Add(this.userdescrLbl);
            this.panel1.Controls.Add(this.saveBtn);
            this.panel1.Controls.Add(this.userName);
            this.panel1.Controls.Add(this.userDescr);
            this.panel1.Controls.Add(this.createRB);
            this.panel1.Controls.Add(this.restoreRB);
            this.panel1.Controls.Add(this.registerCB);
            this.panel1.Controls.Add(this.restoreProfileBtn);
            this.panel1.Controls.Add(this.userInfoPanel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(466, 357);
            this.panel1.TabIndex = 1;
            // 
            // browseBtn
            // 
            this.browseBtn.Location = new System.Drawing.Point(287, 271);
            this.browseBtn.Name = "browseBtn";
            this.browseBtn.Size = new System.Drawing.Size(105, 23);
            this.browseBtn.TabIndex = 21;
            this.browseBtn.Text = "Button.Browse";
            this.browseBtn.UseVisualStyleBackColor = true;
            this.browseBtn.Click += new System.EventHandler(this.browseBtn_Click);
            // 
            // profilePathTB
            // 
            this.profilePathTB.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.profilePathTB.Location = new System.Drawing.Point(36, 273);
            this.profilePathTB.MaxLength = 255;
            this.profilePathTB.Name = "profilePathTB";
            this.profilePathTB.ReadOnly = true;
            this.profilePathTB.Size = new System.Drawing.Size(245, 20);
            this.profilePathTB.TabIndex = 20;
            // 
            // userNameLbl
            // 
            this.userNameLbl.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.userNameLbl.BackColor = System.Drawing.Color.Transparent;
            this.userNameLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.userNameLbl.Location = new System.Drawing.Point(3, 123);
            this.userNameLbl.Name = "userNameLbl";
            this.userNameLbl.Size = new System.Drawing.Size(133, 21);
            this.userNameLbl.TabIndex = 19;
            this.userNameLbl.Text = "Label.UserName";
            this.userNameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // userdescrLbl
            // 
            this.userdescrLbl.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.userdescrLbl.BackColor = System.Drawing.Color.Transparent;
            this.userdescrLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.userdescrLbl.Location = new System.Drawing.Point(3, 148);
            this.userdescrLbl.Name = "userdescrLbl";
            this.userdescrLbl.Size = new System.Drawing.Size(133, 21);
            this.userdescrLbl.TabIndex = 18;
            this.userdescrLbl.Text = "Label.UserDescritpion";
            this.userdescrLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // saveBtn
            // 
            this.saveBtn.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.saveBtn.BackColor = System.Drawing.SystemColors.Control;
            this.saveBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.saveBtn.Location = new System.Drawing.Point(277, 211);
            this.saveBtn.Name = "saveBtn";
            this.saveBtn.Size = new System.Drawing.Size(170, 24);
            this.saveBtn.TabIndex = 14;
            this.saveBtn.Text = "Button.Create.Profil";
            this.saveBtn.UseVisualStyleBackColor = true;
            this.saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // userName
            // 
            this.userName.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.userName.Location = new System.Drawing.Point(139, 123);
            this.userName.MaxLength = 255;
            this.userName.Name = "userName";
            this.userName.Size = new System.Drawing.Size(253, 20);
            this.userName.TabIndex = 11;
            this.userName.TextChanged += new System.EventHandler(this.ctrl_validating);
            // 
            // userDescr
            // 
            this.userDescr.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.userDescr.Location = new System.Drawing.Point(139, 148);
            this.userDescr.MaxLength = 255;
            this.userDescr.Name = "userDescr";
            this.userDescr.Size = new System.Drawing.Size(253, 20);
            this.userDescr.TabIndex = 12;
            this.userDescr.TextChanged += new System.EventHandler(this.ctrl_validating);
            // 
            // createRB
            // 
            this.createRB.AutoSize = true;
            this.createRB.Checked = true;
            this.createRB.Location = new System.Drawing.Point(13, 97);
            this.createRB.Name = "createRB";
            this.createRB.Size = new System.Drawing.Size(111, 17);
            this.createRB.TabIndex = 17;
            this.createRB.TabStop = true;
            this.createRB.Text = "Label.Profil.Create";
            this.createRB.UseVisualStyleBackColor = true;
            this.createRB.CheckedChanged += new System.EventHandler(this.RB_CheckedChanged);
            // 
            // restoreRB
            // 
            this.restoreRB.AutoSize = true;
            this.restoreRB.Location = new System.Drawing.Point(13, 250);
            this.restoreRB.Name = "restoreRB";
            this.restoreRB.Size = new System.Drawing.Size(117, 17);
            this.restoreRB.TabIndex = 16;
            this.restoreRB.TabStop = true;
            this.restoreRB.Text = "Label.Profil.Restore";
            this.restoreRB.UseVisualStyleBackColor = true;
            this.restoreRB.CheckedChanged += new System.EventHandler(this.RB_CheckedChanged);
            // 
            // registerCB
            // 
            this.registerCB.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.registerCB.AutoSize = true;
            this.registerCB.BackColor = System.Drawing.Color.Transparent;
            this.registerCB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.registerCB.Location = new System.Drawing.Point(77, 174);
            this.registerCB.Name = "registerCB";
            this.registerCB.Size = new System.Drawing.Size(155, 17);
            this.registerCB.TabIndex = 13;
            this.registerCB.Text = "Label.UserRegistration";
            this.registerCB.UseVisualStyleBackColor = false;
            // 
            // restoreProfileBtn
            // 
            this.restoreProfileBtn.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.restoreProfileBtn.BackColor = System.Drawing.SystemColors.Control;
            this.restoreProfileBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.restoreProfileBtn.Location = new System.Drawing.Point(277, 309);
            this.restoreProfileBtn.Name = "restoreProfileBtn";
            this.restoreProfileBtn.Size = new System.Drawing.Size(170, 24);
            this.restoreProfileBtn.TabIndex = 15;
            this.restoreProfileBtn.Text = "Button.Load.Profil";
            this.restoreProfileBtn.UseVisualStyleBackColor = true;
            this.restoreProfileBtn.Click += new System.EventHandler(this.restoreProfileBtn_Click);
            // 
            // userInfoPanel
            // 
            this.userInfoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.userInfoPanel.BackColor = System.Drawing.Color.Transparent;
            this.userInfoPanel.Controls.Add(this.userErrorLbl);
            this.userInfoPanel.Controls.Add(this.userMsgPict);
            this.userInfoPanel.Location = new System.Drawing.Point(13, 10);
            this.userInfoPanel.Name = "userInfoPanel";
            this.userInfoPanel.Size = new System.Drawing.Size(450, 81);
            this.userInfoPanel.TabIndex = 10;
            this.userInfoPanel.Visible = false;
            // 
            // userErrorLbl
            // 
            this.userErrorLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.userErrorLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.userErrorLbl.Location = new System.Drawing.Point(20, 0);
            this.userErrorLbl.Name = "userErrorLbl";
            this.userErrorLbl.Size = new System.Drawing.Size(427, 81);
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
            // ProfileControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "ProfileControl";
            this.Size = new System.Drawing.Size(466, 357);
            this.Load += new System.EventHandler(this.ProfileControl_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.userInfoPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.userMsgPict)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
