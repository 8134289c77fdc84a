/*
 * Talks to the update server through one shared HttpClient: a reachability probe, the
 * newline-separated list of patch URLs, and HEAD requests that give a download's status, size,
 * final address and file name. The probe and RemoteUrlExists turn connection failures and timeouts
 * into false or RequestTimeout; the other methods let such exceptions reach the caller. File names
 * come from Content-Disposition when it has one, else from the last segment of the final request
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace OfflinePatcher.Core
{
    /// <summary>
    /// Запросы к серверу обновлений (адрес в AppSettings.UpdatesUrl).
    /// </summary>
    public static class NetworkManager
    {
        /// <summary>
        /// The 30-second timeout covers every request made here, the HEAD requests included.
        /// </summary>
        private static readonly HttpClient httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Отвечает ли сервер обновлений.
        /// </summary>
        public static async Task<bool> IsInternetExist()
        {
            try
            {
                using var response = await httpClient.GetAsync(AppSettings.UpdatesUrl, HttpCompletionOption.ResponseHeadersRead);
                // Any answer counts, even an error status; only a failed connection or a timeout
                // gives false.
                return true;
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                LogHelper.LogWarning($"Сервер обновлений {AppSettings.UpdatesUrl} не отвечает: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Ссылки на патчи продукта или дополнения name новее версии version, от старых к новым.
        /// </summary>
        public static async Task<List<string>> GetPatchLinks(string name, string version, int patcherVersion)
        {
            var url = $"{AppSettings.UpdatesUrl}/links?name={Uri.EscapeDataString(name)}" +
                      $"&version={Uri.EscapeDataString(version)}&patcher={patcherVersion}";
            var text = await httpClient.GetStringAsync(url);
            // Each line is trimmed and blank ones dropped, so CRLF endings or a trailing newline
            // add no bad links; an empty body gives an empty list.
            return new List<string>(text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        }

        /// <summary>
        /// Код ответа на HEAD-запрос; RequestTimeout, если ответа нет.
        /// </summary>
        public static async Task<HttpStatusCode> RemoteUrlExists(string url)
        {
            try
            {
                using var response = await Head(url);
                return response.StatusCode;
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                return HttpStatusCode.RequestTimeout;
            }
        }

        public static async Task<string> GetFileName(string url)
        {
            using var response = await Head(url);
            return FileNameOf(response);
        }

        public static async Task<long> GetFileSize(Uri url)
        {
            using var response = await Head(url.ToString());
            response.EnsureSuccessStatusCode();
            // A response with no Content-Length gives 0, not an error.
            return response.Content.Headers.ContentLength ?? 0;
        }

        /// <summary>
        /// Адрес после перенаправлений и имя файла с расширением extension.
        /// </summary>
        public static async Task<(string url, string fileName)> GetRealDownloadUrlAndFileName(string url, string extension)
        {
            using var response = await Head(url);
            response.EnsureSuccessStatusCode();
            var fileName = FileNameOf(response);
            // With extension ".patch", a header name "INMA_2" becomes "INMA_2.patch", while
            // "INMA_2.PATCH" stays as is.
            if (!fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                fileName += extension;
            // The response's RequestMessage carries the URI after redirects were followed, so this
            // is the final download address.
            return (response.RequestMessage!.RequestUri!.ToString(), fileName);
        }

        private static Task<HttpResponseMessage> Head(string url)
        {
            return httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Head, url));
        }

        private static string FileNameOf(HttpResponseMessage response)
        {
            var disposition = response.Content.Headers.ContentDisposition;
            // FileNameStar, the encoded form, is preferred; the plain name may arrive quoted,
            // hence the Trim.
            var fileName = disposition?.FileNameStar ?? disposition?.FileName?.Trim('"');
            return string.IsNullOrEmpty(fileName)
                ? Uri.UnescapeDataString(Path.GetFileName(response.RequestMessage!.RequestUri!.AbsolutePath))
                : fileName;
        }
    }
}
