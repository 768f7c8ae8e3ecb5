/*
 * Runs an installer next to this executable and blocks until it finishes: with a first argument of
 * "setup" it starts Setup.exe, otherwise msiexec installs ZalreTixSetup.msi. The setup path also
 * waits for other MsiLauncher processes to end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace MsiLauncher
{
    class Program
    {
        static void Main(string[] args)
        {
            string runningDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            int choice;
            string fileName, arguments;
            // Case is ignored, so "SETUP" also matches.
            if (args != null && args.Length > 0 && args[0].Equals("setup", StringComparison.InvariantCultureIgnoreCase))
            {
                choice = 1;
                fileName = Path.Combine(runningDir, @"Setup.exe");
                arguments = "";
            }
            else
            {
                choice = 2;
                fileName = "msiexec";
                // Quotes keep a path containing spaces as one argument.
                arguments = @"/i """ + Path.Combine(runningDir, @"ZalreTixSetup.msi") + @"""";
            }

            ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments);
            // CreateNoWindow only takes effect when UseShellExecute is false.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;

            Process process = new Process();
            process.EnableRaisingEvents = true;
            process.StartInfo = psi;
            process.Start();
            process.WaitForExit();

            if (choice == 1)
            {
                Thread.Sleep(2000);

                try
                {
                    Process[] processes = Process.GetProcessesByName("MsiLauncher");
                    foreach (Process proc in processes)
                    {
                        // Skipping its own Id stops the launcher waiting on itself; each other
                        // launcher gets up to 900000 ms, or 15 minutes.
                        if (proc != null && proc.Id != Process.GetCurrentProcess().Id && !proc.HasExited)
                            proc.WaitForExit(900000);
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
