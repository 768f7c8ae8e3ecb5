/*
 * Deletes the ".dse" and ".hdr" files named after a message Guid and retries deletes that throw.
 * The static Unregister works on any root path and retries each failed delete on the thread pool
 * after one second, up to five times, then traces the error. The instance path is a lazily created
 * singleton bound to the directory passed to the first Get. Its failed deletes go into a locked
 * queue, which a dedicated guard thread drains one file per second until Dispose clears
 * GuardRunning.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Com.EltaNex.Common.Global
{

    public class UnregisterHelper : IDisposable
    {
        /// <summary>
        /// Set once by Get; later calls return it whatever directory they pass.
        /// </summary>
        private static UnregisterHelper _unregisterHelper;

        private DirectoryInfo _baseDirectory;

        #region GUARD

        private Thread _guard;
        private Boolean _guardRunning;

        /// <summary>
        /// Files whose delete failed. The guard thread and caller threads both use it, so every
        /// access locks on it.
        /// </summary>
        private Queue<String> _messageToUnregister;

        /// <summary>
        /// The synchronized accessors lock on the instance, the same lock Dispose takes, so the
        /// guard loop reads the value Dispose wrote.
        /// </summary>
        private bool GuardRunning
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return _guardRunning;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _guardRunning = value;
            }
        }

        #endregion

        public static void Unregister(String rootPath, Guid mid)
        {
            try
            {
                // An empty Guid or a missing directory is ignored. Exceptions from building the
                // paths are traced, not thrown.
                if (mid == Guid.Empty || !Directory.Exists(rootPath))
                    return;
                String dseFile = Path.Combine(rootPath, mid.ToString() + ".dse");
                String hdrFile = Path.Combine(rootPath, mid.ToString() + ".hdr");

                InternalUnregisterMsg(dseFile, 0);
                InternalUnregisterMsg(hdrFile, 0);
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("!> unreg Msg [{0}]: {1}", mid, e));
            }
        }

        /// <summary>
        /// retry counts the failures so far. For example, if the first delete fails, retry becomes
        /// 1 and a pool thread waits 1 s and tries again. If the sixth attempt also fails, retry is
        /// 6, which exceeds 5, so the error is traced. A file that has disappeared ends the chain
        /// silently.
        /// </summary>
        private static void InternalUnregisterMsg(String fileName, int retry)
        {
            if (!File.Exists(fileName))
                return;

            try
            {
                File.Delete(fileName);
            }
            catch (Exception e)
            {
                retry++;
                if (retry <= 5)
                {
                    ThreadPool.QueueUserWorkItem(delegate(Object ignored)
                    {
                        Thread.Sleep(1000);
                        InternalUnregisterMsg(fileName, retry);
                    });
                }
                else
                {
                    Trace.WriteLine("!> unreg failed: " + e);
                }
            }
        }

        /// <summary>
        /// GuardRunning is set before Start so the loop does not exit on its first check.
        /// </summary>
        private UnregisterHelper(DirectoryInfo baseDirectory)
        {
            _messageToUnregister = new Queue<String>();
            _baseDirectory = baseDirectory;
            _guardRunning = false;

            _guard = new Thread(new ThreadStart(GuardUnregisterQueue));
            GuardRunning = true;

            _guard.Start();
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first calls cannot
        /// create two helpers.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static UnregisterHelper Get(DirectoryInfo baseDirectory)
        {
            if (_unregisterHelper == null)
                _unregisterHelper = new UnregisterHelper(baseDirectory);
            return _unregisterHelper;
        }

        public void Unregister(Guid mid)
        {
            try
            {
                if (mid == Guid.Empty)
                    return;
                String dseFile = Path.Combine(_baseDirectory.FullName, mid.ToString() + ".dse");
                String hdrFile = Path.Combine(_baseDirectory.FullName, mid.ToString() + ".hdr");

                InternalUnregisterMessage(dseFile);

                InternalUnregisterMessage(hdrFile);
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(Data.DebugMode, String.Format("Error while unregistring message  {0} :\n\t {1}", mid, e));
            }
        }

        /// <summary>
        /// A failed delete is queued. Each later failure in the guard thread queues the file again,
        /// so it is retried until it is deleted, no longer exists, or the guard stops.
        /// </summary>
        private void InternalUnregisterMessage(String fileName)
        {
            if (!File.Exists(fileName))
                return;

            try
            {
                File.Delete(fileName);
            }
            catch (Exception)
            {
                Enqueue(fileName);
            }
        }

        /// <summary>
        /// Handles at most one file per pass and then sleeps one second, so n queued files take at
        /// least n seconds. After Dispose the loop ends within about a second, and files still
        /// queued are left undeleted.
        /// </summary>
        private void GuardUnregisterQueue()
        {
            while (GuardRunning)
            {
                String fileName = Dequeue();

                if (fileName != null)
                {
                    InternalUnregisterMessage(fileName);
                }

                Thread.Sleep(TimeSpan.FromMilliseconds(1000));
            }
        }


        private void Enqueue(String file)
        {
            lock (_messageToUnregister)
            {
                _messageToUnregister.Enqueue(file);
            }
        }

        private String Dequeue()
        {
            lock (_messageToUnregister)
            {
                if (_messageToUnregister.Count > 0)
                    return _messageToUnregister.Dequeue();
                else
                    return null;
            }
        }

        #region IDisposable Members
        private bool isDisposed = false;

        /// <summary>
        /// Only clears GuardRunning, and isDisposed turns repeat calls into no-ops. The guard
        /// thread exits at its next loop check.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (!isDisposed)
                {
                    GuardRunning = false;
                    isDisposed = true;
                }
            }
        }

        #endregion
    }
}
