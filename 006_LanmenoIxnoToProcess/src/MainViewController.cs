/*
 * Coordinates the main designer window: it builds a UIController and a DebugController, links them
 * to each other through delegates and events, and creates the dockable child windows and command
 * objects that receive this controller. After the view and child windows exist, the constructor
 * subscribes to UIController's property-change stream so that adding processes or services opens
 * their designers and removing containers closes them. User settings such as the default solution
 * folder, server list and MRU entries are read from and saved to a UserConfiguration on every
 * change. Deploys run as ServerHubSubscriptions on long-running tasks, and their status reports
 * are re-raised on the UI thread through DeployStatusChange.
 */
using AvalonDock.Layout;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Lanmeno.IxnoTo.API;
using Lanmeno.IxnoTo.API.Debug.DebugHost;
using Lanmeno.IxnoTo.API.Handlers;
using Lanmeno.IxnoTo.API.Messages;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.IxnoTo.API.Model.Processes.Controls;
using Lanmeno.IxnoTo.Process.Controls.SettingsControl;
using Lanmeno.IxnoTo.Process.Layout;
using Lanmeno.IxnoTo.Resources;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.ReferenceFinding;
using Lanmeno.Beltaro.Domain.Validation;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.API;
using Lanmeno.BeltaroDevelopmentWPF.Helpers;
using static Lanmeno.Beltaro.Common.SDK.Manager.UpdateManager;
using static Lanmeno.Beltaro.Common.UI.Helpers.UIHelpers;
using Lanmeno.Beltaro.Common.UI;
using Lanmeno.IxnoTo.API.Helpers;
using static Lanmeno.IxnoTo.Resources.IconManager;
using Lanmeno.Beltaro.Common.SDK;
using Lanmeno.Beltaro.Common.SDK.Interfaces;

namespace Lanmeno.IxnoTo.Process
{
    /// <summary>
    /// Responsible for coordinating our MainView and associated data
    /// </summary>
    public class MainViewController
    {
        /// <summary>
        /// Raised on the UI thread by TriggerDeployStatusChange, which is the callback given to
        /// each ServerHubSubscription created in DeployToServer.
        /// </summary>
        public event EventHandler<StatusChangeEventArgs> DeployStatusChange;
        public delegate void OnApplicationUpdateAvailable(IApplicationUpdateInfo updateInfo);
        /// <summary>
        /// Raised on the UI thread from CheckForApplicationUpdatesAsync, and only when an update
        /// was found and a handler is attached.
        /// </summary>
        public event OnApplicationUpdateAvailable UpdateAvailable;
        /// <summary>
        /// Backing field for ServerHubSubscriptions; it stays null until the property getter first
        /// creates it.
        /// </summary>
        List<ServerHubSubscription> serverHubSubscriptions;

        /// <summary>
        /// Persisted user settings; the property setters below write to it and call Save straight
        /// away, so every change is stored immediately.
        /// </summary>
        private readonly UserConfiguration userConfiguration;

