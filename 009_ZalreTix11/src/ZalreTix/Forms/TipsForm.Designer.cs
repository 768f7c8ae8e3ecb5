namespace ZalreTix.Forms
{
    partial class TipsForm
    {
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.CheckBox displayAtStartCB;
        private System.Windows.Forms.Button closeWBtn;
        private System.Windows.Forms.Panel panel1;
        private Com.EltaNex.Common.UI.SkinnablePanel skinnablePanel1;
        private System.Windows.Forms.RichTextBox contentRTB;
        private Com.EltaNex.Common.UI.SkinnablePanel skinnablePanel2;
        private System.Windows.Forms.Label subjLbl;
        private System.Windows.Forms.ListBox tipsLB;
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
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.skinnablePanel2 = new Com.EltaNex.Common.UI.SkinnablePanel();
            this.tipsLB = new System.Windows.Forms.ListBox();
            this.subjLbl = new System.Windows.Forms.Label();
            this.skinnablePanel1 = new Com.EltaNex.Common.UI.SkinnablePanel();
            this.contentRTB = new System.Windows.Forms.RichTextBox();
            this.displayAtStartCB = new System.Windows.Forms.CheckBox();
            this.closeWBtn = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.skinnablePanel2.SuspendLayout();
            this.skinnablePanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(5, 5);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.skinnablePanel2);
            this.splitContainer1.Panel1.Controls.Add(this.subjLbl);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.skinnablePanel1);
            this.splitContainer1.Size = new System.Drawing.Size(709, 399);
            this.splitContainer1.SplitterDistance = 186;
            this.splitContainer1.TabIndex = 1;
            // 
            // skinnablePanel2
            // 
            this.skinnablePanel2.BackColor = System.Drawing.Color.White;
            this.skinnablePanel2.BorderColor = System.Drawing.Color.Gray;
            this.skinnablePanel2.Controls.Add(this.tipsLB);
            this.skinnablePanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.skinnablePanel2.Location = new System.Drawing.Point(0, 23);
            this.skinnablePanel2.Name = "skinnablePanel2";
            this.skinnablePanel2.Padding = new System.Windows.Forms.Padding(3);
            this.skinnablePanel2.Size = new System.Drawing.Size(186, 376);
            this.skinnablePanel2.TabIndex = 7;
            // 
            // tipsLB
            // 
            this.tipsLB.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tipsLB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tipsLB.FormattingEnabled = true;
            this.tipsLB.Location = new System.Drawing.Point(3, 3);
            this.tipsLB.Margin = new System.Windows.Forms.Padding(0);
            this.tipsLB.Name = "tipsLB";
            this.tipsLB.Size = new System.Drawing.Size(180, 364);
            this.tipsLB.TabIndex = 8;
            this.tipsLB.SelectedIndexChanged += new System.EventHandler(this.tipsLB_SelectedIndexChanged);
            // 
            // subjLbl
            // 
            this.subjLbl.AutoEllipsis = true;
            this.subjLbl.Dock = System.Windows.Forms.DockStyle.Top;
            this.subjLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.subjLbl.Location = new System.Drawing.Point(0, 0);
            this.subjLbl.Name = "subjLbl";
            this.subjLbl.Size = new System.Drawing.Size(186, 23);
            this.subjLbl.TabIndex = 6;
            this.subjLbl.Text = "Label.Tips.Subject";
            this.subjLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // skinnablePanel1
            // 
            this.skinnablePanel1.BackColor = System.Drawing.Color.White;
            this.skinnablePanel1.BorderColor = System.Drawing.Color.Gray;
            this.skinnablePanel1.Controls.Add(this.contentRTB);
            this.skinnablePanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.skinnablePanel1.Location = new System.Drawing.Point(0, 0);
            this.skinnablePanel1.Name = "skinnablePanel1";
            this.skinnablePanel1.Padding = new System.Windows.Forms.Padding(3);
            this.skinnablePanel1.Size = new System.Drawing.Size(519, 399);
            this.skinnablePanel1.TabIndex = 0;
            // 
            // contentRTB
            // 
            this.contentRTB.BackColor = System.Drawing.Color.White;
            this.contentRTB.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.contentRTB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentRTB.Location = new System.Drawing.Point(3, 3);
            this.contentRTB.Name = "contentRTB";
            this.contentRTB.ReadOnly = true;
            this.contentRTB.Size = new System.Drawing.Size(513, 393);
            this.contentRTB.TabIndex = 3;
            this.contentRTB.TabStop = false;
            this.contentRTB.Text = "";
            // 
            // displayAtStartCB
            // 
            this.displayAtStartCB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.displayAtStartCB.AutoSize = true;
            this.displayAtStartCB.Location = new System.Drawing.Point(3, 9);
            this.displayAtStartCB.Name = "displayAtStartCB";
            this.displayAtStartCB.Size = new System.Drawing.Size(121, 17);
            this.displayAtStartCB.TabIndex = 5;
            this.displayAtStartCB.Text = "Label.DisplayAtStart";
            this.displayAtStartCB.UseVisualStyleBackColor = true;
            this.displayAtStartCB.CheckedChanged += new System.EventHandler(this.displayAtStartCB_CheckedChanged);
            // 
            // closeWBtn
            // 
            this.closeWBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeWBtn.Location = new System.Drawing.Point(599, 5);
            this.closeWBtn.Margin = new System.Windows.Forms.Padding(0);
            this.closeWBtn.Name = "closeWBtn";
            this.closeWBtn.Size = new System.Drawing.Size(110, 24);
            this.closeWBtn.TabIndex = 1;
            this.closeWBtn.Text = "Button.Close";
            this.closeWBtn.UseVisualStyleBackColor = true;
            this.closeWBtn.Click += new System.EventHandler(this.closeWBtn_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.closeWBtn);
            this.panel1.Controls.Add(this.displayAtStartCB);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(5, 404);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.panel1.Size = new System.Drawing.Size(709, 36);
            this.panel1.TabIndex = 0;
            // 
            // TipsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(719, 440);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel1);
            this.Name = "TipsForm";
            this.Padding = new System.Windows.Forms.Padding(5, 5, 5, 0);
            this.Text = "Title.Form.Tips";
            this.Load += new System.EventHandler(this.TipsForm_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.skinnablePanel2.ResumeLayout(false);
            this.skinnablePanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
