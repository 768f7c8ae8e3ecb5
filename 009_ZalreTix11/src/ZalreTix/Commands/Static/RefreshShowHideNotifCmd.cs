/*
 * Sets a ToolStripItem's text to the Hide label when notifications are enabled and to the Show
 * label when they are not; any other parameter is ignored.
 */
using System.Windows.Forms;
using ZalreTix.Client.Commands;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Commands.Static
{
    internal class RefreshShowHideNotifCmd : ISECommand
    {
        public void Execute(object param)
        {
            if (param == null || !(param is ToolStripItem)) return;
            ((ToolStripItem)param).Text = LocalizedString.Get(SESrv.Instance.NotificationsEnabled ? "Menu.Notifications.Hide" : "Menu.Notifications.Show");
        }

    }
}
