/*
 * String key/value contract; AConfigStorage implements it, and the registry and XML backends
 * derive from that class.
 */
using Com.EltaNex.Common.ToolBox;


namespace Com.EltaNex.Common.Configuration
{
    public interface IConfigStorage
    {
        void Save(string key, string value);
        void Delete(string key);
        string Get(string key);
        bool ContainsKey(string key);
    }
}
