/*
 * Downloads one update patch into the updates folder after checking its name and the free disk
 * space. It also totals the download sizes of sets of patch and package URLs. Both methods ask the
 * server for file sizes through NetworkManager before any transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using static OfflinePatcher.Core.Updater;
using static OfflinePatcher.Model.Product;

// ReSharper disable once CheckNamespace
namespace OfflinePatcher.Core
{
    public class DownloadHelper
    {
        /// <summary>
        /// Скачать файл обновления
        /// </summary>
        /// <param name="updateUrl"></param>
        /// <returns></returns>
        public static async Task<string> DownloadUpdateFile(string updateUrl)
        {

            string path = AppSettings.UpdatesFolderPath;

            string fileName = await NetworkManager.GetFileName(updateUrl);

            // The server-supplied name must resolve inside the updates folder. A name like
            // ..\x.patch resolves outside it and an empty name resolves to the folder itself, and
            // both throw.
            var baseFolder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)) + Path.DirectorySeparatorChar;
            var downloadPath = Path.GetFullPath(Path.Combine(baseFolder, fileName));
            if (!downloadPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase)
                || downloadPath.Length == baseFolder.Length)
                throw new Exception($"Недопустимое имя файла обновления {fileName}");
            var patchName = Path.GetFileName(downloadPath);

            var sizeOfCurrentPatch = await NetworkManager.GetFileSize(new Uri(updateUrl));
            if (File.Exists(downloadPath))
            {
                await FileUtil.UnlockFile(downloadPath);
                File.Delete(downloadPath);
            }


            // Twice the patch size is required, and the check is strictly greater: a 300 MB patch
            // needs more than 600 MB free. A path whose drive is not found counts as zero free
            // space.
            var totalSpaceNeedBytes = sizeOfCurrentPatch * 2;

            if (!DriveManager.IsSpaceDriveAvailable(totalSpaceNeedBytes, downloadPath))
                throw new Exception("Недостаточно места!");

            using var downloadHandler = new DownloadHandler();

            if (!await downloadHandler.StartDownload(updateUrl, downloadPath))
                throw new Exception($"Ошибка при скачивании патча {updateUrl}");

            // Only the file name is returned, not the full path.
            return patchName;
        }

        public static async Task<(long totalSize, long maxSize)> GetAllDownloadsSize(HashSet<string> patches, HashSet<string> distrs)
        {
            long totalDownloadSize = 0;
            // Starts at -1, so when both sets are empty the result is (0, -1).
            long maxDownloadSize = -1;

            // Update files
            foreach (var update in patches)
            {
                var size = await NetworkManager.GetFileSize(new Uri(update));
                totalDownloadSize += size;
                maxDownloadSize = Math.Max(maxDownloadSize, size);
            }

            // Distributive files
            foreach (var distr in distrs)
            {
                var size = await NetworkManager.GetFileSize(new Uri(GetDistrUrl(distr)));
                totalDownloadSize += size;
                maxDownloadSize = Math.Max(maxDownloadSize, size);
            }

            return (totalDownloadSize, maxDownloadSize);
        }

        public static string GetDistrUrl(string distrName)
        {
            return $"{AppSettings.UpdatesUrl}/Packages/{distrName}";
        }
    }
}
