/*
 * Drives the download flow against a local update server: checking which products have updates,
 * downloading patches with their listed installer packages, and failure cases for a truncated
 * transfer and a missing package. Each test builds a temporary TestFolder holding products, server
 * patches and the Updates output, and most run the view models directly by awaiting OnLoaded
 * instead of showing windows. AvaloniaFact runs each test on Avalonia's headless UI thread.
 */
using Avalonia.Headless.XUnit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using OfflinePatcher.Core;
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
        // PLDT has a DLC of its own name, so the server answers both requests with the same link.
        folder.MakePatch("Server/PLDT/PLDT_2.patch", new() { ["version.txt"] = "2" });
        // INSB has no folder on the server, so it is expected to be reported as up to date
        // (LastUpdate).
        TestFolder.SaveProducts(new Product(folder.MakeProduct("INMA", "1")), new Product(folder.MakeProduct("INSB", "5")),
            new Product(folder.MakeProduct("PLDT", "1", new() { ["PLDT"] = "1" })));
        await folder.StartServer();
        var viewModel = new MainWindowViewModel();
        // The tuple relies on ProductList keeping the saved order.
        var (withUpdate, latest, sharedLink) = (viewModel.ProductList[0], viewModel.ProductList[1], viewModel.ProductList[2]);

        await TestFolder.SelectTab(viewModel, Tab.Download);
        Assert.True(viewModel.DownloadInfoPanelIsVisible);
        Assert.Equal(UpdateStatus.HasUpdate, withUpdate.UpdateStatus);
        Assert.True(withUpdate.ActionButtonIsVisible);
        Assert.Equal(UpdateStatus.LastUpdate, latest.UpdateStatus);
        Assert.Equal(UpdateStatus.HasUpdate, sharedLink.UpdateStatus);

        // Downloading through the view model directly, then reselecting the tab, must turn
        // HasUpdate into UpdateDownloaded and hide the action button.
        await new ProgressBarWindowViewModel(withUpdate, ProgressType.Download).OnLoaded();
        await TestFolder.SelectTab(viewModel, Tab.Download);
        Assert.Equal(UpdateStatus.UpdateDownloaded, withUpdate.UpdateStatus);
        Assert.False(withUpdate.ActionButtonIsVisible);

        // With the server gone, the same tab switch must show the no-internet panel instead of the
        // download info panel.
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
        // A "{patch}.txt" beside the patch lists installer packages; its one line names setup.exe,
        // served from Packages/.
        File.WriteAllText(Path.Combine(folder.ServerFolder, "INMA", "INMA_2.patch.txt"), PackageLine + "\n");
        Directory.CreateDirectory(Path.Combine(folder.ServerFolder, "Packages"));
        File.WriteAllText(Path.Combine(folder.ServerFolder, "Packages", "setup.exe"), "installer");
        var product = new Product(folder.MakeProduct("INMA", "1"));
        await folder.StartServer();

        var viewModel = new ProgressBarWindowViewModel(product, ProgressType.Download);
        await viewModel.OnLoaded();

        Assert.Equal(ProgressResult.Completed, viewModel.Result);
        Assert.Equal("100 %", viewModel.ProgressText);
        // The patch lands in Updates under the test folder with an absolute path, while the
        // package line is kept in DistrData and the package itself goes to Updates/Distr.
        Assert.Equal([Path.Combine(folder.Root, "Updates", "INMA_2.patch")], product.Updates);
        Assert.True(File.Exists(product.Updates[0]));
        Assert.Equal([PackageLine], product.DistrData);
        Assert.Equal("installer", File.ReadAllText(Path.Combine(folder.Root, "Updates", "Distr", "setup.exe")));

        // Run from its own folder, the program keeps the patch path relative to it: a newer patch
        // must not fetch this one again.
        product.Updates[0] = Path.Combine("Updates", "INMA_2.patch");
        folder.MakePatch("Server/INMA/INMA_3.patch", new() { ["version.txt"] = "3" });
        await new ProgressBarWindowViewModel(product, ProgressType.Download).OnLoaded();
        Assert.Equal([Path.Combine("Updates", "INMA_2.patch"), Path.Combine(folder.Root, "Updates", "INMA_3.patch")], product.Updates);
    }

    [AvaloniaFact]
    public async Task Download_cut_off_midway_is_not_taken_as_finished()
    {
        await using var folder = new TestFolder();
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 binds a free port, so the address is taken from server.Urls afterwards.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var server = builder.Build();
        // Declares 1000 bytes but sends only a few and aborts the connection, so the body ends
        // short.
        server.MapGet("/INMA_2.patch", async context =>
        {
            context.Response.ContentLength = 1000;
            await context.Response.WriteAsync("the first bytes");
            await context.Response.Body.FlushAsync();
            context.Abort();
        });
        await server.StartAsync();
        var path = Path.Combine(folder.Root, "INMA_2.patch");

        using var handler = new DownloadHandler();
        Assert.False(await handler.StartDownload($"{server.Urls.First()}/INMA_2.patch", path));
        Assert.False(File.Exists(path));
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

        // No Packages folder exists on the server this time, so fetching setup.exe fails; the
        // result is Error and DistrData stays empty.
        Assert.Equal(ProgressResult.Error, viewModel.Result);
        Assert.Empty(product.DistrData);
    }
}
