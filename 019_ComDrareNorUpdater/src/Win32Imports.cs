/*
 * Reads a file's version resource through version.dll. GetFileVersionInfoSize gives the buffer
 * length, GetFileVersionInfo fills a byte array of that size, and VerQueryValue reads a named
 * value out of that array. The managed VerQueryValue overload pins the array and copies the result
 * into a string.
 */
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

        [DllImport("version.dll", EntryPoint = "VerQueryValue")]
        private static extern unsafe bool VerQueryValueString(byte* pBlock, String pSubBlock, out IntPtr pValue, out uint len);

        public static unsafe bool VerQueryValue(byte[] pBlock, String pSubBlock, out string pValue, out uint len)
        {
            // The returned pointer points inside pBlock, so the string must be copied while the
            // array is still pinned.
            fixed (byte* pBuffer = pBlock)
            {
                IntPtr ptr;
                bool ok = VerQueryValueString(pBuffer, pSubBlock, out ptr, out len);
                pValue = ok && ptr != IntPtr.Zero ? Marshal.PtrToStringAnsi(ptr) : null;
                return ok;
            }
        }

        [DllImport("version.dll")]
        public extern static unsafe bool VerQueryValue(byte[] pBlock, String pSubBlock, out Int16* pValue, out uint len);
    }
}
