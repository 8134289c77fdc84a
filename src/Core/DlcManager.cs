/*
 * Reads and writes the installed version of each add-on of a product. The bundle version picks the
 * store: a current-user registry key below 2, otherwise a text file of name-version lines under
 * the user's Documents folder. GetAllDlc returns two parallel lists where entry i of one belongs
 * to entry i of the other, and SetDlcVersion updates one add-on in the same store.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace OfflinePatcher.Core
{
    internal static class DlcManager
    {
        public static void GetAllDlc(int bundleVersion, string defRegPath, string productKey, out List<string> dlcNames, out List<string> dlcVersions)
        {
            dlcNames = new List<string>();
            dlcVersions = new List<string>();
            if (bundleVersion < 2)
            {
                // OpenSubKey takes a path relative to HKEY_CURRENT_USER, hence the trimmed
                // backslashes. A missing key gives null and both lists stay empty.
                using var regStandup = Registry.CurrentUser.OpenSubKey(defRegPath.Trim('\\'));
                if (regStandup != null)
                {
                    foreach (var valueName in regStandup.GetValueNames())
                    {
                        // The lookbehind keeps only the text after the prefix: a value named
                        // dlc_forest yields forest, and value names without dlc_ are skipped.
                        var dlcMatch = Regex.Match(valueName, @"(?<=dlc_)\w+");
                        if (dlcMatch.Success)
                        {
                            dlcNames.Add(dlcMatch.Value);
                            dlcVersions.Add(regStandup.GetValue(valueName)!.ToString()!);
                        }
                    }

                    return;
                }
            }
            else
            {
                // Libra
                var file = GetDlcInfoFile(productKey);
                if (file is null)
                    return;
                var lines = File.ReadAllLines(file);
                foreach (var line in lines)
                {
                    // A line must be exactly a name and a version separated by one space.
                    // "forest_A 1.2" gives name forest_A and version 1.2; a line with extra spaces
                    // is logged and ignored.
                    var parts = line.Split(' ');
                    if (parts.Length != 2)
                    {
                        LogHelper.LogWarning($"Can not split the line! {file}");
                        continue;
                    }
                    dlcNames.Add(parts[0]);
                    dlcVersions.Add(parts[1]);
                }
            }
            
        }

        public static void SetDlcVersion(string dlcName, string dlcVersion, int bundleVersion, string defRegPath, string productKey)
        {
            // An empty version is a no-op; InstallPatch passes one when the patch file is not an
            // add-on patch.
            if (dlcVersion == string.Empty)
                return;
            if (bundleVersion < 2)
            {
                // StandUp
                try
                {
                    // Registry.SetValue needs a full key name, so the root's text is prefixed to
                    // defRegPath, which therefore has to begin with a backslash. The key is
                    // created if absent, and any failure is only logged.
                    Registry.SetValue($@"{Registry.CurrentUser}{defRegPath}", $"dlc_{dlcName}", dlcVersion);
                }
                catch
                {
                    LogHelper.LogError("Can not access registry!");
                }
            }
            else
            {
                // Libra
                var file = GetDlcInfoFile(productKey);
                if (file is null)
                    return;
                var lines = File.ReadAllLines(file);
                for (int i = 0; i < lines.Length; ++i)
                {
                    var line = lines[i];
                    var parts = line.Split(' ');
                    if (parts.Length != 2)
                    {
                        LogHelper.LogWarning($"Can not split DLC line! {line}");
                        continue;
                    }

                    // Stored names may carry an _A marker that dlcName lacks. With dlcName forest
                    // and version 1.3, the line "forest_A 1.2" becomes "forest_A 1.3" and keeps
                    // its stored name.
                    var name = parts[0].Replace("_A", "");
                    if (name == dlcName)
                    {
                        lines[i] = $"{parts[0]} {dlcVersion}";
                    }
                }

                // The whole file is rewritten, with unsplittable lines kept as they were; a
                // missing file is never created.
                File.WriteAllLines(file, lines);
            }
            
        }

        // Получение файла с версиями дополнений
        private static string? GetDlcInfoFile(string productKey)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "StandUp");
            string fileName = $"{productKey}_dlc_version.txt";
            string path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
            {
                return default;
            }
            else
            {
                return path;
            }

        }
    }
}
