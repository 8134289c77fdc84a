using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace OfflinePatcher.Core
{
    public static class FileUtil
    {
        private const int unlockAttempts = 20;
        private const int unlockDelayMs = 100;

        /// <summary>
        /// Ждёт, пока файл можно будет открыть монопольно, не дольше unlockAttempts коротких попыток.
        /// </summary>
        public static async Task UnlockFile(string path)
        {
            for (var attempt = 0; attempt < unlockAttempts && File.Exists(path); attempt++)
            {
                try
                {
                    using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                        return;
                }
                catch (IOException)
                {
                    await Task.Delay(unlockDelayMs);
                }
            }
        }

        /// <summary>
        /// Завершает процесс вместе с его дочерними процессами; уже завершённый процесс пропускается.
        /// </summary>
        public static void KillProcessAndChildren(int pid)
        {
            try
            {
                using var process = Process.GetProcessById(pid);
                process.Kill(entireProcessTree: true);
            }
            catch (ArgumentException)
            {
                // процесса с таким номером уже нет
            }
        }
    }
}
