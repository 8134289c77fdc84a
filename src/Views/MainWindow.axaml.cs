using Avalonia.Controls;
using Avalonia.Input;
using OfflinePatcher.ViewModels;

namespace OfflinePatcher.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Code-behind only loads the XAML; all behaviour lives in MainWindowViewModel bindings.
    /// </summary>
    public MainWindow()
    {
        // Must run first so named controls exist before any use.
        InitializeComponent();
    }
}
