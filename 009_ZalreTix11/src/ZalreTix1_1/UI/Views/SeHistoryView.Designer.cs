namespace ZalreTix1_1.UI.Views
{
    partial class SEHistoryView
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
            this.btnBack = new System.Windows.Forms.Button();
            this.navigationView = new SENavigationView();
            this.SuspendLayout();
            // 
            // btnBack
            // 
            this.btnBack.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnBack.BackColor = System.Drawing.SystemColors.Control;
            this.btnBack.Location = new System.Drawing.Point(167, 370);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(113, 25);
            this.btnBack.TabIndex = 1;
            this.btnBack.Text = "Menu.Back.Document";
            this.btnBack.UseVisualStyleBackColor = false;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // navigationView
            // 
            this.navigationView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.navigationView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.navigationView.CheckBoxes = false;
            this.navigationView.Location = new System.Drawing.Point(0, -1);
            this.navigationView.Name = "navigationView";
            this.navigationView.Properties = null;
            this.navigationView.Size = new System.Drawing.Size(465, 374);
            this.navigationView.TabIndex = 0;
            // 
            // SEHistoryView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.navigationView);
            this.Name = "SEHistoryView";
            this.Size = new System.Drawing.Size(465, 398);
            this.ResumeLayout(false);
        }

        private SENavigationView navigationView;
        private System.Windows.Forms.Button btnBack;
    }
}
