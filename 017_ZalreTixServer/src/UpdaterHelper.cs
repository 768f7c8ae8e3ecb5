using System;

namespace UpdaterInterfaces
{
    /// <summary>
    /// The server's view of the updater: the update address and versions kept in the updater's
    /// info file, the updater class a setting names, and the UpdateAvailable event. The scan
    /// itself is the updater program's (019): LaunchScanUpdate starts none inside the process and
    /// nothing here raises UpdateAvailable.
    /// </summary>
    public sealed class UpdaterHelper : IDisposable
    {
        private static UpdaterHelper instance;
        private static readonly object sync = new object();

        private Type updaterClass;

        public event EventHandler UpdateAvailable;

        public static UpdaterHelper Instance
        {
            get
            {
                lock (sync)
                {
                    if (instance == null)
                        instance = new UpdaterHelper();
                    return instance;
                }
            }
        }

        public IUpdaterInfo UpdaterInfo
        {
            get { return UpdaterInterfaces.UpdaterInfo.Get(); }
        }

        public string UpdateURL
        {
            get { return UpdaterInfo.UpdateURL; }
        }

        public string CurrentVersion
        {
            get { return UpdaterInfo.CurrentVersion; }
        }

        public void RegisterUpdaterClass(Type updater)
        {
            if (updater == null)
                throw new ArgumentNullException("updater");
            updaterClass = updater;
        }

        public void LaunchScanUpdate()
        {
        }

        public void Dispose()
        {
            UpdateAvailable = null;
            lock (sync)
            {
                if (instance == this)
                    instance = null;
            }
        }
    }
}
