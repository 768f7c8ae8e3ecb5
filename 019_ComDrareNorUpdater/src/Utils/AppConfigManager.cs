/*
 * Keeps application settings in two places: the appSettings of the entry assembly's exe
 * configuration, and an optional separate XML user config file in a data folder whose path is
 * recorded in the DATA value under the current user's registry key. The static constructor opens
 * the exe configuration, creates that registry key when it is missing, derives IsFirstStart and
 * selects the user config file if it exists; every later call depends on that state. Custom values
 * and the connection string are read from the user file first and fall back to the exe
 * appSettings. They are written to the user file when one is selected, otherwise to the exe
 * configuration.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace Com.DrareNor.Updater.Utils
{
    /// <summary>
    /// Static class to handle AppConfiguration operations.
    /// </summary>
    public class AppConfigManager
    {
        /// <summary>
        /// Opened once in the static constructor. SetSetting saves its changes into the exe's
        /// .config file through this object.
        /// </summary>
        private static readonly System.Configuration.Configuration _config;

        /// <summary>
        /// Full path of the user config file, or null. While it is null, custom values are read
        /// from and written to _config's appSettings.
        /// </summary>
        private static string _userConfig = null;

        public static readonly string CONNECTION_STRING_KEY = "connection-string";

        /// <summary>
        /// First start of DrareNor?
        /// </summary>
        public static readonly bool IsFirstStart = false;

        /// <summary>
        /// Set's value for this device as "not first start".
        /// </summary>
        public static void DisableFirstStart()
        {
            // IsFirstStart is readonly, so this only writes 0 to the registry value that the next
            // process start reads. The flag keeps its value for the current run.
            if (IsFirstStart)
            {
                // The key is opened writable. If the key does not exist, nothing is written.
                RegistryKey regkey = Registry.CurrentUser.OpenSubKey(@"Software\DrareNor", true);
                if (regkey != null)
                {
                    regkey.SetValue("firstStart", 0);
                }
            }
        }

        /// <summary>
        /// Runs before any member is used. Example: on a machine with no registry key but a
        /// DataBase connection string whose directory exists, the key is created and UserDataPath
        /// writes DATA and an empty user config there. The later DATA check then finds that file
        /// and sets _userConfig.
        /// </summary>
        static AppConfigManager()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly can return null, for example when the process was started from
            // unmanaged code, so this assembly is used instead.
            if (entryAssembly == null) entryAssembly = Assembly.GetExecutingAssembly();
            _config = ConfigurationManager.OpenExeConfiguration(entryAssembly.Location);
            // Throwing here makes type initialization fail, so every later use of this class ends
            // in a TypeInitializationException.
            if (_config == null) throw new ApplicationException("config_not_found for " + Path.GetFileName(entryAssembly.Location));

            RegistryKey regkey;
            // Opened read-only here. UserDataPath opens its own writable handle when it needs one.
            regkey = Registry.CurrentUser.OpenSubKey(@"Software\DrareNor");
            if (regkey == null)
            {
                regkey = Registry.CurrentUser.CreateSubKey(@"Software\DrareNor");
                if (_config.ConnectionStrings.ConnectionStrings["DataBase"] != null)
                { // there is no registry entry, so it possible to set the data path
                    // The directory part of the DataBase connection string is treated as the data
                    // folder. It is only recorded when that folder exists.
                    string p = Path.GetFullPath(Path.GetDirectoryName(_config.ConnectionStrings.ConnectionStrings["DataBase"].ConnectionString));
                    if (Directory.Exists(p)) 
                       UserDataPath = p;    
                }
            }
            // This default survives only if firstStart cannot be parsed as an integer. A missing
            // value is read as "0" and gives false, while "1" gives true.
            IsFirstStart = true;
            if (regkey != null)
            {
                int fs;
                 if (int.TryParse(regkey.GetValue("firstStart", "0").ToString(), out fs))
                {
                  IsFirstStart = fs > 0;
                }
            }
            if (regkey != null && regkey.GetValue("DATA") != null)
            {
                // A DATA folder without the user config file marks a first start, whatever
                // firstStart said, and leaves _userConfig null.
                string f = Path.Combine(regkey.GetValue("DATA").ToString(), "ZalreTix.exe.user.config");
                if (f != null && File.Exists(f)) 
                    _userConfig = f;
                else
                {
                    IsFirstStart = true;
                }
            }
            if (regkey != null) regkey.Close();
        }

        /// <summary>
        /// User data path
        /// </summary>
        public static string UserDataPath
        {
            get {
                // The DATA registry value is preferred. Otherwise the folder is derived from the
                // DataBase connection string as in the static constructor, which requires that
                // entry to exist and to hold a path.
                RegistryKey regkey = Registry.CurrentUser.OpenSubKey(@"Software\DrareNor", true);
                if (regkey != null && regkey.GetValue("DATA") != null)
                    return regkey.GetValue("DATA").ToString();
               return Path.GetFullPath(Path.GetDirectoryName(_config.ConnectionStrings.ConnectionStrings["DataBase"].ConnectionString));
            }
            set
            {
                // The setter needs both the registry key and the target folder to exist already.
                // It creates a user config file there if none exists, records the folder in DATA
                // and switches _userConfig to that file.
                RegistryKey regkey = Registry.CurrentUser.OpenSubKey(@"Software\DrareNor", true);
                if (regkey == null) 
                {
                    throw new Exception("no_registry_entry");
                }
                string oldCfg = null;
                if (regkey.GetValue("DATA") != null)
                {
                  oldCfg =Path.Combine(regkey.GetValue("DATA").ToString(), "ZalreTix.exe.user.config");
                }
                if (!Directory.Exists(value)) throw new ArgumentException("user_data_not_found");            
                string f = Path.Combine(value, "zalreTix.exe.user.config");
                if (!File.Exists(f))
                {
                    // The new file already contains an appSettings element, which
                    // InternalSetCustomValue needs in order to append new entries.
                    File.AppendAllText(f,"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings/></configuration>");
                }
                regkey.SetValue("DATA", value);
                _userConfig = f;
            }
        }

        /// <summary>
        /// Set a new value for a key in AppSettings section
        /// </summary>
        /// <param name="name">The key name.</param>
        /// <param name="value">The new value for key.</param>
        public static void SetSetting(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            // Empty names and empty values are both rejected, so a setting cannot be cleared to an
            // empty string through this method.
            if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");
            if (_config.AppSettings.Settings[name] != null)
                _config.AppSettings.Settings[name].Value = value;
            else
                _config.AppSettings.Settings.Add(name, value);
            // Modified mode writes only the changed settings back to the exe configuration file.
            _config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Get key value from AppSettings section.
        /// </summary>
        /// <param name="name">The key name</param>
        /// <returns>The value or null if the key doesn't exist</returns>
        public static string GetSetting(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            // A missing key gives null instead of an exception.
            if (_config.AppSettings.Settings[name] == null) return null;
            return _config.AppSettings.Settings[name].Value;
        }

        /// <summary>
        /// Get current connection string from the ConnectionString section.
        /// </summary>
        /// <returns></returns>
        public static string GetConnectionString()
        {
            // A connection string stored as a custom value overrides the DataBase entry of the exe
            // configuration.
            string cs = InternalGetCustomValue(CONNECTION_STRING_KEY);
            if (cs != null) 
                return cs;
            else if (_config.ConnectionStrings.ConnectionStrings["DataBase"] != null)
                return _config.ConnectionStrings.ConnectionStrings["DataBase"].ConnectionString;
            return null;
        }

        /// <summary>
        /// Set new connection string.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="providerName"></param>
        public static void SetConnectionString(string connectionString, string providerName)
        {
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentNullException("connectionString");
            if (string.IsNullOrEmpty(providerName)) throw new ArgumentNullException("providerName");
            // Only the connection string is stored, under CONNECTION_STRING_KEY. GetProviderName
            // keeps reading the exe configuration.
            InternalSetCustomValue(CONNECTION_STRING_KEY, connectionString);
        }

        /// <summary>
        /// Gets current provider name from ConnectionStrings section.
        /// </summary>
        /// <returns></returns>
        public static string GetProviderName()
        {
            if (_config.ConnectionStrings.ConnectionStrings["DataBase"] != null)
                return _config.ConnectionStrings.ConnectionStrings["DataBase"].ProviderName;
            return null;
        }

        /// <summary>
        /// Custom Value über ZalreTix.exe.user.config
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetCustomValue(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");
            if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");
            InternalSetCustomValue(key, value);
        }
        /// <summary>
        /// Returns null when the key is in neither the user file nor the exe appSettings.
        /// </summary>
        public static string GetCustomValue(string key)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");
            return InternalGetCustomValue(key);
        }
        /// <summary>
        /// Returns the first add element under appSettings whose key attribute equals key exactly,
        /// with a case-sensitive comparison. Returns null when no element matches.
        /// </summary>
        private static XmlNode FindAddNode(XmlDocument xml, string key)
        {
            XmlNodeList nodes = xml.SelectNodes("/configuration/appSettings/add");
            if (nodes == null) return null;
            foreach (XmlNode n in nodes)
            {
                XmlAttribute attrKey = n.Attributes["key"];
                if (attrKey != null && attrKey.Value == key) return n;
            }
            return null;
        }
        private static string InternalGetCustomValue(string key)
        {
            if (string.IsNullOrEmpty(_userConfig)) return GetSetting(key);

            // The file is parsed again on every call, so edits made to it since the last read are
            // seen.
            XmlDocument xml = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            xml.XmlResolver = null;
            xml.Load(_userConfig);
            XmlNode node = FindAddNode(xml, key);
            if (node != null)
            {
                XmlAttribute attrVal = node.Attributes["value"];
                if (attrVal != null) return attrVal.Value;
            }
            // A key that is missing from the user file, or that has no value attribute there,
            // falls back to the exe appSettings.
            return GetSetting(key);
        }
        /// <summary>
        /// Returns false instead of throwing on any failure, such as an unreadable file or a file
        /// without an appSettings element.
        /// </summary>
        private static bool InternalSetCustomValue(string key, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(_userConfig))
                {
                    SetSetting(key, value);
                    return true;
                }
                // Tracks whether the document differs from the file, so an unchanged value causes
                // no write.
                bool changed = false;

                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.Load(_userConfig);

                XmlAttribute attrVal;
                XmlNode node = FindAddNode(xml, key);
                if (node == null)
                {
                    XmlNode parentAddN = xml.SelectSingleNode("/configuration/appSettings");
                    node = xml.CreateElement("add");
                    parentAddN.AppendChild(node);

                    XmlAttribute attrKey = xml.CreateAttribute("key");
                    attrKey.Value = key;
                    node.Attributes.Append(attrKey);
                    changed = true;
                }

                attrVal = node.Attributes["value"];
                if (attrVal == null)
                {
                    attrVal = xml.CreateAttribute("value");
                    node.Attributes.Append(attrVal);
                    changed = true;
                }
                // Example: a key already present with the same value leaves changed false and the
                // file untouched. A new key sets changed and gets both its key and value
                // attributes written.
                if (changed || attrVal.Value != value)
                {
                    attrVal.Value = value;
                    changed = true;
                }
                if (changed) xml.Save(_userConfig);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("cannot_set_custom_value " + ex);
                return false;
            }
        }
    }
}
