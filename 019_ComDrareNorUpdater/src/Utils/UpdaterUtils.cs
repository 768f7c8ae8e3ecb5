/*
 * Checks whether a COM class is registered by looking for its ProgId subkey under
 * HKEY_CLASSES_ROOT\CLSID.
 */
using Microsoft.Win32;

namespace Com.DrareNor.Updater.Utils
{
    public class UpdaterUtils
    {
        /// <summary>
        /// Only static members are used, and the private constructor stops instances.
        /// </summary>
        private UpdaterUtils()
        {

        }

        public static bool IsZalreTixExplorerInstalled
        {
            get {
                bool isInstalled = false;
                
                // Looking for the registry value:
                //    - HKEY_CLASSES_ROOT\CLSID\{28016837-FFF6-4518-B4E9-DFE33611851D}\ProgId
                //
                RegistryKey classesRoot = Registry.ClassesRoot;
                RegistryKey shellExt = classesRoot.OpenSubKey(
                    @"CLSID\{28016837-FFF6-4518-B4E9-DFE33611851D}\ProgId");
                // Only the key's presence counts; the ProgId value is never read.
                if (shellExt != null) {
                    isInstalled = true;
                }

                return isInstalled; 
            }
        }
        
    }
}
