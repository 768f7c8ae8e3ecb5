/*
 * Delegate that takes a TaskBarNotification and returns a string for it.
 */
namespace CustomUIControls
{
    public delegate string GetNotificationGroupCallBack(TaskBarNotification notif);
}
