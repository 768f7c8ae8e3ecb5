/*
 * Hosts the settings dialog, a single SettingUI control onto which configuration plugins are
 * registered when the form loads. The dictionary of initializables given to the constructor
 * supplies the "Notification" entry used by the notification plugin. Plugins found by
 * PluginsManager are registered first, with their error and message events routed to prompts owned
 * by this form; five built-in plugins follow. GetSEConfiguration keeps one shared instance until
 * it is disposed, and closing the form unregisters the plugins from SettingUI.
 */
namespace ZalreTix.Forms
{
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;
    using static ZalreTix.Client.PM.PMZalreTix;
    using ZalreTix.Forms.Configuration;
    using ZalreTix.Remote.Plugin;
    using ZalreTix.Remote.Server;
    using ZalreTix.Client.Windows;
    using System.Collections.Generic;
    using Com.EltaNex.UI;
    using Com.EltaNex.Common.Localization;

    public partial class SEConfiguration : FlashableWindow
    {
        /// <summary>
        /// Set by the public constructor. Load indexes it with "Notification", so a dictionary
        /// without that key makes Load throw KeyNotFoundException before any plugin is registered.
        /// </summary>
        readonly Dictionary<string, IXInitializable> _initializables;
        string _selectedTab;

        private SEConfiguration()
        {
            InitializeComponent();
            Icon = ImageHelper.GetIcon("image.LogoSE");
            LocalizedString.LocalizeComponents(this);
        }

        public SEConfiguration(Dictionary<string, IXInitializable> d) 
            : this()
        {
            _initializables = d;
        }

        /// <summary>
        /// The setter selects the tab in SettingUI straight away and also stores the name, so a tab
        /// set before the form loads is selected again by Load once the plugins are registered.
        /// </summary>
        public string SelectedTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                _selectedTab = value;
                settingUI1.SelectTab(_selectedTab);
            }
        }

        /// <summary>
        /// Base closing runs first. A failure while unregistering plugins is traced rather than
        /// raised, so it does not interrupt the close.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            try
            {
                settingUI1.UnRegisterAllPlugins();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("!> SEConf: " + ex);
            }
        }

        private void SEConfiguration_Load(object sender, EventArgs e)
        {
            ConfigNetworkPlugin networkPlugin = new ConfigNetworkPlugin();
            ConfigNotificationPlugin notificationPlugin = 
                new ConfigNotificationPlugin(_initializables["Notification"]);

            // The "mcm" initializable can be missing. In that case the extension plugin is still
            // created and registered, but disabled.
            IXInitializable xMcm = SESrv.Instance.Initializer.GetIInitializable("mcm");
            var extensionPlugin = xMcm != null 
                ? new ConfigExtensionPlugin(xMcm) 
                : new ConfigExtensionPlugin {Enabled = false};

            ConfigProxyPlugin proxyPlugin = new ConfigProxyPlugin();
            ConfigIndexPlugin indexPlugin = new ConfigIndexPlugin();

            // Discovery and registration of external plugins are wrapped so a failure is traced
            // and the built-in plugins below are still registered. Plugins registered before the
            // failure stay registered.
            try
            {
                List<IConfigurationPlugin> plugins = PluginsManager
                                                     .GetConfigurationPlugins(SESrv.Instance.Initializer);

                foreach (IConfigurationPlugin i in plugins)
                {
                    i.ErrorOccured += plugin_ErrorOccured;
                    i.MessageRaised += plugin_MessageRaised;
                    settingUI1.RegisterPlugins(i);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Config Plugin Load Failed: " + ex);
            }

            // Built-in plugins are registered after any external ones, in this fixed order.
            settingUI1.RegisterPlugins(indexPlugin);
            settingUI1.RegisterPlugins(extensionPlugin);
            settingUI1.RegisterPlugins(notificationPlugin);
            settingUI1.RegisterPlugins(proxyPlugin);
            settingUI1.RegisterPlugins(networkPlugin);

            // Selects a tab that was chosen through SelectedTab before load, now that the plugins
            // are registered.
            if (_selectedTab != null)
                settingUI1.SelectTab(_selectedTab);
        }

        private void plugin_MessageRaised(object sender, MessageEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.Message))
                {
                    Root.PromptFactory.ShowInfo(e.Message, this);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// A non-empty message takes precedence. The exception is shown only when the message is
        /// null or empty, and nothing is shown when both are missing.
        /// </summary>
        private void plugin_ErrorOccured(object sender, ErrorOccuredArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.Message))
                {
                    Root.PromptFactory.ShowError(e.Message, this);
                }
                else if (e.Exception != null)
                {
                    Root.PromptFactory.ShowError(e.Exception, false);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// The shared instance. The Disposed handler clears it, so the first call after disposal
        /// builds a new form. While an instance exists, the dictionary passed on later calls is
        /// ignored.
        /// </summary>
        static SEConfiguration seConfiguration;
        public static SEConfiguration GetSEConfiguration(Dictionary<string, IXInitializable> dic)
        {
            if (seConfiguration == null)
            {
                seConfiguration = new SEConfiguration(dic);
                seConfiguration.Disposed += new EventHandler(seConfiguration_Disposed);
            }

            return seConfiguration;
        }

        static void seConfiguration_Disposed(object sender, EventArgs args)
        {
            seConfiguration = null;
        }
    }
}
