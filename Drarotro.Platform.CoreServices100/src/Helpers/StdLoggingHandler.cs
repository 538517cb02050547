using System;
using System.IO;

namespace Drarotro.Platform.Helpers
{
    /// <summary>
    /// The platform's trace logger: each call appends one timestamped line to the trace file.
    /// </summary>
    public static class StdLoggingHandler
    {
        private static readonly object traceLock = new object();

        private static readonly string traceFile = Path.Combine(Path.GetTempPath(), "Drarotro.Platform.trace.log");

        public static void FileTrace(string message)
        {
            lock (traceLock)
            {
                File.AppendAllText(traceFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }

        public static void FileTrace(Exception ex)
        {
            FileTrace(ex.ToString());
        }
    }
}
