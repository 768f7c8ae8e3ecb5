using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.ServiceProcess;
using CeLib.SQLServer;
namespace ZalreTixInstaller.SQLServer
{
    /// <summary>
    /// SQL Server helper class
    /// </summary>
    /// <remarks>Registry path SOFTWARE\Microsoft\Microsoft SQL Server to find list of Installed SQL Server instances
    /// To determine current version of SQLServer instance, go to registry path SOFTWARE\Microsoft\Microsoft SQL Server\<instance-name>
    /// and get value of CurrentVersion. This returns  Internal version number of the SQL Server instance (for example, 9.00.1399.00) and the sub key name.
    /// Sub key names are returned in the format that is predetermined for some releases and essentially meaningless in other releases.</remarks>
    public class SQLServerHelper
    {
        #region Private fields
        /// <summary>
        /// Named instances are listed under this key. The default instance keeps its settings under
        /// DEFAULT_INSTANCE_PATH.
        /// </summary>
        static readonly string SQL_SERVER_PATH = @"SOFTWARE\Microsoft\Microsoft SQL Server";
        static readonly string DEFAULT_INSTANCE_PATH = @"SOFTWARE\Microsoft\MSSQLServer";
        RegistryKey _SQLServer;
        RegistryKey _DefaultInstance;
        #endregion
        #region Global methods
        /// <summary>
        /// Get database path of SQL Server instance
        /// </summary>
        /// <param name="instName">Instance name</param>
        /// <returns>Database path</returns>
        public static string GetDatabasePath(string instName)
        {
            if (string.IsNullOrEmpty(instName)) return null;
            string databaseRootPath = null;
            string path;
            // The name of the default instance is matched without regard to case here, but
            // GetInstalledInstances matches it exactly.
            if (string.Compare(instName, "MSSQLSERVER", true) == 0)
            {
                path = DEFAULT_INSTANCE_PATH + @"\Setup";
            }
            else
            {
                path = SQL_SERVER_PATH + string.Format(@"\{0}\Setup", instName);
            }
            // Returns null when the Setup key or its SQLPath value is missing, or when SQLPath is
            // not a string.
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(path);
            if (reg != null)
            {
                databaseRootPath = reg.GetValue("SQLPath") as string;
                reg.Close();
            }
            return databaseRootPath;
        }
        #endregion
        #region Private Methods
        // Get default instance registry
        RegistryKey DefaultInstance
        {
            get
            {
                // The key is opened once and cached for the life of this object. A missing key
                // throws each time it is accessed.
                if (_DefaultInstance == null)
                {
                    _DefaultInstance = Registry.LocalMachine.OpenSubKey(DEFAULT_INSTANCE_PATH);
                }
                if (_DefaultInstance == null)
                    throw new Exception("SQL Server default instance not found");
                return _DefaultInstance;
            }
        }
        // Get SQLServer instance registry
        RegistryKey SQLServer
        {
            get
            {
                // Unlike DefaultInstance, a missing key gives null here, and callers check for it.
                if (_SQLServer == null)
                {
                    _SQLServer = Registry.LocalMachine.OpenSubKey(SQL_SERVER_PATH);
                }
                return _SQLServer;
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Get list of installed instances
        /// </summary>
        /// <returns>List of SQLServerInstance</returns>
        public IList<SQLServerInstance> GetInstalledInstances()
        {
            List<SQLServerInstance> instances = new List<SQLServerInstance>();
            RegistryKey reg = this.SQLServer;
            if (reg != null && reg.GetValue("InstalledInstances") != null)
            {
                // InstalledInstances is read as a multi-string value. Any other value type makes
                // this cast throw.
                string[] insts = (string[])reg.GetValue("InstalledInstances");

                string version = null;
                ServiceController controller = null;

                foreach (string inst in insts)
                {
                    version = null;
                    controller = null;
                    string path;
                    // The default instance keeps its version under the MSSQLServer key and runs as
                    // the service "MSSQLSERVER". A named instance X runs as "MSSQL$X".
                    if (inst == "MSSQLSERVER")
                    {
                        path = @"MSSQLServer\CurrentVersion";
                        if (DefaultInstance.OpenSubKey(path) != null)
                        {
                            version = DefaultInstance.OpenSubKey(path).GetValue("CurrentVersion") as string;
                            controller = ServiceProcessHelper.GetService(inst);
                        }
                    }
                    else
                    {
                        path = string.Format(@"{0}\MSSQLServer\CurrentVersion", inst);
                        if (reg.OpenSubKey(path) != null)
                        {
                            version = reg.OpenSubKey(path).GetValue("CurrentVersion") as string;
                            controller = ServiceProcessHelper.GetService("MSSQL$" + inst);
                        }
                    }
                    // An instance is only listed when both a version string and a matching service
                    // exist. Otherwise it is skipped without an error.
                    if (!string.IsNullOrEmpty(version) && controller != null)
                    {
                        // Version throws on text that is not in the form
                        // major.minor[.build[.revision]], for example "9.00.1399.00".
                        instances.Add(new SQLServerInstance(inst, controller, new Version(version)));
                    }
                }
            }
            return instances;
        }
        #endregion
    }
}
