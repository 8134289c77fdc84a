/*
 * Builds one package card as Avalonia controls in code, for use as a list item template. Text,
 * colours, visibility and the click command come from bindings, so they resolve only once the card
 * gets a data context. The install button is transparent and has three stacked icons, one for each
 * button state. Styles added in AddButtonStyles show the icon for the current state and recolour
 * the label. Build takes the template's service provider and uses it only to look up font
 * resources.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;

namespace OfflinePatcher.Views;

public partial class MainWindow : Window {
    private partial class InstallItemTemplate {
        private const string AssetRoot = "avares://OfflinePatcher";

        /// <summary>
        /// Builds one package card. Only the successIcon and installButton visibility bindings
        /// ("SuccessIconIsVisible" and "ActionButtonIsVisible") decide which one shows, and nothing
        /// here keeps them exclusive. If both are true, both overlap at the right edge.
        /// </summary>
        public static object Build(IServiceProvider services) {
            var card = new Border {
                Padding = new Thickness(0),
                Margin = new Thickness(17, 2, 20, 16),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
                CornerRadius = new CornerRadius(16),
                Height = 84,
                Width = 600,
                BoxShadow = BoxShadows.Parse("0 8 20 0 #29655BA0")
            };

            // A Panel places all its children in the same area, so the text stack, success icon
            // and button overlap. The icon and button sit on the right through their alignment and
            // their 36-pixel right margins.
            var panel = new Panel();
            card.Child = panel;

            var textStack = new StackPanel {
                Margin = new Thickness(24, 16, 36, 16)
            };
            panel.Children.Add(textStack);

            var title = new TextBlock {
                FontSize = 16,
                Foreground = new ImmutableSolidColorBrush(0xFF000000),
                FontWeight = FontWeight.Bold,
                LineHeight = 20
            };
            // If the resource does not resolve to a FontFamily, the title keeps its default font
            // and no error is raised.
            ApplyFont(title, "RobotoFont", services);
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            textStack.Children.Add(title);

            var status = new TextBlock {
                Margin = new Thickness(0, 10, 0, 0),
                FontSize = 16,
                LineHeight = 24
            };
            ApplyFont(status, "PTSansFont", services);
            // The status colour is taken from the data context along with the text, so the item
            // sets both.
            status.Bind(TextBlock.ForegroundProperty, new Binding("ProductStatusForeground"));
            status.Bind(TextBlock.TextProperty, new Binding("ProductStatus"));
            textStack.Children.Add(status);

            var successIcon = new Image {
                Margin = new Thickness(0, 0, 36, 0),
                Height = 24,
                Width = 24,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Source = LoadBitmap("/Assets/Images/Download/success-icon.png")
            };
            successIcon.Bind(Visual.IsVisibleProperty, new Binding("SuccessIconIsVisible"));
            panel.Children.Add(successIcon);

            var installButton = new Button {
                Margin = new Thickness(0, 0, 36, 0),
                Height = 24,
                Width = 113,
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                CornerRadius = new CornerRadius(0)
            };
            installButton.Bind(Visual.IsVisibleProperty, new Binding("ActionButtonIsVisible"));
            installButton.Bind(Button.CommandProperty, new Binding("ActionButtonClickCommand"));
            // Zero padding and border let the 113-wide content fill the 113-wide button exactly.
            installButton.Padding = new Thickness(0);
            installButton.BorderThickness = new Thickness(0);
            AddButtonStyles(installButton);
            panel.Children.Add(installButton);

            // The width adds up as 24 for the one visible icon, plus 12 of text margin, plus 77 of
            // text width, which gives 113. Hidden icons take no layout space.
            var buttonContent = new StackPanel {
                Orientation = Orientation.Horizontal,
                Width = 113,
                Margin = new Thickness(0)
            };
            installButton.Content = buttonContent;

            // These names must match the ones AddButtonStyles passes to AddVisibility, because the
            // styles find each icon by its name.
            buttonContent.Children.Add(CreateButtonIcon("DefaultInstallImage", "/Assets/Images/Icon/download-icon-default.png"));
            buttonContent.Children.Add(CreateButtonIcon("HoverInstallImage", "/Assets/Images/Icon/download-icon-hover.png"));
            buttonContent.Children.Add(CreateButtonIcon("PressedInstallImage", "/Assets/Images/Icon/download-icon-pressed.png"));

            // This name must match the one AddTextColor selects on, or the label keeps one colour
            // in every state.
            var buttonText = new TextBlock {
                Name = "InstallButtonText",
                Margin = new Thickness(12, 0, 0, 0),
                Width = 77
            };
            ApplyFont(buttonText, "PTSansFont", services);
            buttonText.FontSize = 16;
            buttonText.LineHeight = 24;
            // The label is fixed text, not bound, so it is the same on every card.
            buttonText.Text = "Установить";
            buttonContent.Children.Add(buttonText);

            return card;
        }

        private static void AddButtonStyles(Button button) {
            // These override the theme's hover and pressed backgrounds on the template's
            // ContentPresenter, so the button stays transparent in every state.
            button.Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>()) {
                Setters = { new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)) }
            });
            button.Styles.Add(new Style(x => x.OfType<Button>().Class(":pressed").Template().OfType<ContentPresenter>()) {
                Setters = { new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)) }
            });

            // Add order matters. The base styles come first, and the later pseudo-class styles
            // override them while those states are active. Pressed styles are added after
            // pointer-over, so pressing while hovering shows the pressed icon and colour.
            AddVisibility(button, null, "DefaultInstallImage", true);
            AddVisibility(button, null, "HoverInstallImage", false);
            AddVisibility(button, null, "PressedInstallImage", false);
            AddTextColor(button, null, 0xFF004382);

            AddVisibility(button, ":pointerover", "DefaultInstallImage", false);
            AddVisibility(button, ":pointerover", "HoverInstallImage", true);
            AddVisibility(button, ":pointerover", "PressedInstallImage", false);
            AddTextColor(button, ":pointerover", 0xFF087319);

            AddVisibility(button, ":pressed", "DefaultInstallImage", false);
            AddVisibility(button, ":pressed", "HoverInstallImage", false);
            AddVisibility(button, ":pressed", "PressedInstallImage", true);
            AddTextColor(button, ":pressed", 0xFF006C3D);
        }

        private static Selector ButtonSelector(Selector? selector, string? pseudoClass) {
            // A null selector starts a new chain, so the result is Button or Button:pseudoClass.
            var buttonSelector = selector.OfType<Button>();
            return pseudoClass == null ? buttonSelector : buttonSelector.Class(pseudoClass);
        }

        private static void AddVisibility(Button button, string? pseudoClass, string imageName, bool isVisible) {
            // Descendant matches a named Image anywhere under the button, including content placed
            // by its template.
            button.Styles.Add(new Style(x => ButtonSelector(x, pseudoClass).Descendant().OfType<Image>().Name(imageName)) {
                Setters = { new Setter(Visual.IsVisibleProperty, isVisible) }
            });
        }

        private static void AddTextColor(Button button, string? pseudoClass, uint color) {
            button.Styles.Add(new Style(x => ButtonSelector(x, pseudoClass).Descendant().OfType<TextBlock>().Name("InstallButtonText")) {
                Setters = { new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(color)) }
            });
        }

        /// <summary>
        /// The name is what the state styles use to show or hide this icon.
        /// </summary>
        private static Image CreateButtonIcon(string name, string path) {
            return new Image {
                Name = name,
                Height = 24,
                Width = 24,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = LoadBitmap(path)
            };
        }

        private static Bitmap LoadBitmap(string path) {
            // AssetLoader.Open throws for a missing asset, and that aborts Build. The stream is
            // disposed on return, after the Bitmap constructor has read it.
            using var stream = AssetLoader.Open(new Uri(AssetRoot + path));
            return new Bitmap(stream);
        }

        private static void ApplyFont(TextBlock textBlock, string resourceKey, IServiceProvider services) {
            // The lookup uses the services passed to Build, so the resource must be reachable from
            // wherever the template is applied.
            if (new StaticResourceExtension(resourceKey).ProvideValue(services) is FontFamily fontFamily) {
                textBlock.FontFamily = fontFamily;
            }
        }
    }
}
