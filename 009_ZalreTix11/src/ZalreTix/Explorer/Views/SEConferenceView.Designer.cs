namespace ZalreTix.Explorer.Views
{
    partial class SEConferenceView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblConfMember = new System.Windows.Forms.Label();
            this.btnCreateConf = new System.Windows.Forms.Button();
            this.lblUsers = new System.Windows.Forms.Label();
            this.lstPeersSelected = new System.Windows.Forms.ListBox();
            this.btnRemovePeers = new System.Windows.Forms.Button();
            this.lstPeersChoice = new System.Windows.Forms.ListBox();
            this.btnAddPeers = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblConfMember
            // 
            this.lblConfMember.AutoSize = true;
            this.lblConfMember.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConfMember.Location = new System.Drawing.Point(43, 51);
            this.lblConfMember.Name = "lblConfMember";
            this.lblConfMember.Size = new System.Drawing.Size(118, 13);
            this.lblConfMember.TabIndex = 34;
            this.lblConfMember.Text = "Label.ConfMembers";
            // 
            // btnCreateConf
            // 
            this.btnCreateConf.BackColor = System.Drawing.SystemColors.Control;
            this.btnCreateConf.Location = new System.Drawing.Point(166, 269);
            this.btnCreateConf.Name = "btnCreateConf";
            this.btnCreateConf.Size = new System.Drawing.Size(169, 28);
            this.btnCreateConf.TabIndex = 29;
            this.btnCreateConf.Text = "Button.LaunchConf";
            this.btnCreateConf.UseVisualStyleBackColor = true;
            this.btnCreateConf.Click += new System.EventHandler(this.btnCreateConf_Click);
            // 
            // lblUsers
            // 
            this.lblUsers.AutoSize = true;
            this.lblUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUsers.Location = new System.Drawing.Point(285, 51);
            this.lblUsers.Name = "lblUsers";
            this.lblUsers.Size = new System.Drawing.Size(72, 13);
            this.lblUsers.TabIndex = 35;
            this.lblUsers.Text = "users_node";
            // 
            // lstPeersSelected
            // 
            this.lstPeersSelected.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstPeersSelected.FormattingEnabled = true;
            this.lstPeersSelected.Location = new System.Drawing.Point(47, 75);
            this.lstPeersSelected.Name = "lstPeersSelected";
            this.lstPeersSelected.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstPeersSelected.Size = new System.Drawing.Size(169, 171);
            this.lstPeersSelected.TabIndex = 32;
            this.lstPeersSelected.SelectedIndexChanged += new System.EventHandler(this.lstPeersSelected_SelectedIndexChanged);
            // 
            // btnRemovePeers
            // 
            this.btnRemovePeers.BackColor = System.Drawing.SystemColors.Control;
            this.btnRemovePeers.Location = new System.Drawing.Point(222, 87);
            this.btnRemovePeers.Name = "btnRemovePeers";
            this.btnRemovePeers.Size = new System.Drawing.Size(57, 28);
            this.btnRemovePeers.TabIndex = 30;
            this.btnRemovePeers.Text = ">>";
            this.btnRemovePeers.UseVisualStyleBackColor = true;
            this.btnRemovePeers.Click += new System.EventHandler(this.btnRemovePeers_Click);
            // 
            // lstPeersChoice
            // 
            this.lstPeersChoice.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstPeersChoice.FormattingEnabled = true;
            this.lstPeersChoice.Location = new System.Drawing.Point(285, 75);
            this.lstPeersChoice.Name = "lstPeersChoice";
            this.lstPeersChoice.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstPeersChoice.Size = new System.Drawing.Size(217, 171);
            this.lstPeersChoice.TabIndex = 33;
            this.lstPeersChoice.SelectedIndexChanged += new System.EventHandler(this.lstPeersChoice_SelectedIndexChanged);
            // 
            // btnAddPeers
            // 
            this.btnAddPeers.BackColor = System.Drawing.SystemColors.Control;
            this.btnAddPeers.Location = new System.Drawing.Point(222, 130);
            this.btnAddPeers.Name = "btnAddPeers";
            this.btnAddPeers.Size = new System.Drawing.Size(57, 28);
            this.btnAddPeers.TabIndex = 31;
            this.btnAddPeers.Text = "<<";
            this.btnAddPeers.UseVisualStyleBackColor = true;
            this.btnAddPeers.Click += new System.EventHandler(this.btnAddPeers_Click);
            // 
            // SEConferenceView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblConfMember);
            this.Controls.Add(this.btnCreateConf);
            this.Controls.Add(this.lblUsers);
            this.Controls.Add(this.lstPeersSelected);
            this.Controls.Add(this.btnRemovePeers);
            this.Controls.Add(this.lstPeersChoice);
            this.Controls.Add(this.btnAddPeers);
            this.Name = "SEConferenceView";
            this.Size = new System.Drawing.Size(544, 348);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblConfMember;
        private System.Windows.Forms.Button btnCreateConf;
        private System.Windows.Forms.Label lblUsers;
        private System.Windows.Forms.ListBox lstPeersSelected;
        private System.Windows.Forms.Button btnRemovePeers;
        private System.Windows.Forms.ListBox lstPeersChoice;
        private System.Windows.Forms.Button btnAddPeers;
    }
}
