/*
 * Starts the real App headless through TestApp and drives it the way a user would. The tests cover
 * the opening tab, tab switching, listing saved products and closing with a confirmation. Click
 * runs a button's bound command and then pumps the UI dispatcher, so effects can be checked
 * straight after. Answer finds the one message box the window owns, and WaitUntil polls for state
 * that appears asynchronously.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using OfflinePatcher.Model;
using OfflinePatcher.ViewModels;
using OfflinePatcher.Views;
using Xunit;

namespace OfflinePatcher.Tests;

public class MainWindowTests
{
    [AvaloniaFact]
    public async Task App_opens_main_window_on_search_tab()
    {
        await using var folder = new TestFolder();
        using var app = new TestApp();

        var viewModel = Assert.IsType<MainWindowViewModel>(app.Window.DataContext);
        Assert.True(app.Window.IsVisible);
        Assert.True(viewModel.SearchPanelIsVisible);
        Assert.True(viewModel.SearchStartPanelIsVisible);
        Assert.Equal([Tab.Search], viewModel.TabItems.Where(x => x.IsSelected).Select(x => x.Tab));
    }

    [AvaloniaFact]
    public async Task Tab_buttons_show_their_panel_and_mark_only_their_tab()
    {
        await using var folder = new TestFolder();
        using var app = new TestApp();
        var viewModel = (MainWindowViewModel)app.Window.DataContext!;
        var tabButtons = app.Window.GetVisualDescendants().OfType<Button>().Where(x => x.Classes.Contains("tabs")).ToList();
        // These are the Search, Download and Install tab labels in that order, which is how the
        // indexes below pick them.
        Assert.Equal(["Найти продукты", "Скачать обновления", "Установить"], tabButtons.Select(x => x.Content));

        Click(tabButtons[1]);
        // TestFolder points the updates address at a closed loopback port, so the Download tab
        // ends up showing the no-internet panel. That state arrives asynchronously, hence the
        // polling.
        await WaitUntil(() => viewModel.NoInternetPanelIsVisible);
        Assert.True(viewModel.DownloadPanelIsVisible);
        Assert.False(viewModel.SearchPanelIsVisible || viewModel.InstallPanelIsVisible);
        Assert.Equal([Tab.Download], viewModel.TabItems.Where(x => x.IsSelected).Select(x => x.Tab));

        Click(tabButtons[2]);
        Assert.True(viewModel.InstallPanelIsVisible);
        Assert.False(viewModel.SearchPanelIsVisible || viewModel.DownloadPanelIsVisible);
        Assert.Equal([Tab.Install], viewModel.TabItems.Where(x => x.IsSelected).Select(x => x.Tab));
    }

    [AvaloniaFact]
    public async Task Search_builds_product_from_patcher_folder_and_lists_its_card()
    {
        await using var folder = new TestFolder();
        var product = new Product(folder.MakeProduct("INMA", "3", new() { ["fiveisles"] = "2" }));
        Assert.Equal("Магиум", product.Title);
        Assert.Equal("3", product.Version);
        Assert.Equal("2", product.DLC["fiveisles"]);
        // A product key with no known title makes the constructor throw.
        Assert.Throws<Exception>(() => new Product(folder.MakeProduct("XXXX", "1")));

        // The products are saved before TestApp starts so the main window loads this one.
        TestFolder.SaveProducts(product);
        using var app = new TestApp();
        // The layout pass creates the list items' visual tree, so their TextBlocks can be found.
        app.Window.UpdateLayout();
        var texts = app.Window.FindControl<ListBox>("SearchProductListBox")!
            .GetVisualDescendants().OfType<TextBlock>().Select(x => x.Text).ToList();
        Assert.Contains("Магиум", texts);
        Assert.Contains("Версия 3", texts);
    }

    [AvaloniaFact]
    public async Task Close_button_asks_and_closes_only_on_yes()
    {
        await using var folder = new TestFolder();
        using var app = new TestApp();
        var closeButton = app.Window.FindControl<Button>("CloseButton")!;

        Click(closeButton);
        // Cancelling the confirmation leaves the window open, and only "Yes" hides it.
        Answer(app.Window, "Cancel");
        Assert.True(app.Window.IsVisible);

        Click(closeButton);
        Answer(app.Window, "Yes");
        Assert.False(app.Window.IsVisible);
    }

    private static void Click(Button button)
    {
        // The button's command is executed directly, without simulated input, and RunJobs runs the
        // dispatcher work it queued.
        button.Command!.Execute(button.CommandParameter);
        Dispatcher.UIThread.RunJobs();
    }

    private static void Answer(Window owner, string buttonName)
    {
        // Assert.Single fails unless exactly one window, the message box, is owned by the main
        // window.
        var messageBox = Assert.IsType<MessageBoxWindow>(Assert.Single(owner.OwnedWindows));
        // The message box buttons are told apart by their CommandParameter string.
        Click(messageBox.GetVisualDescendants().OfType<Button>().Single(x => Equals(x.CommandParameter, buttonName)));
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        // The loop polls at most 200 times at 25 ms, about 5 seconds. The final assert fails the
        // test if the condition never became true.
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(25);
        Assert.True(condition());
    }
}
