namespace UILogic.Permissions
{
    partial class AccessRightUI2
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pictMoreInfo = new System.Windows.Forms.PictureBox();
            this.BTNUp = new System.Windows.Forms.Button();
            this.BTNDown = new System.Windows.Forms.Button();
            this.DataGVCustom = new System.Windows.Forms.DataGridView();
            this.DataGVDefaultRight = new System.Windows.Forms.DataGridView();
            this.DataGVDefault = new System.Windows.Forms.DataGridView();
            this.btn_Back = new System.Windows.Forms.Button();
            this.BTNModify = new System.Windows.Forms.Button();
            this.pictBuyIt = new System.Windows.Forms.PictureBox();
            this.customPanel1 = new CustomUIControls.CustomPanel();
            this.dirPane = new CustomUIControls.CustomPanel();
            ((System.ComponentModel.ISupportInitialize)(this.pictMoreInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGVCustom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGVDefaultRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGVDefault)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBuyIt)).BeginInit();
            this.SuspendLayout();
            // 
            // pictMoreInfo
            // 
            this.pictMoreInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictMoreInfo.BackColor = System.Drawing.Color.Black;
            this.pictMoreInfo.Location = new System.Drawing.Point(289, 282);
            this.pictMoreInfo.Name = "pictMoreInfo";
            this.pictMoreInfo.Size = new System.Drawing.Size(183, 25);
            this.pictMoreInfo.TabIndex = 49;
            this.pictMoreInfo.TabStop = false;
            this.pictMoreInfo.Visible = false;
            this.pictMoreInfo.MouseLeave += new System.EventHandler(this.pict_Leave);
            this.pictMoreInfo.Click += new System.EventHandler(this.pict_Click);
            this.pictMoreInfo.MouseHover += new System.EventHandler(this.pict_hover);
            // 
            // BTNUp
            // 
            this.BTNUp.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.BTNUp.BackColor = System.Drawing.SystemColors.Control;
            this.BTNUp.Location = new System.Drawing.Point(236, 146);
            this.BTNUp.Name = "BTNUp";
            this.BTNUp.Size = new System.Drawing.Size(50, 25);
            this.BTNUp.TabIndex = 47;
            this.BTNUp.UseVisualStyleBackColor = true;
            this.BTNUp.Click += new System.EventHandler(this.BTNUp_Click);
            // 
            // BTNDown
            // 
            this.BTNDown.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.BTNDown.BackColor = System.Drawing.SystemColors.Control;
            this.BTNDown.Location = new System.Drawing.Point(186, 146);
            this.BTNDown.Name = "BTNDown";
            this.BTNDown.Size = new System.Drawing.Size(50, 25);
            this.BTNDown.TabIndex = 46;
            this.BTNDown.UseVisualStyleBackColor = true;
            this.BTNDown.Click += new System.EventHandler(this.BTNDown_Click);
            // 
            // DataGVCustom
            // 
            this.DataGVCustom.AllowDrop = true;
            this.DataGVCustom.AllowUserToAddRows = false;
            this.DataGVCustom.AllowUserToDeleteRows = false;
            this.DataGVCustom.AllowUserToResizeColumns = false;
            this.DataGVCustom.AllowUserToResizeRows = false;
            this.DataGVCustom.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DataGVCustom.BackgroundColor = System.Drawing.Color.White;
            this.DataGVCustom.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.DataGVCustom.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGVCustom.Location = new System.Drawing.Point(0, 198);
            this.DataGVCustom.Name = "DataGVCustom";
            this.DataGVCustom.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.DataGVCustom.RowHeadersVisible = false;
            this.DataGVCustom.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.DataGVCustom.Size = new System.Drawing.Size(472, 77);
            this.DataGVCustom.TabIndex = 45;
            // 
            // DataGVDefaultRight
            // 
            this.DataGVDefaultRight.AllowUserToAddRows = false;
            this.DataGVDefaultRight.AllowUserToDeleteRows = false;
            this.DataGVDefaultRight.AllowUserToResizeColumns = false;
            this.DataGVDefaultRight.AllowUserToResizeRows = false;
            this.DataGVDefaultRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DataGVDefaultRight.BackgroundColor = System.Drawing.Color.White;
            this.DataGVDefaultRight.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.DataGVDefaultRight.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGVDefaultRight.Location = new System.Drawing.Point(291, 27);
            this.DataGVDefaultRight.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.DataGVDefaultRight.Name = "DataGVDefaultRight";
            this.DataGVDefaultRight.RowHeadersVisible = false;
            this.DataGVDefaultRight.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.DataGVDefaultRight.Size = new System.Drawing.Size(181, 108);
            this.DataGVDefaultRight.TabIndex = 44;
            // 
            // DataGVDefault
            // 
            this.DataGVDefault.AllowDrop = true;
            this.DataGVDefault.AllowUserToAddRows = false;
            this.DataGVDefault.AllowUserToDeleteRows = false;
            this.DataGVDefault.AllowUserToResizeColumns = false;
            this.DataGVDefault.AllowUserToResizeRows = false;
            this.DataGVDefault.BackgroundColor = System.Drawing.Color.White;
            this.DataGVDefault.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.DataGVDefault.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGVDefault.Location = new System.Drawing.Point(0, 27);
            this.DataGVDefault.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.DataGVDefault.Name = "DataGVDefault";
            this.DataGVDefault.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.DataGVDefault.RowHeadersVisible = false;
            this.DataGVDefault.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.DataGVDefault.Size = new System.Drawing.Size(237, 108);
            this.DataGVDefault.TabIndex = 41;
            this.DataGVDefault.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.DataGVDefault_RowsAdded);
            this.DataGVDefault.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.DataGVDefault_RowsRemoved);
            // 
            // btn_Back
            // 
            this.btn_Back.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_Back.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Back.Location = new System.Drawing.Point(10, 283);
            this.btn_Back.Name = "btn_Back";
            this.btn_Back.Size = new System.Drawing.Size(140, 24);
            this.btn_Back.TabIndex = 40;
            this.btn_Back.Text = "Menu.Back.Document";
            this.btn_Back.UseVisualStyleBackColor = true;
            this.btn_Back.Click += new System.EventHandler(this.btn_Back_Click);
            // 
            // BTNModify
            // 
            this.BTNModify.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.BTNModify.BackColor = System.Drawing.SystemColors.Control;
            this.BTNModify.Location = new System.Drawing.Point(168, 283);
            this.BTNModify.Name = "BTNModify";
            this.BTNModify.Size = new System.Drawing.Size(140, 24);
            this.BTNModify.TabIndex = 39;
            this.BTNModify.Text = "Button.Save";
            this.BTNModify.UseVisualStyleBackColor = true;
            this.BTNModify.Click += new System.EventHandler(this.BTNModify_Click);
            // 
            // pictBuyIt
            // 
            this.pictBuyIt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictBuyIt.BackColor = System.Drawing.Color.Black;
            this.pictBuyIt.Location = new System.Drawing.Point(165, 281);
            this.pictBuyIt.Name = "pictBuyIt";
            this.pictBuyIt.Size = new System.Drawing.Size(106, 25);
            this.pictBuyIt.TabIndex = 50;
            this.pictBuyIt.TabStop = false;
            this.pictBuyIt.Visible = false;
            this.pictBuyIt.MouseLeave += new System.EventHandler(this.pict_Leave);
            this.pictBuyIt.Click += new System.EventHandler(this.pict_Click);
            this.pictBuyIt.MouseHover += new System.EventHandler(this.pict_hover);
            // 
            // customPanel1
            // 
            this.customPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.customPanel1.BackColor = System.Drawing.Color.White;
            this.customPanel1.BorderColor = System.Drawing.Color.Silver;
            this.customPanel1.BorderWidth = 0;
            this.customPanel1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.customPanel1.Location = new System.Drawing.Point(0, 4);
            this.customPanel1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.customPanel1.Name = "customPanel1";
            this.customPanel1.Size = new System.Drawing.Size(472, 135);
            this.customPanel1.TabIndex = 43;
            this.customPanel1.TabStop = false;
            this.customPanel1.Text = "Title.Default.Right";
            this.customPanel1.TitleBackColor = System.Drawing.Color.White;
            this.customPanel1.TitleBarHeight = 25;
            this.customPanel1.TitleFont = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold);
            this.customPanel1.TitleFontColor = System.Drawing.Color.FromArgb(((int)(((byte)(52)))), ((int)(((byte)(75)))), ((int)(((byte)(163)))));
            this.customPanel1.TitleGradientEndColor = System.Drawing.Color.White;
            this.customPanel1.TitleGradientOffset = 1F;
            this.customPanel1.TitlePadding = new System.Windows.Forms.Padding(0);
            this.customPanel1.TitleRadius = 7;
            this.customPanel1.TitleShown = true;
            // 
            // dirPane
            // 
            this.dirPane.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dirPane.BackColor = System.Drawing.Color.White;
            this.dirPane.BorderColor = System.Drawing.Color.Empty;
            this.dirPane.BorderWidth = 0;
            this.dirPane.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.dirPane.Location = new System.Drawing.Point(0, 174);
            this.dirPane.Name = "dirPane";
            this.dirPane.Size = new System.Drawing.Size(472, 130);
            this.dirPane.TabIndex = 42;
            this.dirPane.TabStop = false;
            this.dirPane.Text = "Title.Custom.Right";
            this.dirPane.TitleBackColor = System.Drawing.Color.White;
            this.dirPane.TitleBarHeight = 25;
            this.dirPane.TitleFont = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold);
            this.dirPane.TitleFontColor = System.Drawing.Color.FromArgb(((int)(((byte)(52)))), ((int)(((byte)(75)))), ((int)(((byte)(163)))));
            this.dirPane.TitleGradientEndColor = System.Drawing.Color.White;
            this.dirPane.TitleGradientOffset = 1F;
            this.dirPane.TitlePadding = new System.Windows.Forms.Padding(0);
            this.dirPane.TitleRadius = 7;
            this.dirPane.TitleShown = true;
            // 
            // AccessRightUI2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pictBuyIt);
            this.Controls.Add(this.pictMoreInfo);
            this.Controls.Add(this.BTNUp);
            this.Controls.Add(this.BTNDown);
            this.Controls.Add(this.DataGVCustom);
            this.Controls.Add(this.DataGVDefaultRight);
            this.Controls.Add(this.DataGVDefault);
            this.Controls.Add(this.customPanel1);
            this.Controls.Add(this.dirPane);
            this.Controls.Add(this.btn_Back);
            this.Controls.Add(this.BTNModify);
            this.Name = "AccessRightUI2";
            this.Size = new System.Drawing.Size(472, 314);
            this.Load += new System.EventHandler(this.AccessRightUI2_Load);
            this.SizeChanged += new System.EventHandler(this.AccessRightUI2_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.pictMoreInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGVCustom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGVDefaultRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DataGVDefault)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBuyIt)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox pictMoreInfo;
        private System.Windows.Forms.Button BTNUp;
        private System.Windows.Forms.Button BTNDown;
        private System.Windows.Forms.DataGridView DataGVCustom;
        private System.Windows.Forms.DataGridView DataGVDefaultRight;
        private System.Windows.Forms.DataGridView DataGVDefault;
        private CustomUIControls.CustomPanel customPanel1;
        private CustomUIControls.CustomPanel dirPane;
        private System.Windows.Forms.Button btn_Back;
        private System.Windows.Forms.Button BTNModify;
        private System.Windows.Forms.PictureBox pictBuyIt;
    }
}
