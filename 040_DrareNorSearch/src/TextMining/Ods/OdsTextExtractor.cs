/*
 * Extracts plain text from OpenDocument files (.odt, .ods, .odp, .otp, .odg) by reading their zip
 * archive with SharpZipLib. Extract finds the content.xml entry and copies it to a uniquely named
 * file in a temp folder chosen once by the static constructor. It then loads that file as XML and
 * returns a StringReader with the inner text of every text:p element, one per line. An unsupported
 * extension, or any failure while reading, yields null rather than an exception, so TextExtractor
 * moves on to its next extractor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml;

namespace DrareNor.Search.TextMining.Ods
{
  public class OdsTextExtractor : ITextExtractor
  {
    private static readonly IList<string> ODS_EXTENSIONS;
    private static readonly string TMP_DIR;

    static OdsTextExtractor()
    {
      ODS_EXTENSIONS = new List<string>();
      ((List<string>)ODS_EXTENSIONS).AddRange(new string[] { ".odt", ".ods", ".odp", ".otp", ".odg" });


      // If getting the folder throws, TMP_DIR stays null, and Extract then fails its directory
      // check.
      try
      {
        TMP_DIR = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
        // Mono gives no InternetCache folder (an empty path): the system temp folder stands in.
        if (string.IsNullOrEmpty(TMP_DIR))
          TMP_DIR = Path.GetTempPath();
      }
      catch { }
    }

    #region ITextPreviewer Members

    public bool SupportExtension(string extension)
    {
      foreach (string ext in ODS_EXTENSIONS)
      {
        if (ext.Equals(extension, StringComparison.InvariantCultureIgnoreCase))
          return true;
      }
      return false;
    }

    public TextReader Extract(string filePath)
    {
      if (string.IsNullOrEmpty(filePath))
        throw new ArgumentException("The paramter filePath is required", "filePath");
      // These three checks throw, unlike errors during reading, which are caught and turned into
      // null.
      if (!Directory.Exists(TMP_DIR))
        throw new DirectoryNotFoundException(string.Format("The directory '{0}' does not exist and have not been created", TMP_DIR));
      if (!File.Exists(filePath))
        throw new FileNotFoundException(string.Format("The file '{0}' does not exist", filePath), filePath);

      TextReader reader = null;
      string extension = Path.GetExtension(filePath);
      // Case-insensitive here, like SupportExtension.
      if (SupportExtension(extension))
      {
        //open document is a XML archive. Open and extract content.xml file.
        try
        {
          // The archive is read sequentially, entry by entry, and the using block disposes the zip
          // stream even when the loop breaks early.
          using (ZipInputStream zf = new ZipInputStream(File.Open(filePath, FileMode.Open)))
          {
            ZipEntry entryToWorkWith;
            while ((entryToWorkWith = zf.GetNextEntry()) != null)
            {
              if (!string.IsNullOrEmpty (entryToWorkWith .Name) && entryToWorkWith.Name.Equals("content.xml", StringComparison.InvariantCultureIgnoreCase))
              {
                string extractedPath = Path.Combine(TMP_DIR, Guid.NewGuid() + ".xml");
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the XML are not
                // fetched.
                doc.XmlResolver = null;
                using (FileStream fs = File.Create(extractedPath))
                {
                  int size = 2048; // 2Kb
                  byte[] data = new byte[size];

                  while (true)
                  {
                    // Read returns data from the current entry only and returns 0 at its end,
                    // which ends the copy.
                    size = zf.Read(data, 0, data.Length);
                    if (size > 0)
                      fs.Write(data, 0, size);
                    else
                      break;
                  }
                }

                doc.Load(extractedPath);

                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("text", "urn:oasis:names:tc:opendocument:xmlns:text:1.0");

                // Only paragraph elements are collected, at any depth, including those inside
                // table cells; heading elements (text:h) are not.
                XmlNodeList pageNodes = doc.SelectNodes("//text:p", ns);
                // Count sets only the initial capacity in characters, not a limit.
                StringBuilder sb = new StringBuilder(pageNodes.Count);

                foreach (XmlNode pageNode in pageNodes)
                {
                  sb.AppendLine(pageNode.InnerText);
                }

                reader = new StringReader(sb.ToString());

                // Removes the temporary copy once its text is held in memory.
                if (File.Exists(extractedPath))
                  File.Delete(extractedPath);

                // Stops at the first content.xml entry.
                break;
              }
            }
          }
        }
        catch
        {
          reader = null;
        }
      }

      return reader;
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Holds no resources, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }

    #endregion
  }
}
