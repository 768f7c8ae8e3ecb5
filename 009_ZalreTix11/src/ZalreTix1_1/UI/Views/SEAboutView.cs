using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using AppLicenseLib;
using Desaware.MachineLicense20;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using CustomUIControls;
using ZalreTix1_1.ServerForms;

namespace ZalreTix1_1.UI.Views
{
    /// <summary>
    /// The About view: the program's version, the licence state and the data the licence manager
    /// gives (holder, serial code).
    /// </summary>
    public class SEAboutView : UIItemView, ILicenseDataViewer
    {
        private readonly CustomPanel panel = new CustomPanel();
        private readonly Label versionLabel = new Label();
        private readonly Label licenseLabel = new Label();
        /// <summary>
        /// The licence manager fills these rows through the ILicenseDataViewer calls below.
        /// </summary>
        private readonly ListView licenseData = new ListView();

        public SEAboutView()
        {
            this.panel.Dock = DockStyle.Fill;
            this.versionLabel.SetBounds(15, 35, 500, 20);
            this.licenseLabel.SetBounds(15, 60, 500, 20);
            this.licenseData.SetBounds(15, 90, 500, 150);
            this.licenseData.View = View.Details;
            this.licenseData.Columns.Add(LocalizedString.Get("Column.Name"), 200);
            this.licenseData.Columns.Add(LocalizedString.Get("Column.Details"), 280);
            this.panel.Controls.AddRange(new Control[] { this.versionLabel, this.licenseLabel, this.licenseData });
            this.Controls.Add(this.panel);
        }

        public ILicenseManager LicenseManager { get; set; }

        public override void UpdateView(bool force)
        {
            this.panel.TitleImage = this.Properties.TitleImage;
            this.panel.Text = this.Properties.Title;
            // The version shown is this assembly's version.
            this.versionLabel.Text = LocalizedString.Get("Label.Version") + " " + Assembly.GetExecutingAssembly().GetName().Version;
            // The list is cleared first so that repeated updates do not add duplicate rows.
            this.licenseData.Items.Clear();
            // The manager is read again on each update. When it is null, the licence label keeps
            // its previous text and the list stays empty.
            this.LicenseManager = SESrv.Instance.LicenseManager;
            if (this.LicenseManager != null)
            {
                // The key is "License." plus the licence type's text.
                this.licenseLabel.Text = LocalizedString.Get("License." + this.LicenseManager.LicenseType);
                this.LicenseManager.FillDataViewer(this);
            }
        }

        public void AddData(string name, string value)
        {
            // The name is a localization key, and the value is shown as given.
            this.licenseData.Items.Add(new ListViewItem(new string[] { LocalizedString.Get(name), value }));
        }

        public void SetSerialCode(string serialCode)
        {
            this.AddData("Label.SerialCode", serialCode);
        }

        public void SetLicenseKey(string licenseKey)
        {
            this.AddData("Label.LicenseKey", licenseKey);
        }

        public void SetErrorStatus(ValidationStatus message)
        {
            // The status is turned into a "License." key the same way as the licence type.
            this.AddData("Label.LicenseStatus", LocalizedString.Get("License." + message));
        }
    }
}