        public MainViewController(MainView mainView, DebugPackageSettings debugPackage, IApplicationContext context)
        {
            // Context is checked before anything else because userConfiguration and UIController
            // are both built from it.
            Context = context ?? throw new ArgumentNullException(nameof(context));
            userConfiguration = new(Context);

            DebugController = new DebugController();

            UIController = new UIController(Context, debugPackage);

            // The saved default directory becomes the starting solution directory only if it still
            // exists on disk.
            if (Directory.Exists(DefaultSolutionDirectory))
                UIController.CurrentSolutionDirectory = DefaultSolutionDirectory;

            UIController.SolutionClosed += UIController_SolutionClosed;
            UIController.FindReferencesComplete += UIController_FindReferencesComplete;
            // Editors query and change breakpoints and logpoints through these delegates, so the
            // UI side reaches DebugController only through them.
            UIController.HasBreakpoint = DebugController.HasBreakpoint;
            UIController.AddBreakpoint = DebugController.AddBreakpoint;
            UIController.RemoveBreakpoint = DebugController.RemoveBreakpoint;
            UIController.HasLogpoint = DebugController.HasLogpoint;
            UIController.AddLogpoint = DebugController.AddLogpoint;
            UIController.RemoveLogpoint = DebugController.RemoveLogpoint;

            // Each command object is given this controller, so they are created only after
            // UIController and DebugController exist.
            UICommands = new BeltaroUICommands(this);
            ExecutionCommands = new ExecutionCommands(this);
            SolutionCommands = new SolutionCommands(this);
            SolutionCommands.ItemAdded += (object sender, SolutionCommands.ItemAddedEventArgs args) =>
            {
                UIController.HandleNewObject(args.Item);
            };
            // Compilation is linked the other way: the debug controller compiles processes and
            // services through UIController's methods.
            DebugController.CompileProcess = UIController.CompileProcess;
            DebugController.CompileService = UIController.CompileService;

            // Every debugger notification goes through this helper; the null-conditional call
            // drops updates while UIController has no ProcessDebuggerInfo handler.
            Action<DebuggerInfo> updateWithDebuggerInfo = (debuggerInfo) => UIController.ProcessDebuggerInfo?.Invoke(debuggerInfo);

            // Entering or leaving debug mode pushes an empty DebuggerInfo, so the debug displays
            // start and end in a blank state.
            DebugController.DebugModeEntered += (Designer.API.Model.ProcessBase process) =>
            {
                UIController.DebugMode = true;
                updateWithDebuggerInfo(new DebuggerInfo());
            };
            DebugController.DebuggerStarted += (debuggerInfo) => updateWithDebuggerInfo(debuggerInfo);
            DebugController.DebuggerInfoUpdate += (debuggerInfo) => updateWithDebuggerInfo(debuggerInfo);
            DebugController.DebuggerStopped += (debuggerInfo) =>
            {
                // A stop caused by a debugger statement activates the debug output window. That
                // window is created later in InitializeChildWindows, which is fine because this
                // lambda runs only when the event fires.
                if (debuggerInfo.StopReason == Designer.API.Debug.Debugger.StopReason.DebuggerStatement)
                    DebugOutputEditorForm.IsActive = true;
                updateWithDebuggerInfo(debuggerInfo);
            };
            DebugController.DebugModeFinished += () =>
            {
                UIController.DebugMode = false;
                updateWithDebuggerInfo(new DebuggerInfo());
            };

            // The view, docker, layout and child windows must all exist before the subscriptions
            // below, because their handlers call into MainView.
            MainView = mainView;
            Docker = new MainViewDocker(this);
            LayoutConfiguration = WindowLayoutConfiguration.Initialize(Context);
            InitializeChildWindows();

            // Removals of projects from a solution, events from a service, or items from a
            // container close the designers of the removed processes and of any processes nested
            // inside the removed items.
            UIController.AllPropertyChanges
                .Where(args => args.IsCollectionProperty && args.AsCollectionPropertyChangedEventArgs().EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                .Where(args => (args.Owner is Solution && args.PropertyName == "Projects") || (args.Owner is Service && args.PropertyName == "Events") || (args.Owner is ItemContainer && args.PropertyName == "Items"))
                .Subscribe(args => CloseItemDesigners(args.AsCollectionPropertyChangedEventArgs().EventArgs.OldItems.OfType<DomainItem>()));

            // Additions to any container's Items open designers. New processes open directly, and
            // each new service opens its first event if it has one. For example, adding two
            // services where only one has events opens one designer.
            UIController.AllPropertyChanges
                .Where(args => typeof(ItemContainer).IsAssignableFrom(args.Owner.GetType())
                    && args.PropertyName == "Items"
                    && args.IsCollectionProperty
                    && args.AsCollectionPropertyChangedEventArgs().EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                .Subscribe(args =>
                {
                    var newProcesses = args.AsCollectionPropertyChangedEventArgs().EventArgs.NewItems.OfType<Domain.Process>();
                    // OpenProcessDesigners does nothing while an undo or redo is in progress.
                    if (newProcesses.Any())
                        OpenProcessDesigners(newProcesses);
                    var newServicesWithEvents = args.AsCollectionPropertyChangedEventArgs().EventArgs.NewItems.OfType<Service>();
                    if (newServicesWithEvents.Any())
                    {
                        var newEvents = newServicesWithEvents.Select(service => service.Events.FirstOrDefault()).Where(@event => @event != null);
                        if (newEvents.Any())
                            OpenProcessDesigners(newEvents);
                    }
                });
        }

        public MainView MainView { get; private set; }

        public MainViewDocker Docker { get; private set; }

        public WindowLayoutConfiguration LayoutConfiguration { get; private set; }

        public BeltaroUICommands UICommands { get; private set; }

        public ExecutionCommands ExecutionCommands { get; private set; }

        public SolutionCommands SolutionCommands { get; private set; }

        public DebugController DebugController { get; }

        /// <summary>
        /// The UIController has responsibility for centralised/communal UI functionality,
        /// for example relating to domain item events, maintaining item state and factories.
        /// </summary>
        public UIController UIController { get; }

        /// <summary>
        /// Our internal application context
        /// </summary>
        public IApplicationContext Context { get; }

        /// <summary>
        /// Most Recently Used items
        /// </summary>
        public MRUItem[] MRUItems
        {
            get
            { 
                // Returns the array kept in userConfiguration; UIController_SolutionClosed adds
                // entries when a saved solution closes.
                return userConfiguration.MRU;
            }
        }

        /// <summary>
        /// Window that displays editor for the current solution
        /// </summary>
        public SolutionControlDockContent SolutionEditorForm { get; private set; }

        /// <summary>
        /// Whether or not our window for displaying the currents solution is visible or not
        /// </summary>
        public bool SolutionEditorFormVisible
        {
            // Visible means the form exists and is not hidden; the setter calls Show or Hide on
            // the form. The other visibility properties below follow the same pattern.
            get { return IsDockContentVisible(SolutionEditorForm); }
            set { SetDockContentVisibility(SolutionEditorForm, value); }
        }

        /// <summary>
        /// Window that displays editor for the currently selected item
        /// </summary>
        public PropertyControlDockContent PropertyEditorForm { get; private set; }

        /// <summary>
        /// Whether or not our window for displaying the currently selected item is visible or not
        /// </summary>
        public bool PropertyEditorFormVisible
        {
            get { return IsDockContentVisible(PropertyEditorForm); }
            set { SetDockContentVisibility(PropertyEditorForm, value); }
        }

        /// <summary>
        /// Window that displays for logging information
        /// </summary>
        public OutputControlDockContent OutputEditorForm { get; private set; }

        /// <summary>
        /// Whether or not our window for logging information is visible or not
        /// </summary>
        public bool OutputFormVisible
        {
            get { return IsDockContentVisible(OutputEditorForm); }
            set { SetDockContentVisibility(OutputEditorForm, value); }
        }

        /// <summary>
        /// Window that displays validation errors
        /// </summary>
        public ValidationControlDockContent ValidationEditorForm { get; private set; }

        /// <summary>
        /// Whether or not our window for displaying validation errors is visible or not
        /// </summary>
        public bool ValidationEditorFormVisible
        {
            get { return IsDockContentVisible(ValidationEditorForm); }
            set { SetDockContentVisibility(ValidationEditorForm, value); }
        }

        /// <summary>
        /// Window that displays information when debugging
        /// </summary>
        public DebugOutputControlDockContent DebugOutputEditorForm { get; private set; }

        /// <summary>
        /// Window that displays call stack information when debugging
        /// </summary>
        public DebugCallStackControlDockContent DebugCallStackEditorForm { get; private set; }

        /// <summary>
        /// Window that displays value information when debugging
        /// </summary>
        public DebugValueControlDockContent DebugValueEditorForm { get; private set; }

        /// <summary>
        /// Window that displays search
        /// </summary>
        public SearchControlDockContent SearchEditorForm { get; private set; }

        /// <summary>
        /// Whether or not our window for displaying search is visible or not
        /// </summary>
        public bool SearchEditorFormVisible
        {
            get { return IsDockContentVisible(SearchEditorForm); }
            set { SetDockContentVisibility(SearchEditorForm, value); }
        }

        public FindReferencesControlDockContent FindReferencesEditorForm { get; private set; }

        public bool FindReferencesFormVisible
        {
            get { return IsDockContentVisible(FindReferencesEditorForm); }
            set { SetDockContentVisibility(FindReferencesEditorForm, value); }
        }

        public PluginControlDockContent PluginEditorForm { get; private set; }

        public bool PluginEditorFormVisible
        {
            get { return IsDockContentVisible(PluginEditorForm); }
            set { SetDockContentVisibility(PluginEditorForm, value); }
        }

        /// <summary>
        /// Id of the current process being edited in read mode
        /// </summary>
        public string ReadModeProcessId { get; private set; }

        /// <summary>
        /// Assigning this stores the value and saves the configuration at once; the three
        /// properties below do the same.
        /// </summary>
        public string DefaultSolutionDirectory
        {
            get
            {
                return userConfiguration.DefaultSolutionDirectory;
            }
            set
            {
                userConfiguration.DefaultSolutionDirectory = value;
                userConfiguration.Save();
            }
        }

        public ServerConfig[] ServerConfigList
        {
            get
            {
                return userConfiguration.ServerConfigList;
            }

            set 
            {
                userConfiguration.ServerConfigList = value;
                userConfiguration.Save();
            }
        }

        public string LastDeployedServerName
        {
            get
            {
                return userConfiguration.LastDeployedServerName;
            }

            set
            {
                userConfiguration.LastDeployedServerName = value;
                userConfiguration.Save();
            }
        }

        public bool ShowBlankSlateServiceEventPopup
        {
            get
            {
                return userConfiguration.ShowBlankSlateServiceEventPopup;
            }

            set
            {
                userConfiguration.ShowBlankSlateServiceEventPopup = value;
                userConfiguration.Save();
            }
        }

        /// <summary>
        /// Read-only here; it can be turned off only through DisableAddPluginsAnimationPopup.
        /// </summary>
        public bool IsAddPluginsAnimationEnabled
        {
            get
            {
                return userConfiguration.IsAddPluginsAnimationEnabled;
            }
        }

        public void DisableAddPluginsAnimationPopup()
        {
            userConfiguration.DisableAddPluginsAnimation();
        }

        /// <summary>
        /// Read from DebugController, whereas UIController.DebugMode is set by the DebugModeEntered
        /// and DebugModeFinished handlers.
        /// </summary>
        public bool DebugMode => DebugController.DebugMode;

        /// <summary>
        /// Our list of connections to the HubService on servers being monitored for status (for deployment/debug)
        /// </summary>
        public List<ServerHubSubscription> ServerHubSubscriptions
        {
            get
            {
                // If null is assigned through the setter, the next read creates a new empty list,
                // so readers never get null.
                if (serverHubSubscriptions == null)
                {
                    serverHubSubscriptions = new List<ServerHubSubscription>();
                }
                return serverHubSubscriptions;
            }
            set
            {
                serverHubSubscriptions = value;
            }
        }

        public ControlTemplate GetImage(AppIcon appIcon)
        {
            return GetIcon(appIcon);
        }

        /// <summary>
        /// Calls UpdateManager to check for available updates
        /// </summary>
        public async Task CheckForApplicationUpdatesAsync()
        {
            // Passing CancellationToken.None means this check cannot be cancelled from here; a
            // null result means no update is available.
            var appUpdateInfo = await CheckForUpdatesAsync(Context, CancellationToken.None);

            if (appUpdateInfo != null && UpdateAvailable != null)
                RaiseEventOnUIThread(UpdateAvailable, appUpdateInfo);
        }

        public void StartRefreshServerPackages()
        {
            // Both factory arguments are null, and the refresh is started without a cancellation
            // token.
            Context.CreatePackageManager(null, null).StartRefresh(CancellationToken.None);
        }
        
        public void InstallUpdates(IApplicationUpdateInfo updateInfo)
        {
            // Closing the view first gives the user a chance to cancel; if they do, nothing is
            // installed and the application keeps running.
            MainView.Close();

            if (MainView.CloseCancelled)
                return;

            // For the actual installation to take place we must shut down this application first.
            // This event handler launches the installer *after* the application has shut down so
            // we're not trying to copy files over files that are currently loaded by the main app.
            Application.Current.Exit += (_, __) =>
            {
                // The installer path comes from the update info captured in this closure; if the
                // info is null, the application just exits.
                if (updateInfo != null)
                    LaunchInstall(updateInfo.InstallFile, "", false);
            };

            // Shutdown raises Application.Exit, which runs the handler registered above.
            Application.Current.Shutdown();
        }
        
        public void DeployToServer(ServerConfig serverConfig, bool openServer = false)
        {
            // Deploys are limited by server address, compared without regard to case, so a second
            // deploy to the same address is refused while one is still listed.
            if (AnotherDeployToServerInProgress(serverConfig))
            {
                _ = MessageBox.Show("Another deploy to [" + serverConfig.ServerName + "] is already in progress. Please wait for it to close.", "Deploy in progress", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var serverHubSubscription = new ServerHubSubscription(this, serverConfig, TriggerDeployStatusChange, openServer);
            // The subscription is added to the list before its connection starts, so a deploy to
            // the same address started right after this one is refused.
            ServerHubSubscriptions.Add(serverHubSubscription);

            // LongRunning asks the scheduler for a dedicated thread. The returned task is
            // discarded, so this method returns without waiting for the connection.
            _ = Task.Factory.StartNew(() => serverHubSubscription.StartServerConnectionAsync(),
                CancellationToken.None,
                TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }


        public void SelectItem(SimpleValidationRecord simpleValidation)
        {
            // A null record, or a record without an item, is ignored.
            if (simpleValidation?.Item == null)
                return;

            // A validation issue on the solution's Names property opens the settings designer
            // instead of selecting a node.
            if (simpleValidation.Item is Solution && simpleValidation.PropertyName == "Names")
            {
                MainView.GetSettingsDesignerAndSetIfNotExists();
                return;
            }

            SelectItem(simpleValidation.Item);
        }

        public void SelectProcess(Designer.API.Model.ProcessBase processUiItem)
        {
            MainView.GetProcessDesignerAndSetIfNotExists(processUiItem);
            SolutionEditorForm.SolutionControl.SelectNode(processUiItem);
        }
        public void SelectItem(DomainItem item)
        {
            // The UI wrapper is fetched first. Settings select inside the settings designer, and
            // processes open a designer and select their tree node. Functions and execution paths
            // open the designer of the process that contains them and select the node there.
            // Anything else is selected in the solution tree.
            UIItem uiItem = UIController.Get(item);
            if (item is Domain.Setting)
                ((SettingsControl)((LayoutContent)MainView.GetSettingsDesignerAndSetIfNotExists()).Content).SelectSetting((Designer.API.Model.Setting)uiItem);
            else if (item is Domain.ProcessBase)
            {
                MainView.GetProcessDesignerAndSetIfNotExists((Designer.API.Model.ProcessBase)uiItem);
                SolutionEditorForm.SolutionControl.SelectNode(uiItem);
            }
            else if (item is Domain.Function || item is Domain.ExecutionPath)
            {
                var processItem = FindProcess(item);
                // If no enclosing process is found, nothing is selected.
                if (processItem != null)
                {
                    var uiProcess = UIController.Get<Designer.API.Model.ProcessBase>(processItem);
                    ((ProcessControlDockContent)(object)MainView.GetProcessDesignerAndSetIfNotExists(uiProcess)).ProcessControl.SelectItemNode(uiItem);
                }
            }
            else
                SolutionEditorForm.SolutionControl.SelectNode(uiItem);
        }

        public void ResetReadModeProcessId()
        {
            ReadModeProcessId = null;
        }

        public void AssignNewReadModeProcessId(string processId)
        {
            ReadModeProcessId = processId;
        }

        public void CloseReadModeProcessEditorTab()
        {
            // With no read-mode process nothing happens; otherwise the id is cleared even when no
            // matching tab is open.
            if (ReadModeProcessId != null)
            {
                if (MainView.GetDockContent(ReadModeProcessId) is ProcessControlDockContent processControlDockContent)
                    ((LayoutContent)processControlDockContent).Close();
                ResetReadModeProcessId();
            }
        }

        /// <summary>
        /// Recursively find the process item that's associated with the item.
        /// </summary>
        private static Domain.ProcessBase FindProcess(DomainItem item)
        {
            // Walks up Parent links until it reaches a process or runs out of parents. For a
            // function inside a process inside a container, the process is returned; for an item
            // with no process above it, null is returned.
            while (item != null && !(item is Domain.ProcessBase))
                item = item.Parent;
            return (Domain.ProcessBase)item;
        }

        private bool AnotherDeployToServerInProgress(ServerConfig serverConfig)
        {
            // Any listed subscription with the same server address counts as in progress, whatever
            // its state.
            return ServerHubSubscriptions.Any(sub => sub.ServerConfig.ServerAddress.Equals(serverConfig.ServerAddress, StringComparison.InvariantCultureIgnoreCase));
        }

        private void SetDockContentVisibility(ADockableContent dockContent, bool show)
        {
            // The form is used without a null check, unlike IsDockContentVisible, so the forms
            // must already be created by InitializeChildWindows.
            if (show)
                dockContent.Show();
            else
                dockContent.Hide();
        }

        private bool IsDockContentVisible(ADockableContent dockContent)
        {
            // A form that hasn't been created yet counts as hidden.
            return dockContent != null && !dockContent.IsHidden;
        }

        private void InitializeChildWindows()
        {
            SolutionEditorForm = new SolutionControlDockContent(this);
            PropertyEditorForm = new PropertyControlDockContent(this);
            OutputEditorForm = new OutputControlDockContent(this);
            PluginEditorForm = new PluginControlDockContent(this);
            ValidationEditorForm = new ValidationControlDockContent(this);
            DebugOutputEditorForm = new DebugOutputControlDockContent(this);
            DebugCallStackEditorForm = new DebugCallStackControlDockContent(this);
            DebugValueEditorForm = new DebugValueControlDockContent(this);
            SearchEditorForm = new SearchControlDockContent(this);
            FindReferencesEditorForm = new FindReferencesControlDockContent(this);
            // The controller starts with no read-mode process tab.
            ResetReadModeProcessId();
        }

        private void OpenProcessDesigners(IEnumerable<Domain.ProcessBase> processes)
        {
            // Nothing is opened while UIController is applying an undo or redo.
            if (UIController.IsBusyWithUndoRedo) return;

            foreach (var processDomainItem in processes)
            {
                MainView.GetProcessDesignerAndSetIfNotExists(UIController.Get<Designer.API.Model.ProcessBase>(processDomainItem));
            }
        }

        private void CloseItemDesigners(IEnumerable<DomainItem> items)
        {
            // Both removed processes and processes nested anywhere inside the removed items are
            // closed, by matching their Id against open dock content.
            foreach (var processdDomainItem in items.OfType<Domain.ProcessBase>().Concat(items.SelectMany(x => x.GetDescendantsOfType<Domain.ProcessBase>())))
            {
                MainView.CloseDockContent(processdDomainItem.Id);
            }
        }

        private void UIController_SolutionClosed(string name, string path)
        {
            // Only a solution with a path updates the default directory and the MRU list; designer
            // windows close in every case.
            if (!string.IsNullOrEmpty(path))
            {
                // The folder containing the solution file becomes the new default; for example,
                // dir\App.sln gives dir.
                userConfiguration.DefaultSolutionDirectory = Path.GetDirectoryName(path);
                userConfiguration.AddMRUItem(name, path);
                userConfiguration.Save();
            }

            MainView.CloseAllDesignerWindows();
        }

        private void UIController_FindReferencesComplete(string qualifiedPath, List<ReferenceFindingResult> results)
        {
            // The title shows the searched path, and the window is then shown and activated so the
            // results are in view.
            FindReferencesEditorForm.Title = $"References to {qualifiedPath}";
            FindReferencesFormVisible = true;
            FindReferencesEditorForm.IsActive = true;
        }

        /// <summary>
        /// Payload for DeployStatusChange, reporting the server, a message, whether the deploy is
        /// still running, whether it succeeded, and whether the server should be opened.
        /// </summary>
        public class StatusChangeEventArgs : EventArgs
        {
            public ServerConfig ServerConfig { get; set; }
            public string Message { get; set; }
            public bool InProgress { get; set; }
            public bool DeploySuccess { get; set; }
            public bool OpenServer { get; set; }

        }

        private void TriggerDeployStatusChange(object sender, StatusChangeEventArgs args)
        {
            // The check means no UI-thread dispatch is made when nobody is listening.
            if (DeployStatusChange != null)
                RaiseEventOnUIThread(DeployStatusChange, sender, args);
        }
    }
}
