namespace Com.EltaNex.Common.Configuration
{
    /// <summary>
    /// Base class for creation a Config Manager using an Application Configuration backend
    /// </summary>
    public abstract class BaseConfigManager
    {
        /// <summary>
        /// Reads and writes go straight to the application config file, not the per-user file.
        /// </summary>
        protected virtual string GetItem(string itemName)
        {
            return AppConfigManager.GetSetting(itemName);
        }

        protected virtual void SetItem(string itemName, string value)
        {
            AppConfigManager.SetSetting(itemName, value);
        }
    }
}
