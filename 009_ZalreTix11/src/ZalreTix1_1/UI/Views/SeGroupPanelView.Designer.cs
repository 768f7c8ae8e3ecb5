namespace ZalreTix1_1.UI.Views
{
    partial class SEGroupPanelView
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

        private void InitializeComponent()
        {
            this.customPanel1 = new CustomUIControls.CustomPanel();
            this.groupPane21 = new UILogic.Panes.GroupPane2();
            this.SuspendLayout();
            // 
            // customPanel1
            // 
            this.customPanel1.BorderColor = System.Drawing.Color.Black;
            this.customPanel1.BorderWidth = 1;
            this.customPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.customPanel1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.customPanel1.Location = new System.Drawing.Point(0, 0);
            this.customPanel1.Name = "customPanel1";
            this.customPanel1.Size = new System.Drawing.Size(483, 421);
            this.customPanel1.TabIndex = 0;
            this.customPanel1.TabStop = false;
            this.customPanel1.Text = "customPanel1";
            this.customPanel1.TitleBackColor = System.Drawing.Color.White;
            this.customPanel1.TitleBarHeight = 25;
            this.customPanel1.TitleFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.customPanel1.TitleFontColor = System.Drawing.Color.Black;
            this.customPanel1.TitleGradientEndColor = System.Drawing.Color.White;
            this.customPanel1.TitleGradientOffset = 0.5F;
            this.customPanel1.TitlePadding = new System.Windows.Forms.Padding(0);
            this.customPanel1.TitleRadius = 0;
            this.customPanel1.TitleShown = true;
            // 
            // groupPane21
            // 
            this.groupPane21.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupPane21.BackColor = System.Drawing.Color.White;
            this.groupPane21.CurrentGroup = null;
            this.groupPane21.Location = new System.Drawing.Point(1, 27);
            this.groupPane21.Name = "groupPane21";
            this.groupPane21.SelectedIndex = 0;
            this.groupPane21.Size = new System.Drawing.Size(479, 394);
            this.groupPane21.TabIndex = 1;
            this.groupPane21.Load += new System.EventHandler(this.groupPane21_Load);
            this.groupPane21.AskJoinGroup += new System.EventHandler(this.groupPane21_AskJoinGroup);
            // 
            // SEGroupPanelView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.groupPane21);
            this.Controls.Add(this.customPanel1);
            this.Name = "SEGroupPanelView";
            this.Size = new System.Drawing.Size(483, 421);
            this.ResumeLayout(false);
        }

        private CustomUIControls.CustomPanel customPanel1;
        private UILogic.Panes.GroupPane2 groupPane21;
    }
}
