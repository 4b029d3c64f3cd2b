using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using Lanmeno.Beltaro.Sdk.UI.Commands;
using Lanmeno.IxnoTo.UI.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.SignalR.Client;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.IxnoTo.UI.Windows.DeployWindow.ViewModels;

/// <summary>A custom validation class that handles a mandatory field.</summary>
public class MandatoryRule : ValidationRule
{
    /// <summary>Get or sets the name of the field being validated.</summary>
    /// <remarks>The validation criteria must not change depending on this name.</remarks>
    public string fieldName { get; set; }

    /// <summary>Runs validation on a value.</summary>
    /// <param name="value">The value we're validating.</param>
    /// <param name="cultureInfo">The culture info to use for validation.</param>
    /// <returns>True if the value is valid, otherwise false.</returns>
    public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
    {
        // Whitespace-only input counts as empty, so "   " fails as a missing mandatory value.
        return value is null || String.IsNullOrEmpty(((string)value).Trim())
            ? new ValidationResult(false, $"Mandatory field: {fieldName}")
            : new ValidationResult(true, null);
    }
}

/// <summary>
/// A custom validation class that checks if the server
/// name is unique within the data grid.
/// </summary>
public class UniqueServerNameRule : ValidationRule
{
    /// <summary>Runs validation on a value.</summary>
    /// <param name="value">The value we're validating.</param>
    /// <param name="cultureInfo">The culture info to use for validation.</param>
    /// <returns>True if the server name is valid, otherwise false</returns>
    public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
    {
        // The value is lowercased before lookup, so the check is case-insensitive only if
        // ServerNameList holds lowercase names; "Prod" and "prod" then clash. A null value throws
        // here rather than failing validation.
        return ServerConfigViewModel.ServerNameList.Contains(((string)value).ToLower())
            ? new ValidationResult(false, "Please enter a unique server name")
            : new ValidationResult(true, null);
    }
}

/// <summary>
/// A custom validation class that checks if the URL string
/// is of the correct type
/// </summary>
public class ValidURLName : ValidationRule
{
    /// <summary>Returns true if a value is a valid URL.</summary>
    /// <param name="value">The value we're validating.</param>
    /// <param name="cultureInfo">The culture info to use for validation.</param>
    /// <returns>True if the searchString starts with http:// or https://, otherwise false.</returns>
    public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
    {
        // Only absolute http or https addresses pass; a relative path or an ftp or file URI is
        // rejected even though it parses.
        bool validURL = Uri.TryCreate((string)value, UriKind.Absolute, out Uri uriResult) &&
                (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        string message = validURL ? null : "Please enter a valid URL";
        return new ValidationResult(validURL, message);
    }
}

/// <summary>
/// The deploy window's view model: the saved servers, the one to deploy to, and the deploy.
/// </summary>
public class DeployViewModel : INotifyPropertyChanged
{
    private readonly MainViewController controller;
    private readonly Func<string, bool> confirmDelete;
    private Configuration.Server selectedServerConfig;

    /// <param name="confirmDelete">Asked with a server's name before the server is deleted; true lets the delete go ahead.</param>
    internal DeployViewModel(MainViewController controller, Func<string, bool> confirmDelete)
    {
        this.controller = controller;
        this.confirmDelete = confirmDelete;

        ServerConfigList = new ObservableCollection<Configuration.Server>(controller.ServerConfigList);
        // The server deployed to last time is offered first.
        SelectedServerConfig = ServerConfigList.FirstOrDefault(s => s.Name == controller.LastDeployedServerName) ?? ServerConfigList.FirstOrDefault();

        AddServerCommand = new DelegateCommand(() => ShowServerConfig(ServerConfigDetailDisplayMode.Add));
        EditServerCommand = new DelegateCommand(() => ShowServerConfig(ServerConfigDetailDisplayMode.Edit), () => SelectedServerConfig != null);
        DeleteServerCommand = new DelegateCommand(DeleteServer, () => SelectedServerConfig != null);
        DeployCommand = new DelegateCommand(Deploy, () => SelectedServerConfig != null);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<Configuration.Server> ServerConfigList { get; }

    public Configuration.Server SelectedServerConfig
    {
        get => selectedServerConfig;
        set
        {
            selectedServerConfig = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedServerConfig)));
        }
    }

    /// <summary>
    /// Whether the server's page opens once the deployment is done.
    /// </summary>
    public bool OpenServer { get; set; }

    public ICommand AddServerCommand { get; }

    public ICommand EditServerCommand { get; }

    public ICommand DeleteServerCommand { get; }

    public ICommand DeployCommand { get; }

    /// <summary>
    /// Saves the server list; the window calls it when it closes.
    /// </summary>
    public void PersistTheConfigList(object sender, CancelEventArgs e)
    {
        controller.ServerConfigList = ServerConfigList.ToArray();
    }

    private void ShowServerConfig(ServerConfigDetailDisplayMode displayMode)
    {
        ServerConfigWindow.Display(new ServerConfigViewModel(this, displayMode), displayMode);
    }

    private void DeleteServer()
    {
        if (confirmDelete(SelectedServerConfig.Name))
        {
            ServerConfigList.Remove(SelectedServerConfig);
            SelectedServerConfig = ServerConfigList.FirstOrDefault();
        }
    }

    private void Deploy()
    {
        DesignerAnalyticsDeploying.DeployButtonClicked(DesignerAnalyticsClient.Log, OpenServer);

        // The saved solution is exported to a package, which is what the server takes.
        string filePath = Path.Combine(Path.GetTempPath(), controller.UIController.CurrentSolution.Name + ".zip");
        if (!controller.UIController.ExportSolution(filePath))
            return;

        controller.LastDeployedServerName = SelectedServerConfig.Name;
        controller.DeployToServer(filePath, SelectedServerConfig, OpenServer);
    }
}
