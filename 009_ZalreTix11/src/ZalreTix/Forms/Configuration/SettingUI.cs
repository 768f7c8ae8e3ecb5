using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Localization;
using ZalreTix.Remote.Plugin;
using ZalreTix.Remote.Server;
using IConfigurationPlugin = ZalreTix.Remote.Plugin.IConfigurationPlugin;
using Exit = ZalreTix.Remote.Plugin.Exit;

namespace ZalreTix.Forms.Configuration
{
    /// <summary>
    /// The settings window's pages of the newer client: one tab a page (as the desktop's SettingUI,
    /// without its archive page). A page's settings are saved on the server, through the proxy's
    /// initializer, when the page reports OK or Save (012's other name of OK); both and Cancel close the window.
    /// </summary>
    public class SettingUI : UserControl
    {
        private readonly TabControl tabSettingUI = new TabControl { Dock = DockStyle.Fill, Name = "tabSettingUI" };
        private readonly List<IConfigurationPlugin> plugins = new List<IConfigurationPlugin>();

        public SettingUI()
        {
            Controls.Add(tabSettingUI);
            tabSettingUI.SelectedIndexChanged += delegate
            {
                if (tabSettingUI.SelectedIndex > -1 && tabSettingUI.SelectedIndex < plugins.Count)
                    plugins[tabSettingUI.SelectedIndex].FillUI();
            };
        }

        /// <summary>
        /// Pages are inserted first, so plugins[i] is the page of TabPages[i] and the last one
        /// registered is shown.
        /// </summary>
        public void RegisterPlugins(IConfigurationPlugin plugin)
        {
            plugins.Insert(0, plugin);
            TabPage tabPage = new TabPage(plugin.Title) { Name = plugin.Name };
            tabSettingUI.TabPages.Insert(0, tabPage);
            plugin.UIControl.Dock = DockStyle.Fill;
            tabPage.Controls.Add(plugin.UIControl);
            plugin.FillUI();
            plugin.StateChanged += ChangeState;
            // Windows moves the selection to the page pushed to 1; Mono keeps 0 and its page shown, so it is left first
            tabSettingUI.DeselectTab(0);
            tabSettingUI.SelectedIndex = 0;
        }

        public void UnRegisterPlugins(IConfigurationPlugin plugin)
        {
            int index = plugins.IndexOf(plugin);
            if (index < 0) return;
            tabSettingUI.TabPages.RemoveAt(index);
            plugins.RemoveAt(index);
            plugin.Close();
        }

        public void UnRegisterAllPlugins()
        {
            foreach (IConfigurationPlugin p in plugins.ToArray()) UnRegisterPlugins(p);
        }

        public void SelectTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName)) tabSettingUI.SelectedIndex = 0;
            else if (tabSettingUI.TabPages.ContainsKey(tabName)) tabSettingUI.SelectTab(tabSettingUI.TabPages[tabName]);
        }

        private void ChangeState(object sender, StateChangedArgs args)
        {
            IConfigurationPlugin plugin = sender as IConfigurationPlugin;
            if (plugin == null) return;

            if (args.Issue != Exit.Cancel)
            {
                try
                {
                    foreach (IXInitializable i in plugin.Initializables)
                        if (i != null) SESrv.Instance.Initializer.SaveState(i);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("!> SettingUI: " + ex);
                    SESrv.Instance.Prompt.ShowError(ex, false);
                    return;
                }
            }
            if ((args.Issue == Exit.OK || args.Issue == Exit.Cancel) && ParentForm != null) ParentForm.Close();
        }
    }
}
