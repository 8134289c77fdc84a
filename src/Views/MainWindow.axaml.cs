using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using OfflinePatcher.Model;
using OfflinePatcher.ViewModels;

namespace OfflinePatcher.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Code-behind loads the XAML and gives the product lists their card builders; all other
    /// behaviour lives in MainWindowViewModel bindings.
    /// </summary>
    public MainWindow()
    {
        // Must run first so named controls exist before any use.
        InitializeComponent();

        SearchProductListBox.ItemTemplate = new FuncDataTemplate<Product>((_, _) => BuildDownloadItem());
        DownloadProductListBox.ItemTemplate = SearchProductListBox.ItemTemplate;
        InstallProductListBox.ItemTemplate = new FuncDataTemplate<Product>((_, _) =>
            (Control)InstallItemTemplate.Build(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null)));
    }
}
