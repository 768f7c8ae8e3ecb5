/*
 * Remotable object that forwards reads and writes of custom configuration values to
 * AppConfigManager.
 */
using ZalreTix.Remote.Server;
using Com.EltaNex.Common.Configuration;

namespace ZalreTix.Server
{
    public class XAppConfigManager : System.MarshalByRefObject, IXAppConfigManager
    {
        /// <summary>
        /// A null lease keeps the remoted instance alive for as long as the process runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void SetCustomValue(string key, string value)
        {
            AppConfigManager.SetCustomValue(key, value);
        }

        public string GetCustomValue(string key)
        {
            return AppConfigManager.GetCustomValue(key);
        }

        /// <summary>
        /// Returns false only when the stored value equals "false" in any letter case. A missing
        /// value or "no" gives true.
        /// </summary>
        public bool ShouldAsk(string key)
        {
            return (string.Compare(AppConfigManager.GetCustomValue(key), "false", true) == 0) ? false : true;
        }
    }
}
