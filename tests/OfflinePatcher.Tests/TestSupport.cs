using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using OfflinePatcher.Core;
using OfflinePatcher.Model;
using OfflinePatcher.ViewModels;
using ReactiveUI;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(OfflinePatcher.Tests.TestAppBuilder))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OfflinePatcher.Tests;

public class TestAppBuilder
{
    public static readonly ClassicDesktopStyleApplicationLifetime Lifetime = new() { ShutdownMode = ShutdownMode.OnExplicitShutdown };

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<DesktopApp>().UseSkia().WithInterFont().UseReactiveUI()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    /// <summary>
    /// The real App with the desktop lifetime, which Avalonia takes only before its services are registered.
    /// </summary>
    private class DesktopApp : App
    {
        public override void RegisterServices()
        {
            ApplicationLifetime = Lifetime;
            base.RegisterServices();
        }
    }
}

/// <summary>
/// A fresh working folder for one test: ProductInfo/, Updates/ and the log land in it, HOME (with
/// Documents/StandUp for DLC versions) lies in it, the updates server's folder is Server/, and the
/// updates address points at a closed loopback port until StartServer.
/// </summary>
public sealed class TestFolder : IAsyncDisposable
{
    private readonly string previousDirectory = Directory.GetCurrentDirectory();
    private readonly string? previousHome = Environment.GetEnvironmentVariable("HOME");
    private WebApplication? server;

    public TestFolder()
    {
        Root = Directory.CreateTempSubdirectory("offlinepatcher-").FullName;
        Directory.CreateDirectory(Path.Combine(Root, "Home", "Documents", "StandUp"));
        Directory.CreateDirectory(ServerFolder);
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "Home"));
        Environment.SetEnvironmentVariable("OFFLINEPATCHER_UPDATES_URL", ClosedPortUrl());
        Directory.SetCurrentDirectory(Root);
    }

    public string Root { get; }

    public string ServerFolder => Path.Combine(Root, "Server");

    public string DlcFile(string productKey) =>
        Path.Combine(Root, "Home", "Documents", "StandUp", $"{productKey}_dlc_version.txt");

    /// <summary>
    /// A product folder with Game.exe, version.txt, the DLC versions and Patcher/configuration.xml
    /// (bundleVersion 2); returns the patcher folder.
    /// </summary>
    public string MakeProduct(string productKey, string version, Dictionary<string, string>? dlc = null)
    {
        var appFolder = Path.Combine(Root, "Programs", productKey);
        var patcherFolder = Path.Combine(appFolder, "Patcher");
        Directory.CreateDirectory(patcherFolder);
        File.WriteAllText(Path.Combine(appFolder, "Game.exe"), "exe");
        File.WriteAllText(Path.Combine(appFolder, "version.txt"), version + "\n");
        File.WriteAllText(Path.Combine(patcherFolder, "configuration.xml"),
            $"<root><news_url>n</news_url><game_name>{productKey}</game_name><publisher_url>p</publisher_url>" +
            $"<game_url>g</game_url><game_exe>Game.exe</game_exe><product_key>{productKey}</product_key>" +
            $"<reg_path>\\Software\\{productKey}</reg_path><bundleVersion>2</bundleVersion></root>");
        if (dlc != null)
            File.WriteAllLines(DlcFile(productKey), dlc.Select(x => $"{x.Key} {x.Value}"));
        return patcherFolder;
    }

    /// <summary>
    /// Saves the products as the search does, for MainWindowViewModel to load.
    /// </summary>
    public static void SaveProducts(params Product[] products)
    {
        Directory.CreateDirectory(AppSettings.ProductInfoFolder);
        File.WriteAllText(AppSettings.ProductInfoFilePath, JsonConvert.SerializeObject(products));
    }

    /// <summary>
    /// A patch zip whose patch_info.txt lists each file with its SHA-256; wrongHash is listed with
    /// another file's hash, leftOut is listed but not put into the zip.
    /// </summary>
    public string MakePatch(string path, Dictionary<string, string> files, string? wrongHash = null, string? leftOut = null)
    {
        path = Path.Combine(Root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        var patchInfo = new StringBuilder("patch 1\n// made by the tests\n");
        foreach (var (name, text) in files)
        {
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(name == wrongHash ? text + "!" : text)));
            patchInfo.Append($"{hash.ToLowerInvariant()} {name}\n");
            if (name != leftOut)
                Write(zip, name, text);
        }

        Write(zip, "patch_info.txt", patchInfo.ToString());
        return path;
    }

    public async Task StartServer()
    {
        server = UpdateServer.Program.Create(ServerFolder, 0);
        await server.StartAsync();
        Environment.SetEnvironmentVariable("OFFLINEPATCHER_UPDATES_URL", server.Urls.First());
    }

    public async Task StopServer()
    {
        if (server == null)
            return;
        await server.StopAsync();
        await server.DisposeAsync();
        server = null;
    }

    public async ValueTask DisposeAsync()
    {
        await StopServer();
        Directory.SetCurrentDirectory(previousDirectory);
        Environment.SetEnvironmentVariable("HOME", previousHome);
        Directory.Delete(Root, true);
    }

    public static async Task SelectTab(MainWindowViewModel viewModel, Tab tab) =>
        await ((ReactiveCommand<Tab, Unit>)viewModel.SelectTabCommand).Execute(tab);

    private static void Write(ZipArchive zip, string name, string text)
    {
        using var writer = new StreamWriter(zip.CreateEntry(name).Open());
        writer.Write(text);
    }

    private static string ClosedPortUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}";
    }
}

/// <summary>
/// The App started as the desktop does it: a classic lifetime whose main window App creates.
/// </summary>
public sealed class TestApp : IDisposable
{
    public TestApp()
    {
        Application.Current!.OnFrameworkInitializationCompleted();
        Window.Show();
    }

    public Window Window => TestAppBuilder.Lifetime.MainWindow!;

    public void Dispose()
    {
        Window.Close();
    }
}
