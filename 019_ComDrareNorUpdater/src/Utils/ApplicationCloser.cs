using System;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;
using System.Threading;

namespace Com.DrareNor.Updater.Utils
{
    public static class ApplicationCloser
    {
        [DllImport("user32.dll")]
        static extern bool EnumWindows(EnumFunctionDelegate fct, int lParam);

        /// <summary>
        /// Sends WM_CLOSE to each titled WindowsForms window of the given process. Returns true if
        /// at least one was closed; an id of zero or less closes nothing.
        /// </summary>
        public static bool CloseZalreTix(int zalreTixProcessId)
        {
            if (zalreTixProcessId > 0)
            {
                CloserState state = new CloserState();
                ApplicationCloser.EnumWindows(
                    new EnumFunctionDelegate(state.CloseIfZalreTixWindows), zalreTixProcessId);
                if (state.Failure != null)
                    throw state.Failure;

                return state.NumberOfWindowsClosed > 0;
            }
            return false;
        }

        private delegate bool EnumFunctionDelegate(IntPtr hWnd,int lParam);
    }

    class CloserState
    {
        #region Class Attributes
        private const int BUFFER_SIZE = 256;
        // This is the window messages we will send to the other program
        private const int WM_CLOSE = 0x0010; // Close

        // Declare all the necessary pinvoke functions
        [DllImport("user32.dll")]
        private static extern int SendMessageTimeout(
            IntPtr hWnd,
            uint Msg,
            int wParam,
            int lParam,
            uint fuFlags,
            uint uTimeout,
            IntPtr lpdwResult);

        [DllImport("Kernel32.dll")]
        private static extern int GetLastError();

        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        static extern int GetClassName(IntPtr hWnd, StringBuilder className, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd,StringBuilder buffer,int bufferSize);

        [DllImport("user32.dll")]
        private static extern Int32 GetWindowThreadProcessId(IntPtr hWnd, out Int32 processId);

        // I didn't really list every option
        public enum TimeOutFlags : int
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }
        #endregion

        #region Instance Attributes
        private int nbWindowsClosed = 0;
        /// <summary>
        /// Interlocked keeps the count correct even if the callback runs on another thread.
        /// </summary>
        public void WindowClosed() { Interlocked.Increment(ref nbWindowsClosed); }

        /// <summary>
        /// Getter for the count of windows closed.
        /// </summary>
        public int NumberOfWindowsClosed { get { return nbWindowsClosed; } }

        private Exception failure = null;
        /// <summary>
        /// Error recorded while sending the close message, raised once enumeration is over.
        /// </summary>
        public Exception Failure { get { return failure; } }
        #endregion

        /// <summary>
        /// Close windows corresponding to the specailized process
        /// </summary>
        /// <param name="hWnd">Window Handler</param>
        /// <param name="zalreTixProcessId">Process ID to filter with</param>
        /// <returns>Should I continue to enumerate windows</returns>
        public bool CloseIfZalreTixWindows(IntPtr hWnd, int zalreTixProcessId)
        {
            StringBuilder buffer = new StringBuilder(BUFFER_SIZE);
            // Windows with no title are skipped.
            if (GetWindowText(hWnd, buffer, BUFFER_SIZE) > 0)
            {
                string title = buffer.ToString();
                string className;
                int winProcessId;
                GetWindowThreadProcessId(hWnd, out winProcessId);
                if (zalreTixProcessId == winProcessId)
                {
                    // The title buffer is reused for the class name; the title was already copied
                    // out.
                    if (GetClassName(hWnd, buffer, BUFFER_SIZE) > 0)
                    {
                        className = buffer.ToString();
                        if (className.StartsWith("WindowsForms"))
                        {
                            // Looks up a top-level window by class and title only to confirm that
                            // one exists; the message goes to the enumerated handle.
                            IntPtr hwnd = FindWindow(className, title);
                            if (hwnd != IntPtr.Zero)
                            {
                                // Close the window using a WM_CLOSE message
                                int ret = SendMessageTimeout(
                                    hWnd,
                                    CloserState.WM_CLOSE,
                                    0,
                                    0,
                                    (uint)TimeOutFlags.SMTO_NORMAL,
                                    8000,
                                    IntPtr.Zero);

                                // Check if the call to the other application worked (sorta)
                                if (ret == 0)
                                {
                                    // If it failed, get the Windows error and throw an exception
                                    int error = GetLastError();

                                    // The call timed out.
                                    if (failure == null)
                                    {
                                        if (error == 0)
                                            failure = new System.TimeoutException();
                                        else
                                            failure = new Win32Exception(error);
                                    }
                                    return true;
                                }

                                WindowClosed();

                                return true;
                            }
                        }
                    }
                }
            }
            // Always returning true keeps the enumeration going over every window.
            return true;
        }
    }
    
}
