using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;

namespace Com.DrareNor.Updater.Utils
{
    /// <summary>
    /// Downloads a file over http (through the configured proxy) into a local path. Progress, end
    /// and failure reach the caller through the events, on the SynchronizingObject's thread when
    /// one is set.
    /// </summary>
    public class Downloader : Component
    {
        public delegate void DownloadStatusDelegate(int percentComplete, int bytesTransferred, int totalBytes);
        public delegate void DownloadCompletedDelegate(string filePath, object state);
        public delegate void DownloadFailedDelegate(string filePath, object state, Exception ex);

        public event DownloadStatusDelegate DownloadStatus;
        public event DownloadCompletedDelegate DownloadCompleted;
        public event DownloadFailedDelegate DownloadFailed;

        private ISynchronizeInvoke m_synchronizingObject;

        public Downloader()
        {
        }

        public Downloader(IContainer container)
        {
            container.Add(this);
        }

        public ISynchronizeInvoke SynchronizingObject
        {
            get { return m_synchronizingObject; }
            set { m_synchronizingObject = value; }
        }

        /// <summary>
        /// Fetches url into filePath; an existing file is replaced when overwrite is set, else it
        /// is taken as already downloaded.
        /// </summary>
        public void Download(string url, string filePath, bool overwrite, bool async, object state)
        {
            if (async)
                new Thread(delegate() { DoDownload(url, filePath, overwrite, state); }) { IsBackground = true }.Start();
            else
                DoDownload(url, filePath, overwrite, state);
        }

        private void DoDownload(string url, string filePath, bool overwrite, object state)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    if (!overwrite)
                    {
                        // An existing file counts as downloaded without its content being checked.
                        Raise(DownloadCompleted, filePath, state);
                        return;
                    }
                    File.Delete(filePath);
                }

                using (WebResponse response = ProxyHelper.GetContentFromUrl(url, null))
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    // ContentLength is -1 when the server sends no length. Percent then stays 0,
                    // and only the first read raises DownloadStatus.
                    int total = (int)response.ContentLength;
                    int transferred = 0, lastPercent = -1, read;
                    byte[] buffer = new byte[32768];
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        transferred += read;
                        // The long multiply keeps transferred × 100 from overflowing int. For
                        // example, 16384 of 65536 bytes gives 1638400 / 65536 = 25.
                        int percent = total > 0 ? (int)(transferred * 100L / total) : 0;
                        // Raised only when the whole percent changes, so at most 101 times for a
                        // known length.
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            Raise(DownloadStatus, percent, transferred, total);
                        }
                    }
                }
                // A handler that throws here sends control to the catch. The catch then deletes
                // the finished file and raises DownloadFailed.
                Raise(DownloadCompleted, filePath, state);
            }
            catch (Exception ex)
            {
                try
                {
                    // A partial file is removed. A failure to delete it is ignored so that
                    // DownloadFailed is still raised.
                    if (File.Exists(filePath)) File.Delete(filePath);
                }
                catch { }
                Raise(DownloadFailed, filePath, state, ex);
            }
        }

        private void Raise(Delegate handler, params object[] args)
        {
            if (handler == null)
                return;
            // BeginInvoke queues the handler to run later on the synchronizing object's thread.
            // Otherwise it runs at once on the calling thread.
            if (m_synchronizingObject != null && m_synchronizingObject.InvokeRequired)
                m_synchronizingObject.BeginInvoke(handler, args);
            else
                handler.DynamicInvoke(args);
        }
    }
}
