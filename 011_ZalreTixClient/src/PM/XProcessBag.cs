/*
 * Wraps a process, either adopted or started from start info, caching its process name, main
 * module name and file path, and re-raises its exit as an Exited event with the wrapper as sender.
 * Both constructors go through the Process setter, which subscribes to the exit and reads the
 * names.
 */
using System;
using System.Diagnostics;

namespace ZalreTix.Client.PM
{
    public class XProcessBag
    {
        private string fileName;
        private string moduleName;
        private Process process;
        private string processName;
        public XProcessBag(Process process)
        {
            Process = process;
            Process.EnableRaisingEvents = true;     
        }
        public XProcessBag(ProcessStartInfo psi)
        {
            // Process.Start can return null, in which case the setter subscribes nothing and this
            // guard skips enabling events.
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
                    process.Exited += process_Exited;
                    // Reading the main module can throw, for example after exit or without access;
                    // failures are swallowed, so the remaining names stay null or keep their
                    // earlier values.
                    try
                    {
                        processName = process.ProcessName;
                        moduleName = process.MainModule.ModuleName;
                        fileName = process.MainModule.FileName;
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }
        public String ModuleName
        {
            get { return moduleName; }
        }
        public String FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        public String ProcessName
        {
            get { return processName; }
        }
        public event EventHandler Exited;

        private void process_Exited(object sender, EventArgs e)
        {
            EventHandler handler = Exited;
            if (handler != null)
                handler(this, e);
        }
    }
}
