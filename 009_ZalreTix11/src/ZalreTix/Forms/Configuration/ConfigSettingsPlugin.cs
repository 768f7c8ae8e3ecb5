using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Localization;
using ZalreTix.Remote.Plugin;
using ZalreTix.Remote.Server;
using IConfigurationPlugin = ZalreTix.Remote.Plugin.IConfigurationPlugin;
using StateChangedHandler = ZalreTix.Remote.Plugin.StateChangedHandler;

namespace ZalreTix.Forms.Configuration
{
    /// <summary>
    /// The plainest settings page: the keys of a settings object and their values, the values
    /// editable, with OK, Apply and Cancel as the other pages.
    /// </summary>
    public abstract class ConfigSettingsPlugin : UserControl, IConfigurationPlugin
    {
        private readonly DataGridView grid = new DataGridView
            {
                Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
        /// <summary>
        /// Apply stays disabled until a value cell changes, and is disabled again after each fill
        /// or successful save.
        /// </summary>
        private readonly Button applyBtn = new Button { Text = "Button.Apply", Enabled = false };

        protected ConfigSettingsPlugin(string name, string title)
        {
            Name = name;
            Title = title;
            grid.Columns.Add("key", LocalizedString.Get("Label.Name"));
            grid.Columns.Add("value", LocalizedString.Get("Label.Value"));
            // Only values can be edited. The keys are fixed by Keys.
            grid.Columns[0].ReadOnly = true;
            grid.CellValueChanged += delegate { applyBtn.Enabled = true; };

            Button okBtn = new Button { Text = "Button.OK" };
            Button cancelBtn = new Button { Text = "Button.Cancel" };
            // OK and Apply report their exit only when Save succeeds. A failed save reports no
            // state change, so the page stays as it is.
            okBtn.Click += delegate { if (Save()) OnStateChanged(Exit.OK); };
            applyBtn.Click += delegate { if (Save()) OnStateChanged(Exit.Save); };
            // Cancel rereads the stored values, dropping any edits, before reporting.
            cancelBtn.Click += delegate { FillUI(); OnStateChanged(Exit.Cancel); };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
            // A right-to-left flow puts the first control at the right, so on screen the order is
            // OK, Apply, Cancel from the left.
            buttons.Controls.AddRange(new Control[] { cancelBtn, applyBtn, okBtn });
            Controls.Add(grid);
            Controls.Add(buttons);
            LocalizedString.LocalizeComponents(this);
        }

        protected abstract IList<string> Keys { get; }
        protected abstract string GetValue(string key);
        protected abstract void SetValue(string key, string value);

        public string Title { get; set; }
        public Control UIControl { get { return this; } }
        public IXInitializer Initializer { get; set; }
        public virtual IEnumerable<IXInitializable> Initializables { get { return new IXInitializable[0]; } }
        public event StateChangedHandler StateChanged;
        public event EventHandler<ErrorOccuredArgs> ErrorOccured;
        public event EventHandler<MessageEventArgs> MessageRaised;

        public void FillUI()
        {
            grid.Rows.Clear();
            try
            {
                // An error stops the fill: rows added before it stay and the rest are missing.
                // With no ErrorOccured handler, the error goes unreported.
                foreach (string key in Keys)
                    grid.Rows.Add(key, GetValue(key));
            }
            catch (Exception ex)
            {
                if (ErrorOccured != null) ErrorOccured(this, new ErrorOccuredArgs(null, ex));
            }
            // Apply is reset after filling so the loaded rows do not count as edits.
            applyBtn.Enabled = false;
        }

        public void Close()
        {
        }

        /// <summary>
        /// Writes the values changed since FillUI; an error is the page's (ErrorOccured) and keeps it open.
        /// </summary>
        private bool Save()
        {
            try
            {
                foreach (DataGridViewRow row in grid.Rows)
                {
                    string key = (string)row.Cells[0].Value;
                    // An empty or non-string cell reads as null. If that differs from the stored
                    // value, SetValue receives null.
                    string value = row.Cells[1].Value as string;
                    // Only changed values are written, each compared against a fresh read. A
                    // failure part way through keeps the values already written and leaves Apply
                    // enabled.
                    if (value != GetValue(key))
                        SetValue(key, value);
                }
                applyBtn.Enabled = false;
                return true;
            }
            catch (Exception ex)
            {
                if (ErrorOccured != null) ErrorOccured(this, new ErrorOccuredArgs(null, ex));
                return false;
            }
        }

        private void OnStateChanged(Exit i)
        {
            if (StateChanged != null)
                StateChanged(this, new StateChangedArgs(i));
        }
    }

    /// <summary>
    /// A page over one of the server's settings objects (through the proxy's initializer).
    /// </summary>
    public abstract class ConfigInitializablePlugin : ConfigSettingsPlugin
    {
        private readonly string key;
        private IXInitializable initializable;

        protected ConfigInitializablePlugin(string name, string title, string key) : base(name, title)
        {
            this.key = key;
        }

        private IXInitializable Settings
        {
            // The settings object is fetched once, on first use, and kept for the page's life.
            get { return initializable ?? (initializable = SESrv.Instance.Initializer.GetIInitializable(key)); }
        }

        public override IEnumerable<IXInitializable> Initializables { get { return new[] { Settings }; } }
        protected override IList<string> Keys { get { return Settings.GetPropertyKeys(); } }
        protected override string GetValue(string k) { return Settings.GetValue(k); }
        protected override void SetValue(string k, string value) { Settings.SetValue(k, value); }
    }

    /// <summary>The search client's settings (its indexing: "_Index").</summary>
    public class ConfigIndexPlugin : ConfigInitializablePlugin
    {
        public ConfigIndexPlugin() : base("ConfigIndexPlugin", LocalizedString.Get("Title.Index"), "_Index") { }
    }

    /// <summary>The server's network settings (the multicast channel's, "Network").</summary>
    public class ConfigNetworkPlugin : ConfigInitializablePlugin
    {
        public ConfigNetworkPlugin() : base("ConfigNetworkPlugin", LocalizedString.Get("Title.Network"), "Network") { }
    }

    /// <summary>
    /// The proxy of the program's web calls: the user setting "Proxy" (none, auto or
    /// http://address:port) that the updater's ProxyHelper reads.
    /// </summary>
    public class ConfigProxyPlugin : ConfigSettingsPlugin
    {
        public ConfigProxyPlugin() : base("ConfigProxyPlugin", LocalizedString.Get("Title.Proxy")) { }

        /// <summary>
        /// The page has one row only: the "Proxy" key.
        /// </summary>
        protected override IList<string> Keys { get { return new[] { "Proxy" }; } }
        protected override string GetValue(string key) { return AppConfigManager.GetCustomValue(key); }
        protected override void SetValue(string key, string value) { AppConfigManager.SetCustomValue(key, value); }
    }
}
