using System.Collections.Generic;
using Microsoft.Win32;

namespace Windows.FileAssociation
{
    /// <summary>
    /// The registration of one extension (HKEY_CLASSES_ROOT\.ext): whether it exists and the
    /// ProgID it names.
    /// </summary>
    public class FileAssociationInfo
    {
        readonly bool exists;
        readonly string progID;

        public FileAssociationInfo(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return;
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension))
            {
                exists = key != null;
                progID = key == null ? null : key.GetValue(null) as string;
            }
        }

        public bool Exists { get { return exists; } }

        public string ProgID { get { return progID; } }
    }

    /// <summary>
    /// A program of an extension's "Open with" list.
    /// </summary>
    public class OpenWithItem
    {
        public OpenWithItem(string executablePath)
        {
            ExecutablePath = executablePath;
        }

        public string ExecutablePath { get; private set; }
    }

    public static class ApplicationInfo
    {
        const string FileExts = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\";

        /// <summary>The program (file name under HKEY_CLASSES_ROOT\Applications) the user chose for the extension.</summary>
        internal static string GetUserChoice(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FileExts + extension))
                return key == null ? null : key.GetValue("Application") as string;
        }

        /// <summary>
        /// Makes the program (empty: none) the user's choice for the extension and the ProgID (when
        /// given) its registered type; gives back the ones they replace.
        /// </summary>
        public static void SetDefaultApplication(string extension, string application, string progId,
            out string oldApplication, out string oldProgId)
        {
            oldApplication = GetUserChoice(extension);
            oldProgId = new FileAssociationInfo(extension).ProgID;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(FileExts + extension))
            {
                if (string.IsNullOrEmpty(application))
                    key.DeleteValue("Application", false);
                else
                    key.SetValue("Application", application);
            }
            if (!string.IsNullOrEmpty(progId))
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(extension))
                    key.SetValue("", progId);
        }

        /// <summary>
        /// Registers the program under HKEY_CLASSES_ROOT\Applications (its open command takes the
        /// file as its argument), so it can be chosen for a file type.
        /// </summary>
        public static void CreateApplication(string executablePath)
        {
            string name = System.IO.Path.GetFileName(executablePath);
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"Applications\" + name + @"\shell\open\command"))
                key.SetValue("", "\"" + executablePath + "\" \"%1\"");
        }

        /// <summary>
        /// The extension's "Open with" programs (HKEY_CLASSES_ROOT\.ext\OpenWithList), by program
        /// name, each with the executable its Applications\name open command starts; programs
        /// without a command are left out.
        /// </summary>
        public static Dictionary<string, OpenWithItem> GetAssociatedApplications(string extension)
        {
            var result = new Dictionary<string, OpenWithItem>();
            if (string.IsNullOrEmpty(extension))
                return result;
            using (RegistryKey list = Registry.ClassesRoot.OpenSubKey(extension + @"\OpenWithList"))
            {
                if (list == null)
                    return result;
                foreach (string name in list.GetSubKeyNames())
                {
                    using (RegistryKey shell = Registry.ClassesRoot.OpenSubKey(@"Applications\" + name + @"\shell"))
                    {
                        string path = shell == null ? null : FileAssociationHelper.ExecutableOf(shell, "open");
                        if (path != null)
                            result[name] = new OpenWithItem(path);
                    }
                }
            }
            return result;
        }
    }
}
