namespace ZalreTix1_1.Configuration
{
	partial class SettingUI
	{
		/// <summary>
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		/// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur de composants

		/// <summary> 
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabSettingUI = new System.Windows.Forms.TabControl();
			this.tabArchive = new System.Windows.Forms.TabPage();
			this.cboArchive = new System.Windows.Forms.ComboBox();
			this.lblArchiveErrorLabel = new System.Windows.Forms.Label();
			this.txtArchivePeriod = new System.Windows.Forms.TextBox();
			this.chkPeriodArchive = new System.Windows.Forms.CheckBox();
			this.chkEnableAutoArchive = new System.Windows.Forms.CheckBox();
			this.chkArchiveStartUp = new System.Windows.Forms.CheckBox();
			this.btnFindArchiveDirectory = new System.Windows.Forms.Button();
			this.txtArchiveDirectory = new System.Windows.Forms.TextBox();
			this.lblArchiveDirectory = new System.Windows.Forms.Label();
			this.btnArchiveNow = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.tabSettingUI.SuspendLayout();
			this.tabArchive.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabSettingUI
			// 
			this.tabSettingUI.Controls.Add(this.tabArchive);
			this.tabSettingUI.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabSettingUI.Location = new System.Drawing.Point(0, 0);
			this.tabSettingUI.Name = "tabSettingUI";
			this.tabSettingUI.SelectedIndex = 0;
			this.tabSettingUI.Size = new System.Drawing.Size(380, 460);
			this.tabSettingUI.TabIndex = 4;
			this.tabSettingUI.SelectedIndexChanged += new System.EventHandler(this.FillUIPlugin);
			// 
			// tabArchive
			// 
			this.tabArchive.Controls.Add(this.cboArchive);
			this.tabArchive.Controls.Add(this.lblArchiveErrorLabel);
			this.tabArchive.Controls.Add(this.txtArchivePeriod);
			this.tabArchive.Controls.Add(this.chkPeriodArchive);
			this.tabArchive.Controls.Add(this.chkEnableAutoArchive);
			this.tabArchive.Controls.Add(this.chkArchiveStartUp);
			this.tabArchive.Controls.Add(this.btnFindArchiveDirectory);
			this.tabArchive.Controls.Add(this.txtArchiveDirectory);
			this.tabArchive.Controls.Add(this.lblArchiveDirectory);
			this.tabArchive.Controls.Add(this.btnArchiveNow);
			this.tabArchive.Controls.Add(this.button3);
			this.tabArchive.Controls.Add(this.button2);
			this.tabArchive.Controls.Add(this.button1);
			this.tabArchive.Location = new System.Drawing.Point(4, 22);
			this.tabArchive.Name = "tabArchive";
			this.tabArchive.Size = new System.Drawing.Size(372, 434);
			this.tabArchive.TabIndex = 3;
			this.tabArchive.Text = "Menu.Archive";
			this.tabArchive.UseVisualStyleBackColor = true;
			// 
			// cboArchive
			// 
			this.cboArchive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboArchive.FormattingEnabled = true;
			this.cboArchive.Location = new System.Drawing.Point(179, 220);
			this.cboArchive.Name = "cboArchive";
			this.cboArchive.Size = new System.Drawing.Size(121, 21);
			this.cboArchive.TabIndex = 3;
			this.cboArchive.Visible = false;
			// 
			// lblArchiveErrorLabel
			// 
			this.lblArchiveErrorLabel.AutoSize = true;
			this.lblArchiveErrorLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblArchiveErrorLabel.ForeColor = System.Drawing.Color.Red;
			this.lblArchiveErrorLabel.Location = new System.Drawing.Point(3, 281);
			this.lblArchiveErrorLabel.Name = "lblArchiveErrorLabel";
			this.lblArchiveErrorLabel.Size = new System.Drawing.Size(65, 13);
			this.lblArchiveErrorLabel.TabIndex = 10;
			this.lblArchiveErrorLabel.Text = "ErrorLabel";
			// 
			// txtArchivePeriod
			// 
			this.txtArchivePeriod.Location = new System.Drawing.Point(104, 220);
			this.txtArchivePeriod.MaxLength = 2;
			this.txtArchivePeriod.Name = "txtArchivePeriod";
			this.txtArchivePeriod.Size = new System.Drawing.Size(54, 20);
			this.txtArchivePeriod.TabIndex = 2;
			this.txtArchivePeriod.Visible = false;
			// 
			// chkPeriodArchive
			// 
			this.chkPeriodArchive.AutoSize = true;
			this.chkPeriodArchive.Location = new System.Drawing.Point(21, 198);
			this.chkPeriodArchive.Name = "chkPeriodArchive";
			this.chkPeriodArchive.Size = new System.Drawing.Size(138, 17);
			this.chkPeriodArchive.TabIndex = 1;
			this.chkPeriodArchive.Text = "Message.ArchivePeriod";
			this.chkPeriodArchive.UseVisualStyleBackColor = true;
			this.chkPeriodArchive.Visible = false;
			// 
			// chkEnableAutoArchive
			// 
			this.chkEnableAutoArchive.AutoSize = true;
			this.chkEnableAutoArchive.Location = new System.Drawing.Point(21, 140);
			this.chkEnableAutoArchive.Name = "chkEnableAutoArchive";
			this.chkEnableAutoArchive.Size = new System.Drawing.Size(146, 17);
			this.chkEnableAutoArchive.TabIndex = 7;
			this.chkEnableAutoArchive.Text = "Label.EnableAutoArchive";
			this.chkEnableAutoArchive.UseVisualStyleBackColor = true;
			this.chkEnableAutoArchive.CheckedChanged += new System.EventHandler(this.chkEnableAutoArchive_CheckedChanged);
			// 
			// chkArchiveStartUp
			// 
			this.chkArchiveStartUp.AutoSize = true;
			this.chkArchiveStartUp.Location = new System.Drawing.Point(21, 169);
			this.chkArchiveStartUp.Name = "chkArchiveStartUp";
			this.chkArchiveStartUp.Size = new System.Drawing.Size(101, 17);
			this.chkArchiveStartUp.TabIndex = 0;
			this.chkArchiveStartUp.Text = "Label.AtStartUp";
			this.chkArchiveStartUp.UseVisualStyleBackColor = true;
			this.chkArchiveStartUp.CheckedChanged += new System.EventHandler(this.chkArchiveStartUp_CheckedChanged);
			// 
			// btnFindArchiveDirectory
			// 
			this.btnFindArchiveDirectory.Location = new System.Drawing.Point(293, 44);
			this.btnFindArchiveDirectory.Name = "btnFindArchiveDirectory";
			this.btnFindArchiveDirectory.Size = new System.Drawing.Size(45, 23);
			this.btnFindArchiveDirectory.TabIndex = 6;
			this.btnFindArchiveDirectory.Text = "...";
			this.btnFindArchiveDirectory.UseVisualStyleBackColor = true;
			this.btnFindArchiveDirectory.Click += new System.EventHandler(this.btnFindArchiveDirectory_Click);
			// 
			// txtArchiveDirectory
			// 
			this.txtArchiveDirectory.Location = new System.Drawing.Point(21, 45);
			this.txtArchiveDirectory.Name = "txtArchiveDirectory";
			this.txtArchiveDirectory.ReadOnly = true;
			this.txtArchiveDirectory.Size = new System.Drawing.Size(249, 20);
			this.txtArchiveDirectory.TabIndex = 5;
			this.txtArchiveDirectory.TextChanged += new System.EventHandler(this.txtArchiveDirectory_TextChanged);
			// 
			// lblArchiveDirectory
			// 
			this.lblArchiveDirectory.AutoSize = true;
			this.lblArchiveDirectory.Location = new System.Drawing.Point(18, 15);
			this.lblArchiveDirectory.Name = "lblArchiveDirectory";
			this.lblArchiveDirectory.Size = new System.Drawing.Size(114, 13);
			this.lblArchiveDirectory.TabIndex = 4;
			this.lblArchiveDirectory.Text = "Label.ArchiveDirectory";
			// 
			// btnArchiveNow
			// 
			this.btnArchiveNow.Location = new System.Drawing.Point(21, 98);
			this.btnArchiveNow.Name = "btnArchiveNow";
			this.btnArchiveNow.Size = new System.Drawing.Size(75, 23);
			this.btnArchiveNow.TabIndex = 3;
			this.btnArchiveNow.Text = "Menu.Archive";
			this.btnArchiveNow.UseVisualStyleBackColor = true;
			this.btnArchiveNow.Click += new System.EventHandler(this.btnArchiveNow_Click);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(239, 348);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(99, 23);
			this.button3.TabIndex = 2;
			this.button3.Text = "Button.Accept";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(130, 348);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(99, 23);
			this.button2.TabIndex = 1;
			this.button2.Text = "Button.Cancel";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(21, 348);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(99, 23);
			this.button1.TabIndex = 0;
			this.button1.Text = "Button.OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// SettingUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabSettingUI);
			this.Name = "SettingUI";
			this.Size = new System.Drawing.Size(380, 460);
			this.Load += new System.EventHandler(this.SettingUI_Load);
			this.tabSettingUI.ResumeLayout(false);
			this.tabArchive.ResumeLayout(false);
			this.tabArchive.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private Com.EltaNex.Applications.Configuration.ArchiveConfigManager archiveConfigManager;
		private System.Windows.Forms.TabControl tabSettingUI;
		private System.Windows.Forms.TabPage tabArchive;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button btnFindArchiveDirectory;
		private System.Windows.Forms.TextBox txtArchiveDirectory;
		private System.Windows.Forms.Label lblArchiveDirectory;
		private System.Windows.Forms.Button btnArchiveNow;
		private System.Windows.Forms.CheckBox chkEnableAutoArchive;
		private System.Windows.Forms.Label lblArchiveErrorLabel;
		private System.Windows.Forms.CheckBox chkArchiveStartUp;
		private System.Windows.Forms.CheckBox chkPeriodArchive;
		private System.Windows.Forms.TextBox txtArchivePeriod;
		private System.Windows.Forms.ComboBox cboArchive;
	}
}
