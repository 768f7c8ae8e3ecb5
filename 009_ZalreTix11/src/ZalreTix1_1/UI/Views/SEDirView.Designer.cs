namespace ZalreTix1_1.UI.Views
{
    partial class SEDirView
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
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.lblContentValue = new System.Windows.Forms.Label();
            this.lblContent = new System.Windows.Forms.Label();
            this.lblSize = new System.Windows.Forms.Label();
            this.lblColSize = new System.Windows.Forms.Label();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnModifyRight = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtDirDesc = new System.Windows.Forms.TextBox();
            this.txtDirName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.accessRightUI1 = new UILogic.Permissions.AccessRightUI2();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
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
            this.msgPane.Size = new System.Drawing.Size(576, 452);
            this.msgPane.TabIndex = 3;
            this.msgPane.TabStop = false;
            this.msgPane.Text = "Title.CreateFolder";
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
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(0, 28);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(573, 421);
            this.tabControl1.TabIndex = 4;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.Color.White;
            this.tabPage1.Controls.Add(this.lblContentValue);
            this.tabPage1.Controls.Add(this.lblContent);
            this.tabPage1.Controls.Add(this.lblSize);
            this.tabPage1.Controls.Add(this.lblColSize);
            this.tabPage1.Controls.Add(this.btnBack);
            this.tabPage1.Controls.Add(this.btnModifyRight);
            this.tabPage1.Controls.Add(this.btnOK);
            this.tabPage1.Controls.Add(this.txtDirDesc);
            this.tabPage1.Controls.Add(this.txtDirName);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.pictureBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(565, 395);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Title.General_Properties";
            // 
            // lblContentValue
            // 
            this.lblContentValue.AutoSize = true;
            this.lblContentValue.Location = new System.Drawing.Point(179, 166);
            this.lblContentValue.Name = "lblContentValue";
            this.lblContentValue.Size = new System.Drawing.Size(0, 13);
            this.lblContentValue.TabIndex = 12;
            // 
            // lblContent
            // 
            this.lblContent.AutoSize = true;
            this.lblContent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblContent.Location = new System.Drawing.Point(86, 163);
            this.lblContent.Name = "lblContent";
            this.lblContent.Size = new System.Drawing.Size(75, 13);
            this.lblContent.TabIndex = 11;
            this.lblContent.Text = "File.Content";
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.Location = new System.Drawing.Point(179, 143);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(0, 13);
            this.lblSize.TabIndex = 10;
            // 
            // lblColSize
            // 
            this.lblColSize.AutoSize = true;
            this.lblColSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblColSize.Location = new System.Drawing.Point(86, 139);
            this.lblColSize.Name = "lblColSize";
            this.lblColSize.Size = new System.Drawing.Size(53, 13);
            this.lblColSize.TabIndex = 9;
            this.lblColSize.Text = "File.sum";
            // 
            // btnBack
            // 
            this.btnBack.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnBack.BackColor = System.Drawing.SystemColors.Control;
            this.btnBack.Location = new System.Drawing.Point(224, 364);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(113, 25);
            this.btnBack.TabIndex = 8;
            this.btnBack.Text = "Menu.Back.Document";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnModifyRight
            // 
            this.btnModifyRight.BackColor = System.Drawing.SystemColors.Control;
            this.btnModifyRight.Location = new System.Drawing.Point(298, 191);
            this.btnModifyRight.Name = "btnModifyRight";
            this.btnModifyRight.Size = new System.Drawing.Size(113, 25);
            this.btnModifyRight.TabIndex = 7;
            this.btnModifyRight.Text = "Modif.Rights";
            this.btnModifyRight.UseVisualStyleBackColor = true;
            this.btnModifyRight.Click += new System.EventHandler(this.btnModifyRight_Click);
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.SystemColors.Control;
            this.btnOK.Location = new System.Drawing.Point(164, 191);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(113, 25);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "button1";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // txtDirDesc
            // 
            this.txtDirDesc.Location = new System.Drawing.Point(182, 110);
            this.txtDirDesc.Name = "txtDirDesc";
            this.txtDirDesc.Size = new System.Drawing.Size(263, 20);
            this.txtDirDesc.TabIndex = 5;
            // 
            // txtDirName
            // 
            this.txtDirName.Location = new System.Drawing.Point(182, 84);
            this.txtDirName.Name = "txtDirName";
            this.txtDirName.Size = new System.Drawing.Size(263, 20);
            this.txtDirName.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(86, 114);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(87, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Label.DirDesc";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(86, 88);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(90, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Label.DirName";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(50, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(113, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Message.ModifyFolder";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(25, 34);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.accessRightUI1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(565, 395);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Title.Access_Rights";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // accessRightUI1
            // 
            this.accessRightUI1.BackColor = System.Drawing.Color.White;
            this.accessRightUI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.accessRightUI1.Enable = false;
            this.accessRightUI1.Location = new System.Drawing.Point(3, 3);
            this.accessRightUI1.Name = "accessRightUI1";
            this.accessRightUI1.Size = new System.Drawing.Size(559, 389);
            this.accessRightUI1.TabIndex = 0;
            this.accessRightUI1.Modify += new System.EventHandler<System.EventArgs>(this.accessRightUI1_Modify);
            this.accessRightUI1.Back += new System.EventHandler<System.EventArgs>(this.accessRightUI1_Back);
            // 
            // SEDirView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.msgPane);
            this.Name = "SEDirView";
            this.Size = new System.Drawing.Size(576, 452);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private CustomUIControls.CustomPanel msgPane;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox txtDirDesc;
        private System.Windows.Forms.TextBox txtDirName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnModifyRight;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TabPage tabPage2;
        private UILogic.Permissions.AccessRightUI2 accessRightUI1;
        private System.Windows.Forms.Label lblColSize;
        private System.Windows.Forms.Label lblSize;
        private System.Windows.Forms.Label lblContentValue;
        private System.Windows.Forms.Label lblContent;
    }
}
