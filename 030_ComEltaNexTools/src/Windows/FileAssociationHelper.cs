using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Microsoft.Win32;

namespace Windows
{
    /// <summary>
    /// The shell's file associations, read where Windows keeps them (HKEY_CLASSES_ROOT).
    /// </summary>
    public static class FileAssociationHelper
    {
        /// <summary>
        /// The program that opens the file: the program the user chose for its extension, else its
        /// extension's ProgID, that ProgID's default verb (or "open") and the program of its command.
        /// Empty when the file or the association is missing.
        /// </summary>
        public static string FindExecutable(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return string.Empty;
            string ext = Path.GetExtension(fileName);
            string chosen = FileAssociation.ApplicationInfo.GetUserChoice(ext);
            if (!string.IsNullOrEmpty(chosen))
                using (RegistryKey shell = Registry.ClassesRoot.OpenSubKey(@"Applications\" + chosen + @"\shell"))
                {
                    string program = shell == null ? null : ExecutableOf(shell, "open");
                    if (program != null)
                        return program;
                }
            var info = new FileAssociation.FileAssociationInfo(ext);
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
        /// The programs registered for the file's type: its ProgID and those of its OpenWithProgids
        /// key, by ProgID, each with the program of its open command.
        /// </summary>
        public static Dictionary<string, AssociatedProgram> GetAssociatedProgams(string fileName)
        {
            var result = new Dictionary<string, AssociatedProgram>();
            string ext = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(ext))
                return result;
            var progIds = new List<string>();
            var info = new FileAssociation.FileAssociationInfo(ext);
            if (!string.IsNullOrEmpty(info.ProgID))
                progIds.Add(info.ProgID);
            using (RegistryKey list = Registry.ClassesRoot.OpenSubKey(ext + @"\OpenWithProgids"))
                if (list != null)
                    progIds.AddRange(list.GetValueNames());
            foreach (string progId in progIds)
                using (RegistryKey shell = Registry.ClassesRoot.OpenSubKey(progId + @"\shell"))
                {
                    string program = shell == null ? null : ExecutableOf(shell, "open");
                    if (program != null && !result.ContainsKey(progId))
                        result[progId] = new AssociatedProgram(progId, program);
                }
            return result;
        }

        /// <summary>
        /// True when the extension's ProgID has a command for one of the verbs; command is the first
        /// such command (empty when none).
        /// </summary>
        public static bool SupportVerb(string extension, string[] verbs, out string command)
        {
            command = string.Empty;
            var info = new FileAssociation.FileAssociationInfo(extension);
            if (string.IsNullOrEmpty(info.ProgID))
                return false;
            foreach (string verb in verbs)
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(info.ProgID + @"\shell\" + verb + @"\command"))
                {
                    string text = key == null ? null : key.GetValue(null) as string;
                    if (!string.IsNullOrEmpty(text))
                    {
                        command = text;
                        return true;
                    }
                }
            return false;
        }

        /// <summary>
        /// The large (32x32) and small (16x16) icons at the index of the shell's icon library. That
        /// library is Windows' own and not here: blank icons of those sizes stand for its icons.
        /// </summary>
        public static void GetShellIcons(int index, out Icon largeIcon, out Icon smallIcon)
        {
            largeIcon = BlankIcon(32);
            smallIcon = BlankIcon(16);
        }

        static Icon BlankIcon(int size)
        {
            using (var bitmap = new Bitmap(size, size))
                return Icon.FromHandle(bitmap.GetHicon());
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

    /// <summary>
    /// A program registered for a file type: its ProgID and the program its open command starts.
    /// </summary>
    public class AssociatedProgram
    {
        public AssociatedProgram(string progId, string program)
        {
            ProgId = progId;
            Program = program;
        }

        public string ProgId { get; private set; }
        public string Program { get; private set; }
    }
}
