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
