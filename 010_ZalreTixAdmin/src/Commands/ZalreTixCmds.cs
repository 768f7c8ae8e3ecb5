/*
 * Starts the server or UI executable found beside this assembly, or stops the server through .NET
 * Remoting over IPC. The action is named by args[0]. StartServer and StartUI refuse to launch
 * while a process with the executable's name is running. StopServer refuses when none is running.
 * Any other name is ignored without error. Both names resolve to ZalreTix, so both start cases
 * launch ZalreTix.exe and check the same process name.
 */
using System.Diagnostics;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.IO;
using System;
using System.Reflection;
using System.Runtime.Remoting;

namespace ZalreTix.Admin.Commands
{
    internal class ZalreTixCmds : IAdminCommand
    {
        internal const string SERVER_APP_NAME = "ZalreTix";
        private const string UI_APP_NAME = "ZalreTix";
        /// <summary>
        /// IPC port name and object URI that the running server must publish for StopServer to
        /// reach it.
        /// </summary>
        private const string SERVER_URL = "ipc://SEIPCChannel/Server";

        public void Execute(object state)
        {
            if (state == null || !(state is string[]))
                throw new ArgumentException("state");
            string[] args = state as string[];

            if (args.Length <1 )
                throw new ArgumentException("state");

            // Executables are resolved against this admin assembly's folder, not the current
            // working directory.
            string exe_Dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            switch(args[0])
            {
                case "StartServer":
                    if (IsExeRunning(SERVER_APP_NAME))
                        throw new InvalidOperationException("Server is already running");
                    {
                        string exePath = Path.Combine(exe_Dir, SERVER_APP_NAME + ".exe");
                        ProcessStartInfo startInfo = new ProcessStartInfo(exePath, null);
                        // Sets the working directory to the executable's own folder, so relative
                        // paths inside the started program resolve there.
                        startInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
                        startInfo.CreateNoWindow = false;
                        Process process = new Process();
                        process.StartInfo = startInfo;
                        process.Start();
                    }
                    break;

                case "StartUI":
                    if (IsExeRunning(UI_APP_NAME))
                        throw new InvalidOperationException("Application is already running");
                    {
                        string exePath = Path.Combine(exe_Dir, UI_APP_NAME + ".exe");
                        ProcessStartInfo startInfo = new ProcessStartInfo(exePath, null);
                        startInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
                        startInfo.CreateNoWindow = false;
                        Process process = new Process();
                        process.StartInfo = startInfo;
                        process.Start();
                    }
                    break;

                case "StopServer":
                    if (!IsExeRunning(SERVER_APP_NAME))
                        throw new InvalidOperationException("Server is not running");

                    try
                    {
                        IpcChannel channel = new IpcChannel();
                        ChannelServices.RegisterChannel(channel, false);
                    }
                    catch(Exception)
                    {
                        // may be already registered
                    }

                    // obtain a remote instance of our service
                    IDisposable serverStopper = Activator.GetObject(typeof(MarshalByRefObject), SERVER_URL) as IDisposable;

                    // Calling Dispose on the remote object is the stop request; the call travels
                    // over the IPC channel to the server.
                    if (serverStopper != null)
                    {
                        // When the server shuts down while handling Dispose, the broken connection
                        // surfaces as a RemotingException, which is swallowed; any other exception
                        // reaches the caller.
                        try
                        {
                            serverStopper.Dispose();
                        }
                        catch(RemotingException)
                        {
                            // exception refering to lost connections will be always thrown
                        }
                    }
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Matches by process name without the .exe extension, so any process named ZalreTix counts
        /// as running, whatever folder it came from; a null result is also treated as running.
        /// </summary>
        private bool IsExeRunning(string exeName)
        {
            if (string.IsNullOrEmpty(exeName))
                return false;

            Process[] p = Process.GetProcessesByName(exeName);

            return p == null || p.Length > 0;
        }
    }
}
