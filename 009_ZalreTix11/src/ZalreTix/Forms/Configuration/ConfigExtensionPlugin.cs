using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;

using Com.EltaNex.Common.Configuration;
using ZalreTix.Client.PM;
using ZalreTix.Remote.Plugin;
using ZalreTix.Remote.Server;
#if DESKTOP
using IConfigurationPlugin = Com.EltaNex.Common.Configuration.IConfigurationPlugin;
using StateChangedHandler = Com.EltaNex.Common.Configuration.StateChangedHandler;
#else
using IConfigurationPlugin = ZalreTix.Remote.Plugin.IConfigurationPlugin;
using StateChangedHandler = ZalreTix.Remote.Plugin.StateChangedHandler;
using IInitializable = ZalreTix.Remote.Server.IXInitializable;
#endif

namespace ZalreTix.Forms.Configuration
{
    public partial class ConfigExtensionPlugin : UserControl, IConfigurationPlugin
    {
        private const string KEY_TEXT_EXT = "TEXT_EXT";
        private const string KEY_DEFAULT_TEXT_EXT = "DEFAULT_TEXT_EXT";
        private const string KEY_MERGE_PROGRAM = "MERGE_PROGRAM";
        private const string KEY_MICROSOFT_OFFICE = "MicrosoftOffice";
        private const string KEY_OPENOFFICE = "OpenOffice";
        private readonly IInitializable initializable;

        public ConfigExtensionPlugin()
        {
            InitializeComponent();

            try
            {
                ImageHelper.SetImageToButton(OKBtn, ZalteVanImageIndex.OkImageIndex, ContentAlignment.MiddleLeft);
                ImageHelper.SetImageToButton(AcceptBtn, ZalteVanImageIndex.AcceptImageIndex, ContentAlignment.MiddleLeft);
                ImageHelper.SetImageToButton(CancelBtn, ZalteVanImageIndex.CancelImageIndex, ContentAlignment.MiddleLeft);

                LocalizedString.LocalizeComponents(this);
            }
            catch (Exception e)
            {
                // A failure while setting button images or localizing is shown to the user and is
                // not rethrown, so the control is still created.
                PMZalreTix.Root.PromptFactory.ShowError(e, false);
            }
        }

        public ConfigExtensionPlugin(IInitializable init) : this()
        {
            // Every handler that reads or writes settings uses this initializable. The
            // parameterless constructor leaves it null, and FillUI then does nothing.
            Assert.IsValid(init);
            initializable = init;
        }

        public void OnStateChanged(Exit i)
        {
            if (StateChanged != null)
                StateChanged(this, new StateChangedArgs(i));
        }

        #region IConfigurationPlugin Members

        public event StateChangedHandler StateChanged;

        #endregion


        public void FillUI()
        {
            // Without an initializable there is nowhere to read settings from, so the controls
            // keep their designer state.
            if (initializable == null) return;

            // The handlers are detached while LoadMergingValues sets the radio buttons, so filling
            // the UI doesn't count as a user edit and enable Save. They are attached again
            // afterwards, and Save is disabled last.
            chkMOffice.CheckedChanged -= new EventHandler(chkMOffice_CheckedChanged);
            chkOpenOffice.CheckedChanged -= new EventHandler(chkMOffice_CheckedChanged);
            lstExtension.ControlAdded -= new ControlEventHandler(lstExtension_ControlAdded);
            lstExtension.Items.Clear();
            btnExtDelete.Enabled = false;
            lblMOffice.Text = string.Empty;
            lblOOffice.Text = string.Empty;
            LoadMergingValues();

            chkMOffice.CheckedChanged += new EventHandler(chkMOffice_CheckedChanged);
            chkOpenOffice.CheckedChanged += new EventHandler(chkMOffice_CheckedChanged);
            lstExtension.ControlAdded += new ControlEventHandler(lstExtension_ControlAdded);

            AcceptBtn.Enabled = false;
        }

