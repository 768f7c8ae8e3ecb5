using System;
using System.Threading;
using System.Security.Principal; //SecurityIdentifier
using System.Reflection;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32;
namespace Com.DrareNor.Updater.Utils
{
    // <summary>
    // Class that identify application and mutex
    // </summary>
    // 
    internal sealed class SingleInstanceHelper
    {
        // Definition from [display all possible values for the return type]
        // http://msdn.microsoft.com/en-us/library/aa393691(VS.85).aspx
        //----- ----- ----- ----- ----- -----
        public const int SW_SHOWNORMAL = 1; // normal
        public const int SW_SHOWMINIMIZED = 2; // minimized
        public const int SW_SHOWMAXIMIZED = 3; // maximized
        /// <summary>
        /// Compared with WINDOWPLACEMENT.flags, while the SW_ values are compared with showCmd.
        /// </summary>
        public const int WPF_RESTORETOMAXIMIZED = 2; //restore
        //----- ----- ----- ----- ----- -----
        // [GetWindowPlacement function]
        // http://msdn.microsoft.com/en-us/library/ms633521(VS.85).aspx
        //
        // [2] ShowWindow function
        // http://msdn.microsoft.com/en-us/library/ms633548(v=vs.85).aspx
        //
        // [3] FindWindow function
        // http://msdn.microsoft.com/en-us/library/windows/desktop/ms633499(v=vs.85).aspx
        //
        // [4] SetForegroundWindow function
        // http://msdn.microsoft.com/en-us/library/windows/desktop/ms633539(v=vs.85).aspx
        const string MUTEX_NAME = "InstanceMutex-{0}-{1}";
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowPlacement(IntPtr hwnd,
            [In, Out] ManagedWindowPlacement lpwndpl);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint ShowWindow(IntPtr hwnd, int showCommand);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint SetForegroundWindow(IntPtr hwnd);
        [StructLayout(LayoutKind.Sequential)]
        public class ManagedPt
        {
            public int x = 0;
            public int y = 0;
            public ManagedPt()
            { }
            public ManagedPt(int x, int y) { this.x = x; this.y = y; }
        }
        [StructLayout(LayoutKind.Sequential)]
        public class ManagedRect
        {
            public int x = 0;
            public int y = 0;
            public int right = 0;
            public int bottom = 0;
            public ManagedRect()
            { }
            public ManagedRect(int x, int y, int right, int bottom)
            {
                this.x = x; this.y = y; this.right = right; this.bottom = bottom;
            }
        }
        [StructLayout(LayoutKind.Sequential)]
        public class ManagedWindowPlacement
        {
            public uint length = 0;
            public uint flags = 0;
            public uint showCmd = 0;
            public ManagedPt minPosition = null;
            public ManagedPt maxPosition = null;
            public ManagedRect normalPosition = null;

            public ManagedWindowPlacement()
            {
                // GetWindowPlacement requires length to hold the structure size before the call.
                length = (uint)Marshal.SizeOf(this);
            }
        };

        /// <summary>
        /// Kept in a static field so the mutex, and its ownership, stays alive for the life of the
        /// process.
        /// </summary>
        static Mutex m_singleInstance = null;
        /// <summary>
        /// Start the application. If another application window
        /// is found then it does a quick switch and the application is not started.
        /// 
        /// Where you have your main form of the app use that type for the parameter 
        /// and the name of the window as specified in that forms title.
        /// 
        /// Parameters
        /// 
        /// Type newFormType - The type of your main form
        /// 
        /// String windowName - the title of your primary app window
        /// </summary>
        /// <param name="newFormType"></param>
        /// <param name="windowName"></param>
        public static void ProxyMain(Type newFormType, string windowName)
        {
            // Waits 1 ms. Getting the mutex means this is the first instance, and it is never
            // released here. A later instance only activates the existing window and exits.
            m_singleInstance = new Mutex(false, UniqueIdentifier);
            if (m_singleInstance.WaitOne(1, true))
            {
                //because the app is being "run" twice we have to handle the falied response and terminate this instance
                ConstructorInfo ctor = newFormType.GetConstructor(Type.EmptyTypes);
                // newFormType must have a public parameterless constructor. Otherwise ctor is null
                // and the call throws.
                Form newForm = (Form)ctor.Invoke(null);
                Application.Run(newForm);
            }
            else
            {
                //this is where we do all the switch (triggered by the failure to be the first instance)
                ActivateWindow(windowName);
            }
        }

        /// <summary>
        /// Determine whether another instance of the application is running.
        /// </summary>
        /// <returns></returns>
        public static bool IsAlreadyRunning()
        {
            m_singleInstance = new Mutex(false, UniqueIdentifier);
            // Replaces m_singleInstance. A mutex is re-entrant for its owning thread, so a repeat
            // call on the thread that got it still returns false.
            return !m_singleInstance.WaitOne(1, true);
        }

        /// <summary>
        /// Generate a name for use in the mutex name. Mutexes are systemwide
        /// so we need a highly qualified name so it doesnt pick up some other app.
        /// </summary>
        /// <returns></returns>
        static string UniqueIdentifier
        {
            get
            {
                string name = "";
                string version = "0.0.0.0";
                Assembly currentAssembly = Assembly.GetEntryAssembly();
                if (currentAssembly != null)
                {
                    AssemblyName aName = currentAssembly.GetName();
                    if (aName != null)
                    {
                        name = aName.Name;
                        version = aName.Version.ToString();
                    }
                }
                return string.Format(MUTEX_NAME, name, version);
            }
        }

        /// <summary>
        /// This is where we do the switching off to the other app. It finds the window of the already runinng 
        /// app and restores it then forces it to the top.
        /// </summary>
        /// <param name="windowName"></param>
        public static void ActivateWindow(string windowName)
        {
            // Matches the exact window title. When nothing matches, it returns without doing
            // anything.
            IntPtr win = FindWindow(null, windowName);            
            if (win == IntPtr.Zero) 
                return;            
            ManagedWindowPlacement p = new ManagedWindowPlacement();
            GetWindowPlacement(win, p);
            // A minimized window is restored maximized or normal according to its flags. Any other
            // window is only brought to the foreground.
            if (p.showCmd == SW_SHOWMINIMIZED)
            {
                // If display minimize, press the [Select max] or maintain display [size].
                int dispCmd = (p.flags == WPF_RESTORETOMAXIMIZED)
                    ? SW_SHOWMAXIMIZED : SW_SHOWNORMAL;
                ShowWindow(win, dispCmd);
            }
            else
            {
                // if display
                SetForegroundWindow(win);
            }
        }

    } // class SingleInstanceHelper

} // namespace Com.DrareNor.Updater.Utils
