// Replacement for the outside support-framework library (IXVEVO.SupportFramework), which is not
// in this repository: only the members that SydaRo calls, written from its callers.
using System;
using System.IO;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Per-application debug log. Logging is off by default: it is switched on by creating the
    /// application's log file, %TEMP%\&lt;appName&gt;.log, which Init then appends to.
    /// </summary>
    public static class DebugLog
    {
        public enum IndentType { None, Indent, Outdent }

        private static readonly object logLock = new object();
        private static string logFile;
        private static int indentLevel;

        public static bool IsDebug { get; private set; }

        /// <summary>
        /// Selects the log file of appName; clearLogs empties it when it exists.
        /// </summary>
        public static void Init(string appName, bool clearLogs)
        {
            lock (logLock)
            {
                logFile = Path.Combine(Path.GetTempPath(), appName + ".log");
                IsDebug = File.Exists(logFile);
                if (IsDebug && clearLogs)
                {
                    File.WriteAllText(logFile, string.Empty);
                    indentLevel = 0;
                }
            }
        }

        /// <summary>
        /// Writes one time-stamped line. Indent raises the indentation after this line, Outdent
        /// lowers it before this line, so entry and exit messages line up.
        /// </summary>
        public static void LogDebugMessage(string message, IndentType indent = IndentType.None)
        {
            if (!IsDebug)
            {
                return;
            }
            lock (logLock)
            {
                if (indent == IndentType.Outdent && indentLevel > 0)
                {
                    indentLevel--;
                }
                try
                {
                    File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + new string(' ', indentLevel * 2) + message + Environment.NewLine);
                }
                catch (IOException) { }
                if (indent == IndentType.Indent)
                {
                    indentLevel++;
                }
            }
        }
    }
}
