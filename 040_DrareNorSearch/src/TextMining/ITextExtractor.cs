using System;
using System.IO;

namespace DrareNor.Search.TextMining
{
  /// <summary>
  /// Reads the raw text of a file whose extension it supports.
  /// </summary>
  public interface ITextExtractor : IDisposable
  {
    bool SupportExtension(string extension);
    TextReader Extract(string filePath);
  }
}
