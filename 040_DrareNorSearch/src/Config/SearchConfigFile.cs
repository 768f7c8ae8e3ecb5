using System.IO;
using System.Xml;
using Com.EltaNex.Common.ToolBox;

namespace DrareNor.Search.Config
{
  /// <summary>
  /// The class map (SearchEngine.xml) naming the core factory and the text extractors, shipped
  /// inside this assembly.
  /// </summary>
  internal static class SearchConfigFile
  {
    public const string ResourceName = "SearchEngine.xml";

    public static XmlDocument Load()
    {
      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      using (Stream stream = AssemblyHelper.GetEmbeddedStreamByName(typeof(SearchConfigFile).Assembly, ResourceName))
      {
        if (stream == null)
          throw new FileNotFoundException("The search configuration is missing", ResourceName);
        doc.Load(stream);
      }
      return doc;
    }
  }
}
