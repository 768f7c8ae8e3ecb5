using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Windows
{
    /// <summary>
    /// Tells whether another process of this program already runs under a name. A named mutex
    /// does it on Windows; where named mutexes do not reach other processes (Mono), a file in the
    /// temporary folder holds the id of the process that runs.
    /// </summary>
    public static class SingleInstanceHelper
    {
        private static Mutex mutex;

        public static bool IsAlreadyRunning(string name)
        {
            string id = string.Format("InstanceMutex-{0}-{1}", name, Assembly.GetEntryAssembly() == null ? "" : Assembly.GetEntryAssembly().GetName().Name);
            bool created;
            mutex = new Mutex(true, id, out created);
            if (!created) return true;

            string pidFile = Path.Combine(Path.GetTempPath(), id + ".pid");
            int current = Process.GetCurrentProcess().Id;
            try
            {
                int pid;
                if (File.Exists(pidFile) && int.TryParse(File.ReadAllText(pidFile), out pid) && pid != current)
                {
                    using (Process other = Process.GetProcessById(pid))
                        if (!other.HasExited) return true;
                }
            }
            catch (ArgumentException)
            {
                // that process has ended
            }
            File.WriteAllText(pidFile, current.ToString());
            return false;
        }
    }
}
