using System;
using System.Collections.Generic;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.Configuration
{
    /// <summary>
    /// This class load/save values with an arbitrary configuration storage (cf XMLcStorage , RegistryConfigStorage) for an object with properties
    /// </summary>
    public static class Initializer
    {
        /// <summary>
        /// Configuration storage used to load and save values
        /// </summary>
        private static IConfigStorage storage;

        /// <summary>
        /// List of loaded Initializables
        /// </summary>
        private static readonly Dictionary<string, IInitializable> SEInitializables = new Dictionary<string, IInitializable>();

        /// <summary>
        /// Initializer is ready to be used 
        /// </summary>
        private static bool initialized = false;

        public static bool IsReady { get { return initialized; } }
        /// <summary>
        /// Initiate the Singleton
        /// </summary>
        /// <param name="Storage"></param>
        public static void Init(IConfigStorage Storage)
        {
            Assert.IsValid(Storage);
            // Can be called again to switch storage; no check prevents re-initialization.
            storage = Storage;
            initialized = true;
        }

        private static void AssertState()
        {
            if (!initialized)
            {
                throw new Exception("Initializer not initialized");
            }
        }

        /// <summary>
        /// restore all properties in each members of the IInitializables
        /// </summary>
        public static void LoadState(Dictionary<string, IInitializable> seInitializables)
        {
            foreach (IInitializable seInit in seInitializables.Values)
            {
                LoadState(seInit);
            }
        }

        public static void LoadState(List<IInitializable> seInitializables)
        {
            foreach (IInitializable seInit in seInitializables)
            {
                LoadState(seInit);
            }
        }

        /// <summary>
        /// Storage keys use the class name unless ConfigTypeNameAttribute overrides it, e.g.
        /// "MyPane:Color".
        /// </summary>
        private static string GetTypeName(IInitializable initializable)
        {
            string key = null;
            if (initializable != null)
            {
                Type myType = initializable.GetType();
                key = myType.Name;
                object[] attrs = myType.GetCustomAttributes(typeof(ConfigTypeNameAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    ConfigTypeNameAttribute attr = attrs[0] as ConfigTypeNameAttribute;
                    if (attr != null)
                        key = attr.Name;

                }
            }
            return key;
        }

        /// <summary>
        /// restore the state (store settings) for the initializable
        /// </summary>
        /// <param name="initializable"></param>
        public static void LoadState(IInitializable initializable)
        {
            Assert.IsValid(initializable);
            AssertState();
          
            // charge the sub - initializable 
            List<IInitializable> inits = initializable.GetIInitializableList();
            // Children are loaded before the parent, so a parent's EndInit sees initialized
            // children.
            if (inits != null)
            {
                foreach (IInitializable init in inits)
                    LoadState(init);
            }

            //do not overwrite
            if (!GetIInitializableList().Contains(initializable.Name))
                SEInitializables.Add(initializable.Name, initializable);
        

            List<string> keys = initializable.GetPropertyKeys();

            
            // EndInit runs even if a storage read fails.
            initializable.BeginInit();
            try
            {
                // Set values
                foreach (string key in keys)
                {
                    string value;
                    if (!initializable.IsPersistent(key))
                        continue;

                    // A missing key passes null to SetValue, so implementations must accept null.
                    value = storage.Get(string.Format("{0}:{1}", GetTypeName(initializable), key));
                    initializable.SetValue(key, value);
                }
            }
            finally
            {
                initializable.EndInit();
            }
        }

        /// <summary>
        /// Save a value of an initializer
        /// </summary>
        /// <param name="initializable"></param>
        /// <param name="key"></param>
        public static void SaveKey(IInitializable initializable, string key)
        {
            // Unlike SaveState, this does not check initialization and does not skip the "DEFAULT"
            // key.
            if (initializable.GetPropertyKeys().Contains(key) && initializable.IsPersistent(key))
                storage.Save(string.Format("{0}:{1}", GetTypeName(initializable), key), initializable.GetValue(key));
        }

        /// <summary>
        /// Save the state (value of properties managed by the configuration storage)
        /// </summary>
        /// <param name="initializable"></param>
        public static void SaveState(IInitializable initializable)
        {
            Assert.IsValid(initializable);

            if (!initialized)
            {
                throw new Exception("Initializer not initialized");
            }

            List<string> keys = initializable.GetPropertyKeys();
            foreach (string key in keys)
            {
                // Skip Not persistent key
                if (!initializable.IsPersistent(key))
                    continue;

                // do not save 'DEFAULT' in Registry (Write-only key with no value)
                if (key != "DEFAULT")
                {
                    string value = initializable.GetValue(key);
                    storage.Save(string.Format("{0}:{1}", GetTypeName(initializable), key), value);
                }
            }
        }

        /// <summary>
        /// Obtain list of available sub-base initializable name
        /// </summary>
        /// <returns></returns>
        public static List<string> GetIInitializableList()
        {
            List<string> keyList = new List<string>();
            foreach (string key in SEInitializables.Keys)
                keyList.Add(key);
            return keyList;
        }

        /// <summary>
        /// Get the IInitializable instance by its name
        /// </summary>
        /// <param name="key">Name of the IInitializable</param>
        /// <returns>IInitializable instance</returns>
        public static IInitializable GetIInitializable(string key)
        {
            if (SEInitializables.ContainsKey(key))
                return SEInitializables[key];
            return null;
        }

        /// <summary>
        /// Get Dictionary containing all Initializable
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, IInitializable> GetIInitializableDic()
        {
            // Returns the live dictionary, so callers can change the registry.
            return SEInitializables;
        }
    }
}
