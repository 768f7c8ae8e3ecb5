using System.Collections.Generic;
using System.Xml;
using DrareNor.Search.Config;
using DrareNor.Search.Core;

namespace DrareNor.Search.Utils
{
  internal static class XmlHelper
  {
    /// <summary>
    /// One entry per configuration node the path selects, in file order.
    /// </summary>
    public static IEnumerable<NodeClassInfo> GetItems(string xpath)
    {
      List<NodeClassInfo> items = new List<NodeClassInfo>();
      foreach (XmlNode node in SearchConfigFile.Load().SelectNodes(xpath))
        items.Add(NodeClassInfo.FromXmlNode(node));
      return items;
    }

    /// <summary>
    /// Returns null when the node has no such attribute.
    /// </summary>
    public static string GetAttributeValue(XmlNode node, string name)
    {
      XmlAttribute attribute = node.Attributes[name];
      return attribute == null ? null : attribute.Value;
    }
  }
}
