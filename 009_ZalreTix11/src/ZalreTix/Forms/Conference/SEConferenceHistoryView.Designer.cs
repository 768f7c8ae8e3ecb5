namespace ZalreTix.Forms.Conference
{
    partial class SEConferenceHistoryView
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
            this.rchMessages = new System.Windows.Forms.RichTextBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // rchMessages
            // 
            this.rchMessages.BackColor = System.Drawing.Color.White;
            this.rchMessages.Location = new System.Drawing.Point(1, 1);
            this.rchMessages.Name = "rchMessages";
            this.rchMessages.ReadOnly = true;
            this.rchMessages.Size = new System.Drawing.Size(255, 389);
            this.rchMessages.TabIndex = 0;
            this.rchMessages.Text = "";
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(45, 395);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(153, 31);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Button.Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel1.Controls.Add(this.rchMessages);
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Location = new System.Drawing.Point(5, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(256, 430);
            this.panel1.TabIndex = 2;
            // 
            // SEConferenceHistoryView
            // 
            this.AcceptButton = this.btnClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(192, 228, 192);
            this.ClientSize = new System.Drawing.Size(269, 436);
            this.Controls.Add(this.panel1);
            this.Name = "SEConferenceHistoryView";
            this.Text = "Title.ConferenceHistory";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.RichTextBox rchMessages;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Panel panel1;
    }
}
