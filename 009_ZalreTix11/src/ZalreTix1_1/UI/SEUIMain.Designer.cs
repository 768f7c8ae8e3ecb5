namespace ZalreTix1_1.UI
{
    partial class SEUIMain
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TextBox txtStatus;
        private System.Windows.Forms.ToolStripButton toolBtnAdvancedSearch;
        private System.Windows.Forms.ToolStripButton toolBtnFind;
        private System.Windows.Forms.ToolStripTextBox toolTxtSearch;
        private System.Windows.Forms.ToolStripLabel toolLblSearch;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.MenuStrip menuStrip1;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SEUIMain));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.toolBtnAdvancedSearch = new System.Windows.Forms.ToolStripButton();
            this.toolBtnFind = new System.Windows.Forms.ToolStripButton();
            this.toolTxtSearch = new System.Windows.Forms.ToolStripTextBox();
            this.toolLblSearch = new System.Windows.Forms.ToolStripLabel();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.splitContainer1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(3, 33);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Size = new System.Drawing.Size(651, 419);
            this.splitContainer1.SplitterDistance = 160;
            this.splitContainer1.SplitterWidth = 5;
            this.splitContainer1.TabIndex = 1;
            // 
            // txtStatus
            // 
            this.txtStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtStatus.CausesValidation = false;
            this.txtStatus.Location = new System.Drawing.Point(2, 457);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtStatus.Size = new System.Drawing.Size(653, 69);
            this.txtStatus.TabIndex = 2;
            // 
            // toolBtnAdvancedSearch
            // 
            this.toolBtnAdvancedSearch.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolBtnAdvancedSearch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnAdvancedSearch.Image = ((System.Drawing.Image)(resources.GetObject("toolBtnAdvancedSearch.Image")));
            this.toolBtnAdvancedSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnAdvancedSearch.Margin = new System.Windows.Forms.Padding(0, 1, 2, 2);
            this.toolBtnAdvancedSearch.Name = "toolBtnAdvancedSearch";
            this.toolBtnAdvancedSearch.Size = new System.Drawing.Size(23, 23);
            this.toolBtnAdvancedSearch.Text = "toolStripButton1";
            this.toolBtnAdvancedSearch.Click += new System.EventHandler(this.toolBtnAdvancedSearch_Click);
            // 
            // toolBtnFind
            // 
            this.toolBtnFind.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolBtnFind.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnFind.Image = ((System.Drawing.Image)(resources.GetObject("toolBtnFind.Image")));
            this.toolBtnFind.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnFind.Name = "toolBtnFind";
            this.toolBtnFind.Size = new System.Drawing.Size(23, 23);
            this.toolBtnFind.Text = "toolStripButton1";
            this.toolBtnFind.Click += new System.EventHandler(this.toolBtnFind_Click);
            // 
            // toolTxtSearch
            // 
            this.toolTxtSearch.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolTxtSearch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.toolTxtSearch.Margin = new System.Windows.Forms.Padding(0);
            this.toolTxtSearch.MaxLength = 100;
            this.toolTxtSearch.Name = "toolTxtSearch";
            this.toolTxtSearch.Size = new System.Drawing.Size(100, 26);
            this.toolTxtSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.toolTxtSearch_KeyDown);
            // 
            // toolLblSearch
            // 
            this.toolLblSearch.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolLblSearch.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.toolLblSearch.Name = "toolLblSearch";
            this.toolLblSearch.Size = new System.Drawing.Size(86, 23);
            this.toolLblSearch.Text = "Menu.Find.File";
            // 
            // toolStrip
            // 
            this.toolStrip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.toolStrip.AutoSize = false;
            this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip.Location = new System.Drawing.Point(0, 32);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Padding = new System.Windows.Forms.Padding(0);
            this.toolStrip.ShowItemToolTips = false;
            this.toolStrip.Size = new System.Drawing.Size(655, 27);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip1";
            this.toolStrip.Visible = false;
            this.toolStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip_ItemClicked);
            // 
            // menuStrip1
            // 
            this.menuStrip1.AutoSize = false;
            this.menuStrip1.BackColor = System.Drawing.SystemColors.MenuBar;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolBtnAdvancedSearch,
            this.toolBtnFind,
            this.toolTxtSearch,
            this.toolLblSearch});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(656, 30);
            this.menuStrip1.TabIndex = 3;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // SEUIMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.splitContainer1);
            this.Name = "SEUIMain";
            this.Size = new System.Drawing.Size(656, 528);
            this.Load += new System.EventHandler(this.SEUIMain_Load);
            this.splitContainer1.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
