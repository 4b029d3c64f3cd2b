using System.ComponentModel;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.UI.Windows.DeployWindow.ViewModels;
using Lanmeno.Beltaro.Sdk.UI.Windows;

namespace Lanmeno.IxnoTo.UI.Windows.DeployWindow;

/// <summary>
/// Interaction logic for DeployWindow.xaml
/// </summary>
internal partial class DeployWindow
{
    /// <summary>Initializes a new instance of the <see cref="DeployWindow"/> class.</summary>
    public DeployWindow()
    {
        InitializeComponent();
        // Analytics is logged on Loaded rather than in the constructor, so only windows actually
        // shown count as opened.
        Loaded += (sender, args) => DesignerAnalyticsDeploying.DeployWindowOpened(DesignerAnalyticsClient.Log);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeployWindow"/> class.
    /// </summary>
    /// <param name="deployViewModel">A reference to the <see cref="DeployViewModel"/>.</param>
    public DeployWindow(DeployViewModel deployViewModel)
        : this()
    {
        DataContext = deployViewModel;
    }

    /// <summary>Presents the user with a dialog to deploy to a runtime deployment server.</summary>
    /// <param name="controller">The <see cref="MainViewController"/> whose data to deploy.</param>
    /// <returns>True if the user wanted to deploy; otherwise, false.</returns>
    public static bool Display(MainViewController controller)
    {
        // The delete confirmation is passed in as a callback so the view model never shows a
        // message box itself; only a Yes answer lets the delete go ahead.
        DeployViewModel deployViewModel = new(controller, serverName =>
            MessageBox.Show(
                    $"Are you sure you want to delete server \"{serverName}\"?",
                    "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question)
                .Equals(MessageBoxResult.Yes)
        );

        var deployWindow = new DeployWindow(deployViewModel)
        {
            Owner = Application.Current.MainWindow
        };
        // Persisting on Closing saves the server list however the dialog ends, including cancel or
        // the title bar close button.
        deployWindow.Closing += deployViewModel.PersistTheConfigList;
        // ShowDialog returns a nullable bool; only an explicit true, set by the deploy button,
        // counts as wanting to deploy.
        return deployWindow.ShowDialog() == true;
    }

    private void DeployClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult on a modal window also closes it, which raises Closing and saves
        // the list.
        DialogResult = true;
    }

    private void DataGridServers_Loaded(object sender, RoutedEventArgs e)
    {
        // Moving focus to the first element lets the keyboard work in the grid as soon as it
        // appears.
        DataGridServers.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
    }
}
