using System.Collections.Generic;

namespace ZalreTix.Client.PM.BackGround
{
    /// <summary>
    /// Values a background job's steps hand one another by name ("GROUP_ID", "ZIP_PATH", "NEXT_BGW"...);
    /// a name never set reads as null.
    /// </summary>
    public class PMBackGroundContext
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                lock (values)
                {
                    object value;
                    return values.TryGetValue(key, out value) ? value : null;
                }
            }
            set
            {
                lock (values)
                    values[key] = value;
            }
        }
    }
}
