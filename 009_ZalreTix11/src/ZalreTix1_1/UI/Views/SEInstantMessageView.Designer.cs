namespace ZalreTix1_1.UI.Views
{
    partial class SEInstantMessageView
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
            this.msgPane = new CustomUIControls.CustomPanel();
            this.msgContent = new System.Windows.Forms.Label();
            this.msgPane.SuspendLayout();
            this.SuspendLayout();
            // 
            // msgPane
            // 
            this.msgPane.BackColor = System.Drawing.Color.White;
            this.msgPane.BorderColor = System.Drawing.Color.Gray;
            this.msgPane.BorderWidth = 1;
            this.msgPane.Controls.Add(this.msgContent);
            this.msgPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.msgPane.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.msgPane.Location = new System.Drawing.Point(0, 0);
            this.msgPane.Name = "msgPane";
            this.msgPane.Size = new System.Drawing.Size(321, 348);
            this.msgPane.TabIndex = 2;
            this.msgPane.TabStop = false;
            this.msgPane.Text = "Title.MessagePane";
            this.msgPane.TitleBackColor = System.Drawing.Color.White;
            this.msgPane.TitleBarHeight = 25;
            this.msgPane.TitleFont = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold);
            this.msgPane.TitleFontColor = System.Drawing.Color.Black;
            this.msgPane.TitleGradientEndColor = System.Drawing.Color.White;
            this.msgPane.TitleGradientOffset = 1F;
            this.msgPane.TitlePadding = new System.Windows.Forms.Padding(0);
            this.msgPane.TitleRadius = 0;
            this.msgPane.TitleShown = true;
            // 
            // msgContent
            // 
            this.msgContent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.msgContent.BackColor = System.Drawing.Color.White;
            this.msgContent.Location = new System.Drawing.Point(15, 37);
            this.msgContent.Name = "msgContent";
            this.msgContent.Size = new System.Drawing.Size(289, 277);
            this.msgContent.TabIndex = 0;
            this.msgContent.Text = "Content";
            // 
            // SEInstantMessageView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.msgPane);
            this.Name = "SEInstantMessageView";
            this.Size = new System.Drawing.Size(321, 348);
            this.msgPane.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private CustomUIControls.CustomPanel msgPane;
        private System.Windows.Forms.Label msgContent;
    }
}
