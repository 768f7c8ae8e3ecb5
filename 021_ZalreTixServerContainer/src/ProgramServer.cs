/*
 * Hosts the server process: builds a state context from the factory's remote and core server
 * instances, starts it, blocks the main thread on the remote server's wait handle, then turns the
 * outcome into an exit code.
 */
namespace ZalreTix.Server.Container
{
    using ZalreTix.Server.State;
    using System;
    using System.Threading;

    internal class ProgramServer
    {
        private static int Main()
        {
            AppDomain thisDomain = Thread.GetDomain();
            thisDomain.UnhandledException += UnhandledException;

            try
            {
                ServerStateContext context = new ServerStateContext()
                {
                    RemoteServer = ServerFactory.RemoteServerInstance,
                    CoreServer = ServerFactory.CoreServerInstance,
                };

                context.Start();

                // Block the current thread waiting for server program exit.
                context.RemoteServer.WaitHandle.WaitOne();

                // Exit code is 0 when the context reports AlreadyRunning and 1 otherwise.
                return context.AlreadyRunning ? 0 : 1;
            }
            catch (Exception exception)
            {
                // Any exception from building, starting or waiting is printed and the process
                // exits with -1.
                Console.WriteLine(exception);

                return -1;
            }
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }
    }
}
