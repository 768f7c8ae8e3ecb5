/*
 * Declares P/Invoke bindings for destroying property sheet pages and windows, getting a module
 * handle and reading a window's client area, plus the RECT layout that GetClientRect fills; the
 * public class is empty.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace GalleNia.PropSheetExtensionHelper
{
    public class PropSheetExtensionHelper
    {
        public PropSheetExtensionHelper()
        {
        }
    }

    /// <summary>
    /// Sequential layout matches the Win32 RECT field order, so GetClientRect can fill it directly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    internal class Module
    {
        [SuppressUnmanagedCodeSecurity]
        [DllImport("comctl32.dll")] public static extern int DestroyPropertySheetPage(IntPtr hPropSheetPage);
        [SuppressUnmanagedCodeSecurity]
        [DllImport("kernel32.dll")] public static extern IntPtr GetModuleHandleW(IntPtr lpModuleName);
        [SuppressUnmanagedCodeSecurity]
        [DllImport("USER32.DLL")]   public static extern int DestroyWindow(IntPtr hWnd);
        [SuppressUnmanagedCodeSecurity]
        [DllImport("USER32.DLL")]   public static extern int GetClientRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Returns 0 for every message, so none is reported as handled.
        /// </summary>
        public static int DialogProc(IntPtr hwndDlg, uint uMsg, uint wParam, int lParam) { return 0; }
    }
}
