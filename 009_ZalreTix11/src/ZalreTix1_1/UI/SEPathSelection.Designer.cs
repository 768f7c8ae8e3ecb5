namespace ZalreTix1_1.UI
{
    partial class SEPathSelection
    {
        private System.Windows.Forms.Label profileLbl;
        private System.Windows.Forms.Button newBtn;
        private System.Windows.Forms.Button modifyBtn;
        private System.Windows.Forms.TextBox folderPathTB;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cancelBtn;
        private System.Windows.Forms.Button retryBtn;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        /// <summary> 
        /// Variable nécessaire au concepteur.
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
            this.profileLbl = new System.Windows.Forms.Label();
            this.newBtn = new System.Windows.Forms.Button();
            this.modifyBtn = new System.Windows.Forms.Button();
            this.folderPathTB = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.retryBtn = new System.Windows.Forms.Button();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // profileLbl
            // 
            this.profileLbl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.profileLbl.AutoSize = true;
            this.profileLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.profileLbl.Location = new System.Drawing.Point(19, 194);
            this.profileLbl.Name = "profileLbl";
            this.profileLbl.Size = new System.Drawing.Size(82, 13);
            this.profileLbl.TabIndex = 13;
            this.profileLbl.Text = "Found.Profile";
            // 
            // newBtn
            // 
            this.newBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.newBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.newBtn.Location = new System.Drawing.Point(291, 222);
            this.newBtn.Name = "newBtn";
            this.newBtn.Size = new System.Drawing.Size(133, 24);
            this.newBtn.TabIndex = 12;
            this.newBtn.Text = "Button.CreateRestore";
            this.newBtn.UseVisualStyleBackColor = true;
            this.newBtn.Click += new System.EventHandler(this.newBtn_Click);
            // 
            // modifyBtn
            // 
            this.modifyBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.modifyBtn.Location = new System.Drawing.Point(313, 157);
            this.modifyBtn.Name = "modifyBtn";
            this.modifyBtn.Size = new System.Drawing.Size(110, 24);
            this.modifyBtn.TabIndex = 11;
            this.modifyBtn.Text = "Button.Browse";
            this.modifyBtn.UseVisualStyleBackColor = true;
            this.modifyBtn.Click += new System.EventHandler(this.modifyBtn_Click);
            // 
            // folderPathTB
            // 
            this.folderPathTB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.folderPathTB.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.folderPathTB.Location = new System.Drawing.Point(16, 158);
            this.folderPathTB.Name = "folderPathTB";
            this.folderPathTB.Size = new System.Drawing.Size(291, 22);
            this.folderPathTB.TabIndex = 10;
            this.folderPathTB.TextChanged += new System.EventHandler(this.folderPathTB_TextChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(16, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(403, 129);
            this.label1.TabIndex = 9;
            this.label1.Text = "Label.SEPathSelection";
            // 
            // cancelBtn
            // 
            this.cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.Location = new System.Drawing.Point(19, 222);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(133, 24);
            this.cancelBtn.TabIndex = 8;
            this.cancelBtn.Text = "Button.Cancel";
            this.cancelBtn.UseVisualStyleBackColor = true;
            // 
            // retryBtn
            // 
            this.retryBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.retryBtn.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.retryBtn.Location = new System.Drawing.Point(158, 222);
            this.retryBtn.Name = "retryBtn";
            this.retryBtn.Size = new System.Drawing.Size(127, 24);
            this.retryBtn.TabIndex = 7;
            this.retryBtn.Text = "Button.UseThis";
            this.retryBtn.UseVisualStyleBackColor = true;
            this.retryBtn.Click += new System.EventHandler(this.retryBtn_Click);
            // 
            // SEPathSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.profileLbl);
            this.Controls.Add(this.newBtn);
            this.Controls.Add(this.modifyBtn);
            this.Controls.Add(this.folderPathTB);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.retryBtn);
            this.MinimumSize = new System.Drawing.Size(440, 273);
            this.Name = "SEPathSelection";
            this.Size = new System.Drawing.Size(440, 273);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
