using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using CustomUIControls;
using ZalreTix.Forms.Configuration;

namespace ZalreTix1_1.Configuration
{
    /// <summary>
    /// The configuration window (tray menu and main menu): the settings pages of SettingUI, one
    /// window at a time.
    /// </summary>
    public class SEConfiguration : FlashForm
    {
        private static SEConfiguration seConfiguration;
        private readonly SettingUI settingUI1 = new SettingUI();
        private readonly Dictionary<string, IInitializable> initializables;
        private string selectedTab;

        /// <summary>
        /// d: the program's settings state objects by name (each settings page saves its own).
        /// </summary>
        public SEConfiguration(Dictionary<string, IInitializable> d)
        {
            this.Text = LocalizedString.Get("Menu.Configuration");
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(400, 500);
            this.settingUI1.Dock = DockStyle.Fill;
            this.Controls.Add(this.settingUI1);
            this.initializables = d;
            this.Load += SEConfiguration_Load;
        }

        /// <summary>
        /// The pages of the settings this program holds: the notifications.
        /// </summary>
        private void SEConfiguration_Load(object sender, EventArgs e)
        {
            this.settingUI1.RegisterPlugins(new ConfigNotificationPlugin(this.initializables["Notification"]));

            // A tab set before the window loaded is applied once its page exists.
            if (this.selectedTab != null)
                this.settingUI1.SelectTab(this.selectedTab);
        }

        public string SelectedTab
        {
            get { return this.selectedTab; }
            set
            {
                this.selectedTab = value;
                this.settingUI1.SelectTab(value);
            }
        }

        /// <summary>
        /// A failure to unregister the pages is only traced, so closing never throws from here (as
        /// the newer window's).
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            try
            {
                this.settingUI1.UnRegisterAllPlugins();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("!> SEConf: " + ex);
            }
        }

        /// <summary>
        /// One shared window; the dictionary is taken when a new one is made.
        /// </summary>
        public static SEConfiguration GetSEConfiguration(Dictionary<string, IInitializable> dic)
        {
            if (seConfiguration == null)
            {
                seConfiguration = new SEConfiguration(dic);
                seConfiguration.Disposed += delegate { seConfiguration = null; };
            }
            return seConfiguration;
        }
    }
}
