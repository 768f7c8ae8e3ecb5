/*
 * Finds an existing SEDB.sdf from a DATA folder value in the registry. It tries the current user
 * first, then the .DEFAULT user, and returns null if neither gives an existing file.
 */
using Com.EltaNex.Common.ToolBox;
using Microsoft.Win32;
using System.IO;

namespace ZalreTix.Repair {
  static internal class StorageTools {
    public static readonly int MAX_DB_SIZE = 1024;
    public static readonly int MAX_TEMP_SIZE = 1024;

    const string SE_REG_KEY = @"Software\DrareNor";

    internal static string SEPath {
      get {
        var rk = Registry.CurrentUser.OpenSubKey(SE_REG_KEY);
        var se = GetSEPathFrom(rk);
        if (se != null)
          return se;
        else {
          // This fallback runs when the current user has no key, no DATA value or no file at that
          // path.
          rk = Registry.Users.OpenSubKey(@".DEFAULT");
          if (rk == null)
            return null;
          else {
            rk = rk.OpenSubKey(SE_REG_KEY);
            return GetSEPathFrom(rk);
          }
        }
      }
    }
    private static string GetSEPathFrom(RegistryKey rk) {
      if (rk == null)
        return null;

      string dbRoot = null;
      // Any exception while reading is swallowed, leaving dbRoot null so the method returns null.
      try {
        if (rk.GetValue("DATA") != null) {
          dbRoot = rk.GetValue("DATA").ToString();
        }
      }
      catch { }

      if (!string.IsNullOrEmpty(dbRoot)) {
        dbRoot = Path.Combine(dbRoot, "SEDB.sdf");
        // A DATA folder that lacks SEDB.sdf still yields null.
        if (File.Exists(dbRoot))
          return dbRoot;
      }

      return null;
    }
  }
}
