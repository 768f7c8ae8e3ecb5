using System;
using System.IO;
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
    }
}
