/*
 * Builds modal message boxes over the application's main window: each public helper fills a
 * MessageBoxWindowViewModel with buttons, title and text parts, may relabel Yes and Cancel, and
 * passes it to one shared Show. Questions get the large warning icon, the error box the large
 * error icon, and the download result none. Show closes the window when the view model raises
 * ClosingRequest and, once the dialog ends, returns whatever Result the view model holds.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using OfflinePatcher.Core;
using OfflinePatcher.Model;
using OfflinePatcher.ViewModels;

namespace OfflinePatcher.Views;

public partial class MessageBoxWindow : Window
{
    public MessageBoxWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The desktop lifetime's main window, over which every dialog is shown modal.
    /// </summary>
    internal static Window MainWindow =>
        ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!;

    public static Task<MessageBoxResult> ShowCloseAppWindow()
    {
        return ShowQuestion(new MessageBoxWindowViewModel(MessageBoxButtons.YesCancel, "Закрыть программу",
            "Вы действительно хотите закрыть программу?"));
    }

    public static Task<MessageBoxResult> ShowConfirmNewSearchWindow()
    {
        var viewModel = new MessageBoxWindowViewModel(MessageBoxButtons.YesCancel, "Новый поиск",
            "Новый поиск заменит сохранённый список продуктов. Начать поиск?");
        viewModel.SetYesCancelTitles("Начать", "Отменить");
        return ShowQuestion(viewModel);
    }

    public static Task<MessageBoxResult> ShowErrorOccurredWindow()
    {
        // The full log file path goes in as its own text part, after the sentence.
        return Show(new MessageBoxWindowViewModel(MessageBoxButtons.Ok, "Произошла ошибка",
            "Не удалось выполнить действие. Подробности записаны в журнал ", LogHelper.LogFilePath),
            AppSettings.Icons[IconType.LargeError]);
    }

    public static Task<MessageBoxResult> ShowDownloadResultWindow(string title)
    {
        // Ok-only with a null icon, so no image is shown; the product title sits between the two
        // sentence fragments.
        return Show(new MessageBoxWindowViewModel(MessageBoxButtons.Ok, "Скачивание завершено",
            "Обновления для продукта ", title, " скачаны. Установите их во вкладке «Установить»."), null);
    }

    public static Task<MessageBoxResult> ShowInstallResultWindow(string title)
    {
        var viewModel = new MessageBoxWindowViewModel(MessageBoxButtons.YesCancel, "Установка завершена",
            "Обновления для продукта ", title, " установлены. Удалить скачанные файлы обновлений?");
        viewModel.SetYesCancelTitles("Удалить", "Оставить");
        return ShowQuestion(viewModel);
    }

    public static Task<MessageBoxResult> ShowCancelDownloadWindow()
    {
        var viewModel = new MessageBoxWindowViewModel(MessageBoxButtons.YesCancel, "Остановить скачивание",
            "Вы действительно хотите остановить скачивание обновлений?");
        viewModel.SetYesCancelTitles("Остановить", "Продолжить");
        return ShowQuestion(viewModel);
    }

    public static Task<MessageBoxResult> ShowCancelInstallWindow()
    {
        var viewModel = new MessageBoxWindowViewModel(MessageBoxButtons.YesCancel, "Остановить установку",
            "Вы действительно хотите остановить установку обновлений?");
        viewModel.SetYesCancelTitles("Остановить", "Продолжить");
        return ShowQuestion(viewModel);
    }

    private static Task<MessageBoxResult> ShowQuestion(MessageBoxWindowViewModel viewModel)
    {
        return Show(viewModel, AppSettings.Icons[IconType.LargeWarning]);
    }

    private static async Task<MessageBoxResult> Show(MessageBoxWindowViewModel viewModel, Bitmap? icon)
    {
        var window = new MessageBoxWindow { DataContext = viewModel };
        // The icon is set on the named image directly; null leaves it empty.
        window.IconImage.Source = icon;
        // Subscribed before ShowDialog so the view model can end the awaited dialog by raising
        // ClosingRequest.
        viewModel.ClosingRequest += (_, _) => window.Close();
        await window.ShowDialog(MainWindow);
        // Read after the dialog closes; closing from the title bar returns whatever Result the
        // view model already held.
        return viewModel.Result;
    }
}
