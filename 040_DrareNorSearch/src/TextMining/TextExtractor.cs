/*
 * Composite extractor that stores extractor types rather than instances and creates a fresh
 * instance of each on every call. SupportExtension reports whether any registered type supports an
 * extension. Extract tries the types in registration order until one returns a non-null reader. A
 * type whose instance is not an ITextExtractor, or whose creation or call throws anything except a
 * COMException, is removed from the list for good; COMExceptions are rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DrareNor.Search.TextMining.Ods;

namespace DrareNor.Search.TextMining
{
  public class TextExtractor : ITextExtractor
  {
    private readonly IList<Type> extractors;
    public TextExtractor()
    {
      extractors = new List<Type>();
    }

    #region ITextExtractor Members
    public bool SupportExtension(string extension)
    {
      bool apply = false;

      for (int i = 0; i < extractors.Count; i++)
      {
        bool removeExtractor = false;
        try
        {
          ITextExtractor ex = Activator.CreateInstance(extractors[i]) as ITextExtractor;
          if (ex != null)
          {
            if (ex.SupportExtension(extension))
            {
              apply = true;
              break;
            }
          }
          else
            removeExtractor = true;
        }
        catch (System.Runtime.InteropServices.COMException)
        {
          throw;
        }
        catch (Exception )
        {
          removeExtractor = true;
        }

        if (removeExtractor)
        {
          extractors.RemoveAt(i);
          // Stepping i back after RemoveAt makes the loop test the item that moved into slot i;
          // removing slot 1 of three puts the former slot 2 there.
          i--;
        }
      }

      return apply;
      
    }

    public TextReader Extract(string filePath)
    {

      TextReader reader = null;
      // A missing file returns null without trying any extractor.
      if (File.Exists(filePath))
      {
        for (int i = 0; i < extractors.Count && reader == null; i++)
        {
          bool removeExtractor = false;
          try
          {
            ITextExtractor ex = Activator.CreateInstance(extractors[i]) as ITextExtractor;
            if (ex != null)
            {
              reader = ex.Extract(filePath);
            }
            else
              removeExtractor = true;
          }
          catch (System.Runtime.InteropServices.COMException)
          {
            throw;
          }
          catch (Exception )
          {
            removeExtractor = true;
          }

          if (removeExtractor)
          {
            extractors.RemoveAt(i);
            i--;
          }
        }
      }

      return reader;
    }

    /// <summary>
    /// Types are only stored here; whether they can be created is found out at first use.
    /// </summary>
    public void AddExtractor(System.Type type)
    {
      extractors.Add(type);      
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
    }

    #endregion
  }
}
