using System;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Global;
using ZalreTix.Remote.Server;
using ZalreTix.Client.PM;

namespace ZalreTix.Forms.Configuration
{
	public partial class ConfigExtensionPlugin
	{
		
		private System.ComponentModel.IContainer components = null;
		/// <summary> 
		/// Clean up all resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#region Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.chkOpenOffice = new System.Windows.Forms.RadioButton();
			this.chkMOffice = new System.Windows.Forms.RadioButton();
			this.lblOOffice = new System.Windows.Forms.Label();
			this.lblMOffice = new System.Windows.Forms.Label();
			this.btnExtDelete = new System.Windows.Forms.Button();
			this.btnExtAdd = new System.Windows.Forms.Button();
			this.lstExtension = new System.Windows.Forms.ListBox();
			this.AcceptBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.OKBtn = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.chkOpenOffice);
			this.groupBox1.Controls.Add(this.chkMOffice);
			this.groupBox1.Controls.Add(this.lblOOffice);
			this.groupBox1.Controls.Add(this.lblMOffice);
			this.groupBox1.Location = new System.Drawing.Point(6, 257);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(262, 81);
			this.groupBox1.TabIndex = 15;
			this.groupBox1.TabStop = false;
			this.groupBox1.Tag = "";
			// 
			// chkOpenOffice
			// 
			this.chkOpenOffice.AutoSize = true;
			this.chkOpenOffice.Location = new System.Drawing.Point(6, 54);
			this.chkOpenOffice.Name = "chkOpenOffice";
			this.chkOpenOffice.Size = new System.Drawing.Size(82, 17);
			this.chkOpenOffice.TabIndex = 5;
			this.chkOpenOffice.TabStop = true;
			this.chkOpenOffice.Text = "Open Office";
			this.chkOpenOffice.UseVisualStyleBackColor = true;
			// 
			// chkMOffice
			// 
			this.chkMOffice.AutoSize = true;
			this.chkMOffice.Location = new System.Drawing.Point(6, 19);
			this.chkMOffice.Name = "chkMOffice";
			this.chkMOffice.Size = new System.Drawing.Size(99, 17);
			this.chkMOffice.TabIndex = 4;
			this.chkMOffice.TabStop = true;
			this.chkMOffice.Text = "Microsoft Office";
			this.chkMOffice.UseVisualStyleBackColor = true;
			// 
			// lblOOffice
			// 
			this.lblOOffice.AutoSize = true;
			this.lblOOffice.ForeColor = System.Drawing.Color.Red;
			this.lblOOffice.Location = new System.Drawing.Point(117, 56);
			this.lblOOffice.Name = "lblOOffice";
			this.lblOOffice.Size = new System.Drawing.Size(16, 13);
			this.lblOOffice.TabIndex = 3;
			this.lblOOffice.Text = "...";
			// 
			// lblMOffice
			// 
			this.lblMOffice.AutoSize = true;
			this.lblMOffice.ForeColor = System.Drawing.Color.Red;
			this.lblMOffice.Location = new System.Drawing.Point(117, 21);
			this.lblMOffice.Name = "lblMOffice";
			this.lblMOffice.Size = new System.Drawing.Size(16, 13);
			this.lblMOffice.TabIndex = 2;
			this.lblMOffice.Text = "...";
			// 
			// btnExtDelete
			// 
			this.btnExtDelete.Location = new System.Drawing.Point(144, 87);
			this.btnExtDelete.Name = "btnExtDelete";
			this.btnExtDelete.Size = new System.Drawing.Size(99, 23);
			this.btnExtDelete.TabIndex = 14;
			this.btnExtDelete.Text = "Button.Delete";
			this.btnExtDelete.UseVisualStyleBackColor = true;
			this.btnExtDelete.Click += new System.EventHandler(this.btnExtDelete_Click);
			// 
			// btnExtAdd
			// 
			this.btnExtAdd.Location = new System.Drawing.Point(144, 43);
			this.btnExtAdd.Name = "btnExtAdd";
			this.btnExtAdd.Size = new System.Drawing.Size(99, 23);
			this.btnExtAdd.TabIndex = 13;
			this.btnExtAdd.Text = "Button.FindAdd";
			this.btnExtAdd.UseVisualStyleBackColor = true;
			this.btnExtAdd.Click += new System.EventHandler(this.btnExtAdd_Click);
			// 
			// lstExtension
			// 
			this.lstExtension.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lstExtension.FormattingEnabled = true;
			this.lstExtension.ItemHeight = 16;
			this.lstExtension.Location = new System.Drawing.Point(6, 45);
			this.lstExtension.Name = "lstExtension";
			this.lstExtension.Size = new System.Drawing.Size(120, 148);
			this.lstExtension.TabIndex = 12;
			this.lstExtension.SelectedIndexChanged += new System.EventHandler(this.lstExtension_SelectedIndexChanged);
			// 
			// AcceptBtn
			// 
			this.AcceptBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.AcceptBtn.Enabled = false;
			this.AcceptBtn.Location = new System.Drawing.Point(235, 394);
			this.AcceptBtn.Name = "AcceptBtn";
			this.AcceptBtn.Size = new System.Drawing.Size(99, 24);
			this.AcceptBtn.TabIndex = 10;
			this.AcceptBtn.Text = "Button.Save";
			this.AcceptBtn.UseVisualStyleBackColor = true;
			this.AcceptBtn.Click += new System.EventHandler(this.AcceptBtn_Click);
			// 
			// CancelBtn
			// 
			this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.CancelBtn.Location = new System.Drawing.Point(128, 394);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(99, 24);
			this.CancelBtn.TabIndex = 9;
			this.CancelBtn.Text = "Button.Cancel";
			this.CancelBtn.UseVisualStyleBackColor = true;
			this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
			// 
			// OKBtn
			// 
			this.OKBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.OKBtn.Location = new System.Drawing.Point(21, 394);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(99, 24);
			this.OKBtn.TabIndex = 8;
			this.OKBtn.Text = "Button.OK";
			this.OKBtn.UseVisualStyleBackColor = true;
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.Location = new System.Drawing.Point(3, 221);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(338, 33);
			this.label2.TabIndex = 17;
			this.label2.Text = "Label.MergingProgram";
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.BackColor = System.Drawing.SystemColors.Control;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(3, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(338, 33);
			this.label1.TabIndex = 18;
			this.label1.Text = "Label.TextExtension";
			// 
			// ConfigExtensionPlugin
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnExtDelete);
			this.Controls.Add(this.btnExtAdd);
			this.Controls.Add(this.lstExtension);
			this.Controls.Add(this.AcceptBtn);
			this.Controls.Add(this.CancelBtn);
			this.Controls.Add(this.OKBtn);
			this.Name = "ConfigExtensionPlugin";
			this.Size = new System.Drawing.Size(350, 421);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			
		}
		
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton chkOpenOffice;
		private System.Windows.Forms.RadioButton chkMOffice;
		private System.Windows.Forms.Label lblOOffice;
		private System.Windows.Forms.Label lblMOffice;
		private System.Windows.Forms.Button btnExtDelete;
		private System.Windows.Forms.Button btnExtAdd;
		private System.Windows.Forms.ListBox lstExtension;
		private System.Windows.Forms.Button AcceptBtn;
		private System.Windows.Forms.Button CancelBtn;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		#endregion
	}
	
}
