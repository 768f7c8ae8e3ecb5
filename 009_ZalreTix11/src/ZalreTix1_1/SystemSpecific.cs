using System;
using System.Windows.Forms;
using Windows;

namespace ZalreTix1_1
{
    /// <summary>
    /// What differs with the system the program runs on: a window from its handle, the console
    /// (offered when the program was started with its console).
    /// </summary>
    public class SystemSpecific
    {
        private static readonly SystemSpecific instance = new SystemSpecific();

        public static SystemSpecific Instance
        {
            get { return instance; }
        }

        private bool logEnable;

        public bool LogEnable
        {
            get { return this.logEnable; }
            set { this.logEnable = value; }
        }

        public IWin32Window GetWindow(IntPtr hwnd)
        {
            return WindowsHelper.InternalWin32Window.FromHandle(hwnd);
        }

        /// <summary>
        /// Opens a console window for the program's output (a console already there is kept).
        /// </summary>
        public void ShowConsole()
        {
            if (WindowsHelper.GetConsoleWindow() == IntPtr.Zero)
                WindowsHelper.AllocConsole();
        }
    }
}
