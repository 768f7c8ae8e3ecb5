/*
 * Lets the user register the program, either by entering a license code with contact details or by
 * installing a trial. In a Limited version the code entry, the contact text boxes and the license
 * button are disabled, leaving only the trial button; otherwise the trial button is the one
 * disabled. The constructor that takes a RegistrationForm builds the required-field validator
 * chain and gets the registration manager, while the parameterless one alone leaves both null.
 * Result starts as Abort and becomes OK only after a successful install, before the parent form is
 * closed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Xml.Serialization;
using System.Reflection;
using System.ComponentModel;
using Desaware.MachineLicense20;
using Com.EltaNex.UI;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox.Validation;


namespace Com.EltaNex.Common.ToolBox.Security.Registration
{
	/// <summary>
	/// Description résumée de RegistrationUserControl.
	/// </summary>
    public class RegistrationUserControl : UserControl, IResultable
	{
        private BaseValidator validator = null;
        private RegistrationManager regManager = null;
        /// <summary>
        /// Written by the deferred-install handler, which then signals _waitHandle.
        /// </summary>
        private InstallErrorResults installLicenseResult;
        private AutoResetEvent _waitHandle = null;
        private RegistrationForm registrationForm = null;
        private Cursor prevCursor = null;
        /// <summary>
        /// Abort by default, so closing through the Close button or the window reports no
        /// registration.
        /// </summary>
        private DialogResult result = DialogResult.Abort;
        private CodeEntryControl cecCode;
        private Label lblCode;
        private Label lblFirstName;
        private Label lblLastName;
        private Label lblCompany;
        private Label lblEmail;
        private TextBox txtFirstName;
        private TextBox txtLastName;
        private TextBox txtCompany;
        private TextBox txtEmail;
        private Button btnInstallLicense;
        private Label lblPhone;
        private Label lblAdress;
        private TextBox txtPhone;
        private TextBox txtAdress;
        private GroupBox groupBox1;
        private Label lblErrorAdress;
        private Label lblErrorEmail;
        private Label lblErrorLastName;
        private Label lblErrorFirstName;
        private Button btnInstallDemo;
        private Button btnClose;
        private Panel pnlPrimaInput;
        private Label lblCompanyError;
        private Label lblErrorPhone;
        private System.ComponentModel.IContainer components = null; 
        
        public DialogResult Result
        {
            get { return this.result; }
        }

        public UserControl ControlUI
        {
            get { return this; }
        }

        /// <summary>
        /// Null when the control was built with the parameterless constructor.
        /// </summary>
        public RegistrationForm RegistrationForm
        {
            get { return registrationForm; }
        }

        public RegistrationUserControl()
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();

            // Runs after InitializeComponent, since the child controls only exist from that point.
            LocalizedString.LocalizeComponents(this);
             
            ImageHelper.SetImageToButton( this.btnInstallLicense, ZalteVanImageIndex.CheckSmall, ContentAlignment.MiddleLeft );
            ImageHelper.SetImageToButton( this.btnInstallDemo, ZalteVanImageIndex.CheckSmall, ContentAlignment.MiddleLeft );
            ImageHelper.SetImageToButton( this.btnClose, ZalteVanImageIndex.Close, ContentAlignment.MiddleLeft );

            // The trial button's state is set below as the opposite of the license button's, so
            // exactly one of the two is enabled.
            if (ProgramVersionLimitator.CurrentVersionType == ProgramVersionType.Limited)
            {
                this.cecCode.Enabled = false;
                foreach (Control c in this.groupBox1.Controls)
                {
                    TextBox txt = c as TextBox;
                    if (txt != null) txt.Enabled = false;
                }
                this.btnInstallLicense.Enabled = false;
            }
            else this.btnInstallLicense.Enabled = true;
            this.btnInstallDemo.Enabled = !this.btnInstallLicense.Enabled;
		}

        public RegistrationUserControl(RegistrationForm registrationForm)
            :this()
        {
            this.registrationForm = registrationForm;
            this._waitHandle = new AutoResetEvent(false);
            // Needed by both install handlers; without this constructor they would hit a null
            // manager.
            this.regManager = RegistrationManager.Get(null, null, null);
            this.regManager.DeferredInstallComplete += new ClientLicense.DeferredInstallCompleteEventHandler(regManager_DeferredInstallComplete);
            // Chain order is first name, phone, last name, company, email, then address; each
            // field pairs with its red asterisk label.
            this.validator = new RequiredValidator(this.txtFirstName, this.lblErrorFirstName);
            IControlValidator next = this.validator.NextValidator = new RequiredValidator(this.txtPhone, this.lblErrorPhone);
            next = next.NextValidator = new RequiredValidator(this.txtLastName, this.lblErrorLastName);
            next = next.NextValidator = new RequiredValidator(this.txtCompany, this.lblCompanyError);
            next = next.NextValidator = new RequiredValidator(this.txtEmail, this.lblErrorEmail);
            next.NextValidator = new RequiredValidator(this.txtAdress, this.lblErrorAdress);
        }

        void regManager_DeferredInstallComplete(object Sender, ClientLicenseEventArgs e)
        {
            try
            {
                installLicenseResult = e.InstallResults;
            }
            finally
            {
                // Signalling in finally releases any thread waiting on the handle even if reading
                // the results throws.
                _waitHandle.Set();
            }
        }


        private void InstallLicense()
        {
            string successMessage = "License.application_registred";

            StringDictionary userInfo = new StringDictionary();
            // StringDictionary rejects duplicate keys, so each key here must stay distinct.
            userInfo.Add("FirstName", txtFirstName.Text);
            userInfo.Add("LastName", txtLastName.Text);
            userInfo.Add("Company", txtCompany.Text);
            userInfo.Add("Email", txtEmail.Text);
            userInfo.Add("Phone", txtPhone.Text);
            userInfo.Add("Adress", txtAdress.Text);

            InstallErrorResults loginError = this.regManager.InstallLicense(userInfo, this.cecCode.InstallCode);
            // For example, a result whose value is 99 or more throws with the manager's message; a
            // lower value other than AlreadyInstalled counts as success and shows the alert.
            if ((int)loginError >= 99 || loginError == InstallErrorResults.AlreadyInstalled)
            {
                throw new InstallationLicenseException(this.regManager.GetErrorMessage(loginError), loginError);
            }
            SEMessageBox.ShowAlert(this, LocalizedString.Get(successMessage));
        }

        /// <summary>
        /// Remembers the current cursor when switching to the wait cursor and restores it
        /// afterwards, falling back to the arrow if nothing was saved.
        /// </summary>
        private void SetWaitCursor(bool wait)
        {
            MethodInvoker del = delegate()
            {
                if (wait)
                {
                    prevCursor = this.Cursor;
                    this.Cursor = Cursors.WaitCursor;
                }
                else
                {
                    if (prevCursor != null)
                        this.Cursor = prevCursor;
                    else this.Cursor = Cursors.Arrow;
                }
            };

            // Off the UI thread the change is queued with BeginInvoke, so the cursor changes later
            // rather than before this call returns.
            if (this.InvokeRequired)
                this.BeginInvoke(del);
            else
            {
                if (wait)
                {
                    prevCursor = this.Cursor;
                    this.Cursor = Cursors.WaitCursor;
                }
                else
                {
                    if (prevCursor != null)
                        this.Cursor = prevCursor;
                    else this.Cursor = Cursors.Arrow;
                }
            }
        }

        public void RefreshView()
        {

        }

        /// <summary>
        /// Handles the license button's click; when any required field fails validation nothing
        /// else happens.
        /// </summary>
        private void btnValidate_Click(object sender, EventArgs e)
        {
            // test si tous les champs sont OK
            if (validator.Validate())
            {
                this.SetWaitCursor(true);
                // Disabled while the install runs so the same registration cannot be started
                // twice.
                this.btnInstallLicense.Enabled = false;

                try
                {
                    try
                    {
                        InstallLicense();
                        result = DialogResult.OK;
                        CloseForm();
                    }
                    catch (Exception exc)
                    {
                        // License errors show their message synchronously; any other exception
                        // goes to the general error display.
                        InstallationLicenseException me = exc as InstallationLicenseException;
                        if (me != null)
                        {
                            SEMessageBox.ShowErrorSync(exc.Message);
                            // A banned code closes the form with Abort; other license errors leave
                            // it open so the user can correct the code or details and retry.
                            if (me.ErrorResult == InstallErrorResults.CodeBanned)
                                CloseForm();
                        }
                        else SEMessageBox.ShowError(exc);
                        result = DialogResult.Abort;
                    }
                }
                finally
                {
                    // Hides the backup license file whatever the outcome, if the file exists.
                    if (File.Exists(this.regManager.BackLicenseFilePath))
                        File.SetAttributes(this.regManager.BackLicenseFilePath, FileAttributes.Hidden);

                    SetWaitCursor(false);
                    // Re-enabled even when installation closed the form or failed.
                    this.btnInstallLicense.Enabled = true;
                }
            }
        }

        private void btnInstallDemo_Click(object sender, EventArgs e)
        {
            this.SetWaitCursor(true);
            
            try
            {
                regManager.InstallDemo();
                // The localized message receives the number of trial days remaining.
                SEMessageBox.ShowAlert(this, LocalizedString.Get("License.trial_license_installed", regManager.ClientLicense.DemoDaysRemaining));
                result = DialogResult.OK;
                CloseForm();

            }
            catch (Exception exc)
            {
                SEMessageBox.ShowError(exc.Message);
                result = DialogResult.Abort;
            }
            finally
            {
                SetWaitCursor(false);
            }
        }

        private void CloseForm()
        {
            // When the control is not hosted in a form there is nothing to close and the call does
            // nothing.
            if (this.ParentForm != null) this.ParentForm.Close();
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            CloseForm();
        }

        private void RegistrationUserControl_Load(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only managed disposal releases the designer's component container; the base call
            // runs in both cases.
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.cecCode = new Desaware.MachineLicense20.CodeEntryControl();
            this.lblCode = new System.Windows.Forms.Label();
            this.lblFirstName = new System.Windows.Forms.Label();
            this.lblLastName = new System.Windows.Forms.Label();
            this.lblCompany = new System.Windows.Forms.Label();
            this.lblEmail = new System.Windows.Forms.Label();
            this.txtFirstName = new System.Windows.Forms.TextBox();
            this.txtLastName = new System.Windows.Forms.TextBox();
            this.txtCompany = new System.Windows.Forms.TextBox();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.btnInstallLicense = new System.Windows.Forms.Button();
            this.lblPhone = new System.Windows.Forms.Label();
            this.lblAdress = new System.Windows.Forms.Label();
            this.txtPhone = new System.Windows.Forms.TextBox();
            this.txtAdress = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblErrorPhone = new System.Windows.Forms.Label();
            this.lblCompanyError = new System.Windows.Forms.Label();
            this.lblErrorAdress = new System.Windows.Forms.Label();
            this.lblErrorEmail = new System.Windows.Forms.Label();
            this.lblErrorLastName = new System.Windows.Forms.Label();
            this.lblErrorFirstName = new System.Windows.Forms.Label();
            this.btnInstallDemo = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.pnlPrimaInput = new System.Windows.Forms.Panel();
            this.groupBox1.SuspendLayout();
            this.pnlPrimaInput.SuspendLayout();
            this.SuspendLayout();
            // 
            // cecCode
            // 
            this.cecCode.License = null;
            this.cecCode.Location = new System.Drawing.Point(87, 10);
            this.cecCode.Name = "cecCode";
            this.cecCode.Size = new System.Drawing.Size(353, 20);
            this.cecCode.TabIndex = 1;
            // 
            // lblCode
            // 
            this.lblCode.AutoSize = true;
            this.lblCode.Location = new System.Drawing.Point(3, 17);
            this.lblCode.Name = "lblCode";
            this.lblCode.Size = new System.Drawing.Size(71, 13);
            this.lblCode.TabIndex = 0;
            this.lblCode.Text = "Message.Key";
            // 
            // lblFirstName
            // 
            this.lblFirstName.AutoSize = true;
            this.lblFirstName.Location = new System.Drawing.Point(9, 27);
            this.lblFirstName.Name = "lblFirstName";
            this.lblFirstName.Size = new System.Drawing.Size(100, 13);
            this.lblFirstName.TabIndex = 2;
            this.lblFirstName.Text = "Message.FirstName";
            // 
            // lblLastName
            // 
            this.lblLastName.AutoSize = true;
            this.lblLastName.Location = new System.Drawing.Point(9, 58);
            this.lblLastName.Name = "lblLastName";
            this.lblLastName.Size = new System.Drawing.Size(101, 13);
            this.lblLastName.TabIndex = 5;
            this.lblLastName.Text = "Message.LastName";
            // 
            // lblCompany
            // 
            this.lblCompany.AutoSize = true;
            this.lblCompany.Location = new System.Drawing.Point(9, 90);
            this.lblCompany.Name = "lblCompany";
            this.lblCompany.Size = new System.Drawing.Size(97, 13);
            this.lblCompany.TabIndex = 8;
            this.lblCompany.Text = "Message.Company";
            // 
            // lblEmail
            // 
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new System.Drawing.Point(9, 124);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(78, 13);
            this.lblEmail.TabIndex = 11;
            this.lblEmail.Text = "Message.Email";
            // 
            // txtFirstName
            // 
            this.txtFirstName.Location = new System.Drawing.Point(136, 19);
            this.txtFirstName.Name = "txtFirstName";
            this.txtFirstName.Size = new System.Drawing.Size(232, 20);
            this.txtFirstName.TabIndex = 3;
            // 
            // txtLastName
            // 
            this.txtLastName.Location = new System.Drawing.Point(136, 57);
            this.txtLastName.Name = "txtLastName";
            this.txtLastName.Size = new System.Drawing.Size(232, 20);
            this.txtLastName.TabIndex = 6;
            // 
            // txtCompany
            // 
            this.txtCompany.Location = new System.Drawing.Point(136, 89);
            this.txtCompany.Name = "txtCompany";
            this.txtCompany.Size = new System.Drawing.Size(232, 20);
            this.txtCompany.TabIndex = 9;
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(136, 120);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(232, 20);
            this.txtEmail.TabIndex = 12;
            // 
            // btnInstallLicense
            // 
            this.btnInstallLicense.BackColor = System.Drawing.SystemColors.Control;

            this.btnInstallLicense.Location = new System.Drawing.Point(2, 394);
            this.btnInstallLicense.Name = "btnInstallLicense";
            this.btnInstallLicense.Size = new System.Drawing.Size(144, 43);
            this.btnInstallLicense.TabIndex = 2;
            this.btnInstallLicense.Text = "Button.InstallLicense";
            this.btnInstallLicense.UseVisualStyleBackColor = false;
            this.btnInstallLicense.Click += new System.EventHandler(this.btnValidate_Click);
            // 
            // lblPhone
            // 
            this.lblPhone.AutoSize = true;
            this.lblPhone.Location = new System.Drawing.Point(8, 163);
            this.lblPhone.Name = "lblPhone";
            this.lblPhone.Size = new System.Drawing.Size(84, 13);
            this.lblPhone.TabIndex = 14;
            this.lblPhone.Text = "Message.Phone";
            // 
            // lblAdress
            // 
            this.lblAdress.AutoSize = true;
            this.lblAdress.Location = new System.Drawing.Point(9, 200);
            this.lblAdress.Name = "lblAdress";
            this.lblAdress.Size = new System.Drawing.Size(85, 13);
            this.lblAdress.TabIndex = 17;
            this.lblAdress.Text = "Message.Adress";
            // 
            // txtPhone
            // 
            this.txtPhone.Location = new System.Drawing.Point(136, 155);
            this.txtPhone.Name = "txtPhone";
            this.txtPhone.Size = new System.Drawing.Size(232, 20);
            this.txtPhone.TabIndex = 15;
            // 
            // txtAdress
            // 
            this.txtAdress.Location = new System.Drawing.Point(136, 197);
            this.txtAdress.Multiline = true;
            this.txtAdress.Name = "txtAdress";
            this.txtAdress.Size = new System.Drawing.Size(232, 83);
            this.txtAdress.TabIndex = 17;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblErrorPhone);
            this.groupBox1.Controls.Add(this.lblCompanyError);
            this.groupBox1.Controls.Add(this.lblErrorAdress);
            this.groupBox1.Controls.Add(this.lblErrorEmail);
            this.groupBox1.Controls.Add(this.lblErrorLastName);
            this.groupBox1.Controls.Add(this.lblErrorFirstName);
            this.groupBox1.Controls.Add(this.txtFirstName);
            this.groupBox1.Controls.Add(this.txtAdress);
            this.groupBox1.Controls.Add(this.lblFirstName);
            this.groupBox1.Controls.Add(this.txtPhone);
            this.groupBox1.Controls.Add(this.lblLastName);
            this.groupBox1.Controls.Add(this.lblAdress);
            this.groupBox1.Controls.Add(this.lblCompany);
            this.groupBox1.Controls.Add(this.lblPhone);
            this.groupBox1.Controls.Add(this.lblEmail);
            this.groupBox1.Controls.Add(this.txtLastName);
            this.groupBox1.Controls.Add(this.txtEmail);
            this.groupBox1.Controls.Add(this.txtCompany);
            this.groupBox1.Location = new System.Drawing.Point(5, 88);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(436, 287);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Message.required";
            // 
            // lblErrorPhone
            // 
            this.lblErrorPhone.AutoSize = true;
            this.lblErrorPhone.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorPhone.ForeColor = System.Drawing.Color.Red;
            this.lblErrorPhone.Location = new System.Drawing.Point(374, 158);
            this.lblErrorPhone.Name = "lblErrorPhone";
            this.lblErrorPhone.Size = new System.Drawing.Size(12, 13);
            this.lblErrorPhone.TabIndex = 19;
            this.lblErrorPhone.Text = "*";
            // 
            // lblCompanyError
            // 
            this.lblCompanyError.AutoSize = true;
            this.lblCompanyError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCompanyError.ForeColor = System.Drawing.Color.Red;
            this.lblCompanyError.Location = new System.Drawing.Point(374, 90);
            this.lblCompanyError.Name = "lblCompanyError";
            this.lblCompanyError.Size = new System.Drawing.Size(12, 13);
            this.lblCompanyError.TabIndex = 18;
            this.lblCompanyError.Text = "*";
            // 
            // lblErrorAdress
            // 
            this.lblErrorAdress.AutoSize = true;
            this.lblErrorAdress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorAdress.ForeColor = System.Drawing.Color.Red;
            this.lblErrorAdress.Location = new System.Drawing.Point(374, 200);
            this.lblErrorAdress.Name = "lblErrorAdress";
            this.lblErrorAdress.Size = new System.Drawing.Size(12, 13);
            this.lblErrorAdress.TabIndex = 17;
            this.lblErrorAdress.Text = "*";
            // 
            // lblErrorEmail
            // 
            this.lblErrorEmail.AutoSize = true;
            this.lblErrorEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorEmail.ForeColor = System.Drawing.Color.Red;
            this.lblErrorEmail.Location = new System.Drawing.Point(374, 124);
            this.lblErrorEmail.Name = "lblErrorEmail";
            this.lblErrorEmail.Size = new System.Drawing.Size(12, 13);
            this.lblErrorEmail.TabIndex = 13;
            this.lblErrorEmail.Text = "*";
            // 
            // lblErrorLastName
            // 
            this.lblErrorLastName.AutoSize = true;
            this.lblErrorLastName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorLastName.ForeColor = System.Drawing.Color.Red;
            this.lblErrorLastName.Location = new System.Drawing.Point(374, 58);
            this.lblErrorLastName.Name = "lblErrorLastName";
            this.lblErrorLastName.Size = new System.Drawing.Size(12, 13);
            this.lblErrorLastName.TabIndex = 7;
            this.lblErrorLastName.Text = "*";
            // 
            // lblErrorFirstName
            // 
            this.lblErrorFirstName.AutoSize = true;
            this.lblErrorFirstName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorFirstName.ForeColor = System.Drawing.Color.Red;
            this.lblErrorFirstName.Location = new System.Drawing.Point(374, 26);
            this.lblErrorFirstName.Name = "lblErrorFirstName";
            this.lblErrorFirstName.Size = new System.Drawing.Size(12, 13);
            this.lblErrorFirstName.TabIndex = 4;
            this.lblErrorFirstName.Text = "*";
            // 
            // btnInstallDemo
            // 
            this.btnInstallDemo.BackColor = System.Drawing.SystemColors.Control;
            this.btnInstallDemo.Location = new System.Drawing.Point(168, 394);
            this.btnInstallDemo.Name = "btnInstallDemo";
            this.btnInstallDemo.Size = new System.Drawing.Size(145, 43);
            this.btnInstallDemo.TabIndex = 3;
            this.btnInstallDemo.Text = "Button.InstallTrial";
            this.btnInstallDemo.UseVisualStyleBackColor = false;
            this.btnInstallDemo.Click += new System.EventHandler(this.btnInstallDemo_Click);
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.SystemColors.Control;
            this.btnClose.Location = new System.Drawing.Point(330, 394);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(111, 43);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "Button.Close";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // pnlPrimaInput
            // 
            this.pnlPrimaInput.Controls.Add(this.cecCode);
            this.pnlPrimaInput.Controls.Add(this.lblCode);
            this.pnlPrimaInput.Location = new System.Drawing.Point(2, 14);
            this.pnlPrimaInput.Name = "pnlPrimaInput";
            this.pnlPrimaInput.Size = new System.Drawing.Size(441, 68);
            this.pnlPrimaInput.TabIndex = 0;
            // 
            // RegistrationUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlPrimaInput);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnInstallDemo);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnInstallLicense);
            this.Name = "RegistrationUserControl";
            this.Size = new System.Drawing.Size(444, 437);
            this.Load += new System.EventHandler(this.RegistrationUserControl_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.pnlPrimaInput.ResumeLayout(false);
            this.pnlPrimaInput.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion
    }
}
