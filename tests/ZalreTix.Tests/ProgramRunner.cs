using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ZalreTix.Tests
{
    /// <summary>Starts a built program of out/ as its user would, and collects what it prints.</summary>
    public static class ProgramRunner
    {
        /// <summary>
        /// From, for example, tests/ZalreTix.Tests/bin/Debug, four levels up reach the folder that
        /// holds out.
        /// </summary>
        public static readonly string OutDir = Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(typeof(ProgramRunner).Assembly.Location), "..", "..", "..", "..", "out"));

        public class Result { public int ExitCode; public string Output; }

        public static Result Run(string exe, string arguments, int timeoutMs = 60000, string workDir = null)
        {
            // Only the program path is quoted; callers quote their own arguments.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(workDir ?? OutDir, exe) + "\" " + arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = workDir ?? OutDir
            };
            // Lets mono ignore case and backslash differences in paths, as the Windows-built
            // programs expect.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                // Stderr is drained in the background so a full pipe cannot block the child while
                // stdout is read.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(timeoutMs)) { p.Kill(); throw new TimeoutException(exe + " " + arguments); }
                // Stderr is appended after stdout, not interleaved.
                return new Result { ExitCode = p.ExitCode, Output = output + err.Result };
            }
        }

        /// <summary>Calls the non-public static Main of a program assembly in this process.</summary>
        public static object CallMain(string exe, params string[] args)
        {
            Assembly asm = Assembly.LoadFrom(Path.Combine(OutDir, exe));
            MethodInfo main = asm.EntryPoint;
            // A parameterless Main gets null; otherwise args goes in as one string array.
            return main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { args });
        }
    }
}
