using System.Windows;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.UI.Windows.EmptyEventAnimation
{
    /// <summary>
    /// Tells the user how to fill an empty service event, until the user asks not to be told
    /// again.
    /// </summary>
    internal sealed class EmptyEventAnimationWindow : Window
    {
        public EmptyEventAnimationWindow(MainViewController controller)
        {
            Title = "Empty event";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            var doNotShowAgain = new CheckBox { Content = "Don't show this again", Margin = new Thickness(0, 10, 0, 10) };
            var closeButton = new Button { Content = "OK", IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 75 };
            closeButton.Click += (sender, args) => Close();
            Closed += (sender, args) =>
            {
                if (doNotShowAgain.IsChecked == true)
                    controller.ShowBlankSlateServiceEventPopup = false;
            };

            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = "This event has no functions yet. Drag functions from the Plugins panel onto the event to run them when it is raised." });
            panel.Children.Add(doNotShowAgain);
            panel.Children.Add(closeButton);
            Content = panel;
        }
    }
}
