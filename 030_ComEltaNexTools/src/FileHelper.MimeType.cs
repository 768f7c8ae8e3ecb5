using System.IO;
using Microsoft.Win32;

namespace Com.EltaNex.Common.ToolBox
{
    public partial class FileHelper
    {
        /// <summary>
        /// The MIME type Windows registers for the file's extension (HKEY_CLASSES_ROOT\.ext,
        /// "Content Type"); empty when none is registered.
        /// </summary>
        public static string GetMimeTypeFromRegistry(string fileName)
        {
            string ext = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(ext))
                return string.Empty;
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(ext))
                return (key == null ? null : key.GetValue("Content Type") as string) ?? string.Empty;
        }
    }
}
