/*
 * Reads the search engine's class map through XmlHelper and turns its entries into a core factory
 * and a text extractor.
 */
using System;
using DrareNor.Search.Utils;
using DrareNor.Search.TextMining;
using DrareNor.Search.Core;

namespace DrareNor.Search
{
  public class SearchConfigReader
  {
    private CoreFactory factory;
    public CoreFactory Factory
    {
      get
      {
        // The factory is built once, from the first CoreFactory entry only, and then cached. If
        // none is configured, null is returned and the lookup runs again on the next access.
        if (factory == null)
        {
          var nodes = XmlHelper.GetItems("ClassMap/SearchEngine/CoreFactory");
          if (nodes != null)
          {
            var enm = nodes.GetEnumerator();
            if (enm != null)
            {
              if (enm.MoveNext())
              {
                Type t = NodeClassInfo.ExtractType(enm.Current);
                if (t != null)
                  factory = Activator.CreateInstance(t) as CoreFactory;
              }
            }
          }
        }
        return factory;
      }
    }

    public ITextExtractor TextExtractor
    {
      get
      {
        // Unlike Factory, this builds a new TextExtractor on every access, registering each
        // configured extractor type in document order, which is the order TextExtractor tries
        // them.
        TextExtractor ex = new TextExtractor ();
        var nodes = XmlHelper.GetItems("ClassMap/Extractors/Extractor");
        foreach(NodeClassInfo nci in nodes )
        {
          Type t = NodeClassInfo.ExtractType(nci);
          ex.AddExtractor(t);
        }
        return ex;
      }
    }

  }
}
