/*
 * Shows an about pane with two parts: a read-only rich text box filled from a localized embedded
 * RTF resource, with its version placeholders replaced, and a group of controls showing the
 * licence holder, serial code and key. UpdateView calls LoadPane, which runs both fill steps on
 * each update until a licence with a non-empty serial code has been shown; after that, later
 * updates change nothing. OnPaint realigns the licence value controls before each paint so they
 * sit to the right of the widest caption, whatever width localization gives the captions.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client.PM;
using ZalreTix.Remote.Dto;
using System.Reflection;

namespace ZalreTix.Explorer.Views
{
    public partial class SEAboutView : Client.UIAdapters.WinForms.SEItemView
   {
        /// <summary>
        /// Only FillLicenseData sets this, and it becomes true only once the licence has a serial
        /// code. While it is false, each UpdateView reloads both the about text and the licence
        /// fields.
        /// </summary>
        private bool _filled = false;

        public SEAboutView()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
         }

        public override void UpdateView(bool force)
        {
            LoadPane();
        }

        internal void LoadPane()
        {
            if (!_filled)
            {
                // Cleared first so that FillLicenseData can tell whether a NAME entry was found
                // before it prepends FIRST_NAME.
                lblUser.Text = string.Empty;
                FillAboutTextBox();
                FillLicenseData();
            }
        }

        /// <summary>
        /// Fill the RichTextBox with the About.<Culture>.rtf ressource file
        /// </summary>
        private void FillAboutTextBox()
        {
            // The resource name suffix comes from the localized "File.About" string, so each
            // culture can name its own RTF file. If no embedded resource matches, the stream is
            // null and the box keeps its previous content.
            string aboutRessourceName = "About." + Com.EltaNex.Common.Localization.LocalizedString.Get("File.About");
            Stream stream = null;
            try
            {
                stream = AssemblyHelper.GetEmbeddedStreamByName(Assembly.GetExecutingAssembly(), aboutRessourceName);
                if (stream != null)
                {
                    string aboutText;
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        aboutText = sr.ReadToEnd();
                    }

                    // Replace with RessourceString
                    string trialString = LocalizedString.Get("Message.Trial");
                    XUpdateInfo xUpdateInfo = null;
                    // Failures while reading the update info are swallowed so the about text still
                    // shows, with empty brackets where the server version would go.
                    try
                    {
                        xUpdateInfo = PMZalreTix.Root.Proxy.UpdateService.LastUpdateInfo;
                    }
                    catch { }
                    Version version = Assembly.GetExecutingAssembly().GetName().Version;
                    aboutText = aboutText.Replace("#2#", trialString);
                    aboutText = aboutText.Replace("#1#", version + " [" + (xUpdateInfo == null ? "" : xUpdateInfo.CurrentVersion) + "]");
                    aboutText = aboutText.Replace("#0#", String.Format("{0}.{1}", version.Major, version.Minor));
                    txtAbout.Rtf = aboutText;
                }
            }
            catch (Exception ex)
            {
                // Any other failure is shown as plain text in the box instead of being raised, for
                // example RTF the control cannot parse.
                txtAbout.Text = ex.Message;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Set text of controls about license data
        /// </summary>
        private void FillLicenseData()
        {
            if (!_filled)
            {
                // When called off the UI thread, the method re-enters itself through Invoke, so
                // the controls are only touched on the thread that owns them.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() => { FillLicenseData(); }));
                }
                else
                {
                    XLicenseInfo lInfo = PMZalreTix.Root.RemoteServer.LicenseService.CurrentLicenseInfo;
                    if (lInfo.CustomData != null)
                    {
                        if (lInfo.CustomData.ContainsKey("NAME"))
                            lblUser.Text = lInfo.CustomData["NAME"];

                        // FIRST_NAME is put in front of any NAME already set, so NAME "Smith" and
                        // FIRST_NAME "Ann" give "Ann Smith". FIRST_NAME alone is used as is.
                        if (lInfo.CustomData.ContainsKey("FIRST_NAME"))
                        {
                            if (string.IsNullOrEmpty(lblUser.Text))
                                lblUser.Text = lInfo.CustomData["FIRST_NAME"];
                            else
                                lblUser.Text = lInfo.CustomData["FIRST_NAME"] + " " + lblUser.Text;
                        }
                    }
                    txtSerialCode.Text = string.IsNullOrEmpty(lInfo.SerialCode) ? string.Empty : lInfo.SerialCode;
                    txtKey.Text = string.IsNullOrEmpty(lInfo.LicenseKey) ? string.Empty : lInfo.LicenseKey;
                    _filled = !string.IsNullOrEmpty(lInfo.SerialCode);
                }
            }
        }

        /// <summary>
        /// Override of System.Windows.Forms.Control 
        /// Aligns the license values next to the widest caption before painting.
        /// </summary>
        /// <param name="e">Information about the paint event</param>
       protected override void OnPaint(PaintEventArgs e)
       {
            // Example: with captions 70, 116 and 82 wide and lblLicense.Left at 8, the values
            // start at 8 + 116 + 10 = 134.
            int strLicenceToWidth = lblLicense.Width;
            if (strLicenceToWidth < lblSerialCode.Width) strLicenceToWidth = lblSerialCode.Width;
            if (strLicenceToWidth < label1.Width) strLicenceToWidth = label1.Width;
            int pos = lblLicense.Left + strLicenceToWidth + 10;
            lblUser.Left = pos;
            txtSerialCode.Left = pos;
            txtKey.Left = pos;
            base.OnPaint(e);
       }

   }
}
