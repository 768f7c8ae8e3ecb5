using ZalreTix.Client.Commands;

namespace ZalreTix.Commands.Static
{
    /// <summary>
    ///Command to show hide the notification.
    /// </summary>
    internal class ShowHideNotifCmd : ISECommand
    {
        public void Execute(object param)
        {
            // Flips the global notification setting; RefreshShowHideNotifCmd brings the menu text
            // in line afterwards.
            SESrv.Instance.NotificationsEnabled = !SESrv.Instance.NotificationsEnabled;
        }

    }
}
