/*
 * Builds the popup's content in code: a bordered stack of two texts, a release-notes link and two
 * buttons. Each part is bound by property name to the data context the popup inherits. Every part
 * except the first text gets its visibility from a boolean on that view model through one shared
 * BooleanToVisibilityConverter, so the view model decides what shows. The property names are plain
 * strings, so renaming a view model property breaks its binding without a compile error.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;

namespace Lanmeno.IxnoTo.UI.Controls.PopupControl
{
    /// <summary>
    /// The main window's feedback popup. It shows the PopupInnerControlViewModel that is its data
    /// context and is open while that view model's PopupVisible is true.
    /// </summary>
    internal sealed class PopupControl : Popup
    {
        public PopupControl()
        {
            // With StaysOpen, clicks elsewhere do not close the popup; it closes only when
            // PopupVisible becomes false, for example through CloseCommand.
            StaysOpen = true;
            Placement = PlacementMode.Bottom;
            // FallbackValue false keeps the popup closed while the data context has no
            // PopupVisible to bind to.
            SetBinding(IsOpenProperty, new Binding("PopupVisible") { FallbackValue = false });

            // False maps to Collapsed, so hidden parts take no space in the stack.
            var visibility = new BooleanToVisibilityConverter();
            var panel = new StackPanel { Margin = new Thickness(8) };

            var firstText = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 300 };
            firstText.SetBinding(TextBlock.TextProperty, "TextBeforeUri");
            panel.Children.Add(firstText);

            var secondText = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 300 };
            secondText.SetBinding(TextBlock.TextProperty, "TextAfterUriContinue");
            secondText.SetBinding(VisibilityProperty, new Binding("SecondTextblockVisible") { Converter = visibility });
            panel.Children.Add(secondText);

            var releaseNotesLink = new Hyperlink();
            releaseNotesLink.SetBinding(Hyperlink.CommandProperty, "ReleaseNotesCommand");
            var releaseNotesRun = new Run();
            // OneWay, so the link text is only read from the view model.
            releaseNotesRun.SetBinding(Run.TextProperty, new Binding("ReleaseNotesText") { Mode = BindingMode.OneWay });
            releaseNotesLink.Inlines.Add(releaseNotesRun);
            // A Hyperlink is an inline element, so it is placed in a TextBlock, and that TextBlock
            // carries the visibility binding.
            var releaseNotes = new TextBlock(releaseNotesLink);
            releaseNotes.SetBinding(VisibilityProperty, new Binding("ReleaseNotesVisible") { Converter = visibility });
            panel.Children.Add(releaseNotes);

            var installNowButton = new Button { Content = "Install now", Margin = new Thickness(0, 8, 0, 0) };
            installNowButton.SetBinding(Button.CommandProperty, "InstallNowCommand");
            // Install now shows only for update notices.
            installNowButton.SetBinding(VisibilityProperty, new Binding("IsUpdateNotification") { Converter = visibility });
            panel.Children.Add(installNowButton);

            var closeButton = new Button { Content = "Close", Margin = new Thickness(0, 8, 0, 0) };
            closeButton.SetBinding(Button.CommandProperty, "CloseCommand");
            closeButton.SetBinding(VisibilityProperty, new Binding("CloseButtonVisible") { Converter = visibility });
            panel.Children.Add(closeButton);

            // System brushes follow the Windows colours rather than the application's light or
            // dark theme resources.
            Child = new Border { Child = panel, BorderThickness = new Thickness(1), BorderBrush = SystemColors.ActiveBorderBrush, Background = SystemColors.WindowBrush };
        }
    }
}
