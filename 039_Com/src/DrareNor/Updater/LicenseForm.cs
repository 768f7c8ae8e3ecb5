/*
 * Shows a license agreement read from an embedded RTF resource and lets the user continue only
 * after ticking the accept box. On load it picks the resource matching the current UI culture's
 * two-letter language code and falls back to English. UpdateButtonsState ties nextBtn's Enabled to
 * acceptCB. The designer wires nextBtn to DialogResult.OK and closeBtn to Cancel, so the caller
 * reads the outcome from ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

using Com.EltaNex.Common.Localization;

namespace Com.DrareNor.Updater
{
    public partial class LicenseForm : Form  
    {
        public LicenseForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the controls whose resource-key texts get
            // localized must already exist.
            LocalizedString.LocalizeComponents(this, false);
        }

        private void LicenseForm_Load(object sender, EventArgs e)
        {
            try
            {
                // acceptCB starts unchecked, so this disables nextBtn until the user accepts.
                UpdateButtonsState();

                // For example, a French culture gives "fr" and looks up
                // "Com.DrareNor.Updater.Licenses.license_fr.rtf".
                string culture = LocalizedString.CurrentCulture.TwoLetterISOLanguageName;

                // extract license from embed resource
                Stream stream = GetEmbeddedStreamByName(Assembly.GetExecutingAssembly(), "Com.DrareNor.Updater.Licenses.license_" + culture + ".rtf");
                if (stream == null) 
                    stream = GetEmbeddedStreamByName(Assembly.GetExecutingAssembly(), "Com.DrareNor.Updater.Licenses.license_en.rtf");

                if (stream != null)
                {
                    using (stream)
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        licenseRtb.Rtf = sr.ReadToEnd();
                    }
                }
                else
                {
                    // With no license text at all, the box can't be ticked, so nextBtn stays
                    // disabled and only Close remains.
                    acceptCB.Enabled = false;
                }
            }
            catch(Exception ex)
            {
                // Load errors are only traced; the form still opens, and nextBtn keeps whatever
                // state it had.
                Trace.WriteLine("!> License Load Error: " + ex);
            }
        }

        private void UpdateButtonsState()
        {
            // Re-posts itself to the UI thread when called from another thread, because WinForms
            // controls may only be touched there.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(UpdateButtonsState));
                return;
            }
            nextBtn.Enabled = acceptCB.Checked;
        }

        private void acceptCB_CheckedChanged(object sender, EventArgs e)
        {
            UpdateButtonsState();
        }

        /// <summary>
        /// Matches the full name or any name ending in "." plus it, case-insensitively, e.g.
        /// "license_en.rtf" matches "Com.DrareNor.Updater.Licenses.license_en.rtf". The first match
        /// in manifest order wins, null means none, and the caller disposes the stream.
        /// </summary>
        public static Stream GetEmbeddedStreamByName(Assembly ass, string name)
        {
            string[] names = ass.GetManifestResourceNames();
            foreach (string resname in names)
            {
                if (resname.Equals(name, StringComparison.InvariantCultureIgnoreCase) || resname.EndsWith("." + name, StringComparison.InvariantCultureIgnoreCase))
                    return ass.GetManifestResourceStream(resname);
            }
            return null;
        }
    }
}
