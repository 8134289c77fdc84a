/*
 * Applies one patch file to a product. When the file belongs to one of the product's add-ons, it
 * then records that add-on's new version.
 */
using OfflinePatcher.Core;
using OfflinePatcher.Model;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace OfflinePatcher.Installs
{
    internal static class InstallPatch
    {
        public static async Task DoUpdate(
            Product product,
            string updateFile,
            Action<long> progressCallback)
        {
            // Trace for Updates/forest_1.2.patch: the file name is forest_1.2.patch and the text
            // before the first underscore is forest. That counts as an add-on if a DLC key equals
            // it once _A is removed. The version is the text after the last underscore up to
            // .patch, here 1.2.
            var fileName = Regex.Match(updateFile, @"[^\/]+$").Value;
            var dlcNameMatch = Regex.Match(fileName, "[^_]*");
            var dlcName = string.Empty;
            var dlcVersion = string.Empty;

            var productDlcList = new List<string>(product.DLC.Keys);

            if (dlcNameMatch.Success && productDlcList.FindIndex(x => x.Replace("_A", "") == dlcNameMatch.Value) != -1)
            {
                dlcName = dlcNameMatch.Value;
                var dlcVersionMatch = Regex.Match(fileName, @"(?<=_)(?:.(?!_))+$").Value;
                dlcVersion = Regex.Match(dlcVersionMatch, @"^.*(?=\.patch)").Value;
            }

            try
            {
                var result = await Updater.ApplyPatch(updateFile, product, progressCallback);

                // Any file still reported as mismatched after patching is a failure, and the
                // add-on version is then not recorded.
                if (result.Count > 0)
                    throw new Exception("После обновления есть несоответствующие файлы");

                DlcManager.SetDlcVersion(
                    dlcName,
                    dlcVersion,
                    product.Configuration.BundleVersion,
                    product.Configuration.DefRegPath,
                    product.ProductKey);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }
    }
}
