/*
 * Applies a zip patch: it reads the patch_info.txt manifest, copies each listed entry under the
 * product's folder and hashes every written file with SHA-256 against the manifest's hex digest.
 * Missing entries and mismatches are logged and returned rather than thrown, and progress is
 * reported once for each manifest line that names a file.
 */
using ICSharpCode.SharpZipLib.Zip;

using OfflinePatcher.Model;

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace OfflinePatcher.Core
{
    /// <summary>
    /// Патч - zip с patch_info.txt: заголовок, затем строки "sha256 путь" для каждого файла патча.
    /// </summary>
    public static class Updater
    {
        private const string patchInfoFileName = "patch_info.txt";

        public static async Task<string> ExtractData(ZipFile zip, string entryName)
        {
            // A zip without the manifest throws here, before ApplyPatch writes anything.
            var entry = zip.GetEntry(entryName) ?? throw new FileNotFoundException($"В архиве нет файла {entryName}");
            using var reader = new StreamReader(zip.GetInputStream(entry));
            return await reader.ReadToEndAsync();
        }

        /// <summary>
        /// Записывает файлы патча в папку продукта и возвращает пути, которых нет в архиве или чей хеш не совпал.
        /// </summary>
        public static async Task<List<string>> ApplyPatch(string patchFile, Product product, Action<long> progressCallback)
        {
            var mismatchedFiles = new List<string>();
            using var zip = new ZipFile(patchFile);
            var lines = (await ExtractData(zip, patchInfoFileName)).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            long linesDone = 0;

            // Index 0 is the header; comment and blank lines after it give no progress tick.
            for (var i = 1; i < lines.Length; i++)
            {
                var line = lines[i].TrimEnd('\r');
                if (line.StartsWith("//") || line.Length == 0)
                    continue;

                // Only the first space splits, so paths may hold spaces: "ab12 dir/my file.dll"
                // gives hash "ab12" and path "dir/my file.dll".
                var separator = line.IndexOf(' ');
                var hash = line[..separator];
                // Zip entry names use forward slashes, so Windows-style paths in the manifest
                // still find their entry.
                var relativePath = line[(separator + 1)..].Replace('\\', '/');
                var entry = zip.GetEntry(relativePath);
                if (entry == null)
                {
                    LogHelper.LogWarning($"В патче {patchFile} нет файла {relativePath}");
                    mismatchedFiles.Add(relativePath);
                }
                else
                {
                    var targetPath = Path.Combine(product.AppFolder, relativePath);
                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
                    await using (var input = zip.GetInputStream(entry))
                    await using (var output = File.Create(targetPath))
                        await input.CopyToAsync(output);

                    // Hashing the reopened file checks what actually reached disk; a mismatching
                    // file is left written in place.
                    await using var written = File.OpenRead(targetPath);
                    if (!Convert.ToHexString(await SHA256.HashDataAsync(written)).Equals(hash, StringComparison.OrdinalIgnoreCase))
                    {
                        LogHelper.LogWarning($"Хеш файла {targetPath} не совпадает с патчем {patchFile}");
                        mismatchedFiles.Add(relativePath);
                    }
                }

                progressCallback(++linesDone);
            }

            return mismatchedFiles;
        }
    }
}
