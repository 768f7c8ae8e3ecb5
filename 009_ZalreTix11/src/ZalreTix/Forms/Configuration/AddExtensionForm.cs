/*
 * Modal prompt that reads an extension from a text box and validates it. The accepted value is
 * exposed through Extension after the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.UI;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM;
using ZalreTix.Client.Windows;

namespace ZalreTix.Forms.Configuration
{
    public partial class AddExtensionForm : FlashableWindow
    {
        /// <summary>
        /// Stays null until OK is pressed with empty or valid text. Pressing Close never sets it.
        /// </summary>
        private string extension;

        public AddExtensionForm()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            ImageHelper.SetImageToButton(this.btnOK, ZalteVanImageIndex.Okay, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(this.btnClose, ZalteVanImageIndex.Cancel, ContentAlignment.MiddleLeft);
        }

        public string Extension
        {
            get { return extension; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // An empty box counts as a cancel and sets Extension to an empty string.
            if (string.IsNullOrEmpty(this.txtExtension.Text))
            {
                this.extension = string.Empty;
                this.DialogResult = DialogResult.Cancel;
                return;
            }
            if (StringUtilities.IsValidExtension(this.txtExtension.Text))
            {
                this.extension = this.txtExtension.Text;
                // Setting DialogResult closes a form shown with ShowDialog, so OK ends the dialog
                // only when the input is valid.
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                // Invalid text keeps the dialog open and passes the typed text into the error
                // message.
                PMZalreTix.Root.PromptFactory.ShowError("Error.NotValidExtension", null, new string[] { this.txtExtension.Text });
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

    }
}
