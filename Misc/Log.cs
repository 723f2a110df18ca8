using System;
using System.IO;

namespace Misc
{
    public static class Log
    {
        static readonly object sync = new object();

        /// <summary>
        /// Appends a timestamped line to log.txt beside the program. Never throws, because it is
        /// called from the unhandled-exception handler.
        /// </summary>
        public static void LogMessage(string source, int level, string message)
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] "
                    + source + ": " + message + Environment.NewLine;
                lock (sync)
                    File.AppendAllText(path, line);
            }
            catch (Exception)
            {
            }
        }
    }
}
