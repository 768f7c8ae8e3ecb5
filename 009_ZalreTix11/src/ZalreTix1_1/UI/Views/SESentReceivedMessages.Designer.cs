namespace ZalreTix1_1.UI.Views {
    partial class SESentReceivedMessages {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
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
            this.components = new System.ComponentModel.Container();
            this.multiPageTabControl1 = new CustomUIControls.MultiPageTabControl();
            this.tabList = new System.Windows.Forms.TabPage();
            this.navigationView = new SENavigationView();
            this.tabeDetail = new System.Windows.Forms.TabPage();
            this.lblMessage = new System.Windows.Forms.TextBox();
            this.emptyContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnBack = new System.Windows.Forms.Button();
            this.pnlDetail = new CustomUIControls.CustomPanel();
            this.multiPageTabControl1.SuspendLayout();
            this.tabList.SuspendLayout();
            this.tabeDetail.SuspendLayout();
            this.SuspendLayout();
            // 
            // multiPageTabControl1
            // 
            this.multiPageTabControl1.Controls.Add(this.tabList);
            this.multiPageTabControl1.Controls.Add(this.tabeDetail);
            this.multiPageTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multiPageTabControl1.Location = new System.Drawing.Point(0, 0);
            this.multiPageTabControl1.Margin = new System.Windows.Forms.Padding(0);
            this.multiPageTabControl1.Name = "multiPageTabControl1";
            this.multiPageTabControl1.Padding = new System.Drawing.Point(0, 0);
            this.multiPageTabControl1.SelectedIndex = 0;
            this.multiPageTabControl1.SimpleMode = true;
            this.multiPageTabControl1.Size = new System.Drawing.Size(506, 352);
            this.multiPageTabControl1.TabIndex = 0;
            // 
            // tabList
            // 
            this.tabList.Controls.Add(this.navigationView);
            this.tabList.Location = new System.Drawing.Point(4, 22);
            this.tabList.Margin = new System.Windows.Forms.Padding(0);
            this.tabList.Name = "tabList";
            this.tabList.Size = new System.Drawing.Size(498, 326);
            this.tabList.TabIndex = 0;
            this.tabList.Text = "tabPage1";
            this.tabList.UseVisualStyleBackColor = true;
            // 
            // navigationView
            // 
            this.navigationView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.navigationView.CheckBoxes = false;
            this.navigationView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.navigationView.FullRowSelect = true;
            this.navigationView.Location = new System.Drawing.Point(0, 0);
            this.navigationView.Name = "navigationView";
            this.navigationView.Populated = false;
            this.navigationView.Properties = null;
            this.navigationView.Size = new System.Drawing.Size(498, 326);
            this.navigationView.TabIndex = 0;
            this.navigationView.LoadView += new System.EventHandler<Com.EltaNex.Common.UI.NextUI.LoadViewEventArgs>(this.navigationView_LoadView);
            // 
            // tabeDetail
            // 
            this.tabeDetail.BackColor = System.Drawing.Color.White;
            this.tabeDetail.Controls.Add(this.lblMessage);
            this.tabeDetail.Controls.Add(this.btnBack);
            this.tabeDetail.Controls.Add(this.pnlDetail);
            this.tabeDetail.Location = new System.Drawing.Point(4, 22);
            this.tabeDetail.Margin = new System.Windows.Forms.Padding(0);
            this.tabeDetail.Name = "tabeDetail";
            this.tabeDetail.Size = new System.Drawing.Size(498, 326);
            this.tabeDetail.TabIndex = 1;
            this.tabeDetail.Text = "tabPage2";
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblMessage.ContextMenuStrip = this.emptyContextMenu;
            this.lblMessage.Location = new System.Drawing.Point(23, 43);
            this.lblMessage.Multiline = true;
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(458, 253);
            this.lblMessage.TabIndex = 4;
            this.lblMessage.Text = "...";
            this.lblMessage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lblMessage_KeyDown);
            this.lblMessage.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lblMessage_KeyPress);
            // 
            // emptyContextMenu
            // 
            this.emptyContextMenu.Name = "emptyContextMenu";
            this.emptyContextMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // btnBack
            // 
            this.btnBack.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnBack.BackColor = System.Drawing.SystemColors.Control;
            this.btnBack.Location = new System.Drawing.Point(195, 300);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(109, 23);
            this.btnBack.TabIndex = 3;
            this.btnBack.Text = "Menu.Back.Document";
            this.btnBack.UseVisualStyleBackColor = false;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // pnlDetail
            // 
            this.pnlDetail.BorderColor = System.Drawing.Color.Black;
            this.pnlDetail.BorderWidth = 1;
            this.pnlDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDetail.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.pnlDetail.ForeColor = System.Drawing.Color.Black;
            this.pnlDetail.Location = new System.Drawing.Point(0, 0);
            this.pnlDetail.Margin = new System.Windows.Forms.Padding(0);
            this.pnlDetail.Name = "pnlDetail";
            this.pnlDetail.Size = new System.Drawing.Size(498, 326);
            this.pnlDetail.TabIndex = 1;
            this.pnlDetail.TabStop = false;
            this.pnlDetail.Text = "customPanel1";
            this.pnlDetail.TitleBackColor = System.Drawing.Color.White;
            this.pnlDetail.TitleBarHeight = 25;
            this.pnlDetail.TitleFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.pnlDetail.TitleFontColor = System.Drawing.Color.Black;
            this.pnlDetail.TitleGradientEndColor = System.Drawing.Color.White;
            this.pnlDetail.TitleGradientOffset = 1F;
            this.pnlDetail.TitlePadding = new System.Windows.Forms.Padding(0);
            this.pnlDetail.TitleRadius = 0;
            this.pnlDetail.TitleShown = true;
            // 
            // SESentReceivedMessages
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.multiPageTabControl1);
            this.Name = "SESentReceivedMessages";
            this.Size = new System.Drawing.Size(506, 352);
            this.multiPageTabControl1.ResumeLayout(false);
            this.tabList.ResumeLayout(false);
            this.tabeDetail.ResumeLayout(false);
            this.tabeDetail.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private CustomUIControls.MultiPageTabControl multiPageTabControl1;
        private System.Windows.Forms.TabPage tabList;
        private System.Windows.Forms.TabPage tabeDetail;
        private SENavigationView navigationView;
        private CustomUIControls.CustomPanel pnlDetail;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.TextBox lblMessage;
        private System.Windows.Forms.ContextMenuStrip emptyContextMenu;
    }
}
