namespace Com.DrareNor.Updater
{
    partial class LicenseForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseForm));
            this.licenseRtb = new System.Windows.Forms.RichTextBox();
            this.acceptCB = new System.Windows.Forms.CheckBox();
            this.closeBtn = new System.Windows.Forms.Button();
            this.nextBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // licenseRtb
            // 
            this.licenseRtb.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.licenseRtb.BackColor = System.Drawing.Color.White;
            this.licenseRtb.ForeColor = System.Drawing.Color.Black;
            this.licenseRtb.Location = new System.Drawing.Point(12, 12);
            this.licenseRtb.Name = "licenseRtb";
            this.licenseRtb.ReadOnly = true;
            this.licenseRtb.Size = new System.Drawing.Size(570, 332);
            this.licenseRtb.TabIndex = 0;
            this.licenseRtb.Text = "";
            // 
            // acceptCB
            // 
            this.acceptCB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.acceptCB.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.acceptCB.Location = new System.Drawing.Point(12, 350);
            this.acceptCB.Name = "acceptCB";
            this.acceptCB.Size = new System.Drawing.Size(294, 36);
            this.acceptCB.TabIndex = 1;
            this.acceptCB.Text = "ChkB.License.Accept";
            this.acceptCB.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.acceptCB.UseVisualStyleBackColor = true;
            this.acceptCB.CheckedChanged += new System.EventHandler(this.acceptCB_CheckedChanged);
            // 
            // closeBtn
            // 
            this.closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeBtn.Location = new System.Drawing.Point(450, 353);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(132, 23);
            this.closeBtn.TabIndex = 5;
            this.closeBtn.Text = "Button.Close";
            this.closeBtn.UseVisualStyleBackColor = true;
            // 
            // nextBtn
            // 
            this.nextBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nextBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.nextBtn.Location = new System.Drawing.Point(312, 353);
            this.nextBtn.Name = "nextBtn";
            this.nextBtn.Size = new System.Drawing.Size(132, 23);
            this.nextBtn.TabIndex = 6;
            this.nextBtn.Text = "Button.Continue";
            this.nextBtn.UseVisualStyleBackColor = true;
            // 
            // LicenseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(594, 385);
            this.Controls.Add(this.nextBtn);
            this.Controls.Add(this.closeBtn);
            this.Controls.Add(this.acceptCB);
            this.Controls.Add(this.licenseRtb);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LicenseForm";
            this.Text = "Title.License";
            this.Load += new System.EventHandler(this.LicenseForm_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.RichTextBox licenseRtb;
        private System.Windows.Forms.CheckBox acceptCB;
        private System.Windows.Forms.Button closeBtn;
        private System.Windows.Forms.Button nextBtn;
    }
}
