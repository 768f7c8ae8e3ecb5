/*
 * Shows the configuration window on a chosen tab, keeping at most one window open across all
 * ShowConfigCmd instances through a static ConfigurationOpener. Open creates and shows a new
 * SEConfiguration when none exists or the last one is disposed, with the notification initializer
 * as its only option. The form's Closed handler clears the field, so the next call builds a new
 * window. The command name given to the constructor then selects the tab.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZalreTix.Client;
using ZalreTix.Client.Commands;
using ZalreTix.Forms;
using ZalreTix.Remote.Server;
using Com.EltaNex.Common.Localization;
using SEConfiguration = ZalreTix.Forms.SEConfiguration;

namespace ZalreTix.Commands.Static
{
    /// <summary>Command to show the configuration window.</summary>
    internal class ShowConfigCmd : ISECommand
    {
        private static readonly ConfigurationOpener opener = new ConfigurationOpener();

        #region Fields (1)

        private readonly string commandName;

        #endregion Fields

        public ShowConfigCmd(string commandName)
        {
            this.commandName = commandName;
        }

        public void Execute(object param)
        {
            opener.Open(commandName);
        }

        #region Nested Classes (1)

        private class ConfigurationOpener
        {
            #region Fields (1)

            private SEConfiguration configForm;

            #endregion Fields

            #region Methods (1)

            // Public Methods (1) 

            public void Open(string commandName)
            {
                try
                {
                    // Open and the Closed handler both lock on the SEConfiguration type object, so
                    // creating the form and clearing it cannot interleave.
                    lock (typeof(SEConfiguration))
                    {
                        if (configForm == null || configForm.IsDisposed)
                        {
                            var options = new Dictionary<string, IXInitializable>
                              {
                                  { "Notification", SESrv.Instance.Initializer.GetIInitializable("Notification") }
                              };

                            configForm = new SEConfiguration(options);
                            configForm.Closed += configForm_Closed;
                            configForm.Show();
                        }
                    }
                    // Only the exact name ShowConfigNotifCmd selects the notification tab; any
                    // other name, including null, selects the network tab. A window that is
                    // already open only has its tab switched.
                    if (commandName == "ShowConfigNotifCmd")
                        configForm.SelectedTab = "ConfigNotificationPlugin";
                    else
                        configForm.SelectedTab = "ConfigNetworkPlugin";
                }
                catch (Exception e)
                {
                    Trace.WriteLine("!> " + e);
                }
            }

            private void configForm_Closed(object sender, EventArgs e)
            {
                lock (typeof(SEConfiguration))
                {
                    configForm = null;
                }
            }

            #endregion Methods
        }

        #endregion Nested Classes
    }
}
