using UpdaterAction;

namespace Com.DrareNor.Updater
{
    partial class TallaVikForm
    {
        private System.Windows.Forms.RichTextBox logTb;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button closeBtn;
        private System.Windows.Forms.GroupBox fileUpdGrp;
        private System.Windows.Forms.Button browseBtn;
        private System.Windows.Forms.TextBox updPath;
        private System.Windows.Forms.Label fileUpdLbl;
        private System.Windows.Forms.Button updateBtn;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox checkBox;
        private Downloader downloader;
        private System.Windows.Forms.OpenFileDialog openFileDialog;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TallaVikForm));
            this.logTb = new System.Windows.Forms.RichTextBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.closeBtn = new System.Windows.Forms.Button();
            this.fileUpdGrp = new System.Windows.Forms.GroupBox();
            this.checkBox = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.fileUpdLbl = new System.Windows.Forms.Label();
            this.updPath = new System.Windows.Forms.TextBox();
            this.browseBtn = new System.Windows.Forms.Button();
            this.updateBtn = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.downloader = new Downloader(this.components);
            this.fileUpdGrp.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // logTb
            // 
            this.logTb.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.logTb.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.logTb.Location = new System.Drawing.Point(12, 90);
            this.logTb.Name = "logTb";
            this.logTb.Size = new System.Drawing.Size(521, 121);
            this.logTb.TabIndex = 2;
            this.logTb.Text = "";
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(12, 217);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(521, 23);
            this.progressBar.TabIndex = 3;
            // 
            // closeBtn
            // 
            this.closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeBtn.Location = new System.Drawing.Point(401, 246);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(132, 23);
            this.closeBtn.TabIndex = 1;
            this.closeBtn.Text = "Button.Close";
            this.closeBtn.UseVisualStyleBackColor = true;
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // fileUpdGrp
            // 
            this.fileUpdGrp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.fileUpdGrp.Controls.Add(this.checkBox);
            this.fileUpdGrp.Controls.Add(this.panel1);
            this.fileUpdGrp.Controls.Add(this.updateBtn);
            this.fileUpdGrp.Location = new System.Drawing.Point(12, 9);
            this.fileUpdGrp.Name = "fileUpdGrp";
            this.fileUpdGrp.Size = new System.Drawing.Size(521, 75);
            this.fileUpdGrp.TabIndex = 0;
            this.fileUpdGrp.TabStop = false;
            // 
            // checkBox
            // 
            this.checkBox.AutoSize = true;
            this.checkBox.Checked = true;
            this.checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox.Location = new System.Drawing.Point(12, 19);
            this.checkBox.Name = "checkBox";
            this.checkBox.Size = new System.Drawing.Size(108, 17);
            this.checkBox.TabIndex = 1;
            this.checkBox.Text = "Label.UseDefault";
            this.checkBox.UseVisualStyleBackColor = true;
            this.checkBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.fileUpdLbl);
            this.panel1.Controls.Add(this.updPath);
            this.panel1.Controls.Add(this.browseBtn);
            this.panel1.Location = new System.Drawing.Point(2, 42);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(390, 29);
            this.panel1.TabIndex = 2;
            // 
            // fileUpdLbl
            // 
            this.fileUpdLbl.Location = new System.Drawing.Point(3, 3);
            this.fileUpdLbl.Name = "fileUpdLbl";
            this.fileUpdLbl.Size = new System.Drawing.Size(124, 20);
            this.fileUpdLbl.TabIndex = 0;
            this.fileUpdLbl.Text = "fileUpdLbl";
            this.fileUpdLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // updPath
            // 
            this.updPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.updPath.Location = new System.Drawing.Point(133, 4);
            this.updPath.Name = "updPath";
            this.updPath.Size = new System.Drawing.Size(164, 20);
            this.updPath.TabIndex = 0;
            this.updPath.TextChanged += new System.EventHandler(this.path_Change);
            this.updPath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.updPath_KeyDown);
            // 
            // browseBtn
            // 
            this.browseBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseBtn.Location = new System.Drawing.Point(299, 3);
            this.browseBtn.Name = "browseBtn";
            this.browseBtn.Size = new System.Drawing.Size(88, 24);
            this.browseBtn.TabIndex = 1;
            this.browseBtn.Text = "Button.Browse";
            this.browseBtn.Click += new System.EventHandler(this.browseBtn_Click);
            // 
            // updateBtn
            // 
            this.updateBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.updateBtn.Enabled = false;
            this.updateBtn.Location = new System.Drawing.Point(396, 46);
            this.updateBtn.Name = "updateBtn";
            this.updateBtn.Size = new System.Drawing.Size(120, 23);
            this.updateBtn.TabIndex = 2;
            this.updateBtn.Text = "Button.Update";
            this.updateBtn.Click += new System.EventHandler(this.updateBtn_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "*.update";
            this.openFileDialog.Filter = "SE Update Files|*.update";
            this.openFileDialog.Title = "Title.UpdFileSelection";
            // 
            // downloader
            // 
            this.downloader.SynchronizingObject = this;
            this.downloader.DownloadFailed += new Downloader.DownloadFailedDelegate(this.downloader_DownloadFailed);
            this.downloader.DownloadCompleted += new Downloader.DownloadCompletedDelegate(this.downloader_DownloadCompleted);
            this.downloader.DownloadStatus += new Downloader.DownloadStatusDelegate(this.downloader_DownloadStatus);
            // 
            // TallaVikForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(545, 276);
            this.ControlBox = false;
            this.Controls.Add(this.fileUpdGrp);
            this.Controls.Add(this.closeBtn);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.logTb);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TallaVikForm";
            this.Text = "Title.TallaVik";
            this.Load += new System.EventHandler(this.TallaVikForm_Load);
            this.fileUpdGrp.ResumeLayout(false);
            this.fileUpdGrp.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
