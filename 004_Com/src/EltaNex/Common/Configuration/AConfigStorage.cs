using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Com.EltaNex.Common.ToolBox;


namespace Com.EltaNex.Common.Configuration
{
    /// <summary>
    /// The abstract class which lists the methods defining the config storage engine model.
    /// </summary>
    public abstract class AConfigStorage : IConfigStorage
    {
        public abstract void Save(string key, string value);
        public abstract void Delete(string key);
        public abstract string Get(string key);
        public abstract bool ContainsKey(string key);

        /// <summary>
        /// Set once by Init and never cleared here, so a second Init call always throws; Get
        /// returns null until Init has run.
        /// </summary>
        private static IConfigStorage ConfigStorage = null;

        //Catalog storage engines Configuration Storage
        private static Dictionary<string, AConfigStorage> _cfgStorage = new Dictionary<string, AConfigStorage>(0);

        /// <summary>
        /// Register new storage container
        /// </summary>
        /// <param name="name"></param>
        /// <param name="storage"></param>
        public static void Register(string name, AConfigStorage storage)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (storage == null) throw new ArgumentNullException("storage");

            // The catalog is locked for Register and Unregister only; Init and GetStorage read it
            // without the lock.
            lock (_cfgStorage)
            {
                // Registering an existing name replaces the earlier storage instead of throwing.
                if (_cfgStorage.ContainsKey(name))
                    _cfgStorage[name] = storage;
                else
                    _cfgStorage.Add(name, storage);
            }
        }

        /// <summary>
        /// Unregister storage containes
        /// </summary>
        /// <param name="name"></param>
        public static void Unregister(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            lock (_cfgStorage)
            {
                if (_cfgStorage.ContainsKey(name))
                    _cfgStorage.Remove(name);
            }
        }

        /// <summary>
        /// Return storage state
        /// </summary>
        public static bool IsInitialized
        {
            get { return ConfigStorage != null; }
        }

        /// <summary>
        /// Initiate configuration storage singleton. The method can be called only once.
        /// </summary>
        /// <param name="parameters">Method's parameters</param>
        public static void Init(params string[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
                throw new ArgumentNullException("parameters");

            // The singleton can be chosen only once per process; a later Init with other
            // parameters throws rather than switching storage.
            if (IsInitialized)
                throw new Exception("Config already initialized");

            // "XML" and "REG" are built-in names and are checked before the catalog, so a storage
            // registered under either name is never chosen by Init.
            if (parameters[0] == "XML")
            {
                // The XML variant needs the file path as the second parameter.
                if (parameters.Length < 2)
                    throw new ArgumentException("parameters");

                ConfigStorage = new XMLConfigStorage(parameters[1]);
            }
            else if (parameters[0] == "REG")
            {
                // Open the configuration key in the current user's software registry
                RegistryKey RegKey = Registry.CurrentUser.OpenSubKey("software", true);
                // CreateSubKey opens the key if it already exists, so repeated starts reuse the
                // same values.
                RegKey = RegKey.CreateSubKey(@"zalreTix\Configuration");


                ConfigStorage = new RegistryConfigStorage(RegKey);
            }
            else // select config storage in the list of registered config storage
            {
                // Only the first parameter is used to pick a registered storage; the rest are
                // ignored.
                foreach (string s in _cfgStorage.Keys)
                {
                    if (parameters[0] == s)
                    {
                        ConfigStorage = _cfgStorage[s];
                        return;
                    }
                }

                throw new Exception(string.Format("Storage {0} not available", parameters[0]));
            }
        }


        /// <summary>
        /// Return config syste instance
        /// </summary>
        /// <returns>config container</returns>
        public static IConfigStorage Get()
        {
            return ConfigStorage;
        }

        /// <summary>
        /// Looks up a registered storage by exact, case-sensitive name without touching the
        /// singleton; returns null when none matches.
        /// </summary>
        public static IConfigStorage GetStorage(string storageType)
        {
            if (storageType == null)
                throw new ArgumentNullException("storageType");

            foreach (string configStorageName in _cfgStorage.Keys)
            {
                if (storageType == configStorageName)
                    return _cfgStorage[configStorageName];
            }
            return null;
        }
    }
}
