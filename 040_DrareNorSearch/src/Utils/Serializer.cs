/*
 * Saves an object graph to a file and loads it back with BinaryFormatter, closing the file through
 * using. SerializeObject creates or overwrites the file. The DeSerializeObject overloads open an
 * existing file and throw if it is missing; the generic overload casts the result to T and throws
 * InvalidCastException on a type mismatch.
 */
using System.Runtime.Serialization.Formatters;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace DrareNor.Search.Utils
{
  public static class Serializer
  {
    public static T DeSerializeObject<T>(string filename)
    {
      T objectToSerialize;
      using (Stream stream = File.Open(filename, FileMode.Open ))
      {
        BinaryFormatter bFormatter = new BinaryFormatter();
        objectToSerialize = (T)bFormatter.Deserialize(stream);
      }

      return objectToSerialize;
    }

    public static object DeSerializeObject(string filename)
    {
      object objectToSerialize;
      using (Stream stream = File.Open(filename, FileMode.Open))
      {
        BinaryFormatter bFormatter = new BinaryFormatter();
        objectToSerialize = bFormatter.Deserialize(stream);
      }

      return objectToSerialize;
    }

    public static void SerializeObject(string filename, object obj)
    {
      using (Stream stream = File.Open(filename, FileMode.Create ))
      {
        BinaryFormatter bFormatter = new BinaryFormatter();
        bFormatter.Serialize(stream, obj);
      }
    }
  }
}
