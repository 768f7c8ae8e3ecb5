using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ZalreTix.NSExtension.Helper;

namespace ZalreTix.NSExtension.Helper
{
    /// <summary>
    /// Logging helper for native extention, log messages in C:/ProgramData/DrareNor/ZalreTix.Expl.log
    /// </summary>
    public static class NLogger
    {
        #region FIELDS
        /// <summary>
        /// Filled from pool threads and drained by one consumer thread; every access holds the
        /// monitor on this queue.
        /// </summary>
        private static readonly Queue<string> messagesQueue = new Queue<string>();
        /// <summary>
        /// A named mutex is visible across processes, so every process loading this extension
        /// serializes its appends to the same daily file.
        /// </summary>
        private static readonly Mutex mutex = new Mutex(false, "mt_{C4368C9F-2894-483f-932D-9BBD8BF574C9}");
        private static readonly EventWaitHandle queue_flag = new AutoResetEvent(false);
        private static readonly TimeSpan writeWait = TimeSpan.FromMilliseconds(100);
        private static readonly Thread dequeueThread;
        private static readonly string SyncDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DrareNor");
        #endregion

        #region PRIVATE PROPERTIES
        /// <summary>
        /// Fichier de log C:/ProgramData/DrareNor/ZalreTix.Expl.log
        /// </summary>
        private static String LogFile
        {
            // Evaluated on each write, so logging rolls to a new file at local midnight; the name
            // follows ZalreTix.Expl_yyyy_MM_dd.log.
            get { return Path.Combine(SyncDir, String.Format("ZalreTix.Expl{0}.log", DateTime.Now.ToString("_yyyy_MM_dd"))); }
        }
        #endregion

        #region STATIC CONSTRUCTOR
        /// <summary>
        /// The consumer thread starts only if the folder already exists; this class never creates
        /// it.
        /// </summary>
        static NLogger()
        {
            // The Log Folder Exist
            if (Directory.Exists(SyncDir))
            {
                // Start the thread to dequeue the message in a separate thread.
                dequeueThread = new Thread(DequeueWorkingThread);
                dequeueThread.IsBackground = true;
                dequeueThread.Start();
            }
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Ajoute un message au fichier de log
        /// </summary>
        /// <param name="message">le message</param>
        public static void Log(String message)
        {
            // The timestamp is taken here, before queuing, so it reflects call time even though
            // pool items may enqueue in another order.
            ThreadPool.QueueUserWorkItem(InternalLog, String.Format("({0:yyyyMMddTHHmmss}) {1}{2}", DateTime.Now, message, Environment.NewLine));
        }

        /// <summary>
        /// Ajoute une exception au fichier de log avec une ctègorie indiquée
        /// </summary>
        /// <param name="category">la categorie</param>
        /// <param name="ex">l'exception</param>
        public static void Log(String category, Exception ex)
        {
            Log(String.Format("[ERROR \\ '{0}'] {1}", category, ex));
        }

        /// <summary>
        /// Ajoute une exception au log
        /// </summary>
        /// <param name="ex">l'exception à ajouter au log</param>
        public static void Log(Exception ex)
        {
            Log(String.Format("[ERROR] {0}", ex));
        }

        #endregion

        #region PRIVATE METHODS
        private static void InternalLog(object message)
        {
            if (message == null || dequeueThread == null)
                return;
            try
            {
                // If the queue lock is not taken within 100 ms the message is dropped.
                if (Monitor.TryEnter(messagesQueue, writeWait))
                {
                    try
                    {

                        // A message containing this text is never written; it only resets the wake
                        // flag.
                        if (message.ToString().Contains("quit_explo"))
                        {
                            queue_flag.Reset();
                            return;
                        }
                        messagesQueue.Enqueue(message.ToString());
                        queue_flag.Set();
                    }
                    catch { /* Ignore */ }
                    finally
                    {
                        Monitor.Exit(messagesQueue);
                    }
                }
            }
            catch { /* ignore */ }
        }

        /// <summary>
        /// Write the message of the queue in the log file
        /// </summary>
        private static void DequeueWorkingThread()
        {
            while (true)
            {
                queue_flag.WaitOne();
                string next;

                try
                {
                    if (Monitor.TryEnter(messagesQueue, writeWait))
                    {
                        try
                        {
                            while (messagesQueue.Count > 0)
                            {
                                next = messagesQueue.Dequeue();
                                // The file is written while the queue lock is held, so producers
                                // may time out during a long flush.
                                WriteInFile(next);
                            }
                        }
                        catch { }
                        finally
                        {
                            Monitor.Exit(messagesQueue);
                        }
                    }
                }
                catch { }

                Thread.Sleep(writeWait);
            }
        }

        private static void WriteInFile(String msg)
        {
            // A message is written only if the cross-process mutex is taken within 100 ms;
            // otherwise the already dequeued message is lost.
            if (!string.IsNullOrEmpty(msg))
            {
                // Lock
                if (mutex.WaitOne(writeWait))
                {
                    try
                    {
                        // Write
                        File.AppendAllText(LogFile, msg);
                    }
                    catch { }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
        }
        #endregion
    }
}
