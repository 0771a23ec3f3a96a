using System;
using System.IO;

namespace DatabaseLibrary.Misc
{
    /// <summary>
    /// The application's log file; the logger is offline while none is named.
    /// </summary>
    public static class Log
    {
        public static string LogFile = null;

        public static bool LoggerOffline
        {
            get { return string.IsNullOrEmpty(LogFile); }
        }

        public static void Logger(string Text)
        {
            if (LoggerOffline)
            {
                return;
            }
            lock (typeof(Log))
            {
                File.AppendAllText(LogFile, Text + Environment.NewLine);
            }
        }
    }
}
