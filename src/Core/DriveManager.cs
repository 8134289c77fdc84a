using System;
using System.IO;
using System.Linq;

namespace OfflinePatcher.Core
{
    internal static class DriveManager
    {
        /// <summary>
        /// Получить размер свободного места
        /// </summary>
        /// <param name="path">путь к диску</param>
        /// <returns>размер свободного места в байтах</returns>
        public static long GetFreeSpace(string path)
        {
            // A relative path or an unmatched root finds no drive and reports 0 free bytes. That
            // makes any non-negative requirement fail.
            var winDrive = Path.GetPathRoot(path);

            // Получить информацию о дисках
            var drives = DriveInfo.GetDrives();
            var drive = drives.FirstOrDefault(d => d.Name.Equals(winDrive, StringComparison.OrdinalIgnoreCase));
            return drive?.AvailableFreeSpace ?? 0;
        }

        /// <summary>
        /// Проверка количества свободного места на диске
        /// </summary>
        /// <param name="bytes">Требуемое количество места</param>
        /// <param name="path">проверяемый путь</param>
        /// <returns>Сообщение, если места недостаточно</returns>
        public static bool IsSpaceDriveAvailable(long bytes, string path)
        {
            var freeSpace = GetFreeSpace(path);
            // Strictly greater, so free space exactly equal to the requirement fails.
            return freeSpace > bytes;
        }
    }

}
