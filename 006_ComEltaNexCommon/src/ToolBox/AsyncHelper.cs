using System;
using System.Diagnostics;
using System.Threading;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// Runs a delegate of any type away from the calling thread. An exception it throws is traced,
    /// since no caller waits for it.
    /// </summary>
    public static class AsyncHelper
    {
        public static void LaunchInNewThread(Delegate d, params object[] args)
        {
            new Thread(delegate() { Invoke(d, args); }).Start();
        }

        public static void LaunchInThreadPool(Delegate d, params object[] args)
        {
            ThreadPool.QueueUserWorkItem(delegate { Invoke(d, args); });
        }

        private static void Invoke(Delegate d, object[] args)
        {
            try
            {
                d.DynamicInvoke(args);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.InnerException ?? e, "[ERROR]");
            }
        }
    }
}
