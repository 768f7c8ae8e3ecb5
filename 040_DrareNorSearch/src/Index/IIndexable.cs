using System;
using System.Collections.Generic;
using System.IO;
using DrareNor.Search.Core;
using DrareNor.Search.TextMining;

namespace DrareNor.Search.Index
{
  /// <summary>
  /// An item to be indexed: its fields, language, type and the file its text comes from.
  /// </summary>
  public interface IIndexable
  {
    List<IField> Fields { get; }
    IndexableType Type { get; set; }
    Language Language { get; set; }
    ITextExtractor TextExtractor { get; set; }
    string FilePath { get; set; }
    TextReader TextReader { get; }

    void AddKeyword(string name, string value);
    void AddKeyword(string name, DateTime date);
    void AddKeyword(string name, int value, int pad);
    void AddText(string name, string text);
    string GetFieldValue(string fieldName);
    IField GetField(string name);
  }
}
