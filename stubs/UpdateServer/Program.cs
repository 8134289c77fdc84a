// Stand-in for the vendor's updates server, which can't be reached here. It serves a folder laid out
// as that server is: one sub-folder a product or DLC name holding its patches "{prefix}_{version}.patch"
// (each maybe with a "{patch}.txt" list of installer packages), and Packages/ with the packages.
// GET /links?name=&version=&patcher= answers the URLs of the name's patches newer than version,
// oldest first, one a line; "patcher" is ignored.
using Microsoft.Extensions.FileProviders;

namespace UpdateServer;

public static class Program
{
    public static async Task Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[1], out var port))
        {
            Console.Error.WriteLine("Использование: UpdateServer <папка с обновлениями> <порт>");
            Environment.Exit(2);
            return;
        }

        await Create(args[0], port).RunAsync();
    }

    /// <summary>
    /// The server on 127.0.0.1:port (0 takes a free port; its address is in Urls once started).
    /// </summary>
    public static WebApplication Create(string folder, int port)
    {
        var root = Path.GetFullPath(folder);
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);

        var app = builder.Build();
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(root),
            ServeUnknownFileTypes = true
        });
        app.MapGet("/links", (HttpRequest request, string name, string version) =>
        {
            var address = $"{request.Scheme}://{request.Host}";
            var links = NewerPatches(Path.Combine(root, name), version)
                .Select(file => $"{address}/{Uri.EscapeDataString(name)}/{Uri.EscapeDataString(file)}");
            return Results.Text(string.Join('\n', links));
        });
        return app;
    }

    private static IEnumerable<string> NewerPatches(string folder, string version)
    {
        if (!Directory.Exists(folder))
            return [];

        var current = ParseVersion(version);
        return Directory.GetFiles(folder, "*.patch")
            .Select(Path.GetFileName)
            .Select(file => (file: file!, version: ParseVersion(VersionOf(file!))))
            .Where(patch => Compare(patch.version, current) > 0)
            .OrderBy(patch => patch.version, Comparer<long[]>.Create(Compare))
            .Select(patch => patch.file);
    }

    /// <summary>
    /// "INMA_1.2.patch" gives "1.2": the text after the last '_', without ".patch".
    /// </summary>
    private static string VersionOf(string file)
    {
        var name = Path.GetFileNameWithoutExtension(file);
        return name[(name.LastIndexOf('_') + 1)..];
    }

    private static long[] ParseVersion(string version)
    {
        return version.Split('.').Select(part => long.TryParse(part, out var number) ? number : 0).ToArray();
    }

    private static int Compare(long[] left, long[] right)
    {
        for (var i = 0; i < Math.Max(left.Length, right.Length); i++)
        {
            var result = (i < left.Length ? left[i] : 0).CompareTo(i < right.Length ? right[i] : 0);
            if (result != 0)
                return result;
        }

        return 0;
    }
}
