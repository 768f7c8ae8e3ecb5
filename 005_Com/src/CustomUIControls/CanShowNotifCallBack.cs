/*
 * Delegate that takes a TaskBarNotification and returns a bool for it.
 */
namespace CustomUIControls
{
    public delegate bool CanShowNotifCallBack(TaskBarNotification notif);
}
