/*
 * Builds the update card for the main window entirely in code rather than markup.
 * BuildDownloadItem creates a rounded border. Inside it sits a text column with a title and status
 * line, plus a tick image and a download button that share one right-aligned spot. Texts, colours,
 * visibility and the button command all come from bindings, so the card's data context drives it.
 * LoadBitmap reads the icon images from embedded assets, and CreateStyle builds the one-setter
 * styles that swap the button's icon and text colour on hover and press.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;

namespace OfflinePatcher.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Path must start with a slash, since it is appended directly after the assembly name to form
    /// an avares URI. AssetLoader.Open throws if no asset matches.
    /// </summary>
    private static Bitmap LoadBitmap(string path)
    {
        // The using disposes the stream when the method returns, after the Bitmap constructor has
        // read it.
        using var stream = AssetLoader.Open(new Uri("avares://OfflinePatcher" + path));
        return new Bitmap(stream);
    }

    /// <summary>
    /// Wraps a single property setter in a style whose selector is built by the given function.
    /// This keeps the long list of button state rules to one line each.
    /// </summary>
    private static Style CreateStyle(Func<Selector?, Selector> selector, AvaloniaProperty property, object value)
    {
        return new Style(selector)
        {
            Setters = { new Setter(property, value) }
        };
    }

    /// <summary>
    /// Builds one update card. Its bindings (Title, ProductStatus, ProductStatusForeground,
    /// SuccessIconIsVisible, ActionButtonIsVisible, ActionButtonClickCommand) resolve against
    /// whatever DataContext the card receives.
    /// </summary>
    private static Control BuildDownloadItem()
    {
        // Fixed 600 by 84 size, so long titles or status texts are not given more room by this
        // card.
        var border = new Border
        {
            Padding = new Thickness(0, 0, 0, 0),
            Margin = new Thickness(17, 2, 20, 16),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Background = new ImmutableSolidColorBrush(0xFFFFFFFFu),
            CornerRadius = new CornerRadius(16, 16, 16, 16),
            Height = 84,
            Width = 600,
            BoxShadow = BoxShadows.Parse("0 8 20 0 #29655BA0")
        };
        // Each card gets its own name scope, so every card can register the same four names.
        // Registering the same name twice for different controls in one scope would throw.
        var nameScope = new NameScope();
        NameScope.SetNameScope(border, nameScope);

        // A plain Panel stacks all children over the full area. The text column fills the card,
        // and the tick and button are drawn on top of it at the right edge.
        var panel = new Panel();
        border.Child = panel;

        var textPanel = new StackPanel
        {
            Margin = new Thickness(24, 16, 36, 16)
        };
        panel.Children.Add(textPanel);

        var titleText = new TextBlock
        {
            FontSize = 16,
            Foreground = new ImmutableSolidColorBrush(0xFF000000u),
            FontWeight = FontWeight.Bold,
            LineHeight = 20
        };
        textPanel.Children.Add(titleText);
        // Binding to the resource observable picks up the font once the card is attached to a tree
        // that defines RobotoFont. It follows later changes to that resource.
        titleText.Bind(TextBlock.FontFamilyProperty, titleText.GetResourceObservable("RobotoFont"));
        titleText.Bind(TextBlock.TextProperty, new Binding("Title"));

        var downloadText = new TextBlock
        {
            Margin = new Thickness(0, 10, 0, 0),
            FontSize = 16,
            LineHeight = 24
        };
        textPanel.Children.Add(downloadText);
        downloadText.Bind(TextBlock.FontFamilyProperty, downloadText.GetResourceObservable("PTSansFont"));
        // Colour and text of the status line both come from the data context, so the view model
        // decides how each status looks.
        downloadText.Bind(TextBlock.ForegroundProperty, new Binding("ProductStatusForeground"));
        downloadText.Bind(TextBlock.TextProperty, new Binding("ProductStatus"));

        var successImage = new Image
        {
            Margin = new Thickness(0, 0, 36, 0),
            Height = 24,
            Width = 24,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Source = LoadBitmap("/Assets/Images/Download/success-icon.png")
        };
        panel.Children.Add(successImage);
        // The tick and the download button sit in the same right-aligned spot with the same 36 px
        // right margin. They are meant to be shown one at a time through SuccessIconIsVisible and
        // ActionButtonIsVisible, and if both are true they overlap.
        successImage.Bind(Visual.IsVisibleProperty, new Binding("SuccessIconIsVisible"));

        var downloadButton = new Button
        {
            Margin = new Thickness(0, 0, 36, 0),
            Height = 24,
            Width = 91,
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            CornerRadius = new CornerRadius(0, 0, 0, 0)
        };
        panel.Children.Add(downloadButton);
        downloadButton.Bind(Visual.IsVisibleProperty, new Binding("ActionButtonIsVisible"));
        downloadButton.Bind(Button.CommandProperty, new Binding("ActionButtonClickCommand"));
        // Zero padding and border leave the full 91 px width to the content panel.
        downloadButton.Padding = new Thickness(0, 0, 0, 0);
        downloadButton.BorderThickness = new Thickness(0, 0, 0, 0);

        // These two rules target the ContentPresenter inside the button template. Setting
        // Background on the button alone would not stop the pointer-over and pressed states from
        // painting the presenter.
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>(), ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Class(":pressed").Template().OfType<ContentPresenter>(), ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
        // Base rules without a pseudo-class come first, so the pointer-over and pressed rules
        // added later override them.
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Descendant().OfType<Image>().Name("DefaultDownloadImage"), Visual.IsVisibleProperty, true));
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Descendant().OfType<Image>().Name("HoverDownloadImage"), Visual.IsVisibleProperty, false));
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Descendant().OfType<Image>().Name("PressedDownloadImage"), Visual.IsVisibleProperty, false));
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Descendant().OfType<TextBlock>().Name("ButtonText"), TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFF004382u)));
        // Order matters among the state rules: pressed rules come after pointer-over rules and win
        // when both apply. Example: hovering and pressing at once, HoverDownloadImage gets true
        // from the pointer-over rule and then false from the later pressed rule, so only
        // PressedDownloadImage shows.
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Class(":pointerover").Descendant().OfType<Image>().Name("DefaultDownloadImage"), Visual.IsVisibleProperty, false));
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Class(":pointerover").Descendant().OfType<Image>().Name("HoverDownloadImage"), Visual.IsVisibleProperty, true));
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Class(":pointerover").Descendant().OfType<Image>().Name("PressedDownloadImage"), Visual.IsVisibleProperty, false));
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Class(":pointerover").Descendant().OfType<TextBlock>().Name("ButtonText"), TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFF087319u)));
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Class(":pressed").Descendant().OfType<Image>().Name("DefaultDownloadImage"), Visual.IsVisibleProperty, false));
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Class(":pressed").Descendant().OfType<Image>().Name("HoverDownloadImage"), Visual.IsVisibleProperty, false));
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Class(":pressed").Descendant().OfType<Image>().Name("PressedDownloadImage"), Visual.IsVisibleProperty, true));
        downloadButton.Styles.Add(CreateStyle(x => x.OfType<Button>().Class(":pressed").Descendant().OfType<TextBlock>().Name("ButtonText"), TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFF006C3Du)));

        // Width adds up as one visible 24 px icon, plus the 12 px text margin, plus the 55 px
        // text, giving 91. The two hidden icons take no space in the StackPanel.
        var buttonContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Width = 91,
            Margin = new Thickness(0, 0, 0, 0)
        };
        downloadButton.Content = buttonContent;

        // Exactly one of the three icons is meant to be visible at a time. The style rules above
        // switch them by name, so the Name values here must match those selectors.
        var defaultDownloadImage = new Image
        {
            Name = "DefaultDownloadImage",
            Height = 24,
            Width = 24,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Source = LoadBitmap("/Assets/Images/Icon/download-icon-default.png")
        };
        buttonContent.Children.Add(defaultDownloadImage);
        // Registering in the card's scope lets name lookups from within the card find this image.
        nameScope.Register("DefaultDownloadImage", defaultDownloadImage);

        var hoverDownloadImage = new Image
        {
            Name = "HoverDownloadImage",
            Height = 24,
            Width = 24,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Source = LoadBitmap("/Assets/Images/Icon/download-icon-hover.png")
        };
        buttonContent.Children.Add(hoverDownloadImage);
        nameScope.Register("HoverDownloadImage", hoverDownloadImage);

        var pressedDownloadImage = new Image
        {
            Name = "PressedDownloadImage",
            Height = 24,
            Width = 24,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Source = LoadBitmap("/Assets/Images/Icon/download-icon-pressed.png")
        };
        buttonContent.Children.Add(pressedDownloadImage);
        nameScope.Register("PressedDownloadImage", pressedDownloadImage);

        // Foreground is not set here, because the ButtonText style rules supply it for the normal,
        // pointer-over and pressed states.
        var buttonText = new TextBlock
        {
            Name = "ButtonText",
            Margin = new Thickness(12, 0, 0, 0),
            Width = 55,
            FontSize = 16,
            LineHeight = 24,
            Text = "Скачать"
        };
        buttonContent.Children.Add(buttonText);
        nameScope.Register("ButtonText", buttonText);
        buttonText.Bind(TextBlock.FontFamilyProperty, buttonText.GetResourceObservable("PTSansFont"));

        // The border is returned as the root, which carries the name scope and receives the
        // DataContext that all bindings resolve against.
        return border;
    }
}
