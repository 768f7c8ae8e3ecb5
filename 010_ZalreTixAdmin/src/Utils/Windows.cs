/*
 * Finds the process that owns a top-level installer or ZalreTix window. GetMainInstallerPID tries
 * four FindWindow lookups in a fixed order: the dialog class with each title first, then any class
 * with each title. It returns 0 when none matches and prints a dot for each attempt.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;



namespace ZalreTix.Admin.Utils
{
    class Windows
    {
        private const string WINDOW_NAME = @"ZalreTix";


        [DllImport("USER32.DLL", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        //for identifying the process using window handle.
        [DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        internal static int GetMainInstallerPID()
		{
            Console.Out.Write( "\n.");

            IntPtr windowHandle = FindWindow("#32770 (Dialog)", "Windows Installer");

            if (windowHandle == IntPtr.Zero)
            {
                Console.Out.Write(".");
                windowHandle = FindWindow("#32770 (Dialog)", WINDOW_NAME);

                if (windowHandle == IntPtr.Zero)
                {
                    Console.Out.Write(".");
                    windowHandle = FindWindow(null, "Windows Installer");
                    if (windowHandle == IntPtr.Zero)
                    {
                        Console.Out.Write(".");
                        windowHandle = FindWindow(null, WINDOW_NAME);
                    }
                }

            }
            Console.Out.Write(" > Handle = " + windowHandle + " \n");

			if (windowHandle == IntPtr.Zero)
				return 0;
			
			Process[] processes = Process.GetProcesses();

            // A process whose main window is the found handle wins; if there is none, the owning
            // process id comes from GetWindowThreadProcessId instead.
            foreach (Process p in processes)
			{
				if (p.MainWindowHandle == windowHandle)
					return p.Id;
			}
			
			uint pid;
			
			GetWindowThreadProcessId(windowHandle, out pid);
			
            return (int)pid;
		}
    }
}
