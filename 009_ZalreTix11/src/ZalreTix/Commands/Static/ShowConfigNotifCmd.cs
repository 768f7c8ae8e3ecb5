/*
 * Opens a new configuration window on each call, with the notification initializer as its only
 * option and the notification tab selected after showing. These windows are not shared with the
 * opener used by ShowConfigCmd.
 */
using System.Collections.Generic;
using ZalreTix.Client.Commands;
using ZalreTix.Forms;
using ZalreTix.Remote.Server;

namespace ZalreTix.Commands.Static
{
    public class ShowConfigNotifCmd : ISECommand
    {
        public void Execute(object param)
        {
            var options = new Dictionary<string, IXInitializable>
                              {
                                  { "Notification", SESrv.Instance.Initializer.GetIInitializable("Notification") }
                              };

            var configForm = new SEConfiguration(options);
            configForm.Show();
            configForm.SelectedTab = "ConfigNotificationPlugin";
        }
    }
}
