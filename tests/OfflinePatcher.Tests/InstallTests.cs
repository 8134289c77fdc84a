/*
 * Checks installs run through ProgressBarWindowViewModel on products built in a fresh TestFolder.
 * One test applies a product patch and a DLC patch and reads the result back from disk. Another
 * expects an error from a patch whose list doesn't match its contents, or from a missing package.
 * The last checks how the Install tab ranks the statuses of several saved products.
 */
using Avalonia.Headless.XUnit;
using OfflinePatcher.Model;
using OfflinePatcher.ViewModels;
using Xunit;

namespace OfflinePatcher.Tests;

public class InstallTests
{
    [AvaloniaFact]
    public async Task Install_applies_product_and_dlc_patches()
    {
        await using var folder = new TestFolder();
        var product = new Product(folder.MakeProduct("INMA", "1", new() { ["fiveisles"] = "1" }));
        // The file name includes a space, so the assertion below also shows that entry paths with
        // spaces are extracted intact.
        product.Updates.Add(folder.MakePatch("Updates/INMA_2.patch", new() { ["version.txt"] = "2\n", ["data/new level.dat"] = "level" }));
        // This patch is named after the DLC key rather than the product key, so it updates the DLC
        // version (1 to 3) while the first patch updates the product version (1 to 2).
        product.Updates.Add(folder.MakePatch("Updates/fiveisles_3.patch", new() { ["dlc/island.dat"] = "island" }));

        var viewModel = new ProgressBarWindowViewModel(product, ProgressType.Install);
        await viewModel.OnLoaded();

        Assert.Equal(ProgressResult.Completed, viewModel.Result);
        Assert.Equal("100 %", viewModel.ProgressText);
        Assert.Equal("level", File.ReadAllText(Path.Combine(product.AppFolder, "data", "new level.dat")));
        Assert.Equal("island", File.ReadAllText(Path.Combine(product.AppFolder, "dlc", "island.dat")));
        // Version and DLC are re-read only here, so the assertions below check what the install
        // wrote to disk.
        product.UpdateVersionInfo();
        Assert.Equal("2", product.Version);
        Assert.Equal("3", product.DLC["fiveisles"]);
        // The DLC versions file is rewritten as one "key version" line per DLC.
        Assert.Equal(["fiveisles 3"], File.ReadAllLines(folder.DlcFile("INMA")));
    }

    [AvaloniaFact]
    public async Task Install_of_a_patch_that_does_not_match_its_list_or_a_missing_package_ends_in_error()
    {
        await using var folder = new TestFolder();
        var files = new Dictionary<string, string> { ["version.txt"] = "2", ["data.dat"] = "data" };
        // Both patches list the same files. One lists data.dat with the hash of "data!", and the
        // other lists data.dat but leaves it out of the zip.
        foreach (var patch in new[]
                 {
                     folder.MakePatch("Updates/wrong-hash/INMA_2.patch", files, wrongHash: "data.dat"),
                     folder.MakePatch("Updates/left-out/INMA_2.patch", files, leftOut: "data.dat")
                 })
        {
            // MakeProduct writes the INMA folder again on each pass, so each patch starts from
            // version 1.
            var product = new Product(folder.MakeProduct("INMA", "1"));
            product.Updates.Add(patch);
            var viewModel = new ProgressBarWindowViewModel(product, ProgressType.Install);
            await viewModel.OnLoaded();
            Assert.Equal(ProgressResult.Error, viewModel.Result);
        }

        var withPackage = new Product(folder.MakeProduct("INSB", "1"));
        withPackage.Updates.Add(folder.MakePatch("Updates/INSB_2.patch", files));
        // The patch is well formed, so the error is expected from this package entry, which names
        // a file that doesn't exist.
        withPackage.DistrData.Add("file: missing.exe, keys: /quiet, version: 1.0");
        var install = new ProgressBarWindowViewModel(withPackage, ProgressType.Install);
        await install.OnLoaded();
        Assert.Equal(ProgressResult.Error, install.Result);
    }

    [AvaloniaFact]
    public async Task Install_tab_statuses_follow_their_priority()
    {
        await using var folder = new TestFolder();
        var missing = new Product(folder.MakeProduct("INMA", "1"));
        // The update path is only a string and no patch file is written.
        missing.Updates.Add("Updates/INMA_2.patch");
        // With its exe gone, this product shows IsMissing even though it has an update queued.
        File.Delete(missing.PathToExe);
        var downloaded = new Product(folder.MakeProduct("INSB", "1"));
        downloaded.Updates.Add("Updates/INSB_2.patch");
        var installed = new Product(folder.MakeProduct("PLDT", "1")) { IsLastVersion = true };
        var latest = new Product(folder.MakeProduct("INTB", "1")) { IsLastVersion = true };
        var other = new Product(folder.MakeProduct("SA01", "1"));
        TestFolder.SaveProducts(missing, downloaded, installed, latest, other);
        var viewModel = new MainWindowViewModel();
        // WasInstalled is set on the copy that MainWindowViewModel loaded from the saved file, not
        // on the local object. Index 2 is "installed" because the load keeps the saved order.
        viewModel.ProductList[2].WasInstalled = true;

        await TestFolder.SelectTab(viewModel, Tab.Install);

        Assert.Equal(
            [InstallStatus.IsMissing, InstallStatus.Downloaded, InstallStatus.Installed, InstallStatus.LastVersion, InstallStatus.NotDownloaded],
            viewModel.ProductList.Select(x => x.InstallStatus));
        // Only the Downloaded product offers the action button.
        Assert.Equal([false, true, false, false, false], viewModel.ProductList.Select(x => x.ActionButtonIsVisible));
        Assert.False(viewModel.NoProductFound);
    }
}