        public void Close()
        {
        }

        private void lstExtension_ControlAdded(object sender, ControlEventArgs e)
        {
            AcceptBtn.Enabled = true;
        }

        private void chkMOffice_CheckedChanged(object sender, EventArgs e)
        {
            AcceptBtn.Enabled = true;
        }

        private void LoadMergingValues()
        {
            try
            {
                // Both suites start unchecked, disabled and marked as not installed. Only a suite
                // that MergeConfigManager reports as installed is enabled again and has its label
                // cleared.
                chkOpenOffice.Checked = false;
                chkMOffice.Checked = false;
                chkOpenOffice.Enabled = false;
                chkMOffice.Enabled = false;
                lblOOffice.Text = LocalizedString.Get("Message.NotInstalled");
                lblMOffice.Text = LocalizedString.Get("Message.NotInstalled");

                string textext = initializable.GetValue(KEY_TEXT_EXT);
                if (textext != null)
                {
                    string[] split = textext.Split(';');
                    if (split != null && split.Length > 0)
                    {
                        for (int i = 0; i < split.Length; i++)
                        {
                            if (StringUtilities.IsValidExtension(split[i]))
                            {
                                // Stored extensions are lowercased, and a value already in the
                                // list is skipped, so calling FillUI again does not add
                                // duplicates. Entries that fail IsValidExtension, such as empty
                                // pieces from ";;", are dropped.
                                if (!lstExtension.Items.Contains(split[i].ToLower()))
                                    lstExtension.Items.Add(split[i].ToLower());
                            }
                        }
                    }
                }
                if (PMZalreTix.Root.MergeConfigManager.AnyOfficeProgramInstalled())
                {
                    if (PMZalreTix.Root.MergeConfigManager.IsInstalled(OfficeProgramType.OpenOffice))
                    {
                        chkOpenOffice.Enabled = true;
                        lblOOffice.Text = string.Empty;
                        if (PMZalreTix.Root.MergeConfigManager.CurrentOfficeProgram == OfficeProgramType.OpenOffice)
                            chkOpenOffice.Checked = true;
                    }
                    if (PMZalreTix.Root.MergeConfigManager.IsInstalled(OfficeProgramType.MicrosoftOffice))
                    {
                        chkMOffice.Enabled = true;
                        lblMOffice.Text = string.Empty;
                        if (PMZalreTix.Root.MergeConfigManager.CurrentOfficeProgram == OfficeProgramType.MicrosoftOffice)
                            chkMOffice.Checked = true;
                    }
                }

            }
            catch (Exception e)
            {
                PMZalreTix.Root.PromptFactory.ShowError(e, false);
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }


        #region IConfigurationPlugin Members
        /// <summary>
        /// Exposes the single initializable passed to the constructor. When the parameterless
        /// constructor was used, the only element is null.
        /// </summary>
        public IEnumerable<IInitializable> Initializables
        {
            get { return new IInitializable[] { initializable }; }
        }
        #endregion

        #region IPluginCommon Members
        public event EventHandler<ErrorOccuredArgs> ErrorOccured;
        public IXInitializer Initializer
        {
            get { return null; }
            set { }
        }
        #endregion

        #region IPlugin Members
        public Control UIControl
        {
            get { return this; }
        }
        public string Title
        {
            set { throw new NotSupportedException(); }

            get { return LocalizedString.Get("Title.Merging"); }
        }
        #endregion


        private void btnExtAdd_Click(object sender, EventArgs e)
        {
            AddExtensionForm form = new AddExtensionForm();
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // A duplicate from the add dialog is ignored without any message, and Save stays
                // in its current state.
                if (!lstExtension.Items.Contains(form.Extension))
                {
                    lstExtension.Items.Add(form.Extension);
                    AcceptBtn.Enabled = true;
                }
            }
        }

