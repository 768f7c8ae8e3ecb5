/*
 * A modal dialog that asks for a user name and password, with an optional message, icon and "save
 * credentials" check box. The controls' texts are localization keys, which the constructor
 * replaces. OK accepts only a non-empty user name, and also requires a non-empty password while
 * EnablePassLengthChecking is true. It then closes with DialogResult.OK. The Cancel button's own
 * DialogResult closes the dialog with Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace Com.DrareNor.Configuration.UI
{
	/// <summary>
	/// Dialog asking the user for a user name and a password.
	/// </summary>
	public class CredentialDialogBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox passField;
		private System.Windows.Forms.TextBox userTB;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;
		private System.Windows.Forms.Label labelMsg;
		private System.Windows.Forms.CheckBox saveCredentialCB;
		private bool enablePassLengthChecking;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CredentialDialogBox()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // The controls' Text values hold keys such as "Label.Password", so localization has to
            // run after InitializeComponent has created them.
            LocalizedString.LocalizeComponents(this, false);
            // The password check is on by default; callers that accept an empty password switch it
            // off.
            this.EnablePassLengthChecking = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label3 = new System.Windows.Forms.Label();
            this.passField = new System.Windows.Forms.TextBox();
            this.userTB = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.okBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.labelMsg = new System.Windows.Forms.Label();
            this.saveCredentialCB = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label3.Location = new System.Drawing.Point(8, 88);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(80, 20);
            this.label3.TabIndex = 2;
            this.label3.Text = "Label.Password";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // passField
            // 
            this.passField.Location = new System.Drawing.Point(96, 86);
            this.passField.MaxLength = 64;
            this.passField.Name = "passField";
            this.passField.PasswordChar = '*';
            this.passField.Size = new System.Drawing.Size(200, 20);
            this.passField.TabIndex = 2;
            this.passField.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TB_KeyPress);
            // 
            // userTB
            // 
            this.userTB.HideSelection = false;
            this.userTB.Location = new System.Drawing.Point(96, 60);
            this.userTB.MaxLength = 64;
            this.userTB.Name = "userTB";
            this.userTB.Size = new System.Drawing.Size(200, 20);
            this.userTB.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label4.Location = new System.Drawing.Point(8, 62);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(80, 20);
            this.label4.TabIndex = 4;
            this.label4.Text = "Label.User";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // okBtn
            // 
            this.okBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okBtn.Location = new System.Drawing.Point(120, 136);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(88, 23);
            this.okBtn.TabIndex = 3;
            this.okBtn.Text = "Button.OK";
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelBtn.Location = new System.Drawing.Point(224, 136);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(88, 23);
            this.cancelBtn.TabIndex = 4;
            this.cancelBtn.Text = "Button.Cancel";
            // 
            // labelMsg
            // 
            this.labelMsg.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelMsg.Location = new System.Drawing.Point(16, 8);
            this.labelMsg.Name = "labelMsg";
            this.labelMsg.Size = new System.Drawing.Size(290, 49);
            this.labelMsg.TabIndex = 9;
            this.labelMsg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // saveCredentialCB
            // 
            this.saveCredentialCB.AutoSize = true;
            this.saveCredentialCB.Location = new System.Drawing.Point(11, 112);
            this.saveCredentialCB.Name = "saveCredentialCB";
            this.saveCredentialCB.Size = new System.Drawing.Size(132, 17);
            this.saveCredentialCB.TabIndex = 10;
            this.saveCredentialCB.Text = "Label.SaveCredentials";
            this.saveCredentialCB.UseVisualStyleBackColor = true;
            this.saveCredentialCB.Visible = false;
            // 
            // CredentialDialogBox
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(320, 166);
            this.Controls.Add(this.saveCredentialCB);
            this.Controls.Add(this.labelMsg);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.userTB);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.passField);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CredentialDialogBox";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Title.PwdDialogBox";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void okBtn_Click(object sender, System.EventArgs e)
		{
			if (this.userTB.Text == null || this.userTB.Text.Length == 0)
			{
				MessageBox.Show(this, LocalizedString.Get("Message.InvalidUser"), LocalizedString.Get("Title.MessageBox.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (this.EnablePassLengthChecking && (this.passField.Text == null || this.passField.Text.Length == 0))
			{
				MessageBox.Show(this, LocalizedString.Get("Message.InvalidPassword"), LocalizedString.Get("Title.MessageBox.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				// DialogResult is set before Close so that ShowDialog returns OK to the caller.
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}


		/// <summary>
		/// Only passField is wired to this handler, so Enter submits from the password box but not
		/// from the user box.
		/// </summary>
		private void TB_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
				okBtn.PerformClick();
		}

		#region Properties
		public string Password
		{
			get { return passField.Text; }
		}

		public string User
		{
			get { return userTB.Text; }

			// The setter fills the box only while it is empty, so it never overwrites a name
			// already typed or set.
			set
			{
				if (string.IsNullOrEmpty(userTB.Text))
					userTB.Text = value;
			}
		}

		/// <summary>
		/// The designer hides the check box; callers must set this to true for the user to be able
		/// to opt in.
		/// </summary>
		public bool IsSaveCredentialsVisible
		{
			get { return saveCredentialCB.Visible; }
			set { saveCredentialCB.Visible = value; }
		}

		/// <summary>
		/// Read this after the dialog closes to learn whether the user ticked the box.
		/// </summary>
		public bool SaveCredentials
		{
			get{return saveCredentialCB.Checked;}
		}

		#region Message
		public string Message
		{
			get
			{
				return labelMsg.Text;
			}
			set
			{
				labelMsg.Text = value;
			}
		}
		#endregion

		public bool EnablePassLengthChecking
		{
			get { return this.enablePassLengthChecking; }
			set { this.enablePassLengthChecking = value; }
		}

		public string IconKey
		{
			// The border style changes before the icon loads, so it changes even if loading fails;
			// any failure leaves the default icon in place.
			set
			{
				if (string.IsNullOrEmpty (value) == false)
				{
					try
					{
						this.FormBorderStyle = FormBorderStyle.FixedSingle;
						this.Icon = ImageHelper.GetIcon (value);
					}
					catch
					{
					}
				}
			}
		}
		#endregion
	}
}
