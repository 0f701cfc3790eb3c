/*
 * Each call formats one timestamped line and hands it to two sinks: the named file, appended only
 * while WriteToFile is true, and any LogEvent subscribers.
 */
using System;
using System.IO;

namespace MediaEncoderService
{
    public class LogEventArgs : EventArgs
    {
        private string message;
        public string Message
        {
            get { return message; }
        }

        public LogEventArgs(string msg)
        {
            message = msg;
        }
    }

    /// <summary>
    /// Writes timestamped lines to the named log file beside the service's assembly and raises LogEvent with
    /// each line, its line end included.
    /// </summary>
    public static class Logger
    {
        private static object fileLock = new object();

        public static bool WriteToFile = true;

        public static event EventHandler<LogEventArgs> LogEvent;

        public static void WriteLine(string logName, string format, params object[] args)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, string.Format(format, args), Environment.NewLine);

            if (WriteToFile)
            {
                // The lock keeps lines from concurrent threads, such as the service's two timers,
                // from being appended at the same moment.
                lock (fileLock)
                {
                    File.AppendAllText(Path.Combine(Path.GetDirectoryName(typeof(Logger).Assembly.Location), logName), line);
                }
            }

            // Copying the delegate first means a subscriber that leaves between the check and the
            // call can't leave it null.
            EventHandler<LogEventArgs> handler = LogEvent;
            if (handler != null)
                handler(null, new LogEventArgs(line));
        }
    }
}
