/*
 * Holds an assembly name and a class name, which FromXmlNode reads from the Assembly and ClassName
 * attributes of an XML node, and turns them into a Type by loading that assembly by name.
 */
using System;
using System.Xml;
using System.Reflection;

namespace DrareNor.Search.Core 
{
  class NodeClassInfo
  {
    string assemblyName;
    string className;
    public NodeClassInfo() : this(string.Empty, string.Empty)
    {

    }
    public NodeClassInfo(string className, string assemblyName)
    {
      this.className = className;
      this.assemblyName = assemblyName;
    }

    public string ClassName
    {
      get { return className; }
      set { className = value; }
    }

    public string AssemblyName
    {
      get { return assemblyName; }
      set { assemblyName = value; }
    }

    public static Type ExtractType(NodeClassInfo nci)
    {
      System.Reflection.Assembly tdidAssembly = System.Reflection.Assembly.Load(nci.AssemblyName);
      // The result is null if the assembly has no type with that name; Assembly.Load throws if the
      // assembly cannot be found.
      Type type = tdidAssembly.GetType(nci.ClassName);
      return type;
    }

    public static NodeClassInfo FromXmlNode(XmlNode node)
    {
      NodeClassInfo nci = null; 
      // A null node gives a null result rather than an empty instance.
      if (node != null)
      {
         nci = new NodeClassInfo();

        nci.AssemblyName = Utils.XmlHelper.GetAttributeValue(node, "Assembly");
        nci.ClassName= Utils.XmlHelper.GetAttributeValue(node, "ClassName");
        
      }
      return nci;
    }
  }
}
