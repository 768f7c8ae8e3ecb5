/*
 * Decides whether two edition names are compatible by looking them up in a 3×3 matrix of 0/1
 * flags. The row is the first name and the column the second, so the check is not symmetric. For
 * example, ("private","professional") reads row 0, column 2 and gives true, while
 * ("professional","private") reads row 2, column 0 and gives false.
 */
using System;

namespace Com.EltaNex.Updater
{
public static class VersionChecker
{
    static readonly int[][] versionMatrix;

    static VersionChecker()
    {
        versionMatrix = new int[3][];
        // Each row is filled through GetVersionIndex, so its positions match the lookup indexes.
        versionMatrix[GetVersionIndex("private")] = new int[3] { 1, 0, 1 };
        versionMatrix[GetVersionIndex("personnal")] = new int[3] { 0, 1, 1 };
        versionMatrix[GetVersionIndex("professional")] = new int[3] { 0, 0, 1 };
    }

    public static bool AreVersionCompatible(string version1, string version2)
    {
        // Null or empty names are never compatible, and the matrix is not consulted.
        if(string.IsNullOrEmpty(version1) || string.IsNullOrEmpty(version2))
            return false;

        int idx1 = GetVersionIndex(version1);
        int idx2 = GetVersionIndex(version2);
        return versionMatrix[idx1][idx2] == 1;
    }

    private static int GetVersionIndex(string version)
    {
        int index;
        // Names match without regard to case; any unrecognized name gets index 1, the same as
        // "personnal".
        if (version.ToLower() == "private")
        {
            index = 0;
        }
        else if (version.ToLower() == "personnal")
        {
            index = 1;
        }
        else if (version.ToLower() == "professional")
        {
            index = 2;
        }
        else
            index = 1;
        return index;
    }
}
}
