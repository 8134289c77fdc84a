/*
 * Drives a progress window that either downloads or installs updates for a Product, depending on
 * the ProgressType given at construction. OnLoaded runs the matching routine. On success it sets
 * Result to Completed; any exception is logged and sets Result to Error. Both paths close the
 * window by raising ClosingRequest. Progress is the finished work in completedProgress plus the
 * running item's own progress, and SetProgressValue turns it into a percentage of
 * MaxProgressValue. Download work is counted in bytes, while install work is counted in patch-info
 * lines plus a share for each distribution.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Downloader;
using ICSharpCode.SharpZipLib.Zip;
using OfflinePatcher.Core;
using OfflinePatcher.Installs;
using OfflinePatcher.Model;
using OfflinePatcher.Views;
using ReactiveUI;

namespace OfflinePatcher.ViewModels;

public class ProgressBarWindowViewModel : ViewModelBase
{
    public event EventHandler? ClosingRequest;

    private readonly ProgressType progressType;
    private long progressValue;
    /// <summary>
    /// A starting maximum of 1 keeps the percentage finite if progress is shown before a real
    /// maximum is set.
    /// </summary>
    private long maxProgressValue = 1;
    private string progressText = "Подготовка...";
    private readonly DownloadHelper downloadHelper;
    private readonly Product product;
    /// <summary>
    /// Total work of the items already finished; progress callbacks add the running item's partial
    /// value to it.
    /// </summary>
    private long completedProgress;
    private DownloadHandler downloadHandler;
    /// <summary>
    /// Size of the file being downloaded, taken from the latest progress event and added to
    /// completedProgress when that download ends.
    /// </summary>
    private long currentFileSize;

    public ICommand CloseWindowCommand { get; private set; }
    public ICommand OnLoadedCommand { get; private set; }
    public string Title { get; private set; }

    public long ProgressValue
    {
        get => progressValue;
        set => this.RaiseAndSetIfChanged(ref progressValue, value);
    }

    public long MaxProgressValue
    {
        get => maxProgressValue;
        set => this.RaiseAndSetIfChanged(ref maxProgressValue, value);
    }

    public string ProgressText 
    { 
        get => progressText;
        set => this.RaiseAndSetIfChanged(ref progressText, value);
    }
    /// <summary>
    /// Stays Error unless a run completes or the user confirms cancellation.
    /// </summary>
    public ProgressResult Result { get; private set; } = ProgressResult.Error;

    public ProgressBarWindowViewModel(Product product, ProgressType progressType)
    {
        this.progressType = progressType;
        this.product = product;
        Init();
    }

    private void Init()
    {
        CloseWindowCommand = ReactiveCommand.CreateFromTask(OnClose);
        OnLoadedCommand = ReactiveCommand.CreateFromTask(OnLoaded);

        Title = progressType switch
        {
            ProgressType.Download => "Скачиваем обновление",
            ProgressType.Install => "Устанавливаем обновления",
            _ => string.Empty
        };
    }

    public async Task OnLoaded()
    {
        try
        {
            if (progressType == ProgressType.Download)
            {
                await DownloadUpdates();
            }
            else if (progressType == ProgressType.Install)
            {
                await InstallUpdates();
            }
            Result = ProgressResult.Completed;
            Close();
        }
        catch (Exception e)
        {
            var text = progressType == ProgressType.Download ? "загрузке" : "установке";
            LogHelper.LogError($"Ошибка при {text} обновлений", e);
            Result = ProgressResult.Error;
            Close();
        }
    }

    private async Task InstallUpdates()
    {
        long totalSize = 0;
        var updateEntries = new Dictionary<string, long>();
        // Each update archive is weighted by the lines of its patch_info.txt after the first line,
        // not counting lines that start with //. The split drops empty lines.
        foreach (var filename in product.Updates)
        {
            using var fs = File.OpenRead(filename);
            using var zf = new ZipFile(fs);

            var patchInfo = await Updater.ExtractData(zf, "patch_info.txt");
            var lineCount = 0;
            var lines = patchInfo.Split('\n', StringSplitOptions.RemoveEmptyEntries);

            for (var i = 1; i < lines.Length; i++)
            {
                if(!lines[i].StartsWith("//"))
                    lineCount++;
            }

            // TryAdd keeps the first count if the same file name is listed twice.
            updateEntries.TryAdd(filename, lineCount);
        }

        totalSize = updateEntries.Values.Sum();
        // Each distribution install is worth a tenth of the total patch weight, and at least 1.
        // For patches weighing 30 and 20, the total is 50 and each distribution adds 5, so two
        // distributions give a maximum of 60.
        var smallPartForDistr = Math.Max(totalSize / 10, 1);

        totalSize += product.DistrData.Count * smallPartForDistr;
        MaxProgressValue = totalSize;
        SetProgressValue(0);
        completedProgress = 0;

        foreach (var filename in product.Updates)
        {
            // InstallProgressChanged receives the patch's own progress, which is added to the
            // weight of earlier patches. When the patch returns, its full line weight is added.
            await InstallPatch.DoUpdate(product, filename, InstallProgressChanged);
            completedProgress += updateEntries[filename];
        }
        
        // Distributions install only after every patch. Each is taken from the distribution
        // folder, with its name and arguments split out of the recorded entry.
        foreach (var distrData in product.DistrData)
        {
            var (name, args) = InstallPatchTxt.GetArgs(distrData);
            using var installDriver = new InstallDriver();
            var filePath = Path.Combine(AppSettings.DistrFolderPath, name);
            await installDriver.DoUpdate(filePath, args);
            
            completedProgress += smallPartForDistr;
            SetProgressValue(completedProgress);
        }
    }
    private async Task DownloadUpdates()
    {
        //create directories if not exist
        if (!Directory.Exists(AppSettings.UpdatesFolderPath))
            Directory.CreateDirectory(AppSettings.UpdatesFolderPath);
        if(!Directory.Exists(AppSettings.DistrFolderPath))
            Directory.CreateDirectory(AppSettings.DistrFolderPath);

        var versionUpdates = new HashSet<string>();
        var distinctFullUpdates = new Dictionary<string, string>();
        var distinctDistrs = new HashSet<string>();
        var distinctDistrNames = new HashSet<string>();

        //get updates
        var availFullUpdates = new HashSet<string>();
        var availVersionUpdates = new HashSet<string>();
        var fullRequestNames = new List<string>();
        var fullRequestVersions = new List<string>();

        // Full requests pair each DLC key and the product key with version 0. The links they
        // return are the patch files that get downloaded.
        foreach (var (dlcKey, _) in product.DLC)
        {
            fullRequestNames.Add(dlcKey);
            fullRequestVersions.Add("0");
        }

        fullRequestNames.Add(product.ProductKey);
        fullRequestVersions.Add("0");

        // Version requests pair the same keys with their installed versions, DLC first and the
        // product last. Their links are used only to look up distribution lists.
        var versionRequestNames = product.DLC.Keys.Concat([product.ProductKey]).ToList();
        var versionRequestVersions = product.DLC.Values.Concat([product.Version]).ToList();

        for (var i = 0; i < fullRequestNames.Count; i++)
        {
            var updates = await NetworkManager.GetPatchLinks(fullRequestNames[i], fullRequestVersions[i], product.Configuration.PatcherVersion);
            foreach (var update in updates)
                availFullUpdates.Add(update);
        }

        for (var i = 0; i < versionRequestNames.Count; i++)
        {
            var updates = await NetworkManager.GetPatchLinks(versionRequestNames[i], versionRequestVersions[i], product.Configuration.PatcherVersion);
            foreach (var update in updates)
                availVersionUpdates.Add(update);
        }

        foreach (var availFullUpdate in availFullUpdates)
        {
            var (url, fileName) = await NetworkManager.GetRealDownloadUrlAndFileName(availFullUpdate, ".patch");
            // Add throws if two links resolve to the same real url, and that aborts the whole
            // download.
            distinctFullUpdates.Add(url, fileName);
        }

        foreach (var update in availVersionUpdates)
            versionUpdates.Add(update);

        //get data for remotes
        foreach (var update in versionUpdates)
        {
            var distrUrl = $"{update}.txt";
            // Any status other than NotFound counts as present, including other errors, so the
            // download below is attempted.
            if (await NetworkManager.RemoteUrlExists(distrUrl) != System.Net.HttpStatusCode.NotFound)
            {
                var filename = await DownloadHelper.DownloadUpdateFile(distrUrl);
                var downloadPath = Path.Combine(AppSettings.UpdatesFolderPath, filename);
                // The text file is parsed into distribution entries and then deleted after
                // unlocking, so only its entries are kept.
                var distrList = await InstallPatchTxt.DoUpdate(downloadPath);

                if (File.Exists(downloadPath))
                {
                    await FileUtil.UnlockFile(downloadPath);
                    File.Delete(downloadPath);
                }

                foreach (var distr in distrList)
                    distinctDistrs.Add(distr);
            }
        }

        //defining what we downloaded
        var fullUpdatesToRemove = new HashSet<string>();
        foreach (var fullUpdate in distinctFullUpdates)
        {
            var patchFilePath = Path.Combine(AppSettings.UpdatesFolderPath, fullUpdate.Value);
            // A patch is skipped only when its file exists and its full path matches a path
            // already in product.Updates; either condition alone is not enough.
            var patchIsRecorded = product.Updates.Select(Path.GetFullPath).Contains(patchFilePath);
            if(File.Exists(patchFilePath) && patchIsRecorded)
                fullUpdatesToRemove.Add(fullUpdate.Key);
        }

        foreach (var fullRemoveUpdate in fullUpdatesToRemove)
            distinctFullUpdates.Remove(fullRemoveUpdate);

        var distrHashRemove = new HashSet<string>();
        foreach (var distr in distinctDistrs)
        {
            var fileName = InstallPatchTxt.GetArgs(distr).name;
            var filePathDistr = Path.Combine(AppSettings.DistrFolderPath, fileName);
            // Distributions follow the same rule, but match the whole recorded entry rather than
            // just its file name.
            var distrIsRecorded = product.DistrData.Contains(distr);
            if (File.Exists(filePathDistr) && distrIsRecorded)
                distrHashRemove.Add(distr);
        }

        foreach (var removeDistr in distrHashRemove)
            distinctDistrs.Remove(removeDistr);

        // Several entries can name the same distribution file, and the set downloads each name
        // once.
        foreach (var distr in distinctDistrs)
            distinctDistrNames.Add(InstallPatchTxt.GetArgs(distr).name);

        //downloading process
        var patchDownloads = new Dictionary<string, string>();

        var urlListToCountSize = new HashSet<string>();
        foreach (var key in distinctFullUpdates.Keys)
        {
            urlListToCountSize.Add(key);
        }

        var (allSize, _) = 
            await DownloadHelper.GetAllDownloadsSize(urlListToCountSize, distinctDistrNames);

        // The space check runs against the updates folder only, before any byte is fetched.
        if (!DriveManager.IsSpaceDriveAvailable(allSize, AppSettings.UpdatesFolderPath))
            throw new Exception("Недостаточно места!");

        //set new max progressbar to 100%
        MaxProgressValue = allSize;
        SetProgressValue(0);
        completedProgress = 0;

        downloadHandler = new DownloadHandler();
        // Every download reports through this one handler, which updates currentFileSize and the
        // bar.
        downloadHandler.GetDownloadService().DownloadProgressChanged += DownloadServiceOnDownloadProgressChanged;

        //download patches
        var patcherAppFolder = $"{Directory.GetParent(Environment.ProcessPath).FullName}{Path.DirectorySeparatorChar}";
        var patchFolder = AppSettings.UpdatesFolderPath;
        foreach (var fullUpdate in distinctFullUpdates)
        {
            LogHelper.LogInfo($"Начало скачивания патча {fullUpdate.Key}");

            var pathWithName = Path.Combine(patchFolder, fullUpdate.Value);
            if (!await downloadHandler.StartDownload(fullUpdate.Key, pathWithName))
                throw new Exception($"Ошибка при скачивании патча {fullUpdate.Key}");

            // The finished file's size comes from its last progress event.
            completedProgress += currentFileSize;
            SetProgressValue(completedProgress);

            // Patches stored under the patcher's own folder are recorded relative to it, by
            // cutting that folder prefix from the path.
            patchDownloads.Add(fullUpdate.Key, pathWithName.Replace(patcherAppFolder, ""));

            LogHelper.LogInfo($"Патч {fullUpdate.Key} успешно загружен по пути {pathWithName}");
        }

        //download distr
        var distrFolder = AppSettings.DistrFolderPath;
        foreach (var distrUpdate in distinctDistrNames)
        {
            LogHelper.LogInfo($"Начало скачивания дистрибутива {distrUpdate}");
            var distrUrl = DownloadHelper.GetDistrUrl(distrUpdate);

            // The local file name comes from the server for the distribution url, not from the
            // distribution entry.
            var name = await NetworkManager.GetFileName(distrUrl);
            var pathWithName = Path.Combine(distrFolder, name);
            if (!await downloadHandler.StartDownload(distrUrl, pathWithName))
                throw new Exception($"Ошибка при скачивании дистрибутива {distrUrl}");

            completedProgress += currentFileSize;
            SetProgressValue(completedProgress);
            LogHelper.LogInfo($"Дистрибутив {distrUpdate} успешно загружен по пути {pathWithName}");
        }

        //add to product patch and distr
        foreach (var distrUpdate in distinctDistrs)
            product.DistrData.Add(distrUpdate);

        foreach (var fullUpdate in distinctFullUpdates)
        {
            if (patchDownloads.TryGetValue(fullUpdate.Key, out var path))
                product.Updates.Add(path);
        }
    }

    private void DownloadServiceOnDownloadProgressChanged(object? sender, DownloadProgressChangedEventArgs e)
    {
        currentFileSize = e.TotalBytesToReceive;
        // ReceivedBytesSize counts only the current file, so it is added to the bytes of the files
        // already finished.
        SetProgressValue(completedProgress + e.ReceivedBytesSize);
    }

    private void InstallProgressChanged(long currentProgress)
    {
        SetProgressValue(completedProgress + currentProgress);
    }

    private void SetProgressValue(long newValue)
    {
        ProgressValue = newValue;

        // With a maximum of 60 and a value of 45, the ratio is 75 and the text reads "75 %". N0
        // also adds group separators for the current culture.
        var result = (double)ProgressValue / MaxProgressValue * 100.0;
        var displayValue = $"{Math.Round(result):N0}";
        ProgressText = $"{displayValue} %";
    }

    private async Task OnClose()
    {
        // Stays Cancel for any other progress type, so nothing closes.
        var messageBoxResult = MessageBoxResult.Cancel;
        if(progressType == ProgressType.Download)
            messageBoxResult = await MessageBoxWindow.ShowCancelDownloadWindow();
        else if(progressType == ProgressType.Install)
            messageBoxResult = await MessageBoxWindow.ShowCancelInstallWindow();

        // Only an explicit Yes stops the window; any other answer leaves the work running.
        if (messageBoxResult == MessageBoxResult.Yes)
        {
            Result = ProgressResult.Cancelled;
            Close();
        }
    }

    private void Close()
    {
        // The closing request is raised before the download handler is disposed. The handler is
        // null until a download run creates it, hence the null check.
        ClosingRequest?.Invoke(this, null);
        downloadHandler?.Dispose();
    }
}
