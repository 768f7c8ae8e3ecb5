using System;
using System.Diagnostics;
using System.IO;

    namespace Com.DrareNor.Updater.Utils
    {
      /// <summary>
      /// Compares dot-separated version strings segment by segment.
      /// </summary>
      public class VersionHelper
        {
            #region public methods/properties

            /// <summary>
            /// Vergleicht zwei Versionsstring.
            /// </summary>
            /// <param name="v1">Versionsstring 1</param>
            /// <param name="v2">Versionsstring 2</param>
            /// <returns> &lt;0 v1 is lower than v2, = 0 v1 == v2, &gt;0 v1 is greater than v2</returns>
            public static int CompareVersion(string v1, string v2)
            {
                // null counts as lower than any string; two nulls are equal.
                if (v1 == null)
                {
                    if (v2 == null) return 0;
                    else return -1;
                }
                else if (v2 == null)
                {
                    return 1;
                }
                string[] split1 = v1.Split('.');
                string[] split2 = v2.Split('.');

                int result = 0;
                int i;
                for (i = 0; i < split1.Length && i < split2.Length; ++i)
                {
                    int f1, f2;
                    if (int.TryParse(split1[i], out f1) && int.TryParse(split2[i], out f2))
                    {
                        if ((result = f1.CompareTo(f2)) != 0) return result;
                    }
                    // Also reached after equal numbers, where it can still differ: "1.01" against
                    // "1.1" compares "01" with "1", so text order decides.
                    if ((result = split1[i].CompareTo(split2[i])) != 0) return result;
                }
                if (result != 0) return result;
                // With equal common segments the longer string wins: "1.2" < "1.2.0".
                return split1.Length.CompareTo(split2.Length);
            }

            /// <summary>
            /// File version of an installed file, null when the file is absent.
            /// </summary>
            public static string GetVersion(string path)
            {
                if (!File.Exists(path)) return null;
                return FileVersionInfo.GetVersionInfo(path).FileVersion;
            }
            #endregion
        }
    }
