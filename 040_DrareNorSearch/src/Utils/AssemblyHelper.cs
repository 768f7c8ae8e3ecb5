/*
 * Returns a stream for the first manifest resource whose name, ignoring case, equals the given
 * name or ends with "." plus it; "config.xml" finds "My.App.config.xml". The result is null if no
 * resource matches.
 */
using System;
using System.Reflection;
using System.IO;

namespace Com.EltaNex.Common.ToolBox
{
  public static class AssemblyHelper
  {
    public static Stream GetEmbeddedStreamByName(Assembly ass, string name)
    {
      string[] streamNames = ass.GetManifestResourceNames();
      foreach (string streamname in streamNames)
      {
        if (streamname.Equals(name, StringComparison.InvariantCultureIgnoreCase ) ||
          streamname.EndsWith ("." +  name, StringComparison.InvariantCultureIgnoreCase )
          )
        {
          return ass.GetManifestResourceStream(streamname);
        }
      }

      return null;
    }
  }
}
