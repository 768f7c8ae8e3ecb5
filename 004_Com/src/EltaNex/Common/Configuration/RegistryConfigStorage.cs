using Microsoft.Win32;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.Configuration
{
    /// <summary>
    /// This class save the configuration in the specified registry on the machine 32 or 64  
    /// </summary>
    public class RegistryConfigStorage : AConfigStorage
    {
        private RegistryKey RegKey;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="regkey">Registry key holding the configuration values</param>
        public RegistryConfigStorage(RegistryKey regkey)
        {
            // The key must be opened writable for Save and Delete to succeed.
            Assert.IsValid(regkey);

            // Registrykey in the config
            RegKey = regkey;
        }

        /// <summary>
        /// Implements the abstract AConfigStorage's method
        /// Store the Key, Value in the registry
        /// </summary>
        /// <param name="key">Name of key</param>
        /// <param name="value">Name of Value</param>
        public override void Save(string key, string value)
        {
            Assert.IsValid(key);
            Assert.IsValid(value);

            // Values are always stored as strings.
            RegKey.SetValue(key, value);
        }

        /// <summary>
        /// Implements the abstract AConfigStorage's method
        /// Delete the key entry in the registry
        /// </summary>
        /// <param name="key">Name of key</param>
        public override void Delete(string key)
        {
            Assert.IsValid(key);

            // Deleting a missing value is a no-op rather than an error.
            if (ContainsKey(key))
                RegKey.DeleteValue(key);
        }

        /// <summary>
        /// Implements the abstract AConfigStorage's method
        /// Return the stored value corresponding to the key
        /// If the Key-value doesn't exist in Storage, return null;
        /// </summary>
        /// <param name="key">Name of key</param>
        /// <returns>Return value of key</returns>
        public override string Get(string key)
        {
            Assert.IsValid(key);
            // Non-string registry values are returned through ToString.
            return ((RegKey.GetValue(key) == null) ? null : RegKey.GetValue(key).ToString());
        }

        /// <summary>
        /// Implements the abstract AConfigStorage's method
        /// Test the existance of the key into the config
        /// </summary>
        /// <param name="key"></param>
        /// <returns>true if the key exists</returns>
        public override bool ContainsKey(string key)
        {
            Assert.IsValid(key);

            return !(RegKey.GetValue(key) == null);
        }
    }
}
