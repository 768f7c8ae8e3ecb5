/*
 * Hosts configuration plugins as tab pages of one tab control, next to an archive settings page
 * with its own OK, Accept and Cancel buttons. Each plugin is inserted at the front of both the
 * plugins list and the tab pages, so its list index is also its tab index, which FillUIPlugin,
 * ChangeState and UnRegisterPlugins rely on. A plugin's StateChanged event saves the selected
 * plugin's initializables and may close the parent form. The archive page reads and writes
 * archiveConfigManager and runs archiving on another thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Com.EltaNex.Applications.Configuration;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;
using SEInterfaces.MsgBox;
using Exit = ZalreTix.Remote.Plugin.Exit;

namespace ZalreTix1_1.Configuration
{
    public partial class SettingUI : UserControl
    {
        public SettingUI()
        {
            // The controls must exist before LocalizedString walks them and before images are set
            // on the buttons.
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
            ImageHelper.SetImageToButton(button1, ZalteVanImageIndex.Validation_greenlight, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(button3, ZalteVanImageIndex.Validation_orangelight, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(button2, ZalteVanImageIndex.Validation_redlight, ContentAlignment.MiddleLeft);
        }

        /// <summary>
        /// Kept in the same order as the leading tab pages, so index 0 is the latest registered
        /// plugin.
        /// </summary>
        private readonly List<IConfigurationPlugin> plugins = new List<IConfigurationPlugin>();

        private void SettingUI_Load(object sender, EventArgs e)
        {
            // Leaves only plugin tabs visible. While the archive tab is present, it sits after
            // every plugin tab because plugins are inserted at index 0, so it never shifts their
            // indexes.
            tabSettingUI.TabPages.Remove(tabArchive);
        }

        public void RegisterPlugins(IConfigurationPlugin plugin)
        {
            Assert.IsValid(plugin);

            // Inserting at 0 in both keeps them aligned: after registering A then B, each holds B
            // at 0 and A at 1.
            plugins.Insert(0, plugin);
            TabPage tabPage = new TabPage(plugin.Title) { Name = plugin.Name };
            tabSettingUI.TabPages.Insert(0, tabPage);
            plugin.UIControl.Dock = DockStyle.Fill;
            tabPage.Controls.Add(plugin.UIControl);
            // ChangeState is wired after this first fill, so it does not run for events raised
            // during it.
            plugin.FillUI();
            plugin.StateChanged += ChangeState;
            tabSettingUI.SelectedIndex = 0;
        }

        public void UnRegisterPlugins(IConfigurationPlugin plugin)
        {
            if (plugin == null) return;

            // The tab index is read from the list, so the tab is removed first; an unregistered
            // plugin gives -1, which RemoveAt rejects with an exception.
            tabSettingUI.TabPages.RemoveAt(plugins.IndexOf(plugin));
            plugins.RemoveAt(plugins.IndexOf(plugin));
            plugin.Close();
        }

        public void UnRegisterAllPlugins()
        {
            if (plugins != null)
            {
                // A copy is walked because UnRegisterPlugins removes entries from the list.
                foreach (IConfigurationPlugin p in plugins.ToArray()) UnRegisterPlugins(p);
            }
        }

        public void SelectTab(string tabName)
        {
            // Null or empty selects the first tab, and an unknown name leaves the selection
            // unchanged.
            if (string.IsNullOrEmpty(tabName)) tabSettingUI.SelectedIndex = 0;
            else
            {
                if (tabSettingUI.TabPages.ContainsKey(tabName)) tabSettingUI.SelectTab(tabSettingUI.TabPages[tabName]);
            }
        }

        void ChangeState(object sender, StateChangedArgs args)
        {
            if (!(sender is IConfigurationPlugin)) return;

            // Uses the plugin on the selected tab, found by index, not the sender.
            foreach (IInitializable i in plugins[tabSettingUI.SelectedIndex].Initializables)
            {
                Initializer.SaveState(i);
            }

            if (args.Issue == Exit.Close || args.Issue == Exit.Save) ParentForm.Close();
        }

        private void FillUIPlugin(object sender, EventArgs e)
        {
            // Skips the archive tab, whose index equals plugins.Count, and also -1, which means no
            // tab is selected.
            if (tabSettingUI.SelectedIndex > -1 && tabSettingUI.SelectedIndex < plugins.Count)
                plugins[tabSettingUI.SelectedIndex].FillUI();
        }

        private static void ShowError(string message, params object[] param)
        {
            string errorMessage = string.Format(LocalizedString.Get(message), param);
            MessageBoxHelper.Get().ShowInfo(errorMessage);
        }

        private bool SaveValues()
        {

            return true;
        }

        private void CloseParent()
        {
            if (ParentForm != null) ParentForm.Close();
        }

        void ArchiveTask()
        {
            // Runs on the thread started by btnArchiveNow_Click, so errors are caught and reported
            // here.
            try
            {
                if (string.IsNullOrEmpty(txtArchiveDirectory.Text))
                    throw new Exception("invalid_folder");

                if (Directory.Exists(txtArchiveDirectory.Text))
                {
                    if (archiveConfigManager.ArchiveAll(txtArchiveDirectory.Text))
                        MessageBoxHelper.Get().ShowInfo("Message.ArchiveCompleted", DateTime.Now.ToString());
                }
                else
                {
                    throw new DirectoryNotFoundException(string.Format("Directory '{0}' not found", txtArchiveDirectory.Text));
                }
                // Reached whenever the directory exists, even if ArchiveAll returns false.
                archiveConfigManager.LastErrorMessage = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex.Message);
                archiveConfigManager.LastErrorMessage = ex.Message;
            }
        }

        private void btnArchiveNow_Click(object sender, EventArgs e)
        {
            try
            {
                // This catch covers only the prompt and the launch; ArchiveTask handles its own
                // errors.
                DialogResult dr = MessageBoxHelper.Get().AskConfirm("se_confirm_msg");
                if (dr == DialogResult.Yes)
                {
                    MethodInvoker mi = () =>
                                           {
                                               ArchiveTask();
                                           };
                    AsyncHelper.LaunchInNewThread(mi);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex.Message);
                archiveConfigManager.LastErrorMessage = ex.Message;
            }
        }

        private void btnFindArchiveDirectory_Click(object sender, EventArgs e)
        {
            // Only an existing directory replaces the text, so a null or missing path keeps the
            // old value.
            string archiveDir = archiveConfigManager.SelectNewDirectory(null);

            if (Directory.Exists(archiveDir))
                txtArchiveDirectory.Text = archiveDir;
        }

        private void txtArchiveDirectory_TextChanged(object sender, EventArgs e)
        {
            // The box is read-only, so only code changes the path here.
            btnArchiveNow.Enabled = Directory.Exists(txtArchiveDirectory.Text);
        }

        private void SaveArchiveValues()
        {
            try
            {
                // The directory is stored only if it existed at its last check; the checkboxes are
                // stored regardless.
                if (btnArchiveNow.Enabled)
                {
                    archiveConfigManager.ArchiveDirectory = txtArchiveDirectory.Text;
                }

                archiveConfigManager.AutoArchivingEnabled = chkEnableAutoArchive.Checked;
                archiveConfigManager.ArchiveAtStartUp = chkArchiveStartUp.Checked;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex.Message);
                Trace.WriteLine(ex.ToString());
            }
        }

        private void LoadArchiveValues()
        {
            try
            {
                // The enable box is set first, so its CheckedChanged handler, which can clear the
                // start-up box, runs before the stored start-up value is applied.
                chkEnableAutoArchive.Checked = archiveConfigManager.AutoArchivingEnabled;
                txtArchiveDirectory.Text = archiveConfigManager.ArchiveDirectory;
                lblArchiveErrorLabel.Text = archiveConfigManager.LastErrorMessage;
                chkArchiveStartUp.Checked = archiveConfigManager.ArchiveAtStartUp;
                chkArchiveStartUp.Enabled = chkEnableAutoArchive.Checked;

                if (!string.IsNullOrEmpty(txtArchiveDirectory.Text)) 
                    if (!Directory.Exists(txtArchiveDirectory.Text))
                    {
                        archiveConfigManager.LastErrorMessage = string.Format("Directory '{0}' not exists", txtArchiveDirectory.Text);
                    }

                btnArchiveNow.Enabled = !string.IsNullOrEmpty(txtArchiveDirectory.Text) && Directory.Exists(txtArchiveDirectory.Text);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex.Message);
                // Setting LastErrorMessage can also throw; ignoring that lets the trace line below
                // still be written.
                try
                {
                    archiveConfigManager.LastErrorMessage = ex.Message;
                }
                catch { }
                Trace.WriteLine(ex.ToString());
            }
        }

        private void archiveConfigManager_ItemSet(object sender, ItemSetEventArgs e)
        {
            if (e.ItemName == "archive_error") lblArchiveErrorLabel.Text = e.ItemValue;
        }

        private void chkEnableAutoArchive_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps start-up archiving off and disabled whenever automatic archiving is off.
            if (chkEnableAutoArchive.Checked == false) chkArchiveStartUp.Checked = false;

            chkArchiveStartUp.Enabled = chkEnableAutoArchive.Checked;
        }

        private void chkArchiveStartUp_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void button1_Click(object sender, EventArgs e)
        {
            SaveArchiveValues();
            CloseParent();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            SaveArchiveValues();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Cancel reloads the stored values over the edits before closing, which drops unsaved
            // changes from the controls.
            LoadArchiveValues();
            CloseParent();
        }
    }
}
