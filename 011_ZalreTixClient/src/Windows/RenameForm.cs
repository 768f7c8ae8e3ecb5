/*
 * A dialog that asks for a new name for a document or folder inside parentFolder, prefilled with
 * the current name, an icon and a matching label. The constructor takes the current name from the
 * full path. The text box's change handler enables OK only for names that StringUtilities accepts.
 * OK trims the name, checks the extension and looks for duplicates through the folder service,
 * then stores the name and closes with DialogResult.OK. Failed checks throw, their message is
 * shown as an error, and the dialog stays open. Callers read FileName after an OK result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;

using ZalreTix.Common;

using ZalreTix.Remote.Dto;
using ZalreTix.Client.PM;


using Windows;

namespace ZalreTix.Client.Windows
{
	public class RenameForm : FlashableWindow
	{
		private readonly XFolder parentFolder;
		private readonly string parentPath;

		private string fileName;
		private bool isDocument;

		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TextBox txtFileFolder;
		private System.Windows.Forms.Label lblFileFolder;

		/// <param name="path">文件/文件夹的全路径</param>
		public RenameForm(string path, XFolder parentFolder, bool isDocument)
		{
			InitializeComponent();

			// Caps the name so that it plus the parent path stays within 254 characters; for
			// example, a 200-character parent path leaves 54. Math.Max keeps the value from going
			// negative.
			this.txtFileFolder.MaxLength = Math.Max(254 - parentFolder.FullPath.Length, 0);

			this.Icon = Com.EltaNex.UI.ImageHelper.GetIcon("image.LogoSE");
			this.isDocument = isDocument;
			this.parentFolder = parentFolder;

			if (isDocument)
			{
				fileName = Path.GetFileName(path);

				FileInfo fileInfo = new FileInfo(path);
				fileName = fileInfo.Name;
				// For documents parentPath is the file's directory; for folders it stays empty.
				parentPath = fileInfo.DirectoryName;

				Icon icon = Com.EltaNex.UI.ImageHelper.GetIconOfFileExt((Path.GetExtension(fileName)), Com.EltaNex.UI.ImageHelper.IconSize.Small);
				pictureBox1.Image = icon.ToBitmap();

				this.lblFileFolder.Text = LocalizedString.Get("File.label", "");
			}
			else
			{
				DirectoryInfo dirInfo = new DirectoryInfo(path);
				fileName = dirInfo.Name;
				parentPath = string.Empty;

				Icon icon = null, iconLarge = null;
				// The large shell icon is displayed; the small one is not used.
				FileAssociationHelper.GetShellIcons(4, out iconLarge, out icon);
				pictureBox1.Image = iconLarge.ToBitmap();

				this.lblFileFolder.Text = LocalizedString.Get("Title.DirPane", "");
			}

			this.Text = isDocument ? LocalizedString.Get("Menu.New.File") : LocalizedString.Get("Menu.New.Dir");
			this.txtFileFolder.Text = fileName;

			LocalizedString.LocalizeComponents(this);
		}

		public bool IsDocument
		{
			get { return isDocument; }
			// Changing this after construction changes which checks OK applies, but not the icon
			// or label set by the constructor.
			set	{	isDocument = value;	}
		}

		public string ParentPath { get { return parentPath; } }
		private void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				// Trimming makes a name of only spaces count as empty; OK is then disabled and the
				// dialog stays open.
				string newName = txtFileFolder.Text.Trim();
				if (string.IsNullOrEmpty(newName))
				{
					btnOK.Enabled = false;
					return;	// 不关闭
				}
				if (isDocument)
				{
					// The extension must stay the same, ignoring case: "a.DOC" to "b.doc" passes,
					// while "a.doc" to "a.txt" throws.
					if (!Path.GetExtension(fileName).Equals(Path.GetExtension(newName), StringComparison.InvariantCultureIgnoreCase))
						throw new Exception("Message.InvalidFileFormat");

					if (string.IsNullOrEmpty(fileName))
						throw new Exception("Message.document_name_invalid");

					// The duplicate lookup is scoped to the parent folder's Id, not to parentPath.
					if (PMZalreTix.Root.FolderService.DocumentExists(newName, parentFolder.Id))
						throw new Exception(LocalizedString.Get("Message.duplicate_filename", Path.GetFileName(newName)));
				}
				else
				{
					if (string.IsNullOrEmpty(fileName))
						throw new Exception("Message.folder_name_invalid");

					if (PMZalreTix.Root.FolderService.FolderExists(newName, parentFolder.Id))
						throw new Exception("Message.duplicate_dirname");
				}

				// FileName only returns the new name once every check has passed.
				this.fileName = newName;
				DialogResult = DialogResult.OK;
				Close();

			}
			catch (Exception ex)
			{
				// Any thrown exception, service errors included, is shown over this dialog, and
				// the dialog stays open for another try.
				PMZalreTix.Root.PromptFactory.ShowError(ex.Message, this);
			}
		}

		/// <summary>
		/// The dialog closes on Cancel because the button's DialogResult is Cancel; this handler
		/// does nothing.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{

		}

		private void txtFileFolder_TextChanged(object sender, EventArgs e)
		{
			// Checked on every change, against the untrimmed text.
			btnOK.Enabled = StringUtilities.IsValidFileName(txtFileFolder.Text);
		}

		public string FileName
		{
			get { return fileName; }
		}

		public string Message
		{
			get { return lblFileFolder.Text; }
			// Lets callers replace the caption that the constructor chose.
			set { lblFileFolder.Text = value; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// 设计器支持所需的方法 - 不要
		/// 使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RenameForm));
			this.btnCancel = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.txtFileFolder = new System.Windows.Forms.TextBox();
			this.lblFileFolder = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// txtFileFolder
			// 
			resources.ApplyResources(this.txtFileFolder, "txtFileFolder");
			this.txtFileFolder.Name = "txtFileFolder";
			this.txtFileFolder.TextChanged += new System.EventHandler(this.txtFileFolder_TextChanged);
			// 
			// lblFileFolder
			// 
			resources.ApplyResources(this.lblFileFolder, "lblFileFolder");
			this.lblFileFolder.Name = "lblFileFolder";
			// 
			// RenameForm
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtFileFolder);
			this.Controls.Add(this.lblFileFolder);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RenameForm";
			this.ShowIcon = false;
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

	}
}
