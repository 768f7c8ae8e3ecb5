using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Com.EltaNex.UI;

using SEInterfaces.MsgBox;

namespace Com.EltaNex.Common.UI
{
	/// <summary>
	/// Dialog box asking the user to enter and confirm a password.
	/// </summary>
	public class PasswordDialogBox : Form
	{
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox passField;
		private System.Windows.Forms.TextBox confirmField;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;
		private System.Windows.Forms.Label labelMsg;
        
        /// <summary>
        /// Set to true in the constructor, so a minimum length is checked unless the caller turns
        /// it off.
        /// </summary>
        private bool enablePassLengthChecking;
        
        // A integer member holding a count of the number of times the user has tried to input correct password
        private int triesNumber = 0;
        
        // A boolean member indicating whether the correct password has been found, used only when VerifyPassword is true
        private bool passwordFound = false;

        // A member which hold the password to verify against the input, used only when VerifyPassword is true
        private string hashedPassword;

        // A MD5 HashAlgorithm instance
        private readonly HashAlgorithm hashAlgorithm = HashAlgorithm.Create("MD5");

        // Indicating whether the PasswordDialogBox has to verify the input password against the real password. Default is FALSE.
        private Boolean verifyPassword = false;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PasswordDialogBox()
		{
			InitializeComponent();
            // Must run after InitializeComponent so that the controls it visits already exist.
            LocalizedString.LocalizeComponents(this);
            EnablePassLengthChecking = true;
            Icon = ImageHelper.GetIcon("image.LogoSE");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
            this.label3 = new Label();
            this.passField = new TextBox();
            this.confirmField = new TextBox();
            this.label4 = new Label();
            this.okBtn = new Button();
            this.cancelBtn = new Button();
            this.labelMsg = new Label();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.FlatStyle = FlatStyle.System;
            this.label3.Location = new Point(8, 64);
            this.label3.Name = "label3";
            this.label3.Size = new Size(80, 20);
            this.label3.TabIndex = 2;
            this.label3.Text = "Label.Password";
            this.label3.TextAlign = ContentAlignment.MiddleRight;
            // 
            // passField
            // 
            this.passField.Location = new Point(96, 62);
            this.passField.MaxLength = 64;
            this.passField.Name = "passField";
            this.passField.PasswordChar = '*';
            this.passField.Size = new Size(200, 20);
            this.passField.TabIndex = 3;
            // 
            // confirmField
            // 
            this.confirmField.Location = new Point(96, 93);
            this.confirmField.MaxLength = 64;
            this.confirmField.Name = "confirmField";
            this.confirmField.PasswordChar = '*';
            this.confirmField.Size = new Size(200, 20);
            this.confirmField.TabIndex = 5;
            this.confirmField.KeyPress += new KeyPressEventHandler(TB_KeyPress);
            // 
            // label4
            // 
            this.label4.FlatStyle = FlatStyle.System;
            this.label4.Location = new Point(8, 95);
            this.label4.Name = "label4";
            this.label4.Size = new Size(80, 20);
            this.label4.TabIndex = 4;
            this.label4.Text = "Label.PwdConfirm";
            this.label4.TextAlign = ContentAlignment.MiddleRight;
            // 
            // okBtn
            // 
            this.okBtn.FlatStyle = FlatStyle.System;
            this.okBtn.Location = new Point(120, 123);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new Size(88, 23);
            this.okBtn.TabIndex = 7;
            this.okBtn.Text = "Button.OK";
            this.okBtn.Click += new EventHandler(okBtn_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.DialogResult = DialogResult.Cancel;
            this.cancelBtn.FlatStyle = FlatStyle.System;
            this.cancelBtn.Location = new Point(224, 123);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new Size(88, 23);
            this.cancelBtn.TabIndex = 8;
            this.cancelBtn.Text = "Button.Cancel";
            // 
            // labelMsg
            // 
            this.labelMsg.FlatStyle = FlatStyle.System;
            this.labelMsg.Location = new Point(11, 8);
            this.labelMsg.Name = "labelMsg";
            this.labelMsg.Size = new Size(301, 51);
            this.labelMsg.TabIndex = 9;
            this.labelMsg.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // PasswordDialogBox
            // 
            this.AcceptButton = this.okBtn;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(320, 155);
            this.Controls.Add(this.labelMsg);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.confirmField);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.passField);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordDialogBox";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Title.PwdDialogBox";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

        private void okBtn_Click(object sender, EventArgs e)
        {
            // The exact, case-sensitive match is checked first. A mismatch returns before
            // triesNumber is counted, so it uses no attempt.
            if (!passField.Text.Equals(confirmField.Text))
            {
                MessageBoxHelper.Get().ShowError(LocalizedString.Get("Message.InvalidConfirm"));
                return;
            }
            // Fewer than 4 characters is rejected when checking is on. Like a mismatch, this does
            // not count as an attempt.
            if (this.EnablePassLengthChecking && passField.TextLength < 4)
            {
                MessageBoxHelper.Get().ShowError(LocalizedString.Get("Message.PwdToShort"));
                return;
            }
           
            if(VerifyPassword)
            {                
                // Encoding.ASCII turns non-ASCII characters into '?', so such passwords hash as if
                // typed with '?'. HashedPassword must use the same hex format and letter case,
                // since == compares ordinally.
                String hashedInput = SymmetricHelper.ArrayToHexString(hashAlgorithm.ComputeHash(Encoding.ASCII.GetBytes(this.getPass())));
                this.passwordFound = (this.HashedPassword == hashedInput);
                // Only inputs that reach verification are counted.
                this.triesNumber++;
                if (!passwordFound)
                    MessageBoxHelper.Get().ShowError(LocalizedString.Get("incorrect.password"));
            }

            // Closes with OK on a match, on the third verified attempt even if wrong, or whenever
            // verification is off. Callers that verify must read PasswordFound to tell success
            // from running out of attempts.
            if (passwordFound || triesNumber == 3 || VerifyPassword == false)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void TB_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
                okBtn.PerformClick();
        }

		public String getPass()
		{
			return this.passField.Text;
		}

        #region Properties
        public String Message 
        {
            get { return this.labelMsg.Text; }
            set { this.labelMsg.Text = value; }
        }

        /// <summary>
        /// "Get" property returning the value of enablePassLengthChecking. Setting this property will modify the min-passlength verification property.
        /// The default value will be TRUE, I.E perform minimum length verification
        /// </summary>
        public Boolean EnablePassLengthChecking
        {
            get { return this.enablePassLengthChecking; }
            set { this.enablePassLengthChecking = value; }
        }
        /// <summary>
        /// Indicating whether the PasswordDialogBox has to verify the input password against the real password. Default is FALSE.
        /// </summary>
        public Boolean VerifyPassword
        {
            get { return verifyPassword; }
            set { this.verifyPassword = value; }
        }

        /// <summary>
        /// Stays false unless VerifyPassword is true and the last verified input matched.
        /// </summary>
        public Boolean PasswordFound
        {
            get { return passwordFound; }
        }

        /// <summary>
        /// The property which hold the password to verify against the input, used only when VerifyPassword is true
        /// </summary>
        public string HashedPassword
        {
            // Expected as the hex string of the MD5 hash of the password's ASCII bytes. If it is
            // null, no input ever matches.
            get { return hashedPassword; }
            set { hashedPassword = value; }
        }
        #endregion
    }
}
