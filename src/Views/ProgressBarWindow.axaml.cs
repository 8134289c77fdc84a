using System.Threading.Tasks;
using Avalonia.Controls;
using OfflinePatcher.Model;
using OfflinePatcher.ViewModels;

namespace OfflinePatcher.Views;

public partial class ProgressBarWindow : Window
{
    public ProgressBarWindow()
    {
        InitializeComponent();
    }

    public static Task<ProgressResult> ShowDownloadProgressWindow(Product product)
    {
        return Show(new ProgressBarWindowViewModel(product, ProgressType.Download));
    }

    public static Task<ProgressResult> ShowInstallProgressWindow(Product product)
    {
        return Show(new ProgressBarWindowViewModel(product, ProgressType.Install));
    }

    /// <summary>
    /// The result is taken when the view model first asks to close, so a cancelled download that
    /// fails afterwards still reports Cancelled.
    /// </summary>
    private static Task<ProgressResult> Show(ProgressBarWindowViewModel viewModel)
    {
        var window = new ProgressBarWindow { DataContext = viewModel };
        viewModel.ClosingRequest += (_, _) => window.Close(viewModel.Result);
        window.Opened += (_, _) => viewModel.OnLoadedCommand.Execute(null);
        return window.ShowDialog<ProgressResult>(MessageBoxWindow.MainWindow);
    }
}
