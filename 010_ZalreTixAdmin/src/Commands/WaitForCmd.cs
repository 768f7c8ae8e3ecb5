/*
 * Waits for a given process to exit and then starts the server and the UI through ZalreTixCmds.
 * The process id arrives as text in args[0]. Text that does not parse ends the command without
 * starting anything. A zero or negative id skips the wait, pauses two seconds and then starts.
 */
using System.Diagnostics;
using System.Threading;
using System.Runtime.Remoting.Channels;
using System;

namespace ZalreTix.Admin.Commands
{
    //--waitFor  : wait for the end of the given process before starting ZalreTix
    internal class WaitForCmd : IAdminCommand
    {
        public void Execute(object state)
        {
            if (state == null || !(state is string[]))
                throw new ArgumentException("state");
            string[] args = state as string[];

            if (args.Length < 1)
                throw new ArgumentException("state");

            int pid;

            if (!int.TryParse(args[0], out pid))
            {
                Console.Out.WriteLine("Invalid Pid - " + args[0]);
                return; // actually ignores the command
            }
            
            if (pid > 0)
            {
                Process p = null;

                // GetProcessById throws when no process has that id; the empty catch leaves p
                // null, so startup goes ahead without waiting.
                try
                {   p = Process.GetProcessById(pid); }
                catch{}
                
                if (p != null && !p.HasExited)
                {
                    Console.Out.WriteLine("Wait for " + args[0] + " ... ");
                    // Waits 30 seconds at most; startup continues whether or not the process has
                    // exited by then.
                    p.WaitForExit(30000);
                }
            }
            else
            {
                Console.Out.WriteLine("Pid too small: " + pid);
                Thread.Sleep(2000);
            }
            
            Console.Out.WriteLine("Start Server+Application");

            IAdminCommand cmd = new ZalreTixCmds();
            // Runs in order, server first; if StartServer throws, the exception leaves this method
            // and StartUI is not attempted.
            cmd.Execute(new string[] { "StartServer" });
            cmd.Execute(new string[] { "StartUI" });
        }
    }
}
