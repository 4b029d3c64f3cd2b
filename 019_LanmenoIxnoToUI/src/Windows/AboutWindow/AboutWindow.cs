using System.Windows;
using System.Windows.Controls;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.IxnoTo.UI.Windows.AboutWindow
{
    /// <summary>
    /// Shows the designer's version and the licence holder.
    /// </summary>
    internal sealed class AboutWindow : Window
    {
        public AboutWindow(IApplicationContext context)
        {
            Title = "About";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;

            var license = context.LicenseManager.CurrentLicense;
            var closeButton = new Button { Content = "Close", IsCancel = true, IsDefault = true, MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right };

            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = "Beltaro Designer", FontSize = 18 });
            panel.Children.Add(new TextBlock { Text = $"Version {context.Info.ApplicationVersion}{context.Info.ApplicationVersionSuffix}" });
            panel.Children.Add(new TextBlock { Text = license == null ? "Not licensed" : $"Licensed to {license.UserName}, {license.CompanyName}", Margin = new Thickness(0, 10, 0, 10) });
            panel.Children.Add(closeButton);
            Content = panel;
        }
    }
}
