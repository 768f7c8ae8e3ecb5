using System;
using System.Runtime.InteropServices;

namespace Windows
{
    /// <summary>
    /// Draws the user's attention to a window: flashes its caption and taskbar button
    /// (until it comes to the foreground, or on and on when always) and stops the flashing.
    /// </summary>
    public static class Multimedia
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMER = 4;
        private const uint FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        public static bool Alert(IntPtr handle, bool always)
        {
            return Flash(handle, FLASHW_ALL | (always ? FLASHW_TIMER : FLASHW_TIMERNOFG));
        }

        public static bool StopBlink(IntPtr handle)
        {
            return Flash(handle, FLASHW_STOP);
        }

        private static bool Flash(IntPtr handle, uint flags)
        {
            FLASHWINFO info = new FLASHWINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.hwnd = handle;
            info.dwFlags = flags;
            info.uCount = uint.MaxValue;
            info.dwTimeout = 0;
            return FlashWindowEx(ref info);
        }
    }
}
