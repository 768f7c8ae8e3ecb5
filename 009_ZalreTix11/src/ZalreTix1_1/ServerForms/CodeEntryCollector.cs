using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using AppLicenseLib;
using Com.EltaNex.Common.Localization;
using Desaware.MachineLicense20;

namespace ZalreTix1_1.ServerForms
{
    /// <summary>
    /// Asks the user for the installation code of a licence: the code typed in its form is the one
    /// the licence manager installs.
    /// </summary>
    public class CodeEntryCollector : ICodeEntryInputCollector
    {
        private readonly StringDictionary customData = new StringDictionary();
        private readonly TextBox codeBox = new TextBox();
        private ILicenseManager licenseManager;

        /// <summary>
        /// Installation is always manual, through the code typed in the form.
        /// </summary>
        public InstallationModes InstallModesOption { get { return InstallationModes.manualMode; } }

        /// <summary>
        /// Read again and trimmed at each get, so it follows what is currently in the box.
        /// </summary>
        public string InstallCode { get { return codeBox.Text.Trim(); } }

        public StringDictionary CustomData { get { return customData; } }

        public ILicenseManager LicenseManager { set { licenseManager = value; } }

        public int RetryCount { get; set; }

        /// <summary>
        /// Each call builds a new form around the same code box, so InstallCode reads what was
        /// typed in the last form shown.
        /// </summary>
        public Form GetCodeEntryCollectorForm()
        {
            Form frm = new Form();
            frm.Text = LocalizedString.Get("License.EnterCode");
            frm.FormBorderStyle = FormBorderStyle.FixedDialog;
            frm.StartPosition = FormStartPosition.CenterScreen;
            frm.MinimizeBox = frm.MaximizeBox = false;
            frm.ClientSize = new Size(340, 80);
            codeBox.SetBounds(10, 12, 320, 20);
            Button ok = new Button { Text = LocalizedString.Get("Button.OK"), DialogResult = DialogResult.OK };
            ok.SetBounds(174, 45, 75, 25);
            Button cancel = new Button { Text = LocalizedString.Get("Button.Cancel"), DialogResult = DialogResult.Cancel };
            cancel.SetBounds(255, 45, 75, 25);
            frm.Controls.AddRange(new Control[] { codeBox, ok, cancel });
            // Enter confirms and Escape cancels. The buttons' DialogResult closes a modal form.
            frm.AcceptButton = ok;
            frm.CancelButton = cancel;
            return frm;
        }
    }
}
