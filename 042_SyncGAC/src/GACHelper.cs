namespace Com.EltaNex.Windows
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Installs and removes assemblies of the global assembly cache through the runtime's gacutil;
    /// a failure throws with what gacutil printed.
    /// </summary>
    public class GACHelper
    {
        public void InstallAssembly(string assemblyPath)
        {
            RunGacUtil("-i \"" + assemblyPath + "\"");
        }

        public void UnInstallAssembly(string assemblyName)
        {
            string output = RunGacUtil("-u \"" + assemblyName + "\"");
            // gacutil exits 0 even when nothing matched the name
            if (output.Contains("Assemblies uninstalled = 0"))
                throw new ArgumentException("Assembly not found in the GAC: " + assemblyName);
        }

        private static string RunGacUtil(string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo("gacutil", arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            using (Process process = Process.Start(psi))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(output.Trim());
                return output;
            }
        }
    }
}
