/*
 * Static access to the application's configuration. The static constructor opens the entry
 * assembly's exe configuration, falls back to ZalreTix.exe in the same folder unless the entry is
 * edoncsync.exe, and throws if no file is found. It also reads HKCU\Software\DrareNor for a
 * firstStart flag and a DATA folder holding a per-user config file. Custom values come from that
 * user file first and fall back to the exe appSettings; writes go to the user file when one is set
 * and otherwise to the exe config. A separate in-memory dictionary holds settings that are never
 * written to disk.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Com.EltaNex.Common.ToolBox;
using Microsoft.Win32;
using System.Xml;

namespace Com.EltaNex.Common.Configuration
{
    /// <summary>
    /// Manage the Application Configuration file (App.config, Mydll.dll.confi, MyExe.exe.config)
    /// </summary>
    public class AppConfigManager
    {


        /// <summary>
        /// Static class loading
        /// </summary>
        static AppConfigManager()
        {
            // find the default configuration for assembly (same file as exe, without .exe extension + .config
            _config = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);

            // for another executable (e.g. in console), need to load the ZalreTix.exe config file instead
            if (_config == null || !File.Exists(_config.FilePath))
            {
                // A ConfigurationManager load that has no file falls back to ZalreTix.exe in the
                // same folder as the entry assembly.
                if (!Assembly.GetEntryAssembly().Location.EndsWith("edoncsync.exe", StringComparison.InvariantCultureIgnoreCase))
                    _config = ConfigurationManager.OpenExeConfiguration(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ZalreTix.exe"));
            }
            // This check covers both a failed fallback and the edoncsync.exe case, where no
            // fallback is tried.
            if (_config == null || !File.Exists(_config.FilePath))
            {
                throw new ApplicationException("config_not_found for " + Path.GetFileName(Assembly.GetEntryAssembly().Location));
            }
            // Open the key where the user registry is located
            RegistryKey RegCUser = Registry.CurrentUser.OpenSubKey("Software\\DrareNor");

            // if the user key is not present -> first start : initialize the user datapath
            if (RegCUser == null)
            {
                // On the first run the key is created, and the folder of the DataBase connection
                // string becomes the user data path if it exists; "C:\data\app.db" gives
                // "C:\data". Going through the UserDataPath setter writes DATA and creates the
                // user config file.
                RegCUser = Registry.CurrentUser.CreateSubKey("Software\\DrareNor");
                if (_config.ConnectionStrings.ConnectionStrings["DataBase"] != null)
                {
                    string dbdir = Path.GetFullPath(Path.GetDirectoryName(_config.ConnectionStrings.ConnectionStrings["DataBase"].ConnectionString));
                    if (Directory.Exists(dbdir))
                        UserDataPath = dbdir;

                }
            }

            // The default is true: a missing firstStart value reads as "1", and a non-numeric
            // value leaves it true; only 0 or less clears it.
            IsFirstStart = true;
            if (RegCUser != null)
            {
                int firstStart;
                if (int.TryParse(RegCUser.GetValue("firstStart", "1").ToString(), out firstStart))
                {
                    IsFirstStart = firstStart > 0;

                }
            }

            // check if the custom configuration file is referenced by the registry
            if (RegCUser != null && RegCUser.GetValue("DATA") != null)
            {
                // If DATA points to a folder without this file, first start is forced back to true
                // even when firstStart is 0.
                string datafilename = Path.Combine(RegCUser.GetValue("DATA").ToString(), "ZalreTix.exe.user.config");
                if (datafilename != null && File.Exists(datafilename))
                    _userConfig = datafilename;
                else
                    IsFirstStart = true;

            }

            if (RegCUser != null)
                RegCUser.Close();
        }

        public static string UserDataPath
        {
            get
            {
                // When DATA is set it wins; otherwise the path is derived from the DataBase
                // connection string, as in the static constructor.
                RegistryKey RegCUser = Registry.CurrentUser.OpenSubKey("Software\\DrareNor", true);
                if (RegCUser != null && RegCUser.GetValue("DATA") != null)
                    return RegCUser.GetValue("DATA").ToString();
                return Path.GetFullPath(Path.GetDirectoryName(_config.ConnectionStrings.ConnectionStrings["DataBase"].ConnectionString));
            }
            set
            {
                RegistryKey RegCUser = Registry.CurrentUser.OpenSubKey("Software\\DrareNor", true);
                if (RegCUser == null)
                {
                    throw new Exception("no_registry_entry");
                }

                if (!Directory.Exists(value))
                    throw new ArgumentException("user_data_not_found");

                // A new file gets only an empty appSettings element, which InternalSetCustomValue
                // needs in order to append keys; an existing file is left untouched.
                string cfgpath = Path.Combine(value, "zalreTix.exe.user.config");
                //check that the file has been already moved
                if (!File.Exists(cfgpath))
                {
                    // create empty config file
                    File.AppendAllText(cfgpath, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings/></configuration>");

                }
                // From here on, custom reads and writes in this process go to the file in the new
                // folder.
                RegCUser.SetValue("DATA", value);
                _userConfig = cfgpath;
            }
        }

        /// <summary>
        /// Ensure not to load firstStart
        /// </summary>
        public static void DisableFirstStart()
        {
            // Only the registry value changes; IsFirstStart is readonly and keeps its value until
            // the next process start.
            if (IsFirstStart)
            {
                RegistryKey RegCUser = Registry.CurrentUser.OpenSubKey("Software\\DrareNor", true);
                if (RegCUser != null)
                {
                    RegCUser.SetValue("firstStart", 0);
                }
            }
        }
        #region Configuration accessors
        public static void SetSetting(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            // An empty value is rejected, so a setting cannot be cleared through this method.
            if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");

            // Existing keys are updated in place and missing ones are added; the Modified save
            // mode writes only what changed.
            if (_config.AppSettings.Settings[name] != null)
                _config.AppSettings.Settings[name].Value = value;
            else
                _config.AppSettings.Settings.Add(name, value);

            // save it !
            _config.Save(ConfigurationSaveMode.Modified);
        }

        public static string GetSetting(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            // A missing key returns null rather than throwing.
            if (_config.AppSettings.Settings[name] == null)
                return null;
            else
                return _config.AppSettings.Settings[name].Value;
        }
        /// <summary>
        /// Name under which a user-specific connection string is kept among the custom values.
        /// </summary>
        public static readonly string CONNECTION_STRING_KEY = "connection-string";

        /// <summary>
        /// A custom value, from the user file or from appSettings, takes precedence over the
        /// DataBase entry; null is returned when neither exists.
        /// </summary>
        public static string GetConnectionString()
        {
            //first try to load custom user connection-string group
            string val = InternalGetCustomValue(CONNECTION_STRING_KEY);

            if (val != null)
                return val;

            //fallback to default connection group
            if (_config.ConnectionStrings.ConnectionStrings["DataBase"] != null)
                return _config.ConnectionStrings.ConnectionStrings["DataBase"].ConnectionString;

            return null;
        }

        public static void SetConnectionString(string connectionString, string providerName)
        {
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentNullException("connectionString");
            if (string.IsNullOrEmpty(providerName)) throw new ArgumentNullException("providerName");

            InternalSetCustomValue(CONNECTION_STRING_KEY, connectionString);
        }

        public static string GetProviderName()
        {
            if (_config.ConnectionStrings.ConnectionStrings["DataBase"] != null)
                return _config.ConnectionStrings.ConnectionStrings["DataBase"].ProviderName;
            return null;
        }


        /// <summary>
        /// Public entry point that rejects empty keys and values before delegating to
        /// InternalSetCustomValue.
        /// </summary>
        public static void SetCustomValue(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");
            if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");

            InternalSetCustomValue(key, value);
        }

        /// <summary>
        /// Public entry point that rejects an empty key; a missing value comes back as null.
        /// </summary>
        public static string GetCustomValue(string key)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");

            return InternalGetCustomValue(key);
        }
        #endregion

        #region Custom user configuration

        /// <summary>
        /// The user file is reloaded from disk on every call. The fallback to appSettings applies
        /// when there is no user file, no matching add element, or no value attribute.
        /// </summary>
        private static string InternalGetCustomValue(string key)
        {
            // No config file -> fall back to defaults
            if (string.IsNullOrEmpty(_userConfig))
                return GetSetting(key);

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(_userConfig);
            XmlNode node = doc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']");
            if (node != null)
            {
                XmlAttribute attr = node.Attributes["value"];
                if (attr != null)
                    return attr.Value;
            }
            return GetSetting(key);
        }

        /// <summary>
        /// Returns false after tracing any exception instead of throwing; the file is saved only
        /// when something actually changed.
        /// </summary>
        private static bool InternalSetCustomValue(string key, string value)
        {
            try
            {
                // No config file -> write in global one
                if (string.IsNullOrEmpty(_userConfig))
                {
                    SetSetting(key, value);
                    return true;
                }

                bool dirty = false;

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(_userConfig);
                XmlAttribute xattr;
                XmlNode node = doc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']");

                // Add the key
                if (node == null)
                {
                    // This relies on the appSettings element existing, as it does in the file the
                    // UserDataPath setter creates.
                    XmlNode app = doc.SelectSingleNode("/configuration/appSettings");
                    node = doc.CreateElement("add");
                    app.AppendChild(node);
                    xattr = doc.CreateAttribute("key");
                    xattr.Value = key;
                    node.Attributes.Append(xattr);
                    dirty = true;
                }

                // Test value
                xattr = node.Attributes["value"];
                if (xattr == null)
                {
                    xattr = doc.CreateAttribute("value");
                    node.Attributes.Append(xattr);
                    dirty = true;
                }
                // A new element or attribute always receives the value; an existing one is
                // rewritten only if it differs, so saving an unchanged value leaves the file
                // untouched.
                if (dirty || xattr.Value != value)
                {
                    xattr.Value = value;
                    dirty = true;
                }

                // Save file
                if (dirty)
                    doc.Save(_userConfig);

                return true;

            }
            catch (Exception ex)
            {
                Trace.WriteLine("cannot_set_custom_value " + ex);
                return false;
            }
        }
        #endregion

        #region In memory settings (non persistant)
        /// <summary>
        /// Lives only as long as the process and is never written to either config file.
        /// </summary>
        static Dictionary<string, string> _inMemorySettings = new Dictionary<string, string>();

        public static bool TryGetInMemorySettings(string key, out string value)
        {
            // Dictionary lookup: false with a null value when the key is absent, and an exception
            // for a null key.
            return _inMemorySettings.TryGetValue(key, out value);
        }

        public static bool InMemorySettingsExists(string key)
        {
            return _inMemorySettings.ContainsKey(key);
        }

        public static void SetInMemorySettings(string key, string value)
        {
            // The indexer adds a new key or overwrites an existing one.
            _inMemorySettings[key] = value;
        }
        #endregion

        /// <summary>
        /// Assigned once in the static constructor; it is never null after that constructor
        /// succeeds.
        /// </summary>
        private static readonly System.Configuration.Configuration _config;
        /// <summary>
        /// Stays null while no user file is known, which routes custom values to the exe config.
        /// </summary>
        private static string _userConfig;

        /// <summary>
        /// Fixed when the type loads.
        /// </summary>
        public static readonly bool IsFirstStart;
    }
}
