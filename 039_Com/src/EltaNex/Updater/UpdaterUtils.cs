/*
 * Detects a shell component by reading the default value of a fixed CLSID's ProgId key under
 * HKEY_CLASSES_ROOT. It reports true only when that value equals one exact ProgId string; a
 * missing key or any other value gives false.
 */
using Microsoft.Win32;

namespace Com.EltaNex.Updater
{
    public class UpdaterUtils
    {
        private UpdaterUtils()
        {
        }

        public static bool IsZalreTixExplorerInstalled
        {
            get
            {
                bool installed = false;

                RegistryKey rootKey = Registry.ClassesRoot;
                RegistryKey progidKey = rootKey.OpenSubKey(@"CLSID\{5280EF75-6F75-431A-8FB5-CD1CF5BC46C2}\ProgId");
                if (progidKey != null)
                {
                    // The empty value name reads the key's default value, with "" returned when it
                    // is absent.
                    string progid = (string)progidKey.GetValue("", "");
                    if (!string.IsNullOrEmpty(progid) && progid == "ZalreTixWinExplorer.SEBrowserRoot")
                    {
                        installed = true;
                    }
                }
                return installed;
            }
        }
    }
}
