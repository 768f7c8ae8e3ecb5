using System;
using System.IO;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace Com.EltaNex.Common.Serialization
{
    /// <summary>
    /// Binary serialization of [Serializable] objects to and from streams.
    /// </summary>
    public static class SerializationHelper
    {
        public static void SerializeObject(Stream s, object o)
        {
            new BinaryFormatter().Serialize(s, o);
        }

        public static object DeserializeObject(Stream s)
        {
            return new BinaryFormatter().Deserialize(s);
        }

        /// <summary>Reads with that type filter, e.g. Low: the values by value, no object by reference nor delegate.</summary>
        public static object DeserializeObject(Stream s, TypeFilterLevel filterLevel)
        {
            return new BinaryFormatter { FilterLevel = filterLevel }.Deserialize(s);
        }
    }
}
