/*
 * Console entry point that turns one option and its values into an IAdminCommand and runs it. With
 * no arguments it runs the storage check in StorageTools.VerifySqlCe and then prints usage. Parse
 * errors and command errors are written to standard error and do not change the exit code, which
 * is always 0. Every run ends with a five-second pause between two banner lines.
 */
using System;
using System.Threading;
using ZalreTix.Admin.Commands;
using ZalreTix.Admin.Utils;

namespace ZalreTix.Admin
{

    internal class Program
    {
        //
        // SEAdmin --openFw : Open Firewall for ZalreTix
        //         --waitFor <Process Id>: wait for the end of the given process before starting ZalreTix

        private static int Main(string[] args)
        {
            try
            {
                // VerifySqlCe runs before PrintUsage, so if it throws, for instance because no
                // data folder is found, the outer catch reports the error and usage is never
                // printed.
                if (args == null || args.Length <= 0 || string.IsNullOrEmpty(args[0]))
                {
                    Storage.StorageTools.VerifySqlCe(null);

                    PrintUsage();
                    return 0;
                }

                IAdminCommand command = null;
                string[] cmdArgs = null;

                // Options match without regard to case because args[0] is lowercased; the
                // start/stop values are compared lowercased as well.
                switch(args[0].ToLower())
                {
                    case "--openfw":
                        command = new OpenFirewallCmd();
                        // Authorizes ZalreTix.exe from this assembly's folder, using
                        // SERVER_APP_NAME as the firewall entry title.
                        cmdArgs = new string[] { 
                            ZalreTix.Admin.Commands.ZalreTixCmds.SERVER_APP_NAME, 
                            System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),ZalreTix.Admin.Commands.ZalreTixCmds.SERVER_APP_NAME+".exe") };
                        break;

                    case "--server":
                        if(args.Length < 2 || 
                            string.IsNullOrEmpty(args[1]) || 
                            (args[1].ToLower() != "start" && args[1].ToLower() != "stop"))
                        {
                            // A missing or unrecognized second value throws here; the outer catch
                            // prints it as Error and no command runs.
                            throw new ArgumentException();
                        }

                        if(args[1].ToLower() == "start")
                            cmdArgs = new string[] { "StartServer" };
                        else
                            cmdArgs = new string[] { "StopServer" };

                        command = new ZalreTixCmds();
                        break;

                    case "--ui":
                        if(args.Length < 2 || 
                            string.IsNullOrEmpty(args[1]) || 
                            (args[1].ToLower() != "start" && args[1].ToLower() != "stop"))
                        {
                            throw new ArgumentException();
                        }

                        // Only start is supported for the UI: stop passes the check above but then
                        // throws NotSupportedException.
                        if(args[1].ToLower() == "start")
                            cmdArgs = new string[] { "StartUI" };
                        else
                            throw new NotSupportedException();

                        command = new ZalreTixCmds();
                        break;

                    case "--waitfor":
                        int val;

                        // The pid is validated here and passed on re-formatted, so "--waitFor
                        // 0042" becomes "42" and " 7" becomes "7" before WaitForCmd parses it
                        // again.
                        if (args.Length < 2 || !int.TryParse(args[1], out val))
                            throw new ArgumentException();

                        command = new WaitForCmd();
                        cmdArgs = new string[] { val.ToString() };
                        break;
                    // Prints the PID of a found installer or ZalreTix window, or 0; command stays
                    // null, so nothing else runs.
                    case "--findpid":
                        Console.Out.WriteLine("\n PID= " + Utils.Windows.GetMainInstallerPID() + "\n");
                        break;
                    // Unknown options print usage and leave command null.
                    default:
                        PrintUsage();
                        break;
                }

                if (command != null)
                {
                    // Failures inside the command are reported as Command Error, separately from
                    // parse errors caught by the outer handler.
                    try
                    {
                        command.Execute(cmdArgs);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine();
                        Console.Error.WriteLine("Command Error: " + e);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine();
                Console.Error.WriteLine("Error: " + e);
                Console.Error.WriteLine();

            }   
            
            // The five-second wait happens on every path, including after errors and after
            // printing usage.
            Console.WriteLine("********************************");
            Thread.Sleep(5000);
            
            Console.WriteLine("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX");

            return 0;
        }

        /// <summary>
        /// Writes the option summary to standard output.
        /// </summary>
        private static void PrintUsage()
        {
            Console.Out.WriteLine("Usage: ");
            Console.Out.WriteLine();
            Console.Out.WriteLine("ZalreTix.Admin.exe <options>");
            Console.Out.WriteLine();
            Console.Out.WriteLine("With options:");
            Console.Out.WriteLine("\t--openFw      : Open Firewall for ZalreTix");
            Console.Out.WriteLine("\t--server [start|stop]   : Start or stop ZalreTix Server");
            Console.Out.WriteLine("\t--ui [start|stop]       : Start or stop ZalreTix User Interface");
            Console.Out.WriteLine("\t--waitFor <Process Id>  : Wait for the end of the given process");
            Console.Out.WriteLine("\t                             before starting ZalreTix");
            Console.Out.WriteLine("\t--starte      : start ZalreTix");
            Console.Out.WriteLine("\t--stope       : stop ZalreTix");
            Console.Out.WriteLine("\t--restarte    : restart ZalreTix");


            Console.Out.WriteLine();
        }
    }
}