        private void lstExtension_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox obj = sender as ListBox;
            string text = initializable.GetValue(KEY_DEFAULT_TEXT_EXT);
            // When no default list is stored, the Delete button's state is left as it was.
            if (string.IsNullOrEmpty(text)) return;
            string[] split = text.Split(';');
            if (obj != null && obj == lstExtension)
            {
                // Extensions are listed defaults first, so an index at or past the count of the
                // DEFAULT_TEXT_EXT entries is a user-added one and may be deleted. For example,
                // with three defaults, indices 0 to 2 keep Delete disabled and index 3 enables it.
                btnExtDelete.Enabled = (lstExtension.SelectedIndex >= split.Length);
            }
        }

        private void btnExtDelete_Click(object sender, EventArgs e)
        {
            if (PMZalreTix.Root.PromptFactory.AskConfirm("se_confirm_suppr_msg", null) == 0)
            {
                // The index is captured before removal so the selection can move to the item that
                // takes its place. If the last item was removed, the index is out of range and
                // nothing is selected.
                int selectedindex = lstExtension.SelectedIndex;
                if (lstExtension != null && lstExtension.SelectedIndex > 1)
                {
                    lstExtension.Items.RemoveAt(selectedindex);
                    AcceptBtn.Enabled = true;
                }

                if (selectedindex < lstExtension.Items.Count)
                    lstExtension.SelectedIndex = selectedindex;
            }
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            // Cancel reloads the stored values, which discards unsaved list and suite changes
            // before the host is notified.
            FillUI();
            OnStateChanged(Exit.Cancel);
        }

        private void OKBtn_Click(object sender, EventArgs e)
        {
            // The panel reports OK only after a successful save, so a failed save keeps the panel
            // open.
            if (this.Save()) OnStateChanged(Exit.OK);
        }

        private void AcceptBtn_Click(object sender, EventArgs e)
        {
            this.Save();
            OnStateChanged(Exit.Accept);
            AcceptBtn.Enabled = false;
        }

        /// <summary>
        /// Returns false after showing the error if either write throws. In that case the text
        /// extensions may already be stored while the merge program is not.
        /// </summary>
        private bool Save()
        {
            try
            {
                var list_textext = new List<string>();

                for (int i = 0; i < lstExtension.Items.Count; i++)
                {
                    list_textext.Add(lstExtension.Items[i].ToString());
                }
                // Extensions are written as one semicolon-separated string in list order, for
                // example "txt;xml;csv". LoadMergingValues splits on the same separator.
                initializable.SetValue(KEY_TEXT_EXT, string.Join(";", list_textext.ToArray()));

                OfficeProgramType ospt;

                // A suite counts as the merge program only if its button is both enabled and
                // checked. If neither suite is installed, or none is checked, UNDEFINED is stored.
                if (!chkMOffice.Enabled && !chkOpenOffice.Enabled) ospt = OfficeProgramType.UNDEFINED;
                else
                {
                    if (chkMOffice.Enabled && chkMOffice.Checked) ospt = OfficeProgramType.MicrosoftOffice;
                    else if (chkOpenOffice.Enabled && chkOpenOffice.Checked) ospt = OfficeProgramType.OpenOffice;
                    else ospt = OfficeProgramType.UNDEFINED;
                }

                // The merge setting is stored as the enum's integer value in text, under the key
                // that MergeConfigManager supplies.
                initializable.SetValue(PMZalreTix.Root.MergeConfigManager.KeyForMerge, ((int)ospt).ToString());

                return true;
            }
            catch (Exception e)
            {
                PMZalreTix.Root.PromptFactory.ShowError(e, false);
                System.Diagnostics.Trace.WriteLine(e.ToString());
                return false;
            }
        }

        #region IConfigurationPlugin Members



        public event EventHandler<MessageEventArgs> MessageRaised;

        string IConfigurationPlugin.Name
        {
            get { return this.Name; }
        }
        #endregion
    }

}
