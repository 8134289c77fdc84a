using Avalonia.Headless.XUnit;
using OfflinePatcher.Model;
using OfflinePatcher.ViewModels;
using Xunit;

namespace OfflinePatcher.Tests;

public class DownloadTests
{
    private const string PackageLine = "file: setup.exe, keys: /quiet, version: 1.0";

    [AvaloniaFact]
    public async Task Check_marks_products_by_what_the_server_has()
    {
        await using var folder = new TestFolder();
        folder.MakePatch("Server/INMA/INMA_2.patch", new() { ["version.txt"] = "2" });
        TestFolder.SaveProducts(new Product(folder.MakeProduct("INMA", "1")), new Product(folder.MakeProduct("INSB", "5")));
        await folder.StartServer();
        var viewModel = new MainWindowViewModel();
        var (withUpdate, latest) = (viewModel.ProductList[0], viewModel.ProductList[1]);

        await TestFolder.SelectTab(viewModel, Tab.Download);
        Assert.True(viewModel.DownloadInfoPanelIsVisible);
        Assert.Equal(UpdateStatus.HasUpdate, withUpdate.UpdateStatus);
        Assert.True(withUpdate.ActionButtonIsVisible);
        Assert.Equal(UpdateStatus.LastUpdate, latest.UpdateStatus);

        await new ProgressBarWindowViewModel(withUpdate, ProgressType.Download).OnLoaded();
        await TestFolder.SelectTab(viewModel, Tab.Download);
        Assert.Equal(UpdateStatus.UpdateDownloaded, withUpdate.UpdateStatus);
        Assert.False(withUpdate.ActionButtonIsVisible);

        await folder.StopServer();
        await TestFolder.SelectTab(viewModel, Tab.Download);
        Assert.True(viewModel.NoInternetPanelIsVisible);
        Assert.False(viewModel.DownloadInfoPanelIsVisible);
    }

    [AvaloniaFact]
    public async Task Download_puts_patches_and_listed_packages_into_updates()
    {
        await using var folder = new TestFolder();
        folder.MakePatch("Server/INMA/INMA_2.patch", new() { ["version.txt"] = "2" });
        File.WriteAllText(Path.Combine(folder.ServerFolder, "INMA", "INMA_2.patch.txt"), PackageLine + "\n");
        Directory.CreateDirectory(Path.Combine(folder.ServerFolder, "Packages"));
        File.WriteAllText(Path.Combine(folder.ServerFolder, "Packages", "setup.exe"), "installer");
        var product = new Product(folder.MakeProduct("INMA", "1"));
        await folder.StartServer();

        var viewModel = new ProgressBarWindowViewModel(product, ProgressType.Download);
        await viewModel.OnLoaded();

        Assert.Equal(ProgressResult.Completed, viewModel.Result);
        Assert.Equal("100 %", viewModel.ProgressText);
        Assert.Equal([Path.Combine(folder.Root, "Updates", "INMA_2.patch")], product.Updates);
        Assert.True(File.Exists(product.Updates[0]));
        Assert.Equal([PackageLine], product.DistrData);
        Assert.Equal("installer", File.ReadAllText(Path.Combine(folder.Root, "Updates", "Distr", "setup.exe")));
    }

    [AvaloniaFact]
    public async Task Download_of_a_package_the_server_lacks_ends_in_error()
    {
        await using var folder = new TestFolder();
        folder.MakePatch("Server/INMA/INMA_2.patch", new() { ["version.txt"] = "2" });
        File.WriteAllText(Path.Combine(folder.ServerFolder, "INMA", "INMA_2.patch.txt"), PackageLine + "\n");
        var product = new Product(folder.MakeProduct("INMA", "1"));
        await folder.StartServer();

        var viewModel = new ProgressBarWindowViewModel(product, ProgressType.Download);
        await viewModel.OnLoaded();

        Assert.Equal(ProgressResult.Error, viewModel.Result);
        Assert.Empty(product.DistrData);
    }
}
