/*
 * Turns an integration on or off by running a batch script found next to the executing assembly,
 * passing that directory, quoted, as its argument. Perform runs the install script when the task
 * was built with enable true, and the uninstall script otherwise; Rollback runs the opposite one.
 * Both steps need the interface DLL beside the assembly and only write a trace when it is absent.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

using Com.DrareNor.Updater.Model;
using Com.DrareNor.Updater.Utils;
using Com.EltaNex.Updater;

namespace Com.DrareNor.Updater.Tasks
{
    class ExplorerTask : ATask
    {
        #region Instance attribute(s)
        /// <summary>
        /// Set once at construction; it decides which script Perform runs and which one Rollback
        /// runs.
        /// </summary>
        readonly bool enableExplorer = false;
        #endregion

        #region Instance constructor(s)
        public ExplorerTask(UpdateInfo ui, bool enable)
            : base(ui)
        {
            enableExplorer = enable;
        }
        #endregion

        #region ATask Members

        public override void Perform()
        {
            if (enableExplorer)
                InstallExplorer();
            else
                UninstallExplorer();
        }
        public override void Rollback()
        {
            if (!enableExplorer)
                InstallExplorer();
            else
                UninstallExplorer();
        }

        #endregion

        #region Private helper(s)
        /// <summary>
        /// Unlike InstallExplorer, nothing is caught here: a missing script throws
        /// FileNotFoundException, and any exception from ProcessWrapper reaches the caller.
        /// </summary>
        static void UninstallExplorer()
        {
            if (File.Exists(GetFullPath("SEInterfaces.dll")))
            {
                string script = GetFullPath("02_uninstall_explorer.bat");
                if (File.Exists(script))
                {
                    // Blocks until the script exits, then traces its OutputBuffer.
                    using (ProcessWrapper process = new ProcessWrapper(script, string.Format("\"{0}\"", GetLocalDirectory()), false))
                    {
                        process.WaitForExit();
                        Trace.WriteLine(process.OutputBuffer);
                    }
                }
                else
                    throw new FileNotFoundException(string.Format("File {0} not found", script));
            }
            else
            {
                Trace.WriteLine("SEInterfaces.dll not found !!!");
            }
        }
        static string GetLocalDirectory()
        {
            // The executing assembly's location, not the current directory or BaseDir.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        static string GetFullPath(string fileName)
        {
            return Path.Combine(GetLocalDirectory(), fileName);
        }
        static void InstallExplorer()
        {
            try
            {
                if (File.Exists(GetFullPath("SEInterfaces.dll")))
                {
                    string script = GetFullPath("02_install_explorer.bat");
                    if (File.Exists(script))
                    {
                        using (ProcessWrapper process = new ProcessWrapper(script, string.Format("\"{0}\"", GetLocalDirectory()), false))
                        {
                            process.WaitForExit();
                            Trace.WriteLine(process.OutputBuffer);
                        }
                    }
                    else
                        throw new FileNotFoundException(string.Format("File {0} not found", script));
                }
                else
                {
                    Trace.WriteLine("SEInterfaces.dll not found !!!");
                }
            }
            catch (Exception e)
            {
                // Every failure, including the missing-script exception thrown above, is only
                // traced, so installing never throws out of this task.
                Trace.WriteLine(string.Format("Explorer installation failed for this reason: {0}", e.Message));
            }
        }
        #endregion
    }
}
