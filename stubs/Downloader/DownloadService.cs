// Stand-in for the NuGet package "Downloader", which the registry here does not serve.
// Only the members that OfflinePatcher calls: one HTTP stream a file, no chunking. As the package does,
// a download that fails or is cancelled does not throw: DownloadFileCompleted tells how it ended.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Downloader
{
    public class DownloadConfiguration
    {
        public int BufferBlockSize { get; set; } = 8192;
        /// <summary>
        /// ChunkCount and MinimumSizeOfChunking are never read in this stub, which fetches every
        /// file as one stream, unlike the Downloader package, which splits a large enough file into
        /// ChunkCount parts downloaded in parallel.
        /// </summary>
        public int ChunkCount { get; set; } = 1;
        /// <summary>Milliseconds to wait for the answer and for each block of bytes.</summary>
        public int Timeout { get; set; } = 1000;
        public bool ClearPackageOnCompletionWithFailure { get; set; }
        public long MinimumSizeOfChunking { get; set; }
        public bool ReserveStorageSpaceBeforeStartingDownload { get; set; }
    }

    public class DownloadPackage
    {
        public Stream? Storage { get; set; }

        public void Clear()
        {
            Storage = null;
        }
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public long TotalBytesToReceive { get; init; }
        public long ReceivedBytesSize { get; init; }
    }

    public class DownloadService : IDisposable
    {
        private static readonly HttpClient httpClient = new() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private readonly DownloadConfiguration configuration;
        private CancellationTokenSource cancellation = new();
        private TaskCompletionSource? resumed;

        public DownloadService(DownloadConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public DownloadPackage Package { get; } = new();

        public event EventHandler<DownloadProgressChangedEventArgs>? DownloadProgressChanged;

        public event EventHandler<AsyncCompletedEventArgs>? DownloadFileCompleted;

        public async Task DownloadFileTaskAsync(string url, string path)
        {
            var token = cancellation.Token;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            try
            {
                using var response = await WithTimeout(t => httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, t), token);
                response.EnsureSuccessStatusCode();
                var total = response.Content.Headers.ContentLength ?? -1;
                await using var source = await response.Content.ReadAsStreamAsync(token);
                await using var storage = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                Package.Storage = storage;
                if (configuration.ReserveStorageSpaceBeforeStartingDownload && total > 0)
                    storage.SetLength(total);

                var buffer = new byte[configuration.BufferBlockSize];
                long received = 0;
                int read;
                while ((read = await ReadBlock(source, buffer, token)) > 0)
                {
                    await storage.WriteAsync(buffer.AsMemory(0, read), token);
                    received += read;
                    DownloadProgressChanged?.Invoke(this, new() { TotalBytesToReceive = total, ReceivedBytesSize = received });
                }

                storage.SetLength(received);
                DownloadProgressChanged?.Invoke(this, new() { TotalBytesToReceive = received, ReceivedBytesSize = received });
            }
            catch (Exception e)
            {
                if (configuration.ClearPackageOnCompletionWithFailure)
                    File.Delete(path);
                DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(e, e is OperationCanceledException, Package));
                return;
            }
            finally
            {
                Package.Clear();
            }

            DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, false, Package));
        }

        public void Pause()
        {
            resumed ??= new TaskCompletionSource();
        }

        public void Resume()
        {
            resumed?.TrySetResult();
            resumed = null;
        }

        public void CancelAsync()
        {
            cancellation.Cancel();
        }

        /// <summary>Cancels what runs, lifts a pause and makes the service ready for the next file.</summary>
        public void Clear()
        {
            CancelAsync();
            Resume();
            cancellation = new CancellationTokenSource();
            Package.Clear();
        }

        /// <summary>Cancels what runs, lifts a pause and lets go of the file; safe to call again.</summary>
        public void Dispose()
        {
            Clear();
        }

        private async Task<int> ReadBlock(Stream source, byte[] buffer, CancellationToken token)
        {
            if (resumed != null)
                await resumed.Task.WaitAsync(token);
            return await WithTimeout(t => source.ReadAsync(buffer, t).AsTask(), token);
        }

        private async Task<T> WithTimeout<T>(Func<CancellationToken, Task<T>> action, CancellationToken token)
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(configuration.Timeout);
            try
            {
                return await action(timeout.Token);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                throw new TimeoutException($"Нет ответа за {configuration.Timeout} мс");
            }
        }
    }
}
