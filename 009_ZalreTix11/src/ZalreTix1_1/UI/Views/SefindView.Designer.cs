namespace ZalreTix1_1.UI.Views
{
    partial class SEFindView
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
            this.findPane = new CustomUIControls.CustomPanel();
            this.findPane1 = new ZalreTix1_1.UI.Panes.FindPane();
            this.SuspendLayout();
            // 
            // findPane
            // 
            this.findPane.BorderColor = System.Drawing.Color.Black;
            this.findPane.BorderWidth = 1;
            this.findPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.findPane.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.findPane.ForeColor = System.Drawing.Color.Black;
            this.findPane.Location = new System.Drawing.Point(0, 0);
            this.findPane.Name = "findPane";
            this.findPane.Size = new System.Drawing.Size(435, 355);
            this.findPane.TabIndex = 0;
            this.findPane.TabStop = false;
            this.findPane.Text = "customPanel1";
            this.findPane.TitleBackColor = System.Drawing.Color.White;
            this.findPane.TitleBarHeight = 25;
            this.findPane.TitleFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.findPane.TitleFontColor = System.Drawing.Color.Black;
            this.findPane.TitleGradientEndColor = System.Drawing.Color.White;
            this.findPane.TitleGradientOffset = 1F;
            this.findPane.TitlePadding = new System.Windows.Forms.Padding(0);
            this.findPane.TitleRadius = 0;
            this.findPane.TitleShown = true;
            // 
            // findPane1
            // 
            this.findPane1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.findPane1.BackButton = false;
            this.findPane1.BackColor = System.Drawing.Color.White;
            this.findPane1.GroupSearch = true;
            this.findPane1.Location = new System.Drawing.Point(1, 26);
            this.findPane1.Name = "findPane1";
            this.findPane1.Size = new System.Drawing.Size(432, 324);
            this.findPane1.TabIndex = 1;
            this.findPane1.Load += new System.EventHandler(this.findPane1_Load);
            // 
            // SEFindView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.findPane1);
            this.Controls.Add(this.findPane);
            this.Name = "SEFindView";
            this.Size = new System.Drawing.Size(435, 355);
            this.ResumeLayout(false);
        }

        private CustomUIControls.CustomPanel findPane;
        private ZalreTix1_1.UI.Panes.FindPane findPane1;
    }
}
