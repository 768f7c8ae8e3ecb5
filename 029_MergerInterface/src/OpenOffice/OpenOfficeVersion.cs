/*
 * Lists installed OpenOffice versions from subkey names under a local-machine registry key, using
 * the Wow6432Node path when running as a 64-bit process.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace MergerInterface.OpenOffice
{
    public static class OpenOfficeVersion
    {
        public static List<Version> GetCurrentVersions()
        {
            List<Version> result = new List<Version>();
            string strKey;
            // IntPtr.Size is 8 only in a 64-bit process, where keys of 32-bit software appear
            // under Wow6432Node.
            if (IntPtr.Size == 8)
                strKey = @"SOFTWARE\Wow6432Node\OpenOffice.org\OpenOffice.org";
            else
                strKey = @"SOFTWARE\OpenOffice.org\OpenOffice.org";

            // OpenSubKey returns null when the key is absent, which leaves the list empty.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(strKey);

            if (rk != null) {
                string[] strInstalledVersions = rk.GetSubKeyNames();

                if (strInstalledVersions != null && strInstalledVersions.Length > 0) {

                    // Anchored, so a name such as "3.2 beta" is skipped rather than passed to the
                    // Version constructor.
                    Regex regex = new Regex(@"^[0-9]+(\.[0-9]+){1,3}$");
                    for (int i = 0; i < strInstalledVersions.Length; i++) {
                        // Names like "3.2" or "2.4.1" match; a bare "3" has no dot and is skipped.
                        if (regex.IsMatch(strInstalledVersions[i])) {
                            result.Add(new Version(strInstalledVersions[i]));
                        }
                    }
                }
            }

            // An empty result throws, so callers that index the last element always have one.
            if (result.Count == 0)
                throw new NullReferenceException("Cannot find the current version of OpenOffice");

            return result;
        }

    }
}
