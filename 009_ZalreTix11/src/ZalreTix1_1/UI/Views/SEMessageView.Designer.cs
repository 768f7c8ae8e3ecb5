namespace ZalreTix1_1.UI.Views
{
    partial class SEMessageView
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
            this.lblMessage = new System.Windows.Forms.Label();
            this.msgPane = new CustomUIControls.CustomPanel();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.BackColor = System.Drawing.Color.White;
            this.lblMessage.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold);
            this.lblMessage.Location = new System.Drawing.Point(78, 137);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(68, 13);
            this.lblMessage.TabIndex = 10;
            this.lblMessage.Text = "Comment";
            // 
            // msgPane
            // 
            this.msgPane.BackColor = System.Drawing.Color.White;
            this.msgPane.BorderColor = System.Drawing.Color.Black;
            this.msgPane.BorderWidth = 1;
            this.msgPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.msgPane.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.msgPane.Location = new System.Drawing.Point(0, 0);
            this.msgPane.Name = "msgPane";
            this.msgPane.Size = new System.Drawing.Size(374, 353);
            this.msgPane.TabIndex = 9;
            this.msgPane.TabStop = false;
            this.msgPane.Text = "Title.NoAccessPane";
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
            // SEMessageView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.msgPane);
            this.Name = "SEMessageView";
            this.Size = new System.Drawing.Size(374, 353);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblMessage;
        private CustomUIControls.CustomPanel msgPane;
    }
}
