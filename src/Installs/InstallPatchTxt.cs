/*
 * Reads a patch list file into its non-blank lines, giving an empty list when the file is absent.
 * It also extracts an installer name and its arguments from one such line.
 */
using OfflinePatcher.Core;

using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace OfflinePatcher.Installs
{
    internal class InstallPatchTxt
    {
        public static async Task<List<string>> DoUpdate(string updateFile)
        {
            var result = new List<string>();

            if (File.Exists(updateFile))
            {
                var lines = await File.ReadAllLinesAsync(updateFile);
            
                foreach (var line in lines)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        result.Add(line);
                    }
                }
            }

            return result;
        }

        public static (string name, string args) GetArgs(string patch)
        {
            // Each marker must be followed by one space, and each field by two characters before
            // the next marker. "file: a.exe, keys: /S, version: 1" yields a.exe and /S.
            var name = patch[(patch.IndexOf("file:") + 6)..(patch.IndexOf("keys:") - 2)];
            var args = patch[(patch.IndexOf("keys:") + 6)..(patch.IndexOf("version:") - 2)];

            return (name, args);
        }
    }
}
