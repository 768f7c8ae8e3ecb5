using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// The network adapters' table of Windows' IP helper (iphlpapi.dll).
    /// </summary>
    public static class IPHelperAPI
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct _MIB_IFROW
        {
            /// <summary>
            /// With CharSet.Unicode the 256 characters take 512 bytes, matching the native
            /// wide-character name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string wszName;
            public uint dwIndex;
            public uint dwType;
            public uint dwMtu;
            public uint dwSpeed;
            /// <summary>
            /// bPhysAddr is always 8 bytes long. Only its first dwPhysAddrLen bytes are the
            /// address.
            /// </summary>
            public uint dwPhysAddrLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] bPhysAddr;
            public uint dwAdminStatus;
            public uint dwOperStatus;
            public uint dwLastChange;
            public uint dwInOctets;
            public uint dwInUcastPkts;
            public uint dwInNUcastPkts;
            public uint dwInDiscards;
            public uint dwInErrors;
            public uint dwInUnknownProtos;
            public uint dwOutOctets;
            public uint dwOutUcastPkts;
            public uint dwOutNUcastPkts;
            public uint dwOutDiscards;
            public uint dwOutErrors;
            public uint dwOutQLen;
            public uint dwDescrLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] bDescr;
        }

        public struct _MIB_IFTABLE
        {
            public _MIB_IFROW[] rows;
        }

        [DllImport("iphlpapi.dll", EntryPoint = "GetIfTable")]
        private static extern int GetIfTableNative(IntPtr pIfTable, ref uint pdwSize, bool bOrder);

        /// <summary>
        /// Fills table with the adapters; returns the Win32 error code (0 on success).
        /// </summary>
        public static int GetIfTable(ref _MIB_IFTABLE table)
        {
            uint size = 0;
            // This first call passes no buffer and only learns the size needed. Its error code is
            // ignored.
            GetIfTableNative(IntPtr.Zero, ref size, false);
            // At least 4 bytes are allocated, so the buffer can always hold the leading row count.
            IntPtr buf = Marshal.AllocHGlobal((int)Math.Max(size, 4));
            try
            {
                int r = GetIfTableNative(buf, ref size, false);
                // If the table grew between the two calls, the result is nonzero. rows is then
                // empty, never null.
                if (r != 0) { table.rows = new _MIB_IFROW[0]; return r; }
                // The native table starts with a 4-byte row count, and the rows follow.
                int n = Marshal.ReadInt32(buf);
                int rowSize = Marshal.SizeOf(typeof(_MIB_IFROW));
                table.rows = new _MIB_IFROW[n];
                for (int i = 0; i < n; i++)
                    table.rows[i] = (_MIB_IFROW)Marshal.PtrToStructure(new IntPtr(buf.ToInt64() + 4 + i * rowSize), typeof(_MIB_IFROW));
                return 0;
            }
            finally
            {
                // This is freed on every path. The rows read by PtrToStructure stay valid after
                // the buffer is freed.
                Marshal.FreeHGlobal(buf);
            }
        }

        /// <summary>
        /// "00-1A-2B-3C-4D-5E".
        /// </summary>
        public static string ConvertMACAddressBytesToString(byte[] mac)
        {
            StringBuilder sb = new StringBuilder();
            // For { 0x00, 0x1A } this gives "00-1A", and an empty array gives "". A dash is
            // written only between bytes.
            foreach (byte b in mac) sb.Append(sb.Length == 0 ? "" : "-").Append(b.ToString("X2"));
            return sb.ToString();
        }
    }
}
