/*
 * Gives remote callers one process-wide instance that can open a new Windows Explorer window with
 * fixed arguments, and that returns two path settings from the shared Data store.
 */
using System;
using Com.EltaNex.Common.Global;
using System.Diagnostics;
using SEInterfaces.Remotable;

namespace Com.EltaNex.Common.CalneDex.Remotable
{
    public class RemoteGlobalService : RemoteService, IRemoteGlobalService
    {
        public static IRemoteGlobalService Get()
        { return m_gls; }
        private static readonly IRemoteGlobalService m_gls = new RemoteGlobalService();

        #region API
        public void OpenNewExplorer()
        {
            // Starts the executable at a fixed absolute path with a fixed argument string;
            // Process.Start returns without waiting for the window.
            Process.Start(new ProcessStartInfo(@"C:\WINDOWS\system32\explorer.exe")
            {
                Arguments = " /e,/root,/select,::{20D04FE0-3AEA-1069-A2D8-08002B30309D}\\::{5280EF75-6F75-431A-8FB5-CD1CF5BC46C2}"
            });
        }
        public String SEPath
        {
            get { return Data.SEPath; }
        }
        public String ShellTempDirectory
        {
            get { return Data.ShellTempDirectory; }
        }
        #endregion
    }
}
