/*
 * Command-line helper with three modes chosen by the first argument. --openFw adds a firewall
 * entry through FirewallManager, using the title in the second argument and the existing
 * executable in the third. --findPID prints the id of the process owning a Windows Installer
 * dialog or a window with the constant title. A numeric PID waits for that process to end, then
 * starts an executable from this assembly's own folder. Messages go to standard output, and
 * exceptions escaping Main are printed, not rethrown, so the exit code does not reflect failures.
 */
using NetFwTypeLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace WaitFor
{
    internal class Program
    {
        /// <summary>
        /// Window title searched by GetMainInstallerPID after lookups by the Windows Installer
        /// title fail.
        /// </summary>
        private const string WINDOW_NAME = "ZalreTix";
        [DllImport("USER32.DLL", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Returns the thread id and writes the owning process id to lpdwProcessId; only the
        /// process id is used.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(
            IntPtr hWnd,
            out uint lpdwProcessId
        );

        private static void Main(string[] args)
        {
            try
            {
                if (args == null || args.Length <= 0)
                {
                    Console.Out.WriteLine("No Pid ... Exit");

                    return;
                }

                if (args[0] == "--openFw")
                {
                    // Title and path must both be non-empty and the path must name an existing
                    // file; otherwise a message is printed and nothing is added. The result of
                    // AuthorizeApplication is discarded.
                    if (args.Length < 3 || string.IsNullOrEmpty(args[2]) || !File.Exists(args[2]) || string.IsNullOrEmpty(args[1]))
                    {
                        Console.Out.WriteLine("Invalid argument for --openFw");
                    }
                    else
                    {
                        FirewallManager.AuthorizeApplication(args[1], args[2], NET_FW_SCOPE_.NET_FW_SCOPE_ALL, NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY);
                    }
                    return;
                }

                if (args[0] == "--findPID")
                {
                    Console.Out.WriteLine("\n PID= " + GetMainInstallerPID() + "\n");
                    return;
                }

                // Only a numeric first argument reaches the launch at the end; non-numeric input
                // returns early. Zero or a negative value does not return: it pauses two seconds
                // and then still launches.
                if (int.TryParse(args[0], out int targetPID))
                {
                    if (targetPID > 0)
                    {
                        Process targetProcess = null;
                        try
                        {
                            // GetProcessById throws when no process has that id; the empty catch
                            // leaves targetProcess null, so a process that already ended counts as
                            // gone.
                            targetProcess = Process.GetProcessById(targetPID);
                        }
                        catch { }

                        if (targetProcess is not null && !targetProcess.HasExited)
                        {
                            Console.Out.WriteLine("Wait for " + args[0] + " ... ");
                            // The wait is capped at 30 seconds; after a timeout the launch goes
                            // ahead even if the target is still running.
                            targetProcess.WaitForExit(30000);
                        }
                    }
                    else
                    {
                        Console.Out.WriteLine("Pid too small: " + targetPID);
                        Thread.Sleep(2000);
                    }
                }
                else
                {
                    Console.Out.WriteLine("Invalid Pid - " + args[0]);
                    return;
                }

                //ensure process is gone or has not started yet!
                Console.Out.WriteLine("Start Application");
                // The executable is expected next to this assembly, and the working directory is
                // set to that same folder; the shell is bypassed and no window is created.
                ProcessStartInfo processStartInfo = new(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\ZalreTix.exe");
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                Process.Start(processStartInfo);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("Error: " + e);
            }
        }

        private static int GetMainInstallerPID()
        {
            Console.Out.Write("\n.");
            // Tries four lookups in order and stops at the first non-zero handle: dialog class
            // with the Windows Installer title, dialog class with WINDOW_NAME, then each title
            // with any class. Each attempt prints a dot, so the dot count shows how far the search
            // went.
            IntPtr mainInstallProcessHandle = FindWindow("#32770 (Dialog)", "Windows Installer");
            if (mainInstallProcessHandle == IntPtr.Zero)
            {
                //Fallback approach 1
                Console.Out.Write(".");
                mainInstallProcessHandle = FindWindow("#32770 (Dialog)", WINDOW_NAME);
                if (mainInstallProcessHandle == IntPtr.Zero)
                {
                    //Fallback approach 2
                    Console.Out.Write(".");
                    mainInstallProcessHandle = FindWindow(null, "Windows Installer");
                    if (mainInstallProcessHandle == IntPtr.Zero)
                    {
                        //Fallback approach 3
                        Console.Out.Write(".");
                        mainInstallProcessHandle = FindWindow(null, WINDOW_NAME);
                    }
                }
            }
            Console.Out.Write(" > Handle = " + mainInstallProcessHandle + " \n");

            //No Window Found!
            if (mainInstallProcessHandle == IntPtr.Zero) return 0;

            //Search in relevant processes
            Process[] procs = Process.GetProcesses();
            // A process matches only when the found window is its main window; a dialog that is
            // not a main window falls through to the owner lookup below.
            for (int i = 0; i < procs.Length; i++)
            {
                Process proc = procs[i];
                if (proc.MainWindowHandle == mainInstallProcessHandle)
                {
                    return proc.Id;
                }
            }

            //Fallback - process that owns the window
            uint priroro_updater_id;
            // Asks the OS which process created the window; the returned thread id is ignored and
            // the uint process id is cast to int.
            GetWindowThreadProcessId(mainInstallProcessHandle, out priroro_updater_id);
            return (int)priroro_updater_id;
        }
    }
}
