// Stand-in for System.Management, the WMI client of Windows. WMI is Windows the host (its classes
// Win32_Processor, Win32_BaseBoard, Win32_LogicalDisk describe the machine); Mono's System.Management
// throws NotImplementedException. Here a query finds nothing, as WMI answers a query no instance
// matches: an empty collection. Only the members the product calls (027 LicenseMatch, 016 Repair).
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// Imitates the WMI query classes: a searcher made from a query string or ObjectQuery returns
    /// from Get a collection over an empty list, so Count is zero and enumeration yields nothing.
    /// </summary>
    public class ObjectQuery
    {
        public ObjectQuery(string queryString) { QueryString = queryString; }

        public string QueryString { get; private set; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryString) : base(queryString) { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string queryString) : this(new ObjectQuery(queryString)) { }

        public ManagementObjectSearcher(ObjectQuery query) { Query = query; }

        public ObjectQuery Query { get; private set; }

        /// <summary>The instances matching the query: none here.</summary>
        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(new List<ManagementBaseObject>());
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : ICollection, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects) { this.objects = objects; }

        public int Count { get { return objects.Count; } }

        public bool IsSynchronized { get { return false; } }

        public object SyncRoot { get { return this; } }

        public void CopyTo(Array array, int index) { ((ICollection)objects).CopyTo(array, index); }

        public IEnumerator GetEnumerator() { return objects.GetEnumerator(); }

        public void Dispose() { }
    }

    public class ManagementBaseObject
    {
        /// <summary>
        /// Nothing ever fills this collection, so any property lookup throws ManagementException,
        /// unlike real WMI objects, which carry their class's properties.
        /// </summary>
        private readonly PropertyDataCollection properties = new PropertyDataCollection();

        public PropertyDataCollection Properties { get { return properties; } }

        public object this[string propertyName] { get { return properties[propertyName].Value; } }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData data;
                if (!properties.TryGetValue(propertyName, out data))
                    throw new ManagementException("Not found");
                return data;
            }
        }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }
}
