/*
 * Finds the application's data folder in the registry and builds a connection string for its SQL
 * CE database. The folder comes from the DATA value under the Software key. The current user's
 * hive is read first and the .DEFAULT hive second, and a folder is accepted only if the directory
 * exists.
 */
using Microsoft.Win32;
using System;
using System.IO;
using DBProtection.Steps;

namespace ZalreTix.Admin.Storage
{
    public class StorageTools
    {
        private const string SE_REG_KEY = @"Software\DrareNor";

        internal static string SEPath
        {
            // Returns null when neither hive yields an existing directory.
            get
            {
                RegistryKey myKeys = Registry.CurrentUser.OpenSubKey(SE_REG_KEY);

                string answer = GetSEPathFrom(myKeys);

                if (answer != null)
                    return answer;
                
                // Falls back to the .DEFAULT user profile when the current user's key is missing
                // or points nowhere valid.
                myKeys = Registry.Users.OpenSubKey(@".DEFAULT");
                
                if (myKeys == null)
                    return null;

                myKeys = myKeys.OpenSubKey(SE_REG_KEY);

                return GetSEPathFrom(myKeys);
            }
        }

        private static string GetSEPathFrom(RegistryKey rk)
        {
            if (rk == null) return null;

            string path = null;

            // Read errors are swallowed, so an unreadable value counts the same as an absent one.
            try
            {
                if (rk.GetValue("DATA") != null)
                {
                    path = rk.GetValue("DATA").ToString();
                }
            }
            catch
            {
            }

            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                return path;

            return null;
        }

        /// <summary>
        /// A null argument means the folder is looked up through SEPath; an empty result or a
        /// missing directory throws FileNotFoundException.
        /// </summary>
        public static void VerifySqlCe(string se_path)
        {
            if (se_path == null)
                se_path = SEPath;

            if (String.IsNullOrEmpty(se_path) || !Directory.Exists(se_path))
                throw new FileNotFoundException("SE Path not found", se_path);

            string dbPath = Path.Combine(se_path, "SEDB.mdp");

            // The context gets the SEDB.mdp path, a container name and a base connection string
            // for SEDB.sdf in the same folder; after Request it supplies the connection string and
            // an optional password.
            var startupContext = new StartAppContext(dbPath, "ZalreTix_container", string.Format("Data Source = \"{0}\"", Path.Combine(se_path, "SEDB.sdf")));

            startupContext.Request(false);

            string connStr = (string)startupContext[Context.DataKey.CONNECTION_STRING];

            // The password is appended only when the context supplies one, giving the form Data
            // Source = "folder\SEDB.sdf"; password="...".
            if (startupContext[Context.DataKey.PASSWORD] != null)
                connStr += "; password=\"" + (string)startupContext[Context.DataKey.PASSWORD] + "\"";

            System.Data.SqlServerCe.SqlCeEngine ce1 = new System.Data.SqlServerCe.SqlCeEngine();
  
        }





    }
}
