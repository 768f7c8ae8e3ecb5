using System;
using System.Runtime.InteropServices;

namespace Windows
{
    /// <summary>
    /// GetAncestor's flags.
    /// </summary>
    public enum GA : uint
    {
        PARENT = 1,
        ROOT = 2,
        ROOTOWNER = 3
    }

    /// <summary>
    /// The Win32 window and console calls of WindowsHelper; ShowDialog and Register stand in
    /// 019's Utils/WindowsHelper.cs.
    /// </summary>
    public partial class WindowsHelper
    {
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        public enum WM : uint
        {
            WM_CLOSE = 0x0010
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetAncestor(IntPtr hWnd, GA flags);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();

        [DllImport("kernel32.dll")]
        public static extern bool AllocConsole();

        /// <summary>
        /// A window handle as the owner of a form or dialog.
        /// </summary>
        public class InternalWin32Window : Win32Window
        {
            private InternalWin32Window(IntPtr hWnd)
                : base(hWnd)
            {
            }

            /// <summary>
            /// No window (null) for a zero handle: a form shown over it has no owner.
            /// </summary>
            public static InternalWin32Window FromHandle(IntPtr hWnd)
            {
                return hWnd == IntPtr.Zero ? null : new InternalWin32Window(hWnd);
            }
        }
    }
}
