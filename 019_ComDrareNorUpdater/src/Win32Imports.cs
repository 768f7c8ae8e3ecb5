using System;
using System.Runtime.InteropServices;

namespace Com.DrareNor.Updater
{
    public class Win32Imports
    {
        [DllImport("version.dll")]
        public static extern bool GetFileVersionInfo(string sFileName,
                                             int handle, int size, byte[] infoBuffer);

        [DllImport("version.dll")]
        public static extern int GetFileVersionInfoSize(string sFileName, out int handle);

        [DllImport("version.dll")]
        public static extern bool VerQueryValue(byte[] pBlock, String pSubBlock, out string pValue, out uint len);

        [DllImport("version.dll")]
        public extern static unsafe bool VerQueryValue(byte[] pBlock, String pSubBlock, out Int16* pValue, out uint len);
    }
}
