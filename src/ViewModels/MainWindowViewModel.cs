/*
 * Drives the main window's search, download and install tabs for locally installed products that
 * ship a patcher. A product list is loaded from a JSON file at startup, rebuilt by scanning
 * Program Files on search, and saved back after each update check, download or install. Selecting
 * a tab resets per-product statuses. The Download tab then queries the network for patch
 * manifests, and the Install tab derives statuses from files on disk. One product-button event
 * routes to download or install depending on the current tab, and bound boolean properties choose
 * which panel the view shows.
 */
namespace OfflinePatcher.ViewModels;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Controls;
using Core;
using Installs;
using Model;
using Newtonsoft.Json;
using ReactiveUI;
using Views;

public class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Backing field for ProductList, which is replaced with a new collection whenever _productList
    /// is rebuilt rather than edited in place.
    /// </summary>
    private ObservableCollection<Product> _productObservableCollection;
    private bool _searchPanelIsVisible;
    private bool _searchStartPanelIsVisible;
    private bool _searchProgressPanelIsVisible;
    private bool _searchNotFoundPanelIsVisible;
    private bool _searchProductPanelIsVisible;
    private bool _downloadPanelIsVisible;
    private bool _noProductFound;
    private bool _downloadInProgressPanelIsVisible;
    private bool _noInternetPanelIsVisible;
    private bool _downloadInfoPanelIsVisible;
    private bool _installPanelIsVisible;
    /// <summary>
    /// Tab last chosen through SelectTab; the button handler and GetProductVersion read it to
    /// decide what to do.
    /// </summary>
    private Tab _currentTab;
    /// <summary>
    /// Working list that every method reads and mutates; ProductList is a bound copy made from it,
    /// so reassigning this field must be followed by reassigning ProductList.
    /// </summary>
    private IList<Product> _productList;
    /// <summary>
    /// Result of the last connectivity check made when the Download tab was selected.
    /// </summary>
    private bool _internetExists;
    /// <summary>
    /// Set only around a download in the button handler, so a second click during a download is
    /// ignored.
    /// </summary>
    private bool _downloadInProgress;
    private string _actionButtonText = string.Empty;
    private bool _actionButtonIsEnabled = true;
    private bool _installNoProductPanelIsVisible = true;

    /// <summary>
    /// The search tab is selected without awaiting, so the constructor returns before the tab's
    /// visual state is set; exceptions inside are handled by SelectTab's own catch.
    /// </summary>
    public MainWindowViewModel()
    {
        SearchProductCommand = ReactiveCommand.CreateFromTask(SearchProduct);
        CloseWindowCommand = ReactiveCommand.CreateFromTask<Window>(Close);
        SelectTabCommand = ReactiveCommand.CreateFromTask<Tab>(SelectTab);

        TabItems = new ObservableCollection<TabItem>(TabItem.DefaultTabs);

        _productList = LoadProducts();
        ProductList = new ObservableCollection<Product>(_productList);

        // The event is raised through the Product type, so this one handler serves every product's
        // button; the sender tells which product was clicked.
        Product.ProductActionButtonClicked += ProductActionButtonClickedHandler;

        _ = SelectTab(Tab.Search).ConfigureAwait(false);
    }

    /// <summary>
    /// async void because it is an event handler, which is why DownloadUpdate and InstallUpdate
    /// catch and report their own exceptions.
    /// </summary>
    private async void ProductActionButtonClickedHandler(object? sender, EventArgs e)
    {
        // Only downloads set the flag, so installs are not blocked by it.
        if (_downloadInProgress)
        {
            return;
        }

        if (sender is Product product)
        {
            // The same button means download on the Download tab and install on the Install tab; a
            // click on any other tab, or on a product not ready for that action, does nothing.
            if (_currentTab is Tab.Download && product.CanBeDownloaded)
            {
                _downloadInProgress = true;
                await DownloadUpdate(product);
                _downloadInProgress = false;
            }
            else if (_currentTab is Tab.Install && product.CanBeInstalled)
            {
                await InstallUpdate(product);
            }
        }
    }

    private async Task Close(Window? window)
    {
        // The window closes only after the user confirms; a null window leaves nothing to close.
        var closeResult = await MessageBoxWindow.ShowCloseAppWindow();
        if (closeResult == MessageBoxResult.Yes)
        {
            window?.Close();
        }
    }

    private async Task SearchProduct()
    {
        // Asks before a rescan only when a saved list exists and is non-empty, since the rescan
        // replaces it.
        if (AppSettings.ProductInfoFileExists && _productList.Count > 0)
        {
            var result = await MessageBoxWindow.ShowConfirmNewSearchWindow();
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
        }

        await GetProductVersion();
    }

    private async Task SelectTab(Tab tab)
    {
        try
        {
            // Set first so GetProductVersion and the button handler see the new tab even if later
            // steps throw.
            _currentTab = tab;

            // Clears statuses from the previous tab; SetVisualStyles recomputes them for Download
            // or Install, while Search leaves them at None.
            foreach (var product in _productList)
            {
                product.UpdateStatus = UpdateStatus.None;
                product.InstallStatus = InstallStatus.None;
            }

            SearchPanelIsVisible = tab == Tab.Search;

            DownloadPanelIsVisible = tab == Tab.Download;
            InstallPanelIsVisible = tab == Tab.Install;

            foreach (var tabItem in TabItems)
            {
                if (tabItem.Tab == tab)
                {
                    tabItem.SelectTab();
                }
                else
                {
                    tabItem.UnselectTab();
                }
            }

            // Exceptions from network checks or file access on the Download tab land in the catch
            // below.
            await SetVisualStyles(tab);
        }
        catch (Exception ex)
        {
            LogHelper.LogError($"Ошибка при переключении на вкладку {tab}", ex);
            await MessageBoxWindow.ShowErrorOccurredWindow();
        }
    }

    /// <summary>
    /// Checks products one after another, each needing several awaited network calls, then saves
    /// the new statuses and trimmed update lists.
    /// </summary>
    private async Task CheckForUpdates()
    {
        foreach (var product in _productList)
        {
            var hasUpdate = await CheckProductUpdates(product);
            if (hasUpdate)
            {
                product.UpdateStatus = UpdateStatus.HasUpdate;
                product.IsLastVersion = false;
            }
            else if (product.Updates.Count > 0)
            {
                // Reached when nothing new is offered but downloaded files remain;
                // CheckProductUpdates has already dropped entries whose files are gone whenever
                // the server offered newer patches.
                product.UpdateStatus = UpdateStatus.UpdateDownloaded;
            }
            else
            {
                product.UpdateStatus = UpdateStatus.LastUpdate;
                product.IsLastVersion = true;
            }
        }

        await SaveProductInfoToFile();
    }

    private void UpdateInstallStatuses()
    {
        // Checks run in this order and the first match wins: missing executable, downloaded
        // updates, a past install, latest version, else not downloaded. For example, a product
        // with a pending download and WasInstalled true shows Downloaded.
        foreach (var product in _productList)
        {
            if (!File.Exists(product.PathToExe))
            {
                product.InstallStatus = InstallStatus.IsMissing;
                continue;
            }

            if (product.Updates.Count > 0)
            {
                product.InstallStatus = InstallStatus.Downloaded;
                continue;
            }

            if (product.WasInstalled)
            {
                product.InstallStatus = InstallStatus.Installed;
                continue;
            }

            if (product.IsLastVersion)
            {
                product.InstallStatus = InstallStatus.LastVersion;
                continue;
            }

            product.InstallStatus = InstallStatus.NotDownloaded;
        }
    }

    /// <summary>
    /// Returns true when the server offers a patch file or distribution line not already recorded
    /// for the product. When newer patches exist it also prunes Updates and DistrData entries whose
    /// files are no longer on disk.
    /// </summary>
    private async Task<bool> CheckProductUpdates(Product product)
    {
        // download manifest files from network
        var availFullUpdates = new Dictionary<string, string>(); // url and fileName
        var availVersionUpdates = new HashSet<string>();
        var availDistrs = new List<string>();

        // Full requests ask for each DLC and the product from version "0", listing every published
        // patch; version requests below ask from the current versions, listing only newer ones.
        var fullRequestNames = new List<string>();
        var fullRequestVersions = new List<string>();
        foreach (var dlc in product.DLC)
        {
            fullRequestNames.Add(dlc.Key);
            fullRequestVersions.Add("0");
        }

        fullRequestNames.Add(product.ProductKey);
        fullRequestVersions.Add("0");

        // Names and versions are paired by index, DLC entries first and the product last, e.g. one
        // DLC gives names [dlc, product] and versions [dlcVersion, product.Version].
        var versionRequestNames = product.DLC.Keys.Concat([product.ProductKey]).ToList();
        var versionRequestVersions = product.DLC.Values.Concat([product.Version]).ToList();
        for (var i = 0; i < versionRequestNames.Count; i++)
        {
            var links = await NetworkManager.GetPatchLinks(
                versionRequestNames[i],
                versionRequestVersions[i],
                product.Configuration.PatcherVersion
            );
            foreach (var link in links)
            {
                availVersionUpdates.Add(link);
            }
        }

        // No newer patch for any component means nothing to fetch, so the full listing and the
        // pruning below are skipped.
        if (availVersionUpdates.Count == 0)
        {
            return false;
        }

        for (var i = 0; i < fullRequestNames.Count; i++)
        {
            var links = await NetworkManager.GetPatchLinks(
                fullRequestNames[i],
                fullRequestVersions[i],
                product.Configuration.PatcherVersion
            );
            foreach (var link in links)
            {
                // The file name is kept because downloaded updates are stored as local paths and
                // are matched by name, not by URL.
                var fileName = await NetworkManager.GetFileName(link);
                // The same link may come back for two requested names; it is kept once.
                availFullUpdates.TryAdd(link, fileName);
            }
        }

        foreach (var link in availVersionUpdates)
        {
            // Each newer patch may have a companion text file at the same URL plus ".txt" listing
            // distribution entries.
            var distrUrl = link + ".txt";
            var distrUrlStatus = await NetworkManager.RemoteUrlExists(distrUrl);
            // Any status other than NotFound, including other error codes, leads to a download
            // attempt.
            if (distrUrlStatus != HttpStatusCode.NotFound)
            {
                var result = await DownloadHelper.DownloadUpdateFile(distrUrl);
                var downloadPath = Path.Combine(AppSettings.UpdatesFolderPath, result);
                var distrList = await InstallPatchTxt.DoUpdate(downloadPath);

                // The text file is needed only long enough to parse, so it is unlocked and removed
                // from the updates folder.
                if (File.Exists(downloadPath))
                {
                    await FileUtil.UnlockFile(downloadPath);
                    File.Delete(downloadPath);
                }

                availDistrs.AddRange(distrList);
            }
        }

        // Walks backwards so RemoveAt does not shift entries not yet visited. A missing file drops
        // its entry; a file on disk cancels the offered full update with the same name, e.g.
        // offered {A: a.zip, B: b.zip} with a.zip on disk leaves only B, so the method returns
        // true.
        for (var i = product.Updates.Count - 1; i >= 0; i--)
        {
            var downloadedUpdate = product.Updates[i];
            var downloadedFileName = Path.GetFileName(downloadedUpdate);
            if (!File.Exists(downloadedUpdate))
            {
                product.Updates.RemoveAt(i);
                continue;
            }

            var foundFullUpdateRecord = availFullUpdates.FirstOrDefault(x => x.Value == downloadedFileName).Key;
            if (foundFullUpdateRecord != null)
            {
                availFullUpdates.Remove(foundFullUpdateRecord);
            }
        }

        // Same pruning for distribution lines, keyed by the name parsed from each line.
        // List.Remove drops one occurrence, so a line offered twice is cleared only by two stored
        // copies.
        for (var i = product.DistrData.Count - 1; i >= 0; i--)
        {
            var downloadedDistr = product.DistrData[i];
            var downloadedDistrName = InstallPatchTxt.GetArgs(downloadedDistr).name;
            var distrPath = Path.Combine(AppSettings.DistrFolderPath, downloadedDistrName);
            if (!File.Exists(distrPath))
            {
                product.DistrData.RemoveAt(i);
                continue;
            }

            var foundDistr = availDistrs.FirstOrDefault(x => x == downloadedDistr);
            if (foundDistr != null)
            {
                availDistrs.Remove(foundDistr);
            }
        }

        // Anything left in either collection is offered but not yet downloaded.
        return availFullUpdates.Count > 0 || availDistrs.Count > 0;
    }

    private async Task SetVisualStyles(Tab tab)
    {
        // Shows only the progress panel while the connectivity check and update queries run.
        if (tab == Tab.Download)
        {
            NoInternetPanelIsVisible = false;
            DownloadInfoPanelIsVisible = false;
            DownloadInProgressPanelIsVisible = true;

            _internetExists = await NetworkManager.IsInternetExist();

            if (_internetExists)
            {
                // The finally hides the progress panel even when CheckForUpdates throws; the
                // exception still reaches the caller and the info panel stays hidden.
                try
                {
                    await CheckForUpdates();
                    DownloadInfoPanelIsVisible = true;
                }
                finally
                {
                    DownloadInProgressPanelIsVisible = false;
                }
            }
            else
            {
                DownloadInProgressPanelIsVisible = false;
                NoInternetPanelIsVisible = true;
            }
        }

        if (tab == Tab.Install)
        {
            UpdateInstallStatuses();
        }

        // Runs after the tab's data is prepared so the panel choice reflects the current list.
        SetPanelsVisibility(tab);
    }

    private void SetPanelsVisibility(Tab tab)
    {
        // Search shows the start panel for an empty list and the product panel otherwise, clearing
        // the progress and not-found panels; other tabs only set NoProductFound, true when no
        // saved file exists or the list is empty.
        switch (tab)
        {
            case Tab.Search:
                SearchStartPanelIsVisible = _productList.Count == 0;
                SearchProductPanelIsVisible = _productList.Count != 0;
                SearchProgressPanelIsVisible = false;
                SearchNotFoundPanelIsVisible = false;
                break;
            default:
                NoProductFound = !AppSettings.ProductInfoFileExists || _productList.Count == 0;
                break;
        }
    }

    /// <summary>
    /// Rescans installed products, replacing both the in-memory list and the saved file; errors are
    /// logged and reported rather than thrown.
    /// </summary>
    private async Task GetProductVersion()
    {
        try
        {
            SearchStartPanelIsVisible = false;
            SearchProductPanelIsVisible = false;
            SearchProgressPanelIsVisible = true;

            _productList = GetProducts();

            // Reassigned right away so the view binds to the newly found products.
            ProductList = new ObservableCollection<Product>(_productList);

            // Keeps the progress panel visible for at least 300 ms.
            await Task.Delay(300);

            await SaveProductInfoToFile();

            SearchProgressPanelIsVisible = false;

            if (_productList.Count == 0)
            {
                // The notice stays up for 5000 ms; SetVisualStyles then runs SetPanelsVisibility,
                // which on the Search tab hides it again.
                SearchNotFoundPanelIsVisible = true;
                await Task.Delay(5000);
            }

            await SetVisualStyles(_currentTab);
        }
        catch (Exception ex)
        {
            LogHelper.LogError("Ошибка при получении списка продуктов", ex);
            await MessageBoxWindow.ShowErrorOccurredWindow();
        }
    }

    private async Task SaveProductInfoToFile()
    {
        // Serializes the whole _productList and overwrites the file, so every caller saves all
        // products, not only the changed one.
        if (!Directory.Exists(AppSettings.ProductInfoFolder))
        {
            Directory.CreateDirectory(AppSettings.ProductInfoFolder);
        }

        var jsonObj = JsonConvert.SerializeObject(_productList);
        // Collapses each run of four backslashes to two, repeating until none remain, so a run of
        // eight becomes two after two passes.
        while (jsonObj.Contains("\\\\\\\\"))
            jsonObj = jsonObj.Replace("\\\\\\\\", "\\\\");

        await File.WriteAllTextAsync(AppSettings.ProductInfoFilePath, jsonObj, Encoding.UTF8);
    }

    private async Task DownloadUpdate(Product productToDownload)
    {
        try
        {
            // Cancelled returns without a message or save; Completed marks the product downloaded
            // and saves; any other result shows an error.
            var progressResult = await ProgressBarWindow.ShowDownloadProgressWindow(productToDownload);

            if (progressResult == ProgressResult.Cancelled)
            {
                return;
            }

            if (progressResult == ProgressResult.Completed)
            {
                productToDownload.UpdateStatus = UpdateStatus.UpdateDownloaded;

                await SaveProductInfoToFile();

                await MessageBoxWindow.ShowDownloadResultWindow(productToDownload.Title);
            }
            else
            {
                await MessageBoxWindow.ShowErrorOccurredWindow();
                LogHelper.LogError("Скачивание обновлений не завершилось успешно");
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogError("Ошибка при скачивании обновлений", ex);
            await MessageBoxWindow.ShowErrorOccurredWindow();
        }
    }

    private async Task InstallUpdate(Product productToInstall)
    {
        try
        {
            // On Completed the version info is refreshed, the status set, optional cleanup run,
            // then the lists cleared and the state saved.
            var progressResult = await ProgressBarWindow.ShowInstallProgressWindow(productToInstall);

            if (progressResult == ProgressResult.Cancelled)
            {
                return;
            }

            if (progressResult == ProgressResult.Completed)
            {
                productToInstall.UpdateVersionInfo();

                productToInstall.InstallStatus = InstallStatus.Installed;

                var messageResult = await MessageBoxWindow.ShowInstallResultWindow(productToInstall.Title);
                if (messageResult == MessageBoxResult.Yes)
                {
                    // Must run before Updates and DistrData are cleared below, because it reads
                    // those lists to know which files to delete.
                    await DeleteUnusedFiles([productToInstall]);
                }

                // Once cleared, the next CheckProductUpdates no longer counts these files as
                // downloaded, and UpdateInstallStatuses falls through to the WasInstalled check.
                productToInstall.Updates.Clear();
                productToInstall.DistrData.Clear();

                productToInstall.WasInstalled = true;

                await SaveProductInfoToFile();
            }
            else
            {
                LogHelper.LogError("Установка обновлений не завершилась успешно");
                await MessageBoxWindow.ShowErrorOccurredWindow();
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogError("Ошибка при установке обновлений", ex);
            await MessageBoxWindow.ShowErrorOccurredWindow();
        }
    }

    /// <summary>
    /// Deletes patch and distribution files of the given products that no other product in
    /// _productList still lists, so a shared file stays on disk.
    /// </summary>
    private async Task DeleteUnusedFiles(List<Product> products)
    {
        try
        {
            var filesToDelete = new HashSet<string>();
            var otherProducts = _productList.Except(products).ToList();

            foreach (var product in products)
            {
                foreach (var patch in product.Updates)
                {
                    // A patch counts as shared only when another product stores the identical path
                    // string.
                    var relatedProduct = otherProducts.Where(x => x.Updates.Contains(patch)).FirstOrDefault();
                    if (relatedProduct == null)
                    {
                        filesToDelete.Add(Path.GetFullPath(patch));
                    }
                }

                foreach (var distrLine in product.DistrData)
                {
                    // Distribution files are compared by the name parsed from each line, and both
                    // loops stop at the first match.
                    var distrName = InstallPatchTxt.GetArgs(distrLine).name;
                    var distrIsUsed = false;

                    foreach (var otherProduct in otherProducts)
                    {
                        foreach (var otherDistrLine in otherProduct.DistrData)
                        {
                            if (InstallPatchTxt.GetArgs(otherDistrLine).name == distrName)
                            {
                                distrIsUsed = true;
                                break;
                            }
                        }

                        if (distrIsUsed)
                        {
                            break;
                        }
                    }

                    if (!distrIsUsed)
                    {
                        // Distribution files live in the shared distribution folder under that
                        // name.
                        filesToDelete.Add(Path.Combine(AppSettings.DistrFolderPath, distrName));
                    }
                }
            }

            // A file that cannot be unlocked or deleted is skipped so the rest are still
            // attempted; the HashSet means each path is tried once.
            foreach (var file in filesToDelete)
            {
                try
                {
                    await FileUtil.UnlockFile(file);
                    File.Delete(file);
                    continue;
                }
                catch
                {
                    continue;
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogError("Ошибка при удалении файлов после обновления", ex);
        }
    }

    /// <summary>
    /// Each folder that cannot become a Product is logged and left out, so one bad folder does not
    /// stop the scan.
    /// </summary>
    private List<Product> GetProducts()
    {
        var paths = FindPatcherPaths();
        var productList = new List<Product>();

        foreach (var path in paths)
        {
            try
            {
                var product = new Product(path);
                productList.Add(product);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Не удалось добавить продукт", ex);
            }
        }

        return productList;
    }

    /// <summary>
    /// Looks under both Program Files roots for two vendor folders, four candidate folders in all,
    /// searches each recursively for the patcher executable, and returns the folders that contain
    /// it.
    /// </summary>
    private string[] FindPatcherPaths()
    {
        var patcherPaths = new List<string>();
        var programFilesPaths = new[]
        {
            Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)),
            Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86))
        };

        string[] companyNames = ["AlmeRio", "IxraNor"];
        var companyFolderPaths = programFilesPaths
            .SelectMany(programFilesPath =>
                companyNames.Select(companyName =>
                    Path.Combine(programFilesPath, companyName)));

        foreach (var companyFolderPath in companyFolderPaths)
        {
            if (Directory.Exists(companyFolderPath))
            {
                patcherPaths.AddRange(Directory.GetFiles(companyFolderPath, "IxranorPatcher.exe", SearchOption.AllDirectories));
            }
        }

        // Each path comes from a file found inside an existing folder, so it always has a parent.
        return patcherPaths.Select(x => Directory.GetParent(x)!.FullName).ToArray();
    }

    /// <summary>
    /// Static and synchronous because the constructor calls it; a missing file, unreadable JSON or
    /// null result all give an empty list, the last two after logging.
    /// </summary>
    private static IList<Product> LoadProducts()
    {
        if (!AppSettings.ProductInfoFileExists)
        {
            return Array.Empty<Product>();
        }

        try
        {
            var jsonString = File.ReadAllText(AppSettings.ProductInfoFilePath, Encoding.UTF8);
            // A JSON "null" deserializes to null; throwing sends it through the logged error path
            // below.
            return JsonConvert.DeserializeObject<List<Product>>(jsonString) ??
                throw new Exception($"Can not deserialize json to type `{typeof(List<Product>)}`:\n{jsonString}");
        }
        catch (Exception ex)
        {
            LogHelper.LogError(ex);
            return Array.Empty<Product>();
        }
    }

    public ICommand SearchProductCommand { get; }
    public ICommand CloseWindowCommand { get; }
    public ICommand SelectTabCommand { get; }

    /// <summary>
    /// Each visibility setter uses RaiseAndSetIfChanged, which notifies the view only when the
    /// value actually changes.
    /// </summary>
    public bool SearchPanelIsVisible
    {
        get => _searchPanelIsVisible;
        set => this.RaiseAndSetIfChanged(ref _searchPanelIsVisible, value);
    }

    public bool SearchStartPanelIsVisible
    {
        get => _searchStartPanelIsVisible;
        set => this.RaiseAndSetIfChanged(ref _searchStartPanelIsVisible, value);
    }

    public bool SearchProgressPanelIsVisible
    {
        get => _searchProgressPanelIsVisible;
        set => this.RaiseAndSetIfChanged(ref _searchProgressPanelIsVisible, value);
    }

    public bool SearchNotFoundPanelIsVisible
    {
        get => _searchNotFoundPanelIsVisible;
        set => this.RaiseAndSetIfChanged(ref _searchNotFoundPanelIsVisible, value);
    }

    public bool SearchProductPanelIsVisible
    {
        get => _searchProductPanelIsVisible;
        set => this.RaiseAndSetIfChanged(ref _searchProductPanelIsVisible, value);
    }

    public bool DownloadPanelIsVisible
    {
        get => _downloadPanelIsVisible;
        set => this.RaiseAndSetIfChanged(ref _downloadPanelIsVisible, value);
    }

    public bool NoProductFound
    {
        get => _noProductFound;
        set => this.RaiseAndSetIfChanged(ref _noProductFound, value);
    }

    public bool DownloadInProgressPanelIsVisible
    {
        get => _downloadInProgressPanelIsVisible;
        set => this.RaiseAndSetIfChanged(ref _downloadInProgressPanelIsVisible, value);
    }

    public bool NoInternetPanelIsVisible
    {
        get => _noInternetPanelIsVisible;
        set => this.RaiseAndSetIfChanged(ref _noInternetPanelIsVisible, value);
    }

    public bool DownloadInfoPanelIsVisible
    {
        get => _downloadInfoPanelIsVisible;
        set => this.RaiseAndSetIfChanged(ref _downloadInfoPanelIsVisible, value);
    }

    public bool InstallPanelIsVisible
    {
        get => _installPanelIsVisible;
        set => this.RaiseAndSetIfChanged(ref _installPanelIsVisible, value);
    }

    public ObservableCollection<TabItem> TabItems { get; set; }

    /// <summary>
    /// Replaced as a whole by the constructor and GetProductVersion; each new collection is a
    /// snapshot of _productList at that moment.
    /// </summary>
    public ObservableCollection<Product> ProductList
    {
        get => _productObservableCollection;
        set => this.RaiseAndSetIfChanged(ref _productObservableCollection, value);
    }
}
