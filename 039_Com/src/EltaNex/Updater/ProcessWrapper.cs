/*
 * Starts an external program as soon as the wrapper is constructed and collects its standard
 * output and standard error asynchronously. Both streams go into one text buffer, line by line and
 * in arrival order. Callers can then wait for exit, kill the process, read the buffer and finally
 * dispose the wrapper, which releases the process handle.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;

namespace Com.EltaNex.Updater
{
    class ProcessWrapper : IDisposable
    {
        /// <summary>
        /// Both data handlers append here from thread-pool threads, so each append locks this
        /// builder.
        /// </summary>
        private StringBuilder m_bufferOutput;

        private Process m_process;

        public ProcessWrapper(string filename, string args, bool showWindow)
        {
            m_bufferOutput = new StringBuilder();

            m_process = new Process();
            // Makes the Process raise its Exited event; the line handlers do not depend on this
            // flag.
            m_process.EnableRaisingEvents = true;
            // required for redirecting standard output
            m_process.StartInfo.UseShellExecute = false;
            // Both streams must be redirected, or the BeginOutputReadLine/BeginErrorReadLine calls
            // below throw.
            m_process.StartInfo.RedirectStandardOutput = true;
            m_process.StartInfo.RedirectStandardError = true;

            m_process.ErrorDataReceived += new DataReceivedEventHandler(m_process_ErrorDataReceived);
            m_process.OutputDataReceived += new DataReceivedEventHandler(m_process_OutputDataReceived);

            m_process.StartInfo.CreateNoWindow = !showWindow;
            m_process.StartInfo.FileName = filename;
            m_process.StartInfo.Arguments = args;
            // The child runs in the folder of the executable. A bare file name gives an empty
            // directory, so the current directory is used.
            m_process.StartInfo.WorkingDirectory = Path.GetDirectoryName(filename);

            // Failures to start throw out of the constructor, so no wrapper is returned.
            m_process.Start();
            // Asynchronous reading may only begin after Start; from here on, the handlers fire for
            // each line.
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();
        }

        void m_process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data marks the end of the stream, and empty lines are dropped as well, so the
            // buffer holds only non-empty lines.
            if (string.IsNullOrEmpty(e.Data))
                return;

            lock (m_bufferOutput)
            {
                m_bufferOutput.AppendLine(e.Data);
            }
        }

        void m_process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data))
                return;

            lock (m_bufferOutput)
            {
                m_bufferOutput.AppendLine(e.Data);
            }
        }

        public void WaitForExit()
        {
            if (m_process != null)
                m_process.WaitForExit();
        }

        public void Kill()
        {
            if (m_process != null && !m_process.HasExited)
                m_process.Kill();
        }

        public string OutputBuffer
        {
            // Reading before exit gives a snapshot of the lines received so far.
            get { return m_bufferOutput.ToString(); }
        }

        public bool HasExited
        {
            get { return m_process.HasExited; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            lock (this)
            {
                if (m_process != null)
                {
                    // Close releases the handle and redirected streams but does not stop a
                    // still-running process.
                    m_process.Close();
                    // After disposal, WaitForExit and Kill do nothing, and a second Dispose is
                    // harmless.
                    m_process = null;
                }
            }
        }

        #endregion
    }
}
