/*
 * Trace listener that stamps each written line with the local time in a compact year-to-seconds
 * form and flushes after every write, swallowing any write failure. SecureTrace sends a formatted
 * message through Trace and, if that throws, appends it to a fallback file under
 * CurrentUserApplicationPath.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ZalreTix1_1.Diagnostic
{
    /// <summary>
    /// Trace listener that prefixes entries with a timestamp and never blocks on write failures.
    /// </summary>
    internal class SafeTraceListener : TextWriterTraceListener
    {
        private string currentUserApplicationPath = String.Empty;

        public SafeTraceListener(String logFile) : base(logFile)
        {
        }

        public SafeTraceListener(Stream stream)
            : base(stream)
        {
        }

        public SafeTraceListener(TextWriter writer)
            : base(writer)
        {
        }

        /// <summary>
        /// Set only from inside this assembly; TraceOnFile reads it to find its fallback location.
        /// </summary>
        public string CurrentUserApplicationPath
        {
            get { return currentUserApplicationPath; }
            internal set { currentUserApplicationPath = value; }
        }
        /// <summary>
        /// Trace.WriteLine goes to every registered listener; any exception there switches to the
        /// file fallback instead of reaching the caller.
        /// </summary>
        public virtual void SecureTrace(String message, params Object[] args)
        {
            bool error = false;
            try
            {
                Trace.WriteLine(String.Format(message, args));
            }
            catch
            {
                error = true;
            }
            if (error)
            {
                TraceOnFile(String.Format(message, args));
            }
        }
        public override void Write(String message)
        {
            try
            {
                // Flushing each entry puts it in the log at once; any failure is dropped so this
                // write never throws into the caller.
                base.Write(String.Format("[{0:yyyyMMddTHHmmss}] {1}", DateTime.Now, message));
                Flush();
            }
            catch
            {
            }
        }

        private void TraceOnFile(string message)
        {          
            // With no application path set, the message is discarded. If the log folder cannot be
            // created, the file goes directly into the application path.
            if (!String.IsNullOrEmpty(CurrentUserApplicationPath))
            {
                string logDir = System.IO.Path.Combine(CurrentUserApplicationPath, "log");
                if (!Directory.Exists(logDir))
                {
                    try
                    {
                        Directory.CreateDirectory(logDir);
                    }
                    catch
                    {
                        logDir = CurrentUserApplicationPath;
                    }
                }
                try
                {
                    // File.AppendText creates FatalTraceLog.log if it is missing; the header uses
                    // a separated time format, unlike the listener's stamp.
                    using (StreamWriter w = File.AppendText(System.IO.Path.Combine(logDir, "FatalTraceLog.log")))
                    {
                        w.WriteLine(" ######### {0:yyyyMMddTHH:mm:ss} ######### ", DateTime.Now);
                        w.WriteLine(message);
                        w.Flush();
                    }
                }
                catch
                {
                    //Nothing to do 
                }
            }
        }
        public override void WriteLine(String message)
        {
            try
            {
                // Same stamp and flush as Write, with failures dropped.
                base.WriteLine(String.Format("[{0:yyyyMMddTHHmmss}] {1}", DateTime.Now, message));
                Flush();
            }
            catch
            {
            }
        }
    }
}
