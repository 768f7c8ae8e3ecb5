/*
 * Builds, once in the static constructor, the path of a per-day log file in a Log folder beside
 * the executing assembly, and creates that folder when it is absent.
 */
using System;
using System.Reflection;
using System.IO;


namespace ZalreTixWinExplorer.Helper
{
    public static class LogHelper
    {
        private static readonly string logFile;
        static LogHelper()
        {
            logFile = "WinExplorer_{0}.log";
            string logDir = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Log");

            if (!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);

            // The date format starts with an underscore and the template already has one before
            // the placeholder, so the name carries two underscores before the year.
            logFile = string.Format(logFile, DateTime.Now.ToString("_yyyy_MM_dd"));

            logFile = Path.Combine(logDir, logFile);
        }

        /// <param name="message">Message to Write</param>
        /// <param name="error">Is it error log file</param>
        public static void WriteLine(string message, bool error)
        {
            lock (logFile)
            {
                
            }
        }
    }
} 
