/*
 * Starts the external BugReport.exe and tracks each started process so it can be killed later.
 * ShowBugReportCmd looks for the executable first relative to the current directory and then
 * beside the running assembly. It passes a non-empty string parameter as the command line and
 * hands the started process to ReportManager. ReportManager.Exit kills every tracked process under
 * a lock. Errors are written to Trace instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using ZalreTix.Client;
using ZalreTix.Client.Commands;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Commands.Static
{
    /// <summary>Command to display the debug window.</summary>
    public class ShowBugReportCmd : ISECommand
    {
        #region Fields (2)

        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        private const string BUG_REPORT_EXE = "BugReport.exe";

        #endregion Fields

        #region Properties (1)

        /// <summary>
        /// Gets Parameters.
        /// </summary>
        public Dictionary<string, object> Parameters
        {
            get { return parameters; }
        }

        #endregion Properties

        #region Methods (1) 

        // Public Methods (1) 

        /// <summary>
        /// Execute the ReportBug Exe located in the same dir
        /// </summary>
        public void Execute(object param)
        {
            try
            {
                string filePath = BUG_REPORT_EXE;

                // A relative name resolves against the process's current directory, which can
                // differ from the folder holding the assembly, hence the second lookup beside the
                // assembly.
                if (!File.Exists(filePath))
                {
                    string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    filePath = Path.Combine(dir, BUG_REPORT_EXE);
                }

                if (File.Exists(filePath))
                {
                    string logFolder = param as string;

                    Process p;
                    // The parameter is used as a log folder argument only when it is a non-empty
                    // string; otherwise the program starts with no arguments.
                    if (!string.IsNullOrEmpty(logFolder))
                        p = Process.Start(filePath, logFolder);
                    else
                        p = Process.Start(filePath);

                    ReportManager.AddProcess(p);
                }
                else
                    MessageBox.Show(LocalizedString.Get("BugReport.NotFound"), LocalizedString.Get("se_error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                Trace.WriteLine("!> " + e);
            }
        }

        #endregion Methods
    }

    internal class ReportManager
    {
        #region Methods (2) 

        // Public Methods (2) 

        public static void AddProcess(Process process)
        {
            // The lock guards the shared static dictionary against concurrent AddProcess and Exit
            // calls. A null process, meaning nothing was started, is skipped.
            lock (processes)
            {
                if (process != null)
                    processes.Add(Guid.NewGuid(), process);
            }
        }

        public static void Exit()
        {
            lock (processes)
            {
                foreach (KeyValuePair<Guid, Process> pair in processes)
                {
                    // Each Kill is wrapped on its own, so one failing process, such as one that
                    // has already exited, does not stop the others from being killed.
                    try
                    {
                        pair.Value.Kill();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Exit bug report:" + e);
                    }
                }
            }
        }

        #endregion Methods

        #region Fields (1)

        private static readonly Dictionary<Guid, Process> processes = new Dictionary<Guid, Process>();

        #endregion Fields
    }
}
