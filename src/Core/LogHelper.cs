/*
 * Appends timestamped, level-tagged lines to one log file, with every public method going through
 * a single writer that serializes appends under a lock.
 */
using System;
using System.IO;

namespace OfflinePatcher.Core
{
    /// <summary>
    /// Журнал программы в рабочей папке, рядом с ProductInfo и Updates.
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Serializes appends only among threads of this process.
        /// </summary>
        private static readonly object fileLock = new();

        /// <summary>
        /// Resolved against the current directory on each access, so changing the working directory
        /// moves where later lines go.
        /// </summary>
        public static string LogFilePath => Path.GetFullPath("OfflinePatcher.log");

        public static void LogInfo(string message) => Write("ИНФО", message);

        public static void LogWarning(string message) => Write("ПРЕДУПРЕЖДЕНИЕ", message);

        public static void LogError(string message) => Write("ОШИБКА", message);

        public static void LogError(string message, Exception exception) => Write("ОШИБКА", $"{message}{Environment.NewLine}{exception}");

        public static void LogError(Exception exception) => Write("ОШИБКА", exception.ToString());

        private static void Write(string level, string message)
        {
            lock (fileLock)
            {
                File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
