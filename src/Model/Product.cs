/*
 * View model for one installed product. The path constructor reads configuration.xml from a
 * patcher folder, checks that the product code is known and the executable exists, then loads the
 * installed version and add-on versions. Setting UpdateStatus or InstallStatus recomputes the
 * status text, success icon, button visibility and text colour. The action button raises one
 * static event shared by all products, and JsonIgnore keeps display state out of serialization.
 */
using Avalonia;
using Avalonia.Media;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Newtonsoft.Json;

using OfflinePatcher.Core;

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;

namespace OfflinePatcher.Model
{
    public partial class Product : ObservableObject
    {
        private string version;
        private UpdateStatus updateStatus;
        private InstallStatus installStatus;

        /// <summary>
        /// Sets only the command and the default grey colour; identity, configuration and versions
        /// stay unset until assigned.
        /// </summary>
        public Product()
        {
            Init();
        }

        /// <summary>
        /// Создается через загрузчик xml, передавая папку со структурой Patcher.
        /// </summary>
        /// <param name="patcherFolder">Whole Patcher folder</param>
        public Product(string patcherFolder)
        {
            Configuration = new Configuration(Path.Combine(patcherFolder, "configuration.xml"));
            // The app folder is the patcher folder's parent, so C:\Apps\Game\Patcher gives
            // C:\Apps\Game, and the executable path is resolved against it.
            AppFolder = Directory.GetParent(patcherFolder).FullName;
            ProductKey = Configuration.ProductKey;

            // The lookup is exact and case-sensitive, and an unknown code aborts construction.
            if (!AppSettings.ProductTitles.ContainsKey(ProductKey))
            {
                throw new Exception($"Неизвестный код продукта {ProductKey}");
            }

            Title = AppSettings.ProductTitles[ProductKey];

            // PathToExe is built from AppFolder and Configuration, so this check must come after
            // both are assigned.
            if (!File.Exists(PathToExe))
            {
                throw new FileNotFoundException($"Исполняемый файл продукта {ProductKey} не найден по пути {PathToExe}.");
            }

            UpdateVersionInfo();
            Init();
        }

        public string ProductKey { get; set; }
        public string Title { get; set; }
        public string AppFolder { get; set; }

        public string Version
        {
            get => version; set
            {
                // Keeps the shown text in step: version 2.1 displays as "Версия 2.1". Only
                // DisplayedVersion raises a change notification.
                version = value;
                DisplayedVersion = "Версия " + version;
            }
        }

        public Configuration Configuration { get; set; }
        /// <summary>
        /// Keys are add-on names as stored, possibly with an _A marker, mapped to their version
        /// strings. UpdateVersionInfo replaces the whole map.
        /// </summary>
        public Dictionary<string, string> DLC { get; set; }
        public bool IsLastVersion { get; set; }

        [JsonIgnore]
        public string PathToExe => Path.Combine(AppFolder, Configuration.GameExe);

        public List<string> Updates { get; set; } = new();
        public List<string> DistrData { get; set; } = new();

        /// <summary>
        /// The toolkit generates an observable DisplayedVersion property from this field, and the
        /// property: target puts JsonIgnore on that generated property.
        /// </summary>
        [ObservableProperty]
        [property: JsonIgnore]
        private string displayedVersion = string.Empty;

        [ObservableProperty]
        [property: JsonIgnore]
        private string productStatus = string.Empty;

        #region Update Statuses

        [JsonIgnore]
        public UpdateStatus UpdateStatus
        {
            get => updateStatus;
            set
            {
                // The handler runs on every assignment, even when the value is unchanged. It
                // writes the same display members as InstallStatus, so whichever status was set
                // last decides what is shown.
                updateStatus = value;
                OnUpdateStatusChanged();
            }
        }

        [JsonIgnore]
        public InstallStatus InstallStatus
        {
            get => installStatus;
            set
            {
                installStatus = value;
                OnInstallStatusChanged();
            }
        }

        [ObservableProperty]
        [property: JsonIgnore]
        private bool successIconIsVisible;

        [ObservableProperty]
        [property: JsonIgnore]
        private bool actionButtonIsVisible;

        [JsonIgnore]
        public ICommand ActionButtonClickCommand { get; set; }

        [ObservableProperty]
        [property: JsonIgnore]
        private IBrush productStatusForeground;

