using System;
using Microsoft.Win32;

namespace Windows
{
    /// <summary>
    /// The shell's file associations, read where Windows keeps them (HKEY_CLASSES_ROOT).
    /// </summary>
    public static class FileAssociationHelper
    {
        /// <summary>
        /// The program that opens the file: its extension's ProgID, that ProgID's default verb (or
        /// "open") and the program of its command. Empty when the file or the association is missing.
        /// </summary>
        public static string FindExecutable(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName))
                return string.Empty;
            var info = new FileAssociation.FileAssociationInfo(System.IO.Path.GetExtension(fileName));
            if (!info.Exists || string.IsNullOrEmpty(info.ProgID))
                return string.Empty;
            using (RegistryKey shell = Registry.ClassesRoot.OpenSubKey(info.ProgID + @"\shell"))
            {
                if (shell == null)
                    return string.Empty;
                string verb = shell.GetValue(null) as string;
                return ExecutableOf(shell, string.IsNullOrEmpty(verb) ? "open" : verb) ?? string.Empty;
            }
        }

        /// <summary>
        /// The program of the verb's command under a "shell" key: the quoted first part, or the
        /// text up to ".exe"; null when the verb has no command.
        /// </summary>
        internal static string ExecutableOf(RegistryKey shell, string verb)
        {
            using (RegistryKey key = shell.OpenSubKey(verb + @"\command"))
            {
                string command = key == null ? null : key.GetValue(null) as string;
                if (string.IsNullOrEmpty(command))
                    return null;
                command = Environment.ExpandEnvironmentVariables(command.Trim());
                if (command.StartsWith("\""))
                {
                    int end = command.IndexOf('"', 1);
                    return end > 0 ? command.Substring(1, end - 1) : command.Substring(1);
                }
                int exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                return exe >= 0 ? command.Substring(0, exe + 4) : command.Split(' ')[0];
            }
        }

        /// <summary>
        /// Type.GetTypeFromProgID; where the runtime lacks it (Mono), what Windows does: the type of
        /// the COM class registered for the ProgID under HKEY_CLASSES_ROOT, null when none is.
        /// </summary>
        public static Type GetTypeFromProgID(string progID)
        {
            try
            {
                return Type.GetTypeFromProgID(progID);
            }
            catch (NotImplementedException)
            {
            }
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progID + @"\CLSID"))
            {
                string clsid = key == null ? null : key.GetValue(null) as string;
                return string.IsNullOrEmpty(clsid) ? null : Type.GetTypeFromCLSID(new Guid(clsid));
            }
        }
    }
}
