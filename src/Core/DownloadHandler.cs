/*
 * Wraps one configured download service so callers can fetch a file to disk and pause, resume or
 * cancel the transfer in progress. StartDownload first checks that the URL responds, then deletes
 * any old file at the target path. It then runs the download and judges success from the service's
 * completion event. Dispose releases the package storage before disposing the service, and only
 * logs any error.
 */
using Downloader;

using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;

namespace OfflinePatcher.Core
{
    /// <summary>
    /// Центральный элемент скачивания. 1 экземпляр для процессов скачивания, 
    /// которые идут в один момент.
    /// </summary>
    public class DownloadHandler : IDisposable
    {

        private readonly DownloadService _downloader;

        /// <summary>
        /// Uses one chunk per file and a 3000 ms timeout. Disk space is reserved before writing,
        /// and a partly written file is cleared when the download fails.
        /// </summary>
        private readonly DownloadConfiguration _downloadOpt = new()
        {
            BufferBlockSize = 10240,
            ChunkCount = 1,
            Timeout = 3000,
            ClearPackageOnCompletionWithFailure = true,
            MinimumSizeOfChunking = 1024,
            ReserveStorageSpaceBeforeStartingDownload = true
        };

        public DownloadHandler()
        {
            _downloader = new DownloadService(_downloadOpt);
        }

        /// <summary>
        /// Start downloading a file from the URL.
        /// </summary>
        /// <param name="url">url - архива</param>
        /// <param name="path">path - путь сохранения</param>
        /// <returns></returns>
        public async Task<bool> StartDownload(string url, string path)
        {
            var webResponse = await NetworkManager.RemoteUrlExists(url);
            // Only these two status codes stop the download here; any other code from the check
            // lets it proceed.
            if (webResponse is HttpStatusCode.NotFound or HttpStatusCode.RequestTimeout)
            {
                LogHelper.LogWarning($"{url}{webResponse} ERROR");
                return false;
            }

            try
            {
                if (System.IO.File.Exists(path))
                {
                    LogHelper.LogInfo($"Удаление файла {path}");
                    System.IO.File.Delete(path);
                }
            }
            catch
            {
                LogHelper.LogWarning($"Не удалось удалить файл {path}");
                return false;
            }

            // The service reports a failed or cancelled download by this event, not by an exception.
            AsyncCompletedEventArgs? completed = null;
            EventHandler<AsyncCompletedEventArgs> onCompleted = (_, e) => completed = e;
            _downloader.DownloadFileCompleted += onCompleted;
            await _downloader.DownloadFileTaskAsync(url, path);
            _downloader.DownloadFileCompleted -= onCompleted;
            // The pattern fails when the event never fired (completed still null), carried an
            // error, or reported cancellation, and each of those returns false.
            if (completed is not { Error: null, Cancelled: false })
            {
                LogHelper.LogWarning($"Не удалось скачать {url}: {completed?.Error?.Message}");
                return false;
            }
            return true;
        }


        public DownloadService GetDownloadService()
        {
            return _downloader;
        }

        // Метод для ставки скачивания на паузу
        public void Pause()
        {
            _downloader.Pause();
        }

        // Метод для возобновления скачивания
        public void Resume()
        {
            _downloader.Resume();
        }

        // Метод для отмены скачивания
        public void StopDownload(string downloadUid)
        {
            _downloader.CancelAsync();
        }

        public void Dispose()
        {
            try
            {
                // The steps run in order: storage is disposed and the package cleared, then the
                // service is paused, cleared and disposed. An exception at any step ends the
                // sequence and is only logged.
                _downloader?.Package?.Storage?.Dispose();
                _downloader?.Package?.Clear();
                _downloader?.Pause();
                _downloader?.Clear();
                _downloader?.Dispose();
            }
            catch (Exception e)
            {
                LogHelper.LogError("Can't Dispose _downloader", e);
            }
        }
    }

}
