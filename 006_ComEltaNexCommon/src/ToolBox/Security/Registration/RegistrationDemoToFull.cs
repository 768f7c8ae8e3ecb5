/*
 * A user control that shows the installation serial, install date, demo expiration date and
 * remaining demo days read from the shared RegistrationManager, with a button that closes the
 * hosting form. The parameterless constructor builds the controls and fetches the manager with
 * null callbacks, so an already cached manager keeps its own callbacks. The constructor that takes
 * a RegistrationForm chains to it, fills the boxes through RefreshView, then stores the form. On
 * Load the hosting form gets a localized trial suffix in its title and is resized around the
 * control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.UI;
using Com.EltaNex.Common.Localization;
using Desaware.MachineLicense20;
namespace Com.EltaNex.Common.ToolBox.Security.Registration
{
    /// <summary>
    /// Represents the control displaying the demo license informations.
    /// </summary>
    public partial class RegistrationDemoToFull : System.Windows.Forms.UserControl, IResultable
    {
        private RegistrationForm registrationForm;
        private DialogResult result = DialogResult.Cancel;
        private RegistrationManager regManager;

        public RegistrationDemoToFull() 
        {
            InitializeComponent();
            regManager = RegistrationManager.Get(null, null, null);
            LocalizedString.LocalizeComponents(this);         
          
            //images
            ImageHelper.SetImageToButton(btnClose, ZalteVanImageIndex.imgCancel, ContentAlignment.MiddleLeft);
        }

        public RegistrationDemoToFull(RegistrationForm registrationForm)
            : this()
        {
            // RefreshView only needs regManager, which the chained constructor has already set, so
            // it can run before registrationForm is assigned.
            RefreshView();
            this.registrationForm = registrationForm;
        }

        #region public

        public DialogResult Result
        {
            get { return result; }
        }

        public UserControl ControlUI
        {
            get { return this; }
        }

        public RegistrationForm RegistrationForm
        {
            get { return registrationForm; }
        }

        public void RefreshView()
        {
            txtSerialNumber.Text = regManager.ClientLicense.InstallationSerial;
            txtInstallDate.Text = regManager.ClientLicense.InstallationDate.ToString();
            txtRemaining.Text = regManager.ClientLicense.DemoDaysRemaining.ToString();
            txtDemoExpire.Text = regManager.ClientLicense.ExpirationDate.ToString();
        }

        #endregion

        #region private events
        private void btnClose_Click(object sender, EventArgs e)
        {
            CloseForm();
        }

        private void CloseForm()
        {
            // ParentForm is null when the control is not placed on a form, and the click then does
            // nothing.
            if (ParentForm != null)
                ParentForm.Close();
        }

        private void RegistrationDemoToFull_Load(object sender, EventArgs e)
        {
            if (ParentForm != null)
            {
                // The suffix is appended on every Load, so loading the control twice in the same
                // form adds it twice.
                ParentForm.Text = ParentForm.Text + string.Format(" ({0})", LocalizedString.Get("trial_version"));
                // For the designer size of 419 by 243, the host form becomes 469 by 293.
                ParentForm.Size = new Size(Width + 50, Height + 50);
            }
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {            
        }

        #endregion     
    }
}
