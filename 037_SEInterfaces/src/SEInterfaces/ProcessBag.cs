/*
 * Wraps a Process so that its exit is re-raised as the bag's own Exited event, with the bag as
 * sender. It also caches the process, module and file names when the Process property is set.
 */
using System.Diagnostics;

namespace SEInterfaces
{
    public class ProcessBag
    {
        string fileName;
        string moduleName;
        string processName;
        Process process;
        public event System.EventHandler Exited;
        public ProcessBag(Process process)
        {
            Process = process;
            // Exited on Process only fires when EnableRaisingEvents is true.
            Process.EnableRaisingEvents = true;
        }
        public ProcessBag(ProcessStartInfo psi)
        {
            // Process.Start can return null when no new process is started. The check skips
            // enabling events in that case.
            Process = Process.Start(psi);
            if (Process != null)
                Process.EnableRaisingEvents = true;
        }
        public Process Process
        {
            get { return process; }
            set
            {
                process = value;
                if (Process != null)
                {
                    // Subscribes on every assignment. The process_Exited handler then relays the
                    // event.
                    process.Exited += process_Exited;
                    // Reading MainModule can throw, for example after the process has exited or
                    // without access. The empty catch leaves the fields that were not reached as
                    // they were.
                    try
                    {
                        processName = process.ProcessName;
                        moduleName = process.MainModule.ModuleName;
                        fileName = process.MainModule.FileName;
                    }
                    catch { }
                }
            }
        }

        public string ModuleName { get { return moduleName; } }
        public string FileName { get { return fileName; } set { fileName = value; } }
        public string ProcessName { get { return processName; } }

        /// <summary>
        /// Forwards the event with this bag as sender. Nothing is raised when no handler is
        /// attached.
        /// </summary>
        private void process_Exited(object sender, System.EventArgs e)
        {
            if (Exited != null)
                Exited(this, e);
        }
    }
}
