using System;
using System.Runtime.InteropServices;

namespace ZalreTixInstaller.SQLServer
{
    /// <summary>
    /// Finds the installer's window, to show the custom actions' messages over it.
    /// </summary>
    public static class WindowsHelper
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}
