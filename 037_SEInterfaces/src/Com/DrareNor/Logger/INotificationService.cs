/*
 * Declares a disposable notification store: callers log entries, query them by date (the flag says
 * whether time counts), delete by id or clear them, and subscribe to Notify.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Com.DrareNor.Logger
{
    public interface INotificationService : IDisposable
    {
        event EventHandler Notify;
        INotificationService GetService(DateTime dt);
        IList<Notification> GetNotificationsAt(DateTime dt, bool useTime);
        void Log(Notification notif);
        void Delete(IList<long> notifIds);
        void Clear();
    }
}
