/*
 * Static facade over the configuration store returned by AConfigStorage.Get(): reads go through
 * its Get(key) and writes through Save(key, value), and the private constructor keeps the class
 * from being instantiated.
 */
using System;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Applications
{
    public class HMIConfiguration
    {
        private HMIConfiguration()
        {
        }

        static public string GetValue(string key)
        {
            Assert.String(key, "invalid_key");
            return AConfigStorage.Get().Get(key);
        }

        /// <summary>
        /// Unlike the one-argument overload, this one does not assert the key; a null from the
        /// store is replaced by defaultValue, so a missing key with default "5" yields "5".
        /// </summary>
        static public string GetValue(string key, string defaultValue)
        {
            string value = AConfigStorage.Get().Get(key);
            if (value == null)
                value = defaultValue;
            return value;
        }

        static public void SetValue(string key, string value)
        {
            Assert.String(key, "invalid_key");
            Assert.IsValid(value, "invalid_val");
            AConfigStorage.Get().Save(key, value);
        }
    }
}
