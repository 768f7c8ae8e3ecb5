/*
 * A control that lets the user either create a profile from a name, a description and a register
 * flag, or restore one by choosing a .profile file. The two radio buttons decide which inputs are
 * live, and RB_CheckedChanged resets the chosen file on every switch. Both action buttons close
 * the hosting dialog with OK. The caller then reads LoadedProfile, ShouldRegister, UserName and
 * UserDescription to decide what to do. Save keeps the dialog open when a field fails
 * StringUtilities.IsValid.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

using CustomUIControls;
using Com.EltaNex.UI;
using SEInterfaces.MsgBox;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Network;

namespace ZalreTix1_1.UI
{
    public partial class ProfileControl : System.Windows.Forms.UserControl, SEInterfaces.MsgBox.NewUI.IUIEmbedable
    {
        /// <summary>
        /// Set by browseBtn_Click and cleared on a mode switch. It stays null until a profile file has been picked, so
        /// LoadedProfile is null in create mode.
        /// </summary>
        private string m_profilPath = null;

        #region properties
        internal string  LoadedProfile
        {
            get { return m_profilPath; }
        }

        /// <summary>
        /// Reads the checkbox live, so it is only meaningful while the control still exists.
        /// </summary>
        internal bool ShouldRegister
        {
            get { return registerCB.Checked; }
        }

        internal string UserName
        {
            get
            {
                return userName.Text;
            }
        }

        internal string UserDescription
        {
            get
            {
                return userDescr.Text;
            }
        }
        #endregion properties
        #region ctor

        public ProfileControl()
        {
            InitializeComponent();

            LocalizedString.LocalizeComponents(this, false);
            ImageHelper.SetImageToButton(restoreProfileBtn, ZalteVanImageIndex.LoadProfile, ContentAlignment.MiddleLeft);
            userMsgPict.Image = ImageHelper.GetBitmap("image.Warning");


        }
        #endregion ctor

        private void ProfileControl_Load(object sender, EventArgs e)
        {
            // Moves the caret to the end of the name box and gives it focus, so typing starts
            // there.
            userName.SelectionStart = userName.Text.Length;
            userName.Focus();
            userName.Select();

            // The warning panel, hidden in the designer, is shown on every load with the not-found
            // message.
            userInfoPanel.Visible =true;
            userErrorLbl.Text = LocalizedString.Get("no_profile_found");

            
            userName.Text = "";
            userDescr.Text = "";
            saveBtn.Text = LocalizedString.Get("Button.Create.Profil");
            // Overridden by RB_CheckedChanged below, which always leaves the restore button
            // disabled until a file is browsed.
            restoreProfileBtn.Enabled = true;
            saveBtn.Enabled= false;
            registerCB.Enabled=true;
            registerCB.Checked=false;

            // Applies the mode rules to the reset fields. With createRB checked by default,
            // saveBtn is first set to enabled and then disabled by ctrl_validating, because both
            // boxes are empty.
            RB_CheckedChanged(null, EventArgs.Empty);

        }

        #region handler
        /// <summary>
        /// The designer gives this button DialogResult.OK, and WinForms copies that to the form
        /// before Click runs. Setting None here cancels the close, so the user can correct the
        /// field.
        /// </summary>
        private void saveBtn_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (!StringUtilities.IsValid(userName.Text))
                {
                    MessageBoxHelper.Get().ShowError("Message.user_name_invalid");
                    this.ParentForm.DialogResult = DialogResult.None;
                    return;
                }

                if (!StringUtilities.IsValid(userDescr.Text))
                {
                    MessageBoxHelper.Get().ShowError("Message.descr_required");
                    this.ParentForm.DialogResult = DialogResult.None;
                    return;
                }
                this.ParentForm.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }
        /// <summary>
        /// Runs on every keystroke in either box. It enables Save only when both are non-empty; the
        /// stricter IsValid check happens on click.
        /// </summary>
        private void ctrl_validating(object sender, EventArgs e)
        {
            try
            {
                saveBtn.Enabled = !string.IsNullOrEmpty(userName.Text) &&
                    !string.IsNullOrEmpty(userDescr.Text);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        private void restoreProfileBtn_Click(object sender, EventArgs e)
        {
            try
            {
                ParentForm.DialogResult = DialogResult.OK;
                
            }
            catch (InvalidOperationException ex)
            {
                MessageBoxHelper.Get().ShowError(Handle, ex.Message);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(Handle, ex);
            }
        }

        /// <summary>
        /// Both radio buttons share this handler, so one mode switch runs it twice: once for the
        /// button being unchecked and once for the one being checked.
        /// </summary>
        private void RB_CheckedChanged(object sender, EventArgs e)
        {
            restoreProfileBtn.Enabled = restoreRB.Checked || !restoreRB.Enabled;
            
            userName.Enabled = createRB.Checked;
            userDescr.Enabled = createRB.Checked;
            registerCB.Enabled = createRB.Checked;
            saveBtn.Enabled = createRB.Checked;
            // Clearing the path forces a fresh browse after every switch, so a file picked in
            // restore mode never carries over.
            profilePathTB.Text=string.Empty;
            m_profilPath = null;
            restoreProfileBtn.Enabled = false;
            
            // In create mode the Save state is recomputed from the text boxes instead of being
            // left enabled.
            if (createRB.Checked)
                ctrl_validating(null, EventArgs.Empty);

        }

        private void browseBtn_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDlg = new OpenFileDialog())
            {
                // Only an existing single file can be chosen; cancelling returns early and leaves
                // the earlier path and button state unchanged.
                openFileDlg.CheckFileExists = true;
                openFileDlg.DefaultExt = ".profile";
                openFileDlg.Filter = "Profile Files (*.profile)|*.profile";
                openFileDlg.Multiselect = false;

                if (openFileDlg.ShowDialog() != DialogResult.OK) return;
             
                m_profilPath = openFileDlg.FileName;
                profilePathTB.Text = m_profilPath;
                restoreProfileBtn.Enabled = true;
            }
        }
        #endregion

 

        /// <summary>
        /// Hosts the control in a form titled by the "profile_node" key. Copying the form's back
        /// colour onto panel1 lets the host's colour show through.
        /// </summary>
        public Form Embed()
        {
            Form form = UIManager.EmbedUserControl(this, "profile_node");

            panel1.BackColor = form.BackColor;
            form.MinimizeBox = false;
            form.MaximizeBox = false;

            // A skinnable host draws its own frame, so the fixed border is applied only to plain
            // forms.
            if (!(form is SkinnableForm))
                form.FormBorderStyle = FormBorderStyle.FixedSingle;

            form.StartPosition = FormStartPosition.CenterScreen;


            return form;
        }

    }
}