        /// <summary>
        /// None maps to null, so the handlers fall back to the displayed version. A status missing
        /// from a table would make the lookup throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<UpdateStatus, string> updateStatusTitles = new()
        {
            { UpdateStatus.None, default! },
            { UpdateStatus.HasUpdate, "Есть обновления" },
            { UpdateStatus.LastUpdate, "Нет обновлений" },
            { UpdateStatus.UpdateDownloaded, "Обновление скачано" }
        };

        private readonly Dictionary<InstallStatus, string> installStatusTitles = new()
        {
            { InstallStatus.None, default! },
            { InstallStatus.Installed, "Обновление установлено" },
            { InstallStatus.Downloaded, "Доступно для установки" },
            { InstallStatus.NotDownloaded, "Обновления не скачаны" },
            { InstallStatus.LastVersion, "Нет обновлений" },
            { InstallStatus.IsMissing, "ПО отсутствует на устройстве" }
        };

        private readonly Dictionary<string, IBrush> colorsDictionary = new()
        {
            { "Green", (new BrushConverter().ConvertFrom("#087319") as IBrush)! },
            { "Gray", (new BrushConverter().ConvertFrom("#908FBE") as IBrush)! }
        };

        [JsonIgnore]
        public bool WasInstalled { get; set; }

        /// <summary>
        /// These are computed on read and raise no change notifications, so bindings to them are
        /// not refreshed when a status changes.
        /// </summary>
        [JsonIgnore]
        public bool CanBeDownloaded => UpdateStatus == UpdateStatus.HasUpdate;

        [JsonIgnore]
        public bool CanBeInstalled => InstallStatus == InstallStatus.Downloaded;

        #endregion // Update Statuses

        /// <summary>
        /// Re-reads the version and rebuilds the DLC map by pairing the two parallel lists by
        /// index. A name that appears twice makes Add throw ArgumentException.
        /// </summary>
        public void UpdateVersionInfo()
        {
            Version = VersionManager.GetClientVersion(AppFolder, Configuration);
            DLC = new Dictionary<string, string>();

            DlcManager.GetAllDlc(
                Configuration.BundleVersion,
                Configuration.DefRegPath,
                Configuration.ProductKey,
                out var dlcNames,
                out var dlcVersions);

            for (var i = 0; i < dlcNames.Count; i++)
            {
                DLC.Add(dlcNames[i], dlcVersions[i]);
            }
        }

        private void Init()
        {
            ActionButtonClickCommand = new RelayCommand(ActionButtonClick);
            ProductStatusForeground = colorsDictionary["Gray"];
        }

        private void OnUpdateStatusChanged()
        {
            // For example, HasUpdate shows its text in green with the action button, and
            // LastUpdate shows its text in grey with neither icon nor button. None shows the
            // displayed version in grey.
            ProductStatus = updateStatusTitles[UpdateStatus] ?? DisplayedVersion;

            SuccessIconIsVisible = UpdateStatus == UpdateStatus.UpdateDownloaded;
            ActionButtonIsVisible = UpdateStatus == UpdateStatus.HasUpdate;

            if (UpdateStatus is UpdateStatus.UpdateDownloaded or UpdateStatus.HasUpdate)
            {
                ProductStatusForeground = colorsDictionary["Green"];
                return;
            }

            ProductStatusForeground = colorsDictionary["Gray"];
        }

        private void OnInstallStatusChanged()
        {
            ProductStatus = installStatusTitles[InstallStatus] ?? DisplayedVersion;

            SuccessIconIsVisible = InstallStatus == InstallStatus.Installed;
            ActionButtonIsVisible = InstallStatus == InstallStatus.Downloaded;

            if (InstallStatus is InstallStatus.Installed or InstallStatus.Downloaded)
            {
                ProductStatusForeground = colorsDictionary["Green"];
                return;
            }

            ProductStatusForeground = colorsDictionary["Gray"];
        }


        #region Action Button Click Event

        /// <summary>
        /// The event is static and shared by every product; the clicked product is passed as sender
        /// and the event arguments are null.
        /// </summary>
        public static event EventHandler ProductActionButtonClicked;

        public override string ToString()
        {
            return $"Продукт: {Title}, Версия: {Version}.";
        }

        private void ActionButtonClick()
        {
            ProductActionButtonClicked?.Invoke(this, null);
        }
        #endregion
    }
}
