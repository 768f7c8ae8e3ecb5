/*
 * Provides a WinForms settings panel for a remote mail component: it reads the component's values
 * into the controls, checks edits, sends a test message and writes the values back. The host must
 * set Initializer first, because that resolves the component that FillUI, OnChanged and
 * ApplyChanges all read or write. Every control edit runs OnChanged, which compares the controls
 * with the stored values and validates them. Save is enabled only when something differs and every
 * check passes. Save calls TestSendMail and, only on success, ApplyChanges; errors and notices go
 * out through the ErrorOccured and MessageRaised events.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Mail;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Runtime.Remoting;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using ZalreTix.Remote.Server;
using ZalreTix.Remote.Plugin;

namespace ZalreTix.Mail
{
	/// <summary>
	/// The control returns itself as UIControl, and StateChanged tells the host when the user
	/// cancels or saves.
	/// </summary>
	public class ConfigMailPlugin : UserControl, IConfigurationPlugin
	{
		/// <summary>
		/// Name passed to GetIInitializable, both when the initializer is set and when SafeGetValue
		/// reconnects after a remoting failure.
		/// </summary>
		const string MAILER_INITIALIZABLE = "MailMgr";
		
		/// <summary>
		/// Kept so SafeGetValue can resolve the component again; set only by the Initializer
		/// setter.
		/// </summary>
		IXInitializer initializer = null;
        /// <summary>
        /// Remote component read through SafeGetValue and written by ApplyChanges; replaced with a
        /// fresh reference after a RemotingException.
        /// </summary>
        IXInitializable mailer = null;


		#region Constructor
		/// <summary>
		/// Localization and button images are applied after InitializeComponent so the controls
		/// exist; a failure there goes to OnErrorOccured with no message instead of propagating.
		/// </summary>
		public ConfigMailPlugin()
		{
			InitializeComponent();
			try
			{
				LocalizedString.LocalizeComponents(this, false);
                ImageHelper.SetImageToButton(OKBtn, ZalteVanImageIndex.Yes, ContentAlignment.MiddleLeft);
                ImageHelper.SetImageToButton(AcceptBtn, ZalteVanImageIndex.Accept, ContentAlignment.MiddleLeft);
                ImageHelper.SetImageToButton(CancelBtn, ZalteVanImageIndex.No, ContentAlignment.MiddleLeft);
			}
			catch(Exception ex)
			{
				OnErrorOccured(null, ex);
			}
		}
		#endregion

		#region IMessager implementation
		public event StateChangedHandler StateChanged;
		/// <summary>
		/// Raises StateChanged with the exit kind; this class passes Cancel or Modify.
		/// </summary>
		public void OnStateChanged(Exit i)
		{
			if(StateChanged != null)
				StateChanged(this, new Com.EltaNex.Common.Configuration.StateChangedArgs(i));
		}
		#endregion

		#region IGUI implementation
		/// <summary>
		/// Loads the stored values into the controls. Enable counts as on unless the value equals
		/// "False" ignoring case, so a null value also ticks the box. Port and Secured are parsed
		/// directly, so a null or non-numeric value throws here, as does a port outside 1–65535.
		/// </summary>
		public void FillUI()
		{
			// Mailer

            enableCB.Checked = !Boolean.FalseString.Equals(SafeGetValue("Enable"), StringComparison.InvariantCultureIgnoreCase);
            // Assigning Checked raises CheckedChanged only when the value actually changes; this
            // call makes sure the group box is disabled even when the box was already unchecked.
            // The handler does not use its sender.
            if (!enableCB.Checked)
                enableCB_CheckedChanged(enableCB.Checked, EventArgs.Empty);
            
            emailTB.Text = SafeGetValue("Email");

			hostTB.Text = SafeGetValue("Host");
            portNUD.Value = int.Parse(SafeGetValue("Port"));
            useSSLCB.Checked = bool.Parse(SafeGetValue("Secured"));

            waitingTimeTB.Text = SafeGetValue("MaxWaitingTime");

            string creds = SafeGetValue("SmtpCreds");
            // Authentication is shown as on whenever a credentials value exists; the password
            // itself is never read back, so both password boxes are cleared.
            authRequiredCB.Checked = (creds != null);
            if (authRequiredCB.Checked)
            {
                userTB.Text = SafeGetValue("Username");
                pwdTB.Text = "";
                confirmPwdTB.Text = "";
            }

            // Each assignment above fires OnChanged and may enable Save mid-load; disabling it
            // last leaves the freshly loaded form with nothing to save.
            AcceptBtn.Enabled = false;
		}

        public void Close()
        {
        }
		#endregion

        #region IConfigPlugin implementation
		/// <summary>
		/// The array holds null if Initializer was never set.
		/// </summary>
		public IEnumerable<IXInitializable> Initializables
		{
			get
			{
				return new IXInitializable[] { mailer };
			}
		}
		#endregion

		#region IMessagingComponent implementation

		public event EventHandler<ErrorOccuredArgs> ErrorOccured;
		public event EventHandler<MessageEventArgs> MessageRaised;

		#endregion
		
        #region IConfigurationPlugin implementation
        
        /// <summary>
        /// The getter returns null rather than the stored initializer. The setter resolves the mail
        /// component at once, so assigning null throws on the GetIInitializable call.
        /// </summary>
        public IXInitializer Initializer
        {
            get
            { return null; }
            set
            {
                initializer = value;
                mailer = value.GetIInitializable(MAILER_INITIALIZABLE);
            }
        }
        
        private string SafeGetValue(string key)
        {
            return SafeGetValue(key, 0);
        }

        /// <summary>
        /// Reads one value, and after a RemotingException resolves the component again and recurses
        /// with retry + 1. The call with retry 6 returns null, so at most six reads are made (retry
        /// 0 to 5). If re-resolving throws, it is tried once more; a second failure leaves the
        /// method. Other exception types are not caught.
        /// </summary>
        private string SafeGetValue(string key, int retry)
        {
            if (retry > 5)
                return null;
            
            try
            {
                return mailer.GetValue(key);
            }
            catch (RemotingException ex)
            {
                Trace.WriteLine(ex);
                try
                {
                    mailer = initializer.GetIInitializable(MAILER_INITIALIZABLE);
                }
                catch (RemotingException)
                {
                    mailer = initializer.GetIInitializable(MAILER_INITIALIZABLE);
                }
                return SafeGetValue(key, ++retry);
            }
        }
        
		/// <summary>
		/// Raises ErrorOccured when at least one handler is attached; otherwise the error is
		/// dropped.
		/// </summary>
		private void OnErrorOccured(string msg, Exception ex)
		{
			if(ErrorOccured != null)
				ErrorOccured(this, new ErrorOccuredArgs(msg, ex));
		}
		
		private void OnMessageRaised(string msg)
		{
			if(MessageRaised != null)
				MessageRaised(this, new MessageEventArgs(msg));
		}
		#endregion

		#region IPlugin implementation
		/// <summary>
		/// The plugin is its own UI.
		/// </summary>
		public Control UIControl
		{
			get{ return this;}
		}
		/// <summary>
		/// Read-only in effect; assigning throws NotSupportedException.
		/// </summary>
		public string Title
		{
			get{ return LocalizedString.Get("Title.Config.Mailer");}
			set{ throw new NotSupportedException(); }
		}
		#endregion
		
        #region Event Handlers

        /// <summary>
        /// Discards edits by reloading the stored values, then reports Cancel.
        /// </summary>
        private void CancelBtn_Click(object sender, EventArgs e)
        {
            FillUI();
            OnStateChanged(Exit.Cancel);
        }

        /// <summary>
        /// If the test mail fails, TestSendMail has already raised the error and nothing is
        /// written.
        /// </summary>
        private void AcceptBtn_Click(object sender, EventArgs e)
        {            
            if (!TestSendMail())
                return;

            ApplyChanges();
            OnStateChanged(Exit.Modify);
            AcceptBtn.Enabled = false;
        }

        /// <summary>
        /// Pending changes are saved through the Save button's handler; Cancel is reported
        /// afterwards whatever that save did.
        /// </summary>
        private void OKBtn_Click(object sender, EventArgs e)
        {
            if (AcceptBtn.Enabled)
                AcceptBtn.PerformClick();
            OnStateChanged(Exit.Cancel);
        }

        /// <summary>
        /// When mailing is disabled, only Enable is written and the other stored values stay as
        /// they were. Host and port are written as one string: host smtp with port 25 gives
        /// "smtp:25". Credentials are written only when both user and password are filled, joined
        /// by a fixed separator string. A blank password therefore keeps the stored credentials,
        /// and unticking authentication writes null.
        /// </summary>
        private void ApplyChanges()
        {
            mailer.SetValue("Enable", enableCB.Checked.ToString());

            if (enableCB.Checked)
            {
                mailer.SetValue("Email", emailTB.Text);
                mailer.SetValue("Server", hostTB.Text + ":" + portNUD.Value);
                mailer.SetValue("Secured", useSSLCB.Checked.ToString());
                mailer.SetValue("MaxWaitingTime", waitingTimeTB.Text);

                if (authRequiredCB.Checked)
                {
                    if (!String.IsNullOrEmpty(pwdTB.Text) && !String.IsNullOrEmpty(userTB.Text))
                        mailer.SetValue("Creds", userTB.Text + "]\\@/[" + pwdTB.Text);
                }
                else
                    mailer.SetValue("Creds", null);
            }
        }

        /// <summary>
        /// Tracks whether any control differs from its stored value (changed) and whether the input
        /// passes its checks (valid), then enables Save only if both hold. After one check fails,
        /// the checks guarded by valid clear their error icons instead of testing, so only the
        /// first failing field is flagged. Each comparison calls SafeGetValue, so one keystroke
        /// makes several remote reads.
        /// </summary>
        private void OnChanged(object sender, EventArgs e)
        {
            bool changed = false;
            bool valid = true;

            string sval = SafeGetValue("Enable");
            // Compares against bool.ToString(), which gives "True" or "False"; a stored value in
            // any other casing counts as a change.
            if (enableCB.Checked.ToString() != sval)
                changed = true;

            // When mailing is disabled, only the Enable flag matters: Save follows changed and
            // every error icon is cleared.
            if (!enableCB.Checked)
            {
                AcceptBtn.Enabled = changed;
                errorProvider1.Clear();
            }
            else
            {
                if (emailTB.Text != SafeGetValue("Email"))
                    changed = true;

                if (!IsValidEmail(emailTB.Text))
                {
                    errorProvider1.SetError(emailTB, LocalizedString.Get("Message.InvalidEmail"));
                    valid = false;
                }
                else
                    errorProvider1.SetError(emailTB, null);
                
                if (waitingTimeTB.Text != SafeGetValue("MaxWaitingTime"))
                    changed = true;

                int waitingTime = 0;
                // The time must parse as an integer above zero, so "0", "-3" and "abc" are
                // rejected. The error icon goes on the minutes label beside the box.
                if (valid && (!int.TryParse(waitingTimeTB.Text, out waitingTime) || waitingTime <= 0))
                {
                    errorProvider1.SetError(label9, LocalizedString.Get("Message.InvalidMaxWaitingTime"));
                    valid = false;
                }
                else
                    errorProvider1.SetError(label9, null);

                // Uses the same "host:port" form that ApplyChanges writes.
                if ((hostTB.Text + ":" + portNUD.Value) != SafeGetValue("Server"))
                    changed = true;

                if (valid && String.IsNullOrEmpty(hostTB.Text))
                {
                    errorProvider1.SetError(hostTB, LocalizedString.Get("Message.InvalidSMTP"));
                    valid = false;
                }
                else
                    errorProvider1.SetError(hostTB, null);

                if (useSSLCB.Checked.ToString() != SafeGetValue("Secured"))
                    changed = true;

                string creds = SafeGetValue("SmtpCreds");
                if (authRequiredCB.Checked != (creds != null))
                    changed = true;

                if (authRequiredCB.Checked)
                {
                    if (userTB.Text != SafeGetValue("Username"))
                        changed = true;

                    if (valid && String.IsNullOrEmpty(userTB.Text))
                    {
                        errorProvider1.SetError(userTB, LocalizedString.Get("Message.InvalidSMTPUser"));
                        valid = false;
                    }
                    else
                        errorProvider1.SetError(userTB, null);

                    // Any text in either password box counts as a change, because stored passwords
                    // are never loaded for comparison.
                    if (!String.IsNullOrEmpty(pwdTB.Text) || !String.IsNullOrEmpty(confirmPwdTB.Text))
                        changed = true;

                    // A blank password is accepted only when credentials are already stored and
                    // the user name is unchanged, which keeps the stored credentials. A new or
                    // changed user needs a password.
                    if (valid && String.IsNullOrEmpty(pwdTB.Text) && (creds == null || userTB.Text != SafeGetValue("Username")))
                    {
                        errorProvider1.SetError(pwdTB, LocalizedString.Get("Message.InvalidSMTPPwd"));
                        valid = false;
                    }
                    else
                        errorProvider1.SetError(pwdTB, null);

                    // A mismatched confirmation is flagged when no credentials exist, the user
                    // changed, or a new password was typed. With stored credentials, the same user
                    // and an empty password, a leftover confirmation entry is ignored.
                    if (valid && pwdTB.Text != confirmPwdTB.Text && (creds == null || userTB.Text != SafeGetValue("Username") || !String.IsNullOrEmpty(pwdTB.Text)))
                    {
                        errorProvider1.SetError(confirmPwdTB, LocalizedString.Get("Message.InvalidSMTPPwdConfirm"));
                        valid = false;
                    }
                    else 
                        errorProvider1.SetError(confirmPwdTB, null);

                }

                // Same as changed && valid.
                AcceptBtn.Enabled = !changed ? false : valid;
            }
        }

        /// <summary>
        /// Enables the credential fields to match the box, then revalidates.
        /// </summary>
        private void authRequired_CheckedChanged(object sender, EventArgs e)
        {
            authGB.Enabled = authRequiredCB.Checked;
            OnChanged(sender, e);
        }

        #endregion

        /// <summary>
        /// Requires a first character that is a letter, digit or hyphen, then an "@" and a domain
        /// of letters, digits, dots or hyphens. The address must end in a suffix from the fixed
        /// list or in any two letters. Null or empty returns false.
        /// </summary>
        private bool IsValidEmail(string email)
        {
            // Validate the e-mail address
            string pattern = @"^[-a-zA-Z0-9][-.a-zA-Z0-9]*@[-.a-zA-Z0-9]+(\.[-.a-zA-Z0-9]+)*\.(com|edu|info|gov|int|mil|net|org|biz|name|museum|coop|aero|pro|tv|[a-zA-Z]{2})$";
            Regex reg = new Regex(pattern, RegexOptions.IgnorePatternWhitespace);

            return (!String.IsNullOrEmpty(email) && reg.IsMatch(email));
        }

        /// <summary>
        /// Sends a message from and to the entered address with the typed settings and returns
        /// whether saving may go on. It returns true without sending when mailing is off, or when
        /// authentication is ticked but user or password is blank. Any failure is traced, raised
        /// through ErrorOccured with a localized message, and returns false.
        /// </summary>
        internal bool TestSendMail()
        {
            if (!enableCB.Checked || (authRequiredCB.Checked && (String.IsNullOrEmpty(pwdTB.Text) || String.IsNullOrEmpty(userTB.Text))))
                return true;

            SmtpClient client;
            RemoteCertificateValidationCallback securityCallback = null;
            bool removeCallback = false;
            try
            {
                client = new SmtpClient(hostTB.Text, (int)portNUD.Value);

                // The ServicePointManager callback is shared by the whole application domain. It
                // is replaced by one that accepts only certificates without policy errors. The
                // previous callback is saved and restored in the finally block, even when sending
                // throws.
                if (useSSLCB.Checked)
                {
                    securityCallback = ServicePointManager.ServerCertificateValidationCallback;
                    removeCallback = true;
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(MailerServerCertificateValidationCallback);
                    client.EnableSsl = true;
                }

                if (authRequiredCB.Checked)
                {
                    client.Credentials = new NetworkCredential(userTB.Text, pwdTB.Text);
                }


                string to = emailTB.Text;

                string subject = LocalizedString.Get("Mail.Test.Subject");
                string body = LocalizedString.Get("Mail.Test.Body");

                try
                {
                    client.Send(to, to, subject, body);
                }
                catch (SmtpException ex)
                {
                    // A retry happens only with SSL, credentials set, and "5.7.1" in the message
                    // text. The user name gets "@" plus the host appended and the send is repeated
                    // once, then the original credentials are restored. Any other SMTP error is
                    // rethrown to the outer handler.
                    if (useSSLCB.Checked && client.Credentials != null && ex.Message.Contains("5.7.1"))
                    {
                        NetworkCredential credentialsByHost = client.Credentials.GetCredential(client.Host, client.Port, "");
                        try
                        {
                            // Certains serveurs POP3 utilisent <user>@<machine> pour identitifier l'utiisateur!
                            client.Credentials = new NetworkCredential(credentialsByHost.UserName + "@" + client.Host, credentialsByHost.Password);
                            client.Send(to, to, subject, body);
                        }
                        finally
                        {
                            client.Credentials = credentialsByHost;
                        }
                    }
                    else
                        throw ex;
                }

                // Reached only after the first send or the retry completed without an exception.
                OnMessageRaised("Message.Config.TestMailSent");
                return true;

            }
            catch (Exception ex)
            {
				Trace.WriteLine(LocalizedString.Get("Message.Config.FailToSendTest", ex.Message));
				Trace.WriteLine(ex);
				OnErrorOccured(LocalizedString.Get("Message.Config.FailToSendTest", ex.Message), ex);
                return false;
            }
            finally
            {
                if (removeCallback)
                    ServicePointManager.ServerCertificateValidationCallback = securityCallback;
            }
        }

		/// <summary>
		/// Accepts a server certificate only when SslPolicyErrors reports no errors.
		/// </summary>
		private bool MailerServerCertificateValidationCallback(object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

        /// <summary>
        /// Toggling the group box enables or disables every mail setting at once; revalidation
        /// follows.
        /// </summary>
        private void enableCB_CheckedChanged(object sender, EventArgs e)
        {
            groupBox1.Enabled = enableCB.Checked;
            OnChanged(sender, e);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Controls created in InitializeComponent. label9 also carries the waiting-time error icon
        /// in OnChanged.
        /// </summary>
        private Label label1;
        private Button AcceptBtn;
        private Button CancelBtn;
        private Button OKBtn;
        private Label label3;
        private NumericUpDown portNUD;
        private TextBox hostTB;
        private Label label2;
        private Label label4;
        private CheckBox useSSLCB;
        private CheckBox authRequiredCB;
        private GroupBox authGB;
        private Label label5;
        private Label label7;
        private TextBox confirmPwdTB;
        private TextBox pwdTB;
        private Label label6;
        private TextBox userTB;
        private TextBox emailTB;
        private ErrorProvider errorProvider1;
        private Label label9;
        private TextBox waitingTimeTB;
        private Label label8;
        private Label label10;
        private GroupBox groupBox1;
        private CheckBox enableCB;
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Holds components such as errorProvider1 so Dispose can release them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls and wires their events. Text boxes, the port spinner
        /// and the SSL box call OnChanged, while the two enabling check boxes call their own
        /// handlers. The port spinner allows 1–65535 and starts at 25. The auth group and the Save
        /// button both start disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new Label();
            this.AcceptBtn = new Button();
            this.CancelBtn = new Button();
            this.OKBtn = new Button();
            this.label3 = new Label();
            this.portNUD = new NumericUpDown();
            this.hostTB = new TextBox();
            this.label2 = new Label();
            this.label4 = new Label();
            this.useSSLCB = new CheckBox();
            this.authRequiredCB = new CheckBox();
            this.authGB = new GroupBox();
            this.label10 = new Label();
            this.confirmPwdTB = new TextBox();
            this.pwdTB = new TextBox();
            this.label6 = new Label();
            this.userTB = new TextBox();
            this.label5 = new Label();
            this.label7 = new Label();
            this.emailTB = new TextBox();
            this.errorProvider1 = new ErrorProvider(this.components);
            this.waitingTimeTB = new TextBox();
            this.label8 = new Label();
            this.label9 = new Label();
            this.enableCB = new CheckBox();
            this.groupBox1 = new GroupBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.portNUD)).BeginInit();
            this.authGB.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(3, 3);
            this.label1.Margin = new Padding(3, 3, 3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(344, 22);
            this.label1.TabIndex = 2;
            this.label1.Text = "Title.MailerConfig";
            // 
            // AcceptBtn
            // 
            this.AcceptBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.AcceptBtn.Enabled = false;
            this.AcceptBtn.Location = new Point(227, 399);
            this.AcceptBtn.Name = "AcceptBtn";
            this.AcceptBtn.Size = new Size(99, 24);
            this.AcceptBtn.TabIndex = 27;
            this.AcceptBtn.Text = "Button.Save";
            this.AcceptBtn.UseVisualStyleBackColor = true;
            this.AcceptBtn.Click += new EventHandler(this.AcceptBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.CancelBtn.Location = new Point(120, 399);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new Size(99, 24);
            this.CancelBtn.TabIndex = 26;
            this.CancelBtn.Text = "Button.Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new EventHandler(this.CancelBtn_Click);
            // 
            // OKBtn
            // 
            this.OKBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.OKBtn.Location = new Point(13, 399);
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.Size = new Size(99, 24);
            this.OKBtn.TabIndex = 25;
            this.OKBtn.Text = "Button.OK";
            this.OKBtn.UseVisualStyleBackColor = true;
            this.OKBtn.Click += new EventHandler(this.OKBtn_Click);
            // 
            // label3
            // 
            this.label3.Location = new Point(185, 152);
            this.label3.Name = "label3";
            this.label3.Size = new Size(55, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Label.Port";
            this.label3.TextAlign = ContentAlignment.MiddleRight;
            // 
            // portNUD
            // 
            this.portNUD.Location = new Point(242, 149);
            this.portNUD.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.portNUD.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.portNUD.Name = "portNUD";
            this.portNUD.Size = new Size(57, 20);
            this.portNUD.TabIndex = 2;
            this.portNUD.Value = new decimal(new int[] { 25, 0, 0, 0 });
            this.portNUD.ValueChanged += new EventHandler(this.OnChanged);
            // 
            // hostTB
            // 
            this.hostTB.Location = new Point(9, 149);
            this.hostTB.Name = "hostTB";
            this.hostTB.Size = new Size(170, 20);
            this.hostTB.TabIndex = 1;
            this.hostTB.TextChanged += new EventHandler(this.OnChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(6, 133);
            this.label2.Name = "label2";
            this.label2.Size = new Size(103, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Label.SMTP_Server";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(3, 25);
            this.label4.Name = "label4";
            this.label4.Size = new Size(105, 13);
            this.label4.TabIndex = 28;
            this.label4.Text = "Message.Mailer.Text";
            // 
            // useSSLCB
            // 
            this.useSSLCB.AutoSize = true;
            this.useSSLCB.Location = new Point(9, 176);
            this.useSSLCB.Name = "useSSLCB";
            this.useSSLCB.Size = new Size(94, 17);
            this.useSSLCB.TabIndex = 29;
            this.useSSLCB.Text = "Label.UseSSL";
            this.useSSLCB.UseVisualStyleBackColor = true;
            this.useSSLCB.CheckedChanged += new EventHandler(this.OnChanged);
            // 
            // authRequiredCB
            // 
            this.authRequiredCB.AutoSize = true;
            this.authRequiredCB.Location = new Point(9, 199);
            this.authRequiredCB.Name = "authRequiredCB";
            this.authRequiredCB.Size = new Size(120, 17);
            this.authRequiredCB.TabIndex = 30;
            this.authRequiredCB.Text = "Label.AuthRequired";
            this.authRequiredCB.UseVisualStyleBackColor = true;
            this.authRequiredCB.CheckedChanged += new EventHandler(this.authRequired_CheckedChanged);
            // 
            // authGB
            // 
            this.authGB.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.authGB.Controls.Add(this.label10);
            this.authGB.Controls.Add(this.confirmPwdTB);
            this.authGB.Controls.Add(this.pwdTB);
            this.authGB.Controls.Add(this.label6);
            this.authGB.Controls.Add(this.userTB);
            this.authGB.Controls.Add(this.label5);
            this.authGB.Enabled = false;
            this.authGB.Location = new Point(5, 217);
            this.authGB.Name = "authGB";
            this.authGB.Size = new Size(324, 103);
            this.authGB.TabIndex = 31;
            this.authGB.TabStop = false;
            this.authGB.Text = "Label.AuthInfos";
            // 
            // label10
            // 
            this.label10.Location = new Point(6, 77);
            this.label10.Name = "label10";
            this.label10.Size = new Size(108, 13);
            this.label10.TabIndex = 51;
            this.label10.Text = "Label.SMTP_PwdConfirm";
            this.label10.TextAlign = ContentAlignment.MiddleRight;
            // 
            // confirmPwdTB
            // 
            this.confirmPwdTB.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.confirmPwdTB.Location = new Point(117, 74);
            this.confirmPwdTB.Name = "confirmPwdTB";
            this.confirmPwdTB.PasswordChar = '*';
            this.confirmPwdTB.Size = new Size(184, 20);
            this.confirmPwdTB.TabIndex = 36;
            this.confirmPwdTB.TextChanged += new EventHandler(this.OnChanged);
            // 
            // pwdTB
            // 
            this.pwdTB.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pwdTB.Location = new Point(117, 48);
            this.pwdTB.Name = "pwdTB";
            this.pwdTB.PasswordChar = '*';
            this.pwdTB.Size = new Size(184, 20);
            this.pwdTB.TabIndex = 35;
            this.pwdTB.TextChanged += new EventHandler(this.OnChanged);
            // 
            // label6
            // 
            this.label6.Location = new Point(9, 51);
            this.label6.Name = "label6";
            this.label6.Size = new Size(103, 13);
            this.label6.TabIndex = 34;
            this.label6.Text = "Label.SMTP_Pwd";
            this.label6.TextAlign = ContentAlignment.MiddleRight;
            // 
            // userTB
            // 
            this.userTB.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.userTB.Location = new Point(117, 22);
            this.userTB.Name = "userTB";
            this.userTB.Size = new Size(184, 20);
            this.userTB.TabIndex = 34;
            this.userTB.TextChanged += new EventHandler(this.OnChanged);
            // 
            // label5
            // 
            this.label5.Location = new Point(9, 25);
            this.label5.Name = "label5";
            this.label5.Size = new Size(103, 13);
            this.label5.TabIndex = 32;
            this.label5.Text = "Label.SMTP_User";
            this.label5.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(6, 20);
            this.label7.Name = "label7";
            this.label7.Size = new Size(89, 13);
            this.label7.TabIndex = 32;
            this.label7.Text = "Label.MailerEmail";
            // 
            // emailTB
            // 
            this.emailTB.Location = new Point(9, 36);
            this.emailTB.Name = "emailTB";
            this.emailTB.Size = new Size(313, 20);
            this.emailTB.TabIndex = 33;
            this.emailTB.TextChanged += new EventHandler(this.OnChanged);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // waitingTimeTB
            // 
            this.waitingTimeTB.Location = new Point(9, 107);
            this.waitingTimeTB.Name = "waitingTimeTB";
            this.waitingTimeTB.Size = new Size(80, 20);
            this.waitingTimeTB.TabIndex = 35;
            this.waitingTimeTB.TextChanged += new EventHandler(this.OnChanged);
            // 
            // label8
            // 
            this.label8.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label8.Location = new Point(6, 64);
            this.label8.Name = "label8";
            this.label8.Size = new Size(323, 40);
            this.label8.TabIndex = 34;
            this.label8.Text = "Label.WaitingTime";
            this.label8.TextAlign = ContentAlignment.BottomLeft;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(91, 110);
            this.label9.Name = "label9";
            this.label9.Size = new Size(73, 13);
            this.label9.TabIndex = 36;
            this.label9.Text = "Label.Minutes";
            // 
            // enableCB
            // 
            this.enableCB.AutoSize = true;
            this.enableCB.Location = new Point(13, 60);
            this.enableCB.Name = "enableCB";
            this.enableCB.Size = new Size(122, 17);
            this.enableCB.TabIndex = 37;
            this.enableCB.Text = "Label.MailerEnabled";
            this.enableCB.UseVisualStyleBackColor = true;
            this.enableCB.CheckedChanged += new EventHandler(this.enableCB_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.hostTB);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.waitingTimeTB);
            this.groupBox1.Controls.Add(this.portNUD);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.emailTB);
            this.groupBox1.Controls.Add(this.useSSLCB);
            this.groupBox1.Controls.Add(this.authRequiredCB);
            this.groupBox1.Controls.Add(this.authGB);
            this.groupBox1.Location = new Point(6, 62);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(335, 331);
            this.groupBox1.TabIndex = 38;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label4, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Top;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new Size(350, 50);
            this.tableLayoutPanel1.TabIndex = 39;
            // 
            // ConfigMailPlugin
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.enableCB);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.AcceptBtn);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OKBtn);
            this.Name = "ConfigMailPlugin";
            this.Size = new Size(350, 426);
            ((System.ComponentModel.ISupportInitialize)(this.portNUD)).EndInit();
            this.authGB.ResumeLayout(false);
            this.authGB.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }
}
