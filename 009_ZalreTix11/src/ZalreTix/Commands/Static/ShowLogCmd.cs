/*
 * Shows a console window for log output. The first successful call creates the console with
 * AllocConsole, and later calls only bring the existing console back. The static flag records,
 * across all instances, that the console was allocated.
 */
using System.ComponentModel;
using ZalreTix.Client.Commands;
using Windows;

namespace ZalreTix.Commands.Static
{
    /// <summary>Command to display/Hide the Log.</summary>
    public class ShowLogCmd : ISECommand
    {
        #region Fields (1)

        static bool consoleAllocated = false;

        #endregion Fields

        #region Methods (1) 

        // Public Methods (1) 

        /// <summary>
        /// Gets Executed.
        /// </summary>
        public void Execute(object param)
        {
            if (consoleAllocated)
            {
                var consoleHandle = WindowsHelper.GetConsoleWindow();
                WindowsHelper.ShowWindow(consoleHandle, 1 /* SW_SHOWNORMAL */);
            }
            else if (WindowsHelper.AllocConsole())
            {
                // The flag is set only after AllocConsole succeeds, so a failed allocation is
                // tried again next time. A failure throws a Win32Exception built from the last
                // Win32 error.
                consoleAllocated = true;
                var consoleHandle = WindowsHelper.GetConsoleWindow();
                WindowsHelper.ShowWindow(consoleHandle, 1 /* SW_SHOWNORMAL */);
            }
            else
                throw new Win32Exception();
        }

        #endregion Methods
    }
}
