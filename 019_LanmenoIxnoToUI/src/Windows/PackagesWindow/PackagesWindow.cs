using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Packages.Api.Server;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Helpers;
using NuGet.Protocol.Core.Types;

namespace Lanmeno.IxnoTo.UI.Windows.PackagesWindow
{
    /// <summary>
    /// The plugins of the solution, and the plugins on the package feed that can be added to it.
    /// </summary>
    internal sealed class PackagesWindow : Window
    {
        private readonly UIController controller;
        private readonly PluginFeed feed;
        private readonly ListBox installed = new() { DisplayMemberPath = nameof(PluginDescriptor.Title), Height = 150 };
        private readonly ListBox available = new() { DisplayMemberPath = nameof(IPackageSearchMetadata.Title), Height = 200 };
        private readonly TextBox searchText = new() { Margin = new Thickness(0, 0, 10, 0), MinWidth = 300 };

        private PackagesWindow(UIController controller)
        {
            this.controller = controller;
            feed = controller.Context.CreatePluginFeed(controller.DebugPluginPackage, null);

            Title = "Packages";
            Width = 500;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;

            var removeButton = new Button { Content = "Remove", MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 5, 0, 10) };
            removeButton.Click += (sender, args) =>
            {
                if (installed.SelectedItem is PluginDescriptor plugin)
                {
                    controller.PluginManager.RemovePackage(plugin.Identity);
                    ShowInstalled();
                }
            };

            var searchButton = new Button { Content = "Search", IsDefault = true, MinWidth = 75 };
            searchButton.Click += async (sender, args) =>
            {
                try
                {
                    available.ItemsSource = (await feed.GetLatestPackagesAsync(searchText.Text, CancellationToken.None)).ToList();
                }
                catch (Exception ex)
                {
                    UIHelpers.ShowErrorMessageBox(ex);
                }
            };
            var search = new DockPanel { Margin = new Thickness(0, 0, 0, 5) };
            DockPanel.SetDock(searchButton, Dock.Right);
            search.Children.Add(searchButton);
            search.Children.Add(searchText);

            var addButton = new Button { Content = "Add", MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 5, 0, 10) };
            addButton.Click += async (sender, args) =>
            {
                if (available.SelectedItem is not IPackageSearchMetadata package)
                    return;

                try
                {
                    using (var progressWindow = new ProgressWindow.ProgressWindow())
                        await controller.PluginManager.UsePackageAsync(package.Identity, progressWindow.Progress, progressWindow.Token);
                    ShowInstalled();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    UIHelpers.ShowErrorMessageBox(ex);
                }
            };

            var closeButton = new Button { Content = "Close", IsCancel = true, MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right };

            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = "Plugins in the solution" });
            panel.Children.Add(installed);
            panel.Children.Add(removeButton);
            panel.Children.Add(new TextBlock { Text = "Plugins on the package feed" });
            panel.Children.Add(search);
            panel.Children.Add(available);
            panel.Children.Add(addButton);
            panel.Children.Add(closeButton);
            Content = panel;

            ShowInstalled();
        }

        private void ShowInstalled() => installed.ItemsSource = controller.PluginManager.Plugins.ToList();

        public static void Display(UIController controller)
        {
            new PackagesWindow(controller).ShowDialog();
        }
    }
}
