using OfflinePatcher.Model;

using System.IO;
using System.Linq;

namespace OfflinePatcher.Core
{
    public static class VersionManager
    {
        private const string versionFileName = "version.txt";

        /// <summary>
        /// Версия продукта: первая строка version.txt в его папке, "0", если файла нет.
        /// </summary>
        public static string GetClientVersion(string appFolder, Configuration configuration)
        {
            var versionFile = Path.Combine(appFolder, versionFileName);
            if (!File.Exists(versionFile))
                return "0";

            return File.ReadLines(versionFile).FirstOrDefault()?.Trim() ?? "0";
        }
    }
}
