namespace ZalreTix.Forms
{
    partial class SEConfiguration
    {
        private ZalreTix.Forms.Configuration.SettingUI settingUI1;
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
            this.settingUI1 = new ZalreTix.Forms.Configuration.SettingUI();
            this.SuspendLayout();
            // 
            // settingUI1
            // 
            this.settingUI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.settingUI1.Location = new System.Drawing.Point(0, 0);
            this.settingUI1.Name = "settingUI1";
            this.settingUI1.Size = new System.Drawing.Size(400, 500);
            this.settingUI1.TabIndex = 0;
            // 
            // SEConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 500);
            this.Controls.Add(this.settingUI1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "SEConfiguration";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Menu.Configuration";
            this.Load += new System.EventHandler(this.SEConfiguration_Load);
            this.ResumeLayout(false);
        }
    }
}
