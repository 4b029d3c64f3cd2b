using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Lanmeno.Beltaro.Common.Sdk;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Debug;
using Lanmeno.IxnoTo.Api.Editors.CustomTypeEditor;
using Lanmeno.IxnoTo.Api.Editors.CustomTypeEditor.Models;
using Lanmeno.IxnoTo.Api.Editors.ProcessParameterEditor;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.Api.Secrets;
using Lanmeno.IxnoTo.Api.TestExplorer;
using Lanmeno.IxnoTo.Api.Update;
using Lanmeno.IxnoTo.Api.Validation;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Domain.Search;
using Lanmeno.Beltaro.Domain.Undo;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Packages.Api;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Packages.Api.Client.NuGet;
using Lanmeno.Beltaro.Packages.Api.Server;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Persistence.Helpers;
using Lanmeno.Beltaro.Sdk.UI.Controls;
using Lanmeno.Beltaro.Sdk.UI.Editors;
using Lanmeno.Beltaro.Sdk.UI.Windows;
using Lanmeno.Beltaro.TypeImport.Interfaces;
using Lanmeno.Beltaro.Undo;
using Lanmeno.Wpf.PropertyGrid.Transactioning;
using ManagerSolutionDependencyManager = Lanmeno.Beltaro.Common.Sdk.Manager.SolutionDependencyManager;

namespace Lanmeno.IxnoTo.Api
{
    /// <summary>
    /// This class represents the entry point for all user interface functionality
    /// </summary>
    public sealed class UIController : Lanmeno.Wpf.PropertyGrid.Transactioning.ITransactionManager, Lanmeno.Beltaro.Interfaces.Plugin.Contexts.ITransactionManager, IDisposable
    {
        /// <summary>
        /// The default solution file extension
        /// </summary>
        internal const string DefaultFileExtension = "solution";

        /// <summary>
        /// The dialog filter for solution files
        /// </summary>
        private const string DialogFilter = "Beltaro solution (*.solution)|*.solution";

        /// <summary>
        /// The filter for the export zip file
        /// </summary>
        private const string ExportFilter = "Zip file (*.zip)|*.zip";

        /// <summary>
        /// The logger for this class
        /// </summary>
        private static readonly Common.Sdk.Logging.Logger logger = LogManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Every error-level message is logged locally and also sent to the crash reporter as a new
        /// exception.
        /// </summary>
        private static readonly Action<string, TraceLevel> loggerCallback = (s, tl) =>
        {
            logger.Log(tl, s);
            if (tl == TraceLevel.Error)
            {
#pragma warning disable CA1303 // Parameter is a compile time string
                DesignerRaygunClient.Logger.Send(new Exception(s));
#pragma warning restore CA1303 // Parameter is a compile time string
            }
        };

        private readonly PackageAssembliesLoadingScope packageAssembliesLoadingScope;

        private PluginTracker pluginTracker;
        private UndoController undoController;
        private UIItemCache cache;
        private UIItem currentObject;
        private readonly ValidationThread validationThread;
        private readonly Subject<PropertyChangedEventArgsBase> allPropertyChanges;
        private IDisposable allPropertyChangesBroadcastSubscription;
        private IDisposable validationSubscription;
        private IDisposable unsavedChangesSubscription;
        private IDisposable testProjectChangesSubscription;
        private bool hasUnsavedDomainChanges;
        private bool hasUnsavedPluginChanges;

        private readonly string defaultDirectory;
        private string exportDirectory;

        /// <summary>
        /// Gets the <see cref="LongRunningTaskManager"/>
        /// </summary>
        public LongRunningTaskManager LongRunningTaskManager { get; init; } = new DefaultLongRunningTaskManager();

        /// <summary>
        /// Initialises a new instance of the <see cref="UIController"/> class.
        /// </summary>
        public UIController(
            IApplicationContext context,
            PackageLoadContextProvider packageLoadContextProvider,
            DebugPluginPackage debugPluginPackage = null)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));

            SolutionDependencyManager = new ManagerSolutionDependencyManager(
                new Configuration(Context).PackageInstallPath, Context,
                packageLoadContextProvider, ResolveInLoadContext, loggerCallback);

            PluginManager = new Common.Sdk.Manager.PluginManager(
                new Configuration(Context).PackageInstallPath, Context,
                packageLoadContextProvider, ResolveInLoadContext, loggerCallback, debugPluginPackage);
            // Any change to plugin use marks the solution unsaved. The extra persistence types of
            // every plugin are registered again so newly used plugin types can be written out.
            PluginManager.PluginsInUseChanged += (_, _) =>
            {
                hasUnsavedPluginChanges = true;

                foreach (var pd in PluginManager.Plugins)
                    pd.Assembly.RegisterAdditionalPersistenceTypes();
            };

            // Owned by this controller and disposed in Dispose after the solution is closed.
            packageAssembliesLoadingScope = Common.Sdk.Helpers.PackageAssembliesLoadingScopeHelpers.Create(SolutionDependencyManager, PluginManager);

            DebugPluginPackage = debugPluginPackage;
            Commands = new UICommands(this);
            Commands.ItemAdded += Commands_ItemAdded;
            defaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            CurrentSolutionDirectory = defaultDirectory;
            exportDirectory = defaultDirectory;
            validationThread = new ValidationThread(ValidateSolution);
            // Without a WPF application there is no exit hook, and validationThread is never
            // disposed here.
            if (Application.Current is not null)
            {
                Application.Current.Exit += (_, _) => validationThread.Dispose();
            }
            pluginTracker = null;
            undoController = null;
            currentObject = null;
            CurrentSolution = null;
            allPropertyChanges = new Subject<PropertyChangedEventArgsBase>();
            cache = null;
            // These static initialisers are replaced by every controller that is built, so the
            // most recent instance is the one the shared controls call back into.
            RuntimeValueSelector.Initialize += (designerContext) => { return new Controls.RuntimeValueSelector(designerContext, this); };
            TypeReferenceSelector.Initialize += (typeReferenceSelector) => { return new Controls.TypeReferenceSelector(this, typeReferenceSelector); };
            VariablesSelector.Initialize += (designerContext) => { return new Controls.VariablesSelector.VariablesSelector(designerContext, this); };
            ValidatorTextBox.Initialize = Controls.SdkUITextBoxControlFactory.Initialize;
            TypeRestrictedValueEditor.EditorInlineTemplate = Editors.EditorResources.TypeRestrictedValueInlineEditorTemplate;
        }

        /// <summary>
        /// Occurs when a solution is opened
        /// </summary>
        public event OnSolutionOpened SolutionOpened;

        /// <summary>
        /// Occurs when a solution is closing
        /// </summary>
        public event OnSolutionClosing SolutionClosing;

        /// <summary>
        /// Occurs when a solution is closed
        /// </summary>
        public event OnSolutionClosed SolutionClosed;

        /// <summary>
        /// Occurs when the current object has changed
        /// </summary>
        public event OnCurrentObjectChanged CurrentObjectChanged;

        /// <summary>
        /// Occurs when a new object is added to the solution
        /// </summary>
        public event OnNewObjectAdded NewObjectAdded;

        /// <summary>
        /// Occurs when the validation has been completed
        /// </summary>
        public event OnValidationComplete ValidationComplete;

        /// <summary>
        /// Occurs when the search has been completed
        /// </summary>
        public event OnSearchComplete SearchComplete;

        /// <summary>
        /// Occurs when the find references search has been completed
        /// </summary>
        public event OnFindReferencesComplete FindReferencesComplete;

        /// <summary>
        /// Occurs when a plugin is changed - added or removed from use - in the current solution
        /// </summary>
        public event OnPluginUseChanged PluginUseChanged;

        /// <summary>
        /// Occurs when a drag operation begins to indicate which tabs can be dragged onto
        /// </summary>
        public event OnShowInactiveProcessTabsForDragDrop IndicateInactiveProcessTabsForDragDrop;

        /// <summary>
        /// Occurs when a drag operation is complete and the tab drag-drop indicators should be hidden
        /// </summary>
        public event OnRemoveDragDropIndicatorsFromProcessTabs RemoveProcessTabDragDropIndicators;

        /// <summary>
        /// Occurs when an item is added to/removed from the test project
        /// </summary>
        public event OnTestExplorerItemsChanged TestExplorerItemsChanged;

        /// <summary>
        /// Occurs when a test run is requested for the selected item
        /// </summary>
        public event OnTestRunRequestedForSelectedItem TestRunRequestedForSelectedItem;

        /// <summary>
        /// Gets a reference to the <see cref="IApplicationContext"/>
        /// </summary>
        public IApplicationContext Context { get; }

        /// <summary>
        /// Gets the <see cref="ManagerSolutionDependencyManager"/> for this solution
        /// </summary>
        public ManagerSolutionDependencyManager SolutionDependencyManager { get; }

        /// <summary>
        /// Gets the <see cref="Common.Sdk.Manager.PluginManager"/> for this solution
        /// </summary>
        public Common.Sdk.Manager.PluginManager PluginManager { get; }

        /// <summary>
        /// Gets a reference to a local plugin package to debug
        /// </summary>
        public DebugPluginPackage DebugPluginPackage { get; }

        /// <summary>
        /// Gets a reference to the <see cref="UICommands"/>
        /// </summary>
        public UICommands Commands { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the solution is being debugged
        /// </summary>
        public bool IsDebugging { get; set; }

        /// <summary>
        /// Gets a value indicating whether there is a solution loaded
        /// </summary>
        public bool IsSolutionLoaded
        {
            get
            {
                return CurrentSolution != null;
            }
        }

        /// <summary>
        /// Gets or sets the ability to query for a breakpoint set for a given item's id
        /// </summary>
        public Func<string, bool> HasBreakpoint { get; set; }

        /// <summary>
        /// Gets or sets the callback function for when a breakpoint is added
        /// </summary>
        public Action<string> AddBreakpoint { get; set; }

        /// <summary>
        /// Gets or sets the callback function for when a breakpoint is removed
        /// </summary>
        public Action<string> RemoveBreakpoint { get; set; }

        /// <summary>
        /// Gets or sets the ability to query for a logpoint set for a given item's id
        /// </summary>
        public Func<string, bool> HasLogpoint { get; set; }

        /// <summary>
        /// Gets or sets the callback function for when a logpoint is added
        /// </summary>
        public Action<string> AddLogpoint { get; set; }

        /// <summary>
        /// Gets or sets the callback function for when a logpoint is removed
        /// </summary>
        public Action<string> RemoveLogpoint { get; set; }

        /// <summary>
        /// Gets or sets the callback function for processing debug thread info
        /// </summary>
        public Action<IProcessThreadInfo> ProcessDebugThreadInfo { get; set; }

        /// <summary>
        /// Gets a reference to the current solution
        /// </summary>
        public Model.Solution CurrentSolution { get; private set;  }      

        /// <summary>
        /// Gets a reference to the current folder
        /// </summary>
        public Model.Folder CurrentFolder { get; private set; }

        /// <summary>
        /// Gets a reference to the current process
        /// </summary>
        public Model.ProcessBase CurrentProcess { get; private set; }

        /// <summary>
        /// Gets a reference to the current service
        /// </summary>
        public Model.Service CurrentService { get; private set; }

        /// <summary>
        /// Gets a reference to the current test project
        /// </summary>
        public Model.TestProject CurrentTestProject { get; private set; }

        /// <summary>
        /// Gets or sets the current solution directory
        /// </summary>
        public string CurrentSolutionDirectory { get; set; }

        /// <summary>
        /// Gets or sets the current object
        /// </summary>
        public UIItem CurrentObject
        {
            get
            {
                return currentObject;
            }
            set
            {
                currentObject = value;
                // The Current* items are recomputed from the new value before CurrentObjectChanged
                // is raised, so handlers see consistent values.
                SetCurrentItems(value);
                CurrentObjectChanged?.Invoke(currentObject);
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are unsaved changes in the current solution
        /// </summary>
        public bool HasUnsavedChanges
        {
            get
            {
                return hasUnsavedDomainChanges || hasUnsavedPluginChanges;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the solution can be saved
        /// </summary>
        public bool CanSaveSolution
        {
            get
            {
                return IsSolutionLoaded;
            }
        }

        /// <summary>
        /// Gets a value indicating whether an undo is possible
        /// </summary>
        public bool CanUndo
        {
            get
            {
                return undoController != null && undoController.CanUndo;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a redo is possible
        /// </summary>
        public bool CanRedo
        {
            get
            {
                return undoController != null && undoController.CanRedo;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the undo controller is busy
        /// </summary>
        public bool IsBusyWithUndoRedo { get; private set; }

        /// <summary>
        /// Gets all property changes that have occurred on items in the current solution
        /// </summary>
        public IObservable<PropertyChangedEventArgsBase> AllPropertyChanges
        {
            get
            {
                return allPropertyChanges;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            // Package managers are reset without prompting, so unsaved changes are dropped on
            // dispose.
            CloseSolutionWithoutConfirmation(resetPackageManagers: true);

            packageAssembliesLoadingScope.Dispose();
        }

        /// <summary>
        /// Gets a list of packages that are in use in the current solution
        /// </summary>
        /// <returns>The list of packages in use</returns>
        public IEnumerable<BeltaroPackage> GetPackagesInUse()
        {
            return SolutionDependencyManager.PackagesInUse.Concat(PluginManager.PackagesInUse);
        }

        /// <summary>
        /// Clears the <see cref="CurrentObject"/>
        /// </summary>
        /// <param name="context">The object to clear, used to identify whether the current object is of the same solution</param>
        public void ClearCurrentObject(UIItem context)
        {
            CurrentObject = null;
            // CurrentObject is cleared, but the folder, process, service and test project context
            // is kept from the given item. A null context clears them all.
            SetCurrentItems(context);
        }
       
        /// <summary>
        /// Gets the UI item corresponding to the specified domain item from the cache
        /// </summary>
        /// <param name="item">The domain item</param>
        /// <returns>The UI item</returns>
        public UIItem Get(DomainItem item)
        {
            if (cache == null)
                return null;

            // The solution is never stored in the cache, so it is returned directly.
            return item is Domain.Solution ? CurrentSolution : cache[item];
        }

        /// <summary>
        /// Gets the UI item corresponding to the specified domain item from the cache
        /// </summary>
        /// <typeparam name="T">The type of UI item to return</typeparam>
        /// <param name="item">The domain item</param>
        /// <returns>The UI item</returns>
        public T Get<T>(DomainItem item) where T : UIItem
        {
            // An item of another type throws InvalidCastException instead of returning null.
            return (T)Get(item);
        }

        /// <summary>
        /// Gets the UI item corresponding to the specified ID from the cache
        /// </summary>
        /// <param name="id">The ID of the domain item</param>
        /// <returns>The UI item</returns>
        public UIItem Get(string id)
        {
            if (cache == null || string.IsNullOrEmpty(id))
                return null;

            // A cache miss falls back to a search of the tree, which finds only processes and
            // functions.
            return cache.Contains(id) ? cache[id] : GetItemFromId(id);
        }

        /// <summary>
        /// Gets the UI item corresponding to the specified ID from the cache
        /// </summary>
        /// <typeparam name="T">The type of UI item to return</typeparam>
        /// <param name="id">The ID of the domain item</param>
        /// <returns>The UI item</returns>
        public T Get<T>(string id) where T : UIItem
        {
            return (T)Get(id);
        }

        /// <summary>
        /// Starts a new solution
        /// </summary>
        /// <param name="createDefaultProcess">Whether a default process should be created</param>
        /// <returns>Whether a new solution was created</returns>
        public async Task<bool> StartNewSolutionAsync(IProgress<string> progress, CancellationToken cancellationToken, bool createDefaultProcess = true)
        {
            try
            {
                // Cancellation is caught as a plain false result, so the caller sees it the same
                // as a cancelled close.
                CloseSolution(out bool closeCancelled);

                if (closeCancelled)
                    return false;

                // Register the dependencies for standard and utilities plugins for new solutions
                await SolutionDependencyRegistration.ForNewSolutionAsync(SolutionDependencyManager, progress, cancellationToken);

                // Create the new domain solution
                var domainSolution = new Domain.Solution();

                // Reset the UI controller for the new solution
                ResetController(domainSolution);

                // Create the default process
                var defaultProcess = createDefaultProcess ? CurrentSolution.AddProcess() : null;

                // Clear undo history for the new solution
                undoController.Clear();

                // A new solution starts as unsaved, so closing it prompts even if nothing was
                // edited.
                hasUnsavedDomainChanges = true;
                hasUnsavedPluginChanges = false;

                HandleNewObject(defaultProcess);

                // Register all default plugin components after creating the new solution
                await AddDefaultComponents(progress, cancellationToken);

                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reloads the solution
        /// </summary>
        /// <param name="forceCloseWithoutPrompt">Should the reload force out any unsaved changes without warning the user</param>
        /// <returns>Whether a solution was reloaded</returns>
        public async Task<bool> ReloadSolutionAfterUpdatesAsync(IProgress<string> progress, CancellationToken cancellationToken, bool forceCloseWithoutPrompt = false)
        {
            var solutionFilePath = default(string);
            // Snapshot the staged and in-use packages before closing, because closing resets both
            // package managers and their lists would be gone.
            var pluginIdentities = PluginManager.PackagesIncludingStaged
                                              .ToArray();
            var dependencyIdentities = SolutionDependencyManager.PackagesIncludingStaged
                                                  .ToArray();

            try
            {
                // SaveFilePath runs inside CloseSolutionWithoutConfirmation, before
                // CurrentSolution is cleared. That is how the path of the solution being closed
                // reaches the updater and the reopen. The handler is detached in the finally block
                // so a later close cannot overwrite the local.
                SolutionClosed += SaveFilePath;

                // When forceCloseWithoutPrompt is set, the solution is saved without asking the
                // user, and the close is cancelled only if that save fails.
                CloseSolution(() =>
                {
                    if (forceCloseWithoutPrompt)
                        return SaveSolution();

                    var result = string.IsNullOrEmpty(CurrentSolution.FilePath)
                        ? PromptToSaveChangesWithOkCancel()
                        : PromptToSaveChangesWithYesNoCancel();
                    // Each branch passes unless its own button was pressed and the save then
                    // failed. Yes (file path set) or OK (no file path) close only if SaveSolution
                    // returns true, No closes without saving, and Cancel stops the reload.
                    return result != MessageBoxResult.Cancel && (result != MessageBoxResult.Yes || SaveSolution()) && (result != MessageBoxResult.OK || SaveSolution());
                }, out bool closeCancelled);

                if (closeCancelled)
                    return false;

                var (didUpdate, dataErrors) = await PluginUpdater.TryUpdateSolutionAsync(
                    solutionFilePath,
                    pluginIdentities,
                    dependencyIdentities,
                    Context,
                    ResolveInLoadContext,
                    progress,
                    DebugPluginPackage);

                if (!didUpdate)
                    DisplaySolutionDataErrors(dataErrors, "The solution was not updated as the following errors occurred while installing the package(s)");

                // The solution is reopened even when the update failed, so the user gets back the
                // solution as it was on disk after seeing the errors.
                await LoadAndOpenSolutionAsync(solutionFilePath, progress, cancellationToken);
                return didUpdate;
            }
            finally
            {
                SolutionClosed -= SaveFilePath;
            }

            void SaveFilePath(string name, string path)
            {
                solutionFilePath = path;
            }
        }

        /// <summary>
        /// Loads and opens a solution from a file
        /// </summary>
        /// <param name="solutionFilePath">The solution file path</param>
        public async Task LoadAndOpenSolutionAsync(string solutionFilePath, IProgress<string> progress, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(solutionFilePath))
            {
                solutionFilePath = PromptSolutionFilePath();

                if (solutionFilePath == null)
                    return;
            }

            CloseSolution(out bool closeCancelled);

            if (closeCancelled)
                return;

            var stopwatch = Stopwatch.StartNew();

            // The busy state is cleared in finally, so a failed or cancelled load does not leave
            // the UI stuck busy.
            UIHelpers.SetBusyState(true);
            Domain.Solution domainSolution;
            IEnumerable<SolutionReader.DataError> dataErrors;
            try
            {
                (domainSolution, dataErrors) = await LoadSolutionAsync(
                    solutionFilePath,
                    progress,
                    cancellationToken,
                    ShouldRestorePackagesWithBestMatch,
                    ShouldContinueWithWarnings);
            }
            finally
            {
                UIHelpers.SetBusyState(false);
            }

            // A null solution means the user declined at one of the prompts. Nothing is shown and
            // no solution stays open.
            if (domainSolution == null)
                return;

            if (dataErrors.Any())
                DisplaySolutionDataErrors(
                    dataErrors,
                    "The following error(s) have occurred while loading the solution");

            OpenSolution(domainSolution, solutionFilePath);

            stopwatch.Stop();

            DesignerAnalyticsSolutions.SolutionLoaded(DesignerAnalyticsClient.Log, stopwatch.Elapsed);
        }

        /// <summary>
        /// Loads a solution
        /// </summary>
        /// <param name="solutionFilePath">The solution file path</param>
        /// <param name="progress">The progress indicator to track solution loading</param>
        /// <param name="cancellationToken">The token to cancel loading the solution</param>
        /// <param name="shouldUpdateMissingPackagesToBestMatch">The function that determines whether the application should attempt a best match package update for missing packages</param>
        /// <param name="shouldContinueWithWarnings">The function that determines whether to continue the loading process if warnings are encountered while restoring packages</param>
        /// <exception cref="Exception">Thrown if there was a problem upgrading the solution to a newer version</exception>
        /// <returns>The domain solution</returns>
        public async Task<(Domain.Solution, IEnumerable<SolutionReader.DataError>)> LoadSolutionAsync(
            string solutionFilePath,
            IProgress<string> progress,
            CancellationToken cancellationToken,
            Func<PackageRestoreInfo, PackageRestoreInfo, IProgress<string>, bool> shouldUpdateMissingPackagesToBestMatch = null,
            Func<IEnumerable<string>, IProgress<string>, bool> shouldContinueWithWarnings = null)
        {
            var solutionMetadata = SolutionMetadata.Load(solutionFilePath);
            var solutionPackageInfoUpdater = new SolutionPackageInfoUpdater(solutionMetadata, Context);

            // An unsupported version cannot be opened by this build, so it aborts with an exception
            // rather than a prompt.
            if (solutionPackageInfoUpdater.SolutionUpdateScenario == SolutionUpdateScenario.UnsupportedVersion)
                throw new Exception("Unsupported solution version. Please update Beltaro.");

            SolutionPackageInfo updatedSolutionPackageInfo;
            if (solutionPackageInfoUpdater.SolutionUpdateScenario == SolutionUpdateScenario.UpdateRequired)
            {
                var solutionUpdateMessage =
                    await GetSolutionUpdateMessageAsync(
                        solutionPackageInfoUpdater.GetAllPackageUpdates(),
                        solutionMetadata.PackageInfo,
                        Context);

                var result = MessageBox.Show(solutionUpdateMessage, "Solution Update", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                // Declining the update returns (null, null), which the caller treats as an aborted
                // load.
                if (result != MessageBoxResult.OK)
                    return (null, null);

                updatedSolutionPackageInfo = solutionPackageInfoUpdater.GetUpdatedSolutionPackageInfo();
            }
            else
            {
                updatedSolutionPackageInfo = solutionMetadata.PackageInfo;
            }

            progress?.Report("Determining the correct versions of solution dependency packages to use...");

            var solutionDependencyPackagesRestoreInfo = await GetPackagesToUseAsync(
                updatedSolutionPackageInfo.Dependencies,
                Common.Sdk.Extensions.SolutionDependencyFeedExtensions.CreateSolutionDependencyFeed(Context, loggerCallback),
                cancellationToken);

            progress?.Report("Determining the correct versions of plugin packages to use...");

            var pluginPackagesRestoreInfo = await GetPackagesToUseAsync(
                updatedSolutionPackageInfo.Plugins,
                Common.Sdk.Extensions.PluginFeedExtensions.CreatePluginFeed(Context, DebugPluginPackage, loggerCallback),
                cancellationToken);

            // The best-match prompt is shown only when some package has no exact version on its
            // feed. A null callback accepts the best match silently.
            if (solutionDependencyPackagesRestoreInfo.HasAnyBestMatchUpdates || pluginPackagesRestoreInfo.HasAnyBestMatchUpdates)
            {
                if (shouldUpdateMissingPackagesToBestMatch != null && !shouldUpdateMissingPackagesToBestMatch(solutionDependencyPackagesRestoreInfo, pluginPackagesRestoreInfo, progress))
                    return (null, null);
            }

            var solutionDependencyPackagesResult = await RegisterExistingSolutionDependencies(
                solutionDependencyPackagesRestoreInfo.PackagesToRestore,
                progress,
                cancellationToken,
                allowWarnings: true);

            var pluginPackagesResult = await PluginManager.ResetAndUsePackagesAsync(
                pluginPackagesRestoreInfo.PackagesToRestore,
                progress,
                cancellationToken,
                allowWarnings: true);

            var warnings = solutionDependencyPackagesResult.Warnings.Concat(pluginPackagesResult.Warnings);
            // With no callback the warnings are accepted. A rejection resets both managers so no
            // restored packages remain for a solution that was not opened.
            if (warnings.Any() && shouldContinueWithWarnings != null && !shouldContinueWithWarnings(warnings, progress))
            {
                PluginManager.Reset();
                SolutionDependencyManager.Reset();
                return (null, null);
            }

            try
            {
                return await new SolutionReader(
                    solutionFilePath,
                    new SecretPersistence(Context),
                    PluginManager).LoadAsync(progress, cancellationToken);
            }
            catch
            {
                PluginManager.Reset();
                SolutionDependencyManager.Reset();
                throw;
            }
        }

        /// <summary>
        /// Opens a solution
        /// </summary>
        /// <param name="domainSolution">The domain solution</param>
        /// <param name="solutionFilePath">The solution file path</param>
        public void OpenSolution(Domain.Solution domainSolution, string solutionFilePath)
        {
            CurrentSolutionDirectory = Path.GetDirectoryName(solutionFilePath);
            ResetController(domainSolution, CurrentSolutionDirectory);

            hasUnsavedDomainChanges = false;
            hasUnsavedPluginChanges = false;
        }

        private static async Task<string> GetSolutionUpdateMessageAsync(IEnumerable<PackageUpdate> packageUpdates, SolutionPackageInfo currentPackages, IApplicationContext context)
        {
            var baseMessage = "This solution will be updated to the latest Beltaro version. Once you save any further changes, it can no longer be opened in older Beltaro versions.";
            if (!packageUpdates.Any())
                return baseMessage;

            packageUpdates = packageUpdates.OrderBy(x => x.PackageType)
                                           .ThenBy(x => x.PackageId);

            var pluginFeed = Common.Sdk.Extensions.PluginFeedExtensions.CreatePluginFeed(context, null, loggerCallback);
            var solutionDependencyFeed = Common.Sdk.Extensions.SolutionDependencyFeedExtensions.CreateSolutionDependencyFeed(context, loggerCallback);
            var isVNext = context.Info.IsVNext;

            // Create the package list in a separate, consolidated message to prevent multiple new lines
            var packageList = string.Empty;
            foreach (var update in packageUpdates)
            {
                var feed = update.PackageType == PackageType.Plugin ? (BeltaroFeed)pluginFeed : solutionDependencyFeed;
                var package = new NuGet.Packaging.Core.PackageIdentity(update.PackageId, isVNext ? update.VNextVersion : update.ReleaseVersion);
                var title = await feed.GetPackageTitleAsync(package, CancellationToken.None).ConfigureAwait(false);
                // The current version comes from the package info before the update.
                // GetCurrentPackageVersion throws if the package is not listed there.
                packageList += $"{Environment.NewLine}• {title} {GetCurrentPackageVersion(update, currentPackages)} -> {(isVNext ? update.VNextVersion : update.ReleaseVersion)}";
            }

            return baseMessage + Environment.NewLine + Environment.NewLine + "The following packages will also be updated:" + packageList;
        }

        private static NuGet.Versioning.NuGetVersion GetCurrentPackageVersion(PackageUpdate packageUpdate, SolutionPackageInfo currentPackages)
        {
            return (packageUpdate.PackageType == PackageType.Plugin ? currentPackages.Plugins : currentPackages.Dependencies)
                .First(x => x.Id.Equals(packageUpdate.PackageId, StringComparison.InvariantCultureIgnoreCase)).Version;
        }

        private void SubscribeToPropertyChanges()
        {
            validationSubscription = AllPropertyChanges.Subscribe(_ => validationThread.Validate());

            unsavedChangesSubscription = AllPropertyChanges.Subscribe(_ => hasUnsavedDomainChanges = true);

            testProjectChangesSubscription = AllPropertyChanges.Subscribe(RefreshTestExplorerItems);

            void RefreshTestExplorerItems(PropertyChangedEventArgsBase args)
            {
                switch (args.Owner)
                {
                    case Domain.Solution _:
                        CheckSolutionChangesToRefreshTestExplorer(args);
                        break;
                    // Only structural and type changes that affect tests are passed on to the test
                    // explorer. Other property changes on these owners are ignored.
                    case Domain.TestProject _:
                        CheckTestProjectChangesToRefreshTestExplorer(args);
                        break;
                    case Domain.Folder folder:
                        CheckFolderChangesToRefreshTestExplorer(args, folder);
                        break;
                    case Domain.Process process:
                        CheckProcessChangesToRefreshTestExplorer(args, process);
                        break;
                }
            }
        }

        private void CheckSolutionChangesToRefreshTestExplorer(PropertyChangedEventArgsBase args)
        {
            if (args.PropertyName == nameof(Domain.Solution.Items) && args.IsCollectionProperty)
            {
                var collectionChangedEventArgs = args.AsCollectionPropertyChangedEventArgs().EventArgs;
                if (TestProjectAddedOrRemoved(collectionChangedEventArgs))
                    RaiseTestExplorerItemsChangedEventForAddedOrRemovedItems(collectionChangedEventArgs);
            }

            bool TestProjectAddedOrRemoved(System.Collections.Specialized.NotifyCollectionChangedEventArgs collectionChangedEventArgs)
            {
                return collectionChangedEventArgs.Action switch
                {
                    System.Collections.Specialized.NotifyCollectionChangedAction.Add => collectionChangedEventArgs.NewItems.OfType<Domain.TestProject>().Any(),
                    System.Collections.Specialized.NotifyCollectionChangedAction.Remove => collectionChangedEventArgs.OldItems.OfType<Domain.TestProject>().Any(),
                    _ => false,
                };
            }
        }

        private void CheckTestProjectChangesToRefreshTestExplorer(PropertyChangedEventArgsBase args)
        {
            if (args.PropertyName == nameof(Domain.TestProject.Items) && args.IsCollectionProperty)
            {
                var collectionChangedEventArgs = args.AsCollectionPropertyChangedEventArgs().EventArgs;
                if (TestProcessAddedOrRemoved(collectionChangedEventArgs) || TestFolderAddedOrRemoved(collectionChangedEventArgs))
                {
                    CurrentSolution.TestProject.RaiseOnPropertyChangedForHasTests();
                    RaiseTestExplorerItemsChangedEventForAddedOrRemovedItems(collectionChangedEventArgs);
                }
            }
        }

        private void CheckFolderChangesToRefreshTestExplorer(PropertyChangedEventArgsBase args, Domain.Folder folder)
        {
            // Folder children are matched through the Solution.Items property name, which assumes
            // both types expose their children under the same name.
            if (args.PropertyName == nameof(Domain.Solution.Items) && args.IsCollectionProperty)
            {
                var collectionChangedEventArgs = args.AsCollectionPropertyChangedEventArgs().EventArgs;
                if (TestProcessAddedOrRemoved(collectionChangedEventArgs) || TestFolderAddedOrRemoved(collectionChangedEventArgs))
                {
                    RaiseOnPropertyChangedForTestProjectAndTestFolderParents(folder);
                    RaiseTestExplorerItemsChangedEventForAddedOrRemovedItems(collectionChangedEventArgs);
                }
            }
        }

        private void CheckProcessChangesToRefreshTestExplorer(PropertyChangedEventArgsBase args, Domain.Process process)
        {
            // Only processes inside the test project matter. Add is raised when the new type is
            // Test, and Remove only when the old type was Test.
            if (args.PropertyName == nameof(Domain.Process.ProcessType) && process.IsInTestProject())
            {
                // Update the test project tab description and property grid display name
                // on changes to any process or test type anywhere in the test project
                RaiseOnPropertyChangedForTestProjectAndTestFolderParents(process.Parent);

                var singlePropertyChangedEventArgs = args.AsSinglePropertyChangedEventArgs();
                var wasTestType = (Domain.ProcessType)singlePropertyChangedEventArgs.OldValue == Domain.ProcessType.Test;
                var isTestType = (Domain.ProcessType)singlePropertyChangedEventArgs.NewValue == Domain.ProcessType.Test;
                if (isTestType)
                    TestExplorerItemsChanged?.Invoke(TestExplorerUpdate.Add, process);
                else if (wasTestType)
                    TestExplorerItemsChanged?.Invoke(TestExplorerUpdate.Remove, process);
            }
        }

        private static bool TestProcessAddedOrRemoved(System.Collections.Specialized.NotifyCollectionChangedEventArgs collectionChangedEventArgs)
        {
            return collectionChangedEventArgs.Action switch
            {
                System.Collections.Specialized.NotifyCollectionChangedAction.Add => collectionChangedEventArgs.NewItems.OfType<Domain.Process>().Any(x => x.ProcessType == Domain.ProcessType.Test),
                System.Collections.Specialized.NotifyCollectionChangedAction.Remove => collectionChangedEventArgs.OldItems.OfType<Domain.Process>().Any(x => x.ProcessType == Domain.ProcessType.Test),
                _ => false,
            };
        }

        private static bool TestFolderAddedOrRemoved(System.Collections.Specialized.NotifyCollectionChangedEventArgs collectionChangedEventArgs)
        {
            return collectionChangedEventArgs.Action switch
            {
                System.Collections.Specialized.NotifyCollectionChangedAction.Add => collectionChangedEventArgs.NewItems.OfType<Domain.Folder>().Any(x => x.HasAnyTests()),
                System.Collections.Specialized.NotifyCollectionChangedAction.Remove => collectionChangedEventArgs.OldItems.OfType<Domain.Folder>().Any(x => x.HasAnyTests()),
                _ => false,
            };
        }

        private void RaiseOnPropertyChangedForTestProjectAndTestFolderParents(DomainItem itemContainer)
        {
            UIItem container = Get<Model.Folder>(itemContainer);
            // Walks up through Folder parents only. It stops at the first non-folder, such as the
            // test project or the solution.
            while (container is Model.Folder folder)
            {
                folder.RaiseOnPropertyChangedForHasTests();
                container = folder.Parent;
            }
        }

        private void RaiseTestExplorerItemsChangedEventForAddedOrRemovedItems(System.Collections.Specialized.NotifyCollectionChangedEventArgs collectionChangedEventArgs)
        {
            var updateType = collectionChangedEventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ? TestExplorerUpdate.Add : TestExplorerUpdate.Remove;
            // Only the first changed item is reported, even when a change adds or removes several
            // at once.
            DomainItem domainItem = updateType == TestExplorerUpdate.Add ? (DomainItem)collectionChangedEventArgs.NewItems[0] : (DomainItem)collectionChangedEventArgs.OldItems[0];

            TestExplorerItemsChanged?.Invoke(updateType, domainItem);
        }

        private void UnsubscribeFromPropertyChanges()
        {
            validationSubscription?.Dispose();
            validationSubscription = null;

            unsavedChangesSubscription?.Dispose();
            unsavedChangesSubscription = null;

            testProjectChangesSubscription?.Dispose();
            testProjectChangesSubscription = null;
        }

        private static bool ShouldRestorePackagesWithBestMatch(PackageRestoreInfo solutionDependencyPackagesRestoreInfo, PackageRestoreInfo pluginPackagesRestoreInfo, IProgress<string> progress)
        {
            bool ShowBestMatchDialogAndContinue(string message, bool canContinueOpening = true, bool includeBestMatchUpdatesText = true)
            {
                string bestMatchUpdatesText = includeBestMatchUpdatesText
                    ? $"{message}{Environment.NewLine}{Environment.NewLine}" + string.Join(Environment.NewLine,
                        solutionDependencyPackagesRestoreInfo.PackagesWithBestMatchUpdates.Concat(pluginPackagesRestoreInfo.PackagesWithBestMatchUpdates)
                                                             .OrderBy(p => p.PackageToRestore.Id)
                                                             .Select(p => $"• {p.PackageToRestore.Id}: {p.PackageToRestore.Version} -> {p.VersionToUse}"))
                    : message;

                // The progress display is hidden so the message box is not covered by it.
                progress?.Hide();

                var result = MessageBox.Show(
                    Application.Current.MainWindow,
                    bestMatchUpdatesText,
                    "Open Solution",
                    canContinueOpening ? MessageBoxButton.OKCancel : MessageBoxButton.OK,
                    canContinueOpening ? MessageBoxImage.Information : MessageBoxImage.Error);

                // A dialog that offers only OK reports false, so the caller aborts the load.
                return canContinueOpening && result == MessageBoxResult.OK;
            }

            // Upgrade plus downgrade mixes are checked first and always block opening.
            if (solutionDependencyPackagesRestoreInfo.HasBestMatchUpgradesAndDowngrades || pluginPackagesRestoreInfo.HasBestMatchUpgradesAndDowngrades)
                return ShowBestMatchDialogAndContinue(message: "The solution contains packages that were not found and can only be resolved by upgrading and/or downgrading to a best match. Solution cannot be opened.", canContinueOpening: false, includeBestMatchUpdatesText: false);

            if (solutionDependencyPackagesRestoreInfo.HasBestMatchDowngrades || pluginPackagesRestoreInfo.HasBestMatchDowngrades)
            {
                // Downgrades are allowed only when the configuration permits missing-package
                // updates. Otherwise the dialog just informs the user and opening stops.
                if (Common.Sdk.Configuration.AllowMissingPackageUpdates)
                    return ShowBestMatchDialogAndContinue(message: "The following packages were not found but can be resolved to an approximate best match:");
                else
                    return ShowBestMatchDialogAndContinue(message: "Solution contains packages that were not found and can only be resolved by downgrading to a best match. Solution cannot be opened.", canContinueOpening: false);
            }

            if (solutionDependencyPackagesRestoreInfo.HasBestMatchUpgrades || pluginPackagesRestoreInfo.HasBestMatchUpgrades)
                return ShowBestMatchDialogAndContinue(message: "The following packages were not found but can be resolved to an approximate best match:");

            // Returns false. The caller only calls this when best-match updates exist, so falling
            // through means none of the known cases matched.
            return default;
        }

        private static bool ShouldContinueWithWarnings(IEnumerable<string> warnings, IProgress<string> progress)
        {
            progress?.Hide();

            var warningString = Environment.NewLine + "• ";

            var result = MessageBox.Show($"The following warnings were issued while restoring packages:{warningString}{string.Join(warningString, warnings)}", "Open Solution", MessageBoxButton.OKCancel, MessageBoxImage.Information);

            return result == MessageBoxResult.OK;
        }

        private async Task<PackageRestoreInfo> GetPackagesToUseAsync(IEnumerable<NuGet.Packaging.Core.PackageIdentity> packages, BeltaroFeed packageFeed, CancellationToken cancellationToken)
        {
            var packagesToUpdate = new List<BestMatchPackage>();
            var packagesWithNoUpdateRequired = new List<BestMatchPackage>();

            bool containsUpgrades = false;
            bool containsDowngrades = false;

            foreach (var packageToUse in packages)
            {
                var packageVersions = await packageFeed.GetPackageVersionsAsync(packageToUse.Id, cancellationToken);

                // A package missing from the feed entirely keeps its requested version and is not
                // counted as an update. Restoring it may then fail and surface as a warning.
                if (!packageVersions.Any())
                {
                    packagesWithNoUpdateRequired.Add(new BestMatchPackage(packageToUse, packageToUse.Version));
                    continue;
                }

                // Only an exact version match counts as no update.
                var packageVersion = packageVersions.FirstOrDefault(pv => pv.Equals(packageToUse.Version));

                // SemanticVersion is a class, so the default is null and this is a null check for
                // a found match.
                if (packageVersion != default(NuGet.Versioning.SemanticVersion))
                {
                    packagesWithNoUpdateRequired.Add(new BestMatchPackage(packageToUse, packageVersion));
                    continue;
                }

                // The best match is always the highest version on the feed, never the nearest one.
                // For example, a request for 2.1.0 with 1.0.0 and 3.0.0 available gives 3.0.0, an
                // upgrade.
                var bestMatchVersion = packageVersions.Max();
                packagesToUpdate.Add(new BestMatchPackage(packageToUse, bestMatchVersion));

                // Only the numeric Version part is compared, so prerelease labels do not affect
                // whether a change is an upgrade or a downgrade. If they differ only in label, it
                // counts as an upgrade.
                if (bestMatchVersion.Version < packageToUse.Version.Version)
                    containsDowngrades = true;
                else
                    containsUpgrades = true;
            }

            return new PackageRestoreInfo(packagesToUpdate, packagesWithNoUpdateRequired, containsUpgrades, containsDowngrades);
        }

        /// <summary>
        /// Add all up-to-date required plugin components after loading/creating a solution
        /// </summary>
        private async Task AddDefaultComponents(IProgress<string> progress, CancellationToken cancellationToken)
        {
            try
            {
                await PluginManager.UseStandardPlugin(progress, cancellationToken);
                await PluginManager.UseUtilitiesPlugin(progress, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Swallow exception from cancelling
            }
            catch (Exception exception)
            {
                UIHelpers.ShowErrorMessageBox(exception);
            }
        }

        /// <summary>
        /// Add the required solution dependency packages after loading/creating a solution
        /// </summary>
        private Task<PackageRestoreResult> RegisterExistingSolutionDependencies(
            IEnumerable<NuGet.Packaging.Core.PackageIdentity> packages,
            IProgress<string> progress,
            CancellationToken cancellationToken,
            bool allowWarnings = false)
        {
            return SolutionDependencyRegistration.ForExistingSolutionAsync(
                SolutionDependencyManager, packages, progress, cancellationToken, allowWarnings);
        }

        /// <summary>
        /// Shows a message displaying errors that have occurred while performing operations with the given
        /// <paramref name="dataErrors"/>
        /// </summary>
        /// <param name="dataErrors">The data errors</param>
        /// <param name="message">The user friendly error message to display</param>
        private void DisplaySolutionDataErrors(IEnumerable<SolutionReader.DataError> dataErrors, string message)
        {
            var formattedMessage = new StringBuilder(message + ":" + Environment.NewLine + Environment.NewLine);

            foreach (var (entityPath, exception) in dataErrors)
            {
                formattedMessage.AppendLine($"{NamedItemUtilities.GetDisplayQualifiedPath(entityPath, "→")}:");
                formattedMessage.AppendLine($"{exception.Message}");
            }

#pragma warning disable CA1303 // Message is a compile time string, cannot be localised
            DesignerRaygunClient.Logger.Send(new Exception(formattedMessage.ToString()));
#pragma warning restore CA1303 // Message is a compile time string, cannot be localised

            UIHelpers.ShowErrorMessageBox(formattedMessage.ToString());
        }
        
        /// <summary>
        /// Prompts the user for a solution file path
        /// </summary>
        private string PromptSolutionFilePath()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog()
                         {
                             InitialDirectory = CurrentSolutionDirectory,
                             CheckFileExists = true,
                             Filter = DialogFilter,
                             Title = "Open Beltaro Solution"
                         };

            // Returns null on cancel, and LoadAndOpenSolutionAsync then stops without closing the
            // current solution.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
        
        /// <summary>
        /// Resets this controller
        /// </summary>
        /// <param name="solution">The solution to load into this controller</param>
        private void ResetController(Domain.Solution solution, string solutionDirectoryPath = null)
        {
            // Create the cache
            cache = new UIItemCache(this);

            // Create the UI solution
            CurrentSolution = new Model.Solution(solution, this) { DirectoryPath = solutionDirectoryPath };

            // Subscribe to broadcasting all changes that happen on to the allPropertyChanges channel
            allPropertyChangesBroadcastSubscription = solution.PropertyChanges.Subscribe(allPropertyChanges);

            // A new tracker per solution. CloseSolutionWithoutConfirmation unhooks and disposes
            // it, so the previous one must have been closed first.
            pluginTracker = new PluginTracker(PluginManager);
            pluginTracker.PluginUseChanged += PluginTracker_PluginUseChanged;
            pluginTracker.PopulateFromExisting(solution);

            // Create the undo controller
            undoController = new UndoController(EventAdapter.Create(solution.PropertyChanges).Merge<IUndoRedo>(PluginManager.PluginChanges));

            // Listen for collection changes that cause items to be removed from the solution, to reset the cache
            solution.PropertyChanges.OfType<CollectionPropertyChangedEventArgs>().Subscribe(UpdateCache);

            // Listen to changes in the solution
            SubscribeToPropertyChanges();

            // Post initial validation
            validationThread.Validate();

            // For a new solution FilePath is normally empty, so handlers receive an empty or null
            // path.
            SolutionOpened?.Invoke(CurrentSolution.FilePath);
        }

        private void PluginTracker_PluginUseChanged(NuGet.Packaging.Core.PackageIdentity packageIdentity, bool add)
        {
            PluginUseChanged?.Invoke(packageIdentity, add);
        }

        /// <summary>
        /// Updates the UI item cache if the collection change represents removal of items
        /// </summary>
        /// <param name="args">The event args</param>
        private void UpdateCache(CollectionPropertyChangedEventArgs args)
        {
            switch (args.EventArgs.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:

                    // Reset events usually carry no OldItems, so a Reset removes nothing from the
                    // cache here.
                    if (args.EventArgs.OldItems != null)
                    {
                        foreach (var item in args.EventArgs.OldItems.Cast<DomainItem>())
                        {
                            // Remove all descendant items first
                            foreach(var descendantItem in item.GetDescendantsOfType<DomainItem>())
                            {
                                // Descendants are removed before the item itself, so no cached
                                // child outlives its removed parent.
                                cache.Remove(descendantItem.Id);
                            }
                            cache.Remove(item.Id);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Saves the currently loaded solution
        /// </summary>
        /// <returns>Whether the solution was saved</returns>
        public bool SaveSolution()
        {
            if (!IsSolutionLoaded)
                return false;

            if (string.IsNullOrWhiteSpace(CurrentSolution.FilePath))
                return SaveSolutionAs();

            SaveSolution(CurrentSolution.DirectoryPath);
            return true;
        }

        /// <summary>
        /// Saves the currently loaded solution
        /// </summary>
        /// <returns>Whether the solution was saved</returns>
        public bool SaveSolutionAs()
        {
            if (!IsSolutionLoaded)
                return false;

            var wasSaved = false;
            var currentDirectory = CurrentSolutionDirectory;
            // Loops until an empty folder is chosen or the dialog is cancelled. The folder last
            // browsed is offered again after a rejected choice.
            while (!wasSaved)
            {
                var (showDialog, selectedPath) = ShowFolderBrowserDialog(currentDirectory);
                currentDirectory = selectedPath;

                if (!showDialog)
                    break;

                if (DestinationFolderIsEmpty(selectedPath))
                {
                    SaveSolutionAs(selectedPath);
                    // Only a folder that passed the emptiness check and was saved becomes the
                    // default directory.
                    CurrentSolutionDirectory = selectedPath; // only remember the directory if the user selected one that succeeded and didn't have to try again
                    wasSaved = true;
                }
            }

            return wasSaved;
        }

        /// <summary>
        /// Saves the currently loaded solution to the specified folder
        /// </summary>
        /// <param name="folderPath">The folder's file path in which to save the solution</param>
        public void SaveSolutionAs(string folderPath)
        {
            // If solution path has changed, reset the controller with the new solution directory path to handle the initialisation
            // of the assembly resolution context for local ("file://") referenced assemblies that depend on the solution directory path.
            if (CurrentSolution.DirectoryPath != folderPath)
            {
                // A solution that was never saved has no file path, so it is kept in place and
                // only gets a new DirectoryPath. A saved one is rebuilt in the new folder.
                if (!string.IsNullOrWhiteSpace(CurrentSolution.FilePath))
                {
                    // Copy current solution so that we retain all information necessary for a successful SaveSolution
                    var currentDomainSolutionCopy = (Domain.Solution)CurrentSolution.DomainItem.Copy();

                    // Close current solution but don't reset package managers so that we don't download any packages from the old solution again
                    CloseSolution(() => true, out bool _, resetPackageManagers: false);

                    // Rebuilding the controller with the new folder sets DirectoryPath on the new
                    // UI solution. Assembly resolution for locally referenced assemblies depends
                    // on that path.
                    ResetController(currentDomainSolutionCopy, folderPath);
                }

                CurrentSolution.DirectoryPath = folderPath;
            }

            SaveSolution(CurrentSolution.DirectoryPath);
        }

        /// <summary>
        /// Exports the currently loaded solution to a zip file and returns whether the export was successful
        /// </summary>
        /// <param name="filePath">The zip file path, leave null for a save file dialog to open</param>
        /// <returns>Whether the solution was exported</returns>
        public bool ExportSolution(string filePath = null)
        {
            // Ensure the solution is saved first
            if (!SaveSolution())
                return false;

            if (string.IsNullOrEmpty(filePath))
            {
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = "Export solution",
                    InitialDirectory = exportDirectory,
                    Filter = ExportFilter,
                    FileName = CurrentSolution.Name
                };

                if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
                {
                    filePath = saveFileDialog.FileName;
                    // Only a path chosen in the dialog updates the remembered export folder. A
                    // filePath passed in does not.
                    exportDirectory = Path.GetDirectoryName(saveFileDialog.FileName);
                }
            }

            if (!string.IsNullOrEmpty(filePath))
            {
                Persistence.Deployment.Compress(CurrentSolution.DirectoryPath, filePath);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes the currently loaded solution
        /// </summary>
        /// <param name="closeCancelled">Whether or not the solution close was cancelled due to unsaved changes</param>
        public void CloseSolution(out bool closeCancelled)
        {
            Func<bool> allowSolutionClose = () =>
            {
                if (!HasUnsavedChanges)
                    return true;

                var result = PromptToSaveChangesWithYesNoCancel();
                return result != MessageBoxResult.Cancel && (result != MessageBoxResult.Yes || SaveSolution());
            };

            CloseSolution(allowSolutionClose, out closeCancelled);
        }

        /// <summary>
        /// Performs an undo if possible
        /// </summary>
        public void Undo()
        {
            try
            {
                IsBusyWithUndoRedo = true;
                // The undo controller is null when no solution is loaded, so Undo does nothing
                // then. The busy flag is still reset in finally.
                undoController?.Undo();
            }
            finally
            {
                IsBusyWithUndoRedo = false;
            }
        }

        /// <summary>
        /// Performs a redo if possible
        /// </summary>
        public void Redo()
        {
            try
            {
                IsBusyWithUndoRedo = true;
                undoController?.Redo();
            }
            finally
            {
                IsBusyWithUndoRedo = false;
            }
        }

        /// <summary>
        /// Stops capturing undo events and rolls back any changes made within the transaction
        /// </summary>
        public void RollbackTransaction()
        {
            // No null check here. Calling these transaction methods with no solution loaded throws
            // NullReferenceException.
            undoController.RollbackTransaction();
        }

        /// <summary>
        /// Starts a new undo transaction
        /// </summary>
        public void StartTransaction(string displayName)
        {
            undoController.StartTransaction(displayName);
        }

        /// <summary>
        /// Stops the currently executing undo transaction
        /// </summary>
        public void StopTransaction()
        {
            undoController.StopTransaction();
        }

        /// <summary>
        /// Perform an action without triggering any undo events
        /// </summary>
        /// <param name="action">The action</param>
        public void Do(Action action)
        {
            undoController.Do(action);
        }

        /// <summary>
        /// Searches the current solution for the specified search text
        /// </summary>
        /// <param name="searchText">The search text to look for</param>
        public void SearchSolution(string searchText)
        {
            DesignerAnalyticsSolutions.SolutionSearched(DesignerAnalyticsClient.Log);

            var searcher = new SolutionSearcher(CurrentSolution.DomainItem);
            var results = searcher.Search(searchText);

            SearchComplete?.Invoke(results);
        }

        /// <summary>
        /// Finds references to the specified item and it's id
        /// </summary>
        /// <typeparam name="T">The type of domain item</typeparam>
        /// <param name="item">The UI item we are trying to identify references of</param>
        public void FindReferences<T>(Model.UIItem<T> item) where T : Domain.DomainItem
        {
            var referenceFinder = new Domain.ReferenceFinding.Items.ItemReferenceFinder(item.DomainItem);
            var referenceResults = referenceFinder.FindReferences();
            var path = item.QualifiedPath.GetDisplayQualifiedPath(".");

            FindReferencesComplete?.Invoke(path, referenceResults);
        }

        /// <summary>
        /// Finds references to a ProcessBaseParameter, particularly used for Return Values
        /// </summary>
        /// <param name="parameter">The ProcessBaseParameter we need to find references of, currently always the Return Value</param>
        public void FindParametersResultReferences(Model.ProcessBaseParameter parameter)
        {
            var referenceFinder = new Domain.ReferenceFinding.ParametersResults.ParametersResultFinder(parameter.ProcessBase.DomainItem, parameter.ReferenceId);
            var referenceResults = referenceFinder.FindReferences();
            var path = parameter.ProcessBase.DomainItem.QualifiedPath.GetDisplayQualifiedPath(".") + "." + parameter.Name;

            FindReferencesComplete?.Invoke(path, referenceResults);
        }

        /// <summary>
        /// Finds references to the specified plugin component
        /// </summary>
        /// <param name="itemDescriptor">The item descriptor of the plugin item to find references for</param>
        public void FindPluginComponentReferences(ItemDescriptor itemDescriptor)
        {
            var referenceFinder = new Domain.ReferenceFinding.Plugins.PluginComponentReferenceFinder(itemDescriptor, CurrentSolution.DomainItem);
            var referenceResults = referenceFinder.FindReferences();

            var displayName = itemDescriptor.GetDisplayName(new Domain.Extensions.ItemDescriptorExtensions.DisplayNameOptions(
                Domain.Extensions.ItemDescriptorExtensions.IncludePluginTitleOption.Always, false));

            FindReferencesComplete?.Invoke(displayName, referenceResults);
        }

        /// <summary>
        /// Finds references to the specified plugin
        /// </summary>
        /// <param name="pluginDescriptor">The plugin descriptor of the plugin to find references for</param>
        public void FindPluginReferences(PluginDescriptor pluginDescriptor)
        {
            var referenceFinder = new Domain.ReferenceFinding.Plugins.PluginReferenceFinder(pluginDescriptor, CurrentSolution.DomainItem);
            var referenceResults = referenceFinder.FindReferences();
            var displayName = pluginDescriptor.Title;

            FindReferencesComplete?.Invoke(displayName, referenceResults);
        }

        /// <summary>
        /// Handle actions when a new item is added to the solution
        /// </summary>
        public void HandleNewObject(UIItem newItem)
        {
            if (newItem is null)
                return;

            newItem.IsSelected = true;
            CurrentObject = newItem;
            NewObjectAdded?.Invoke(newItem);
        }
        
        /// <summary>
        /// Opens the editor to edit a custom type definition
        /// </summary>
        /// <param name="customType">The custom type</param>
        /// <param name="title">The title to show on the window</param>
        public void OpenCustomTypeEditor(Model.CustomType customType, string title = null)
        {
            if (IsDebugging)
                return;

            DesignerAnalyticsEditors.EditorOpened<CustomTypeEditor>(DesignerAnalyticsClient.Log, EditorOpenedAction.DoubleClick);
            CustomTypeBuild.Display(new CustomTypeViewModel(customType, this), title);
        }

        /// <summary>
        /// Opens the editor to edit a process parameter
        /// </summary>
        /// <param name="processBaseParameter">The process parameter to edit</param>
        public void OpenProcessParameterEditor(Model.ProcessBaseParameter processBaseParameter, string title)
        {
            if (IsDebugging)
                return;

            DesignerAnalyticsEditors.EditorOpened<ProcessParameterEditor>(DesignerAnalyticsClient.Log, EditorOpenedAction.DoubleClick);
            var viewModel = new Editors.ProcessParameterEditor.Models.PropertyViewModel(processBaseParameter);
            if (ProcessParameterDialog.Display(viewModel, title))
                processBaseParameter.TypeReference = viewModel.UpdatedTypeReference;
        }

        /// <summary>
        /// Shows a inactive tabs for process items dragging
        /// </summary>
        public void ShowInactiveProcessTabsForDragDrop()
        {
            IndicateInactiveProcessTabsForDragDrop?.Invoke();
        }

        /// <summary>
        /// Hide all inactive tabs for process items dragging
        /// </summary>
        public void RemoveDragDropIndicatorsFromProcessTabs()
        {
            RemoveProcessTabDragDropIndicators?.Invoke();
        }

        /// <summary>
        /// Runs tests for the selected item in the workspace test explorer
        /// </summary>
        public void RunTestsForSelectedItem(string selectedItemId)
        {
            TestRunRequestedForSelectedItem?.Invoke(selectedItemId);
        }

        private static bool DestinationFolderIsEmpty(string destinationFolderPath)
        {
            // Validate that the destination folder is empty so we don't accidentally delete anything by compiling the solution twice to the same location
            var dirInfo = new DirectoryInfo(destinationFolderPath);
            FileInfo[] filesInDestinationFolder = dirInfo.GetFiles();
            DirectoryInfo[] subdirectoriesInDestinationFolder = dirInfo.GetDirectories();

            // Any file or subfolder, including hidden ones, rejects the folder.
            if (filesInDestinationFolder.Any() || subdirectoriesInDestinationFolder.Any())
            {
                Application.Current.Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, "Select an empty folder or create a new one", "Save location not empty", MessageBoxButton.OK, MessageBoxImage.Error));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the open solution to the specified folder path
        /// </summary>
        /// <param name="folderPath">The folder path of the currently open solution</param>
        private void SaveSolution(string folderPath)
        {
            var stopwatch = Stopwatch.StartNew();

            var solutionWriter = new SolutionWriter(folderPath, new SecretPersistence(Context), PluginManager, SolutionDependencyManager, Context);
            solutionWriter.Save(CurrentSolution.DomainItem);

            stopwatch.Stop();

            DesignerAnalyticsSolutions.SolutionSaved(DesignerAnalyticsClient.Log, stopwatch.Elapsed);

            // The flags are cleared only after the writer succeeds. If it throws, the solution
            // stays marked unsaved.
            hasUnsavedDomainChanges = false;
            hasUnsavedPluginChanges = false;
        }

        /// <summary>
        /// Prompts the user to save their changes
        /// </summary>
        /// <returns>The message box result</returns>
        private MessageBoxResult PromptToSaveChangesWithYesNoCancel()
        {
            return MessageBox.Show(
                Application.Current.MainWindow,
                $"Do you want to save changes to {CurrentSolution.Name}?",
                "Save",
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question);
        }

        /// <summary>
        /// Prompts the user to save their changes
        /// </summary>
        /// <returns>The message box result</returns>
        private MessageBoxResult PromptToSaveChangesWithOkCancel()
        {
            return MessageBox.Show(
                Application.Current.MainWindow,
                $"Do you want to save changes to {CurrentSolution.Name}?",
                "Save",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question);
        }

        /// <summary>
        /// Handles any new object added event
        /// </summary>
        private void Commands_ItemAdded(object sender, UICommands.ItemAddedEventArgs e)
        {
            e.Item.IsExpanded = true;
            HandleNewObject(e.Item);
        }
        
        /// <summary>
        /// Sets the current items based on the specified context object
        /// </summary>
        /// <param name="context">The current UI context</param>
        private void SetCurrentItems(UIItem context)
        {
            if (context == null || CurrentSolution == null)
            {
                CurrentFolder = null;
                CurrentProcess = null;
                CurrentService = null;
                CurrentTestProject = null;
                return;
            }

            CurrentFolder = context is Model.Folder ? context as Model.Folder : context.GetParentOfType<Model.Folder>();
            CurrentProcess = context is Model.ProcessBase ? context as Model.ProcessBase : context.GetParentOfType<Model.ProcessBase>();
            CurrentService = context is Model.Service ? context as Model.Service : context.GetParentOfType<Model.Service>();
            CurrentTestProject = context is Model.TestProject ? context as Model.TestProject : context.GetParentOfType<Model.TestProject>();
        }

        /// <summary>
        /// Gets the cached UI item for the specified id, if it could not be found in the cache, tries to find it in the solution and refresh the cache
        /// </summary>
        /// <param name="id">The id of the item</param>
        /// <returns>The UI item or null</returns>
        private UIItem GetItemFromId(string id)
        {
            if (!IsSolutionLoaded)
                return null;

            // Linear scan of every descendant, so a miss costs a full walk of the solution.
            var domainItem = CurrentSolution.DomainItem.GetDescendants().FirstOrDefault(i => i.Id == id);

            if (domainItem == null)
                return null;

            if (domainItem is Domain.Process)
                return GetProcess(domainItem as Domain.Process);

            if (domainItem is Domain.Function)
                return GetFunction(domainItem as Domain.Function);

            return null;
        }

        /// <summary>
        /// Gets the UI process for the specified domain process
        /// </summary>
        /// <param name="process">The domain process</param>
        /// <returns>The UI process or null</returns>
        private Model.Process GetProcess(Domain.Process process)
        {
            var solution = process.GetSolution();

            if (solution != null)
            {
                var uiSolution = Get<Model.Solution>(solution);

                if (uiSolution == null)
                    return null;

                var processes = uiSolution.AllProcesses;

                if (processes == null)
                    return null;

                // SingleOrDefault throws if two UI processes share an id.
                return processes.SingleOrDefault(p => p.Id == process.Id);
            }

            return null;
        }

        /// <summary>
        /// Gets the UI function for the specified domain function
        /// </summary>
        /// <param name="function">The domain function</param>
        /// <returns>The UI function or null</returns>
        private Model.Function GetFunction(Domain.Function function)
        {
            // Find the parent process

            Domain.ProcessBase currentProcess = null;

            void GetParentProcesses(DomainItem domainItem)
            {
                if (domainItem is Domain.ProcessBase)
                    currentProcess = domainItem as Domain.ProcessBase;
            }

            // The last ProcessBase visited wins, so if parents are visited from the nearest
            // outward, it will be the outermost one.
            function.VisitParents(GetParentProcesses);

            if (currentProcess != null)
            {
                var uiProcess = Get<Model.ProcessBase>(currentProcess);

                if (uiProcess != null)
                    return uiProcess.AllFunctions.SingleOrDefault(f => f.Id == function.Id);
            }

            return null;
        }

        private void CloseSolution(Func<bool> allowSolutionClose, out bool closeCancelled, bool resetPackageManagers = true)
        {
            // With no solution loaded, close counts as done and not cancelled, so callers go on to
            // open or create.
            closeCancelled = false;
            if (!IsSolutionLoaded)
                return;

            // The callback may show prompts or save. A false result leaves the solution open and
            // reports the close as cancelled.
            closeCancelled = !allowSolutionClose.Invoke();
            if (closeCancelled)
                return;

            CloseSolutionWithoutConfirmation(resetPackageManagers);
        }

        private void CloseSolutionWithoutConfirmation(bool resetPackageManagers = true)
        {
            if (!IsSolutionLoaded)
                return;

            var name = CurrentSolution.Name;
            var path = CurrentSolution.FilePath;

            SolutionClosing?.Invoke(path);

            // CurrentSolution is cleared before CurrentObject. SetCurrentItems sees no solution
            // and resets every Current* item, and CurrentObjectChanged fires with null.
            CurrentSolution = null;
            CurrentObject = null;

            if (pluginTracker != null)
            {
                pluginTracker.PluginUseChanged -= PluginTracker_PluginUseChanged;
                pluginTracker.Dispose();
                pluginTracker = null;
            }

            undoController = null;
            cache.Clear();
            cache = null;

            allPropertyChangesBroadcastSubscription?.Dispose();
            allPropertyChangesBroadcastSubscription = null;

            // SolutionClosed fires before the property-change subscriptions are disposed and
            // before the package managers are reset. Handlers may still read package state at this
            // point, and ReloadSolutionAfterUpdatesAsync relies on it to capture the path.
            SolutionClosed?.Invoke(name, path);

            UnsubscribeFromPropertyChanges();

            // Only SaveSolutionAs skips this, to keep the loaded packages while it rebuilds the
            // controller for a new folder.
            if (resetPackageManagers)
            {
                PluginManager.Reset();
                SolutionDependencyManager.Reset();
            }
        }

        /// <summary>
        /// Validates the current solution
        /// </summary>
        private void ValidateSolution()
        {
            // No validation while debugging, and ValidationComplete does not fire.
            if (IsDebugging)
                return;

            try
            {
                // No need to validate if there is no loaded solution
                if (!IsSolutionLoaded)
                {
                    // With no solution loaded, a valid result with no record is reported, so stale
                    // errors are cleared.
                    TriggerValidationComplete(true, null);
                    return;
                }

                // Do the validation
                var validationResults = Validator.ValidateSolution(CurrentSolution.DomainItem);

                // Check if there were any problems on the top level and indicate an invalid solution
                // Don't care about warnings for this step
                if (validationResults.Any())
                    TriggerValidationComplete(false, new ComplexValidationRecord(CurrentSolution.DomainItem, validationResults));
                else
                    TriggerValidationComplete(true, null);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so ValidationComplete is not raised and the last
                // result stays shown.
                logger.Log(ex);
            }
        }

        /// <summary>
        /// Triggers the <see cref="ValidationComplete"/> event
        /// </summary>
        /// <param name="isValid">Whether the solution or item is valid</param>
        /// <param name="solutionValidationRecord">The validation record for the solution or item</param>
        private void TriggerValidationComplete(bool isValid, ComplexValidationRecord solutionValidationRecord)
        {
            ValidationComplete?.Invoke(isValid, solutionValidationRecord);
        }

        private static (bool, string) ShowFolderBrowserDialog(string currentDirectory)
        {
            // The dialog is marshalled to the UI thread and parented to the WPF main window
            // through a Windows Forms NativeWindow, so it is modal to that window.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var dialog = new System.Windows.Forms.FolderBrowserDialog()
                {
                    SelectedPath = currentDirectory,
                    Description = "Select an empty folder or create a new one",
                    UseDescriptionForTitle = true
                };

                var win32Window = new System.Windows.Forms.NativeWindow();
                win32Window.AssignHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);
                return dialog.ShowDialog(win32Window) == System.Windows.Forms.DialogResult.OK ? (true, dialog.SelectedPath) : (false, null);
            });
        }

        private static bool ResolveInLoadContext(AssemblyName assemblyName)
        {
            string[] excludedAssemblies = {
                typeof(CustomWindow).Assembly.GetName().Name,
                typeof(GongSolutions.Wpf.DragDrop.IDragSource).Assembly.GetName().Name,
                typeof(ICSharpCode.AvalonEdit.TextEditor).Assembly.GetName().Name
            };
            // These assemblies are shared with the designer UI and stay out of the package load
            // context. Everything else resolves inside it.
            return !excludedAssemblies.Contains(assemblyName.Name);
        }

        private class DefaultLongRunningTaskManager : LongRunningTaskManager
        {
            protected override Task HandleLongRunningTaskAsync(string componentName, Task longRunningTask)
            {
                // Blocks the caller until the task finishes, so without another manager,
                // long-running work runs synchronously.
                longRunningTask.Wait();
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Represents the method that handles a change of the current object
        /// </summary>
        public delegate void OnCurrentObjectChanged(UIItem currentObject);

        /// <summary>
        /// Represents the method that handles the completion of a find references search
        /// </summary>
        public delegate void OnFindReferencesComplete(string qualifiedPath, List<Domain.ReferenceFinding.ReferenceFindingResult> results);

        /// <summary>
        /// Represents the method that handles a new object being added
        /// </summary>
        public delegate void OnNewObjectAdded(UIItem newObject);

        /// <summary>
        /// Represents the method that handles a plugin being added or removed from use
        /// </summary>
        public delegate void OnPluginUseChanged(NuGet.Packaging.Core.PackageIdentity packageIdentity, bool add);

        /// <summary>
        /// Represents the method that hides the drag-drop indicators of the process tabs
        /// </summary>
        public delegate void OnRemoveDragDropIndicatorsFromProcessTabs();

        /// <summary>
        /// Represents the method that handles the completion of a search
        /// </summary>
        public delegate void OnSearchComplete(List<SearchResult> searchResults);

        /// <summary>
        /// Represents the method that shows the inactive process tabs for a drag-drop operation
        /// </summary>
        public delegate void OnShowInactiveProcessTabsForDragDrop();

        /// <summary>
        /// Represents the method that handles a solution being closed
        /// </summary>
        public delegate void OnSolutionClosed(string name, string path);

        /// <summary>
        /// Represents the method that handles a solution closing
        /// </summary>
        public delegate void OnSolutionClosing(string path);

        /// <summary>
        /// Represents the method that handles a solution being opened
        /// </summary>
        public delegate void OnSolutionOpened(string path);

        /// <summary>
        /// Represents the method that handles items being added to or removed from the test project
        /// </summary>
        public delegate void OnTestExplorerItemsChanged(TestExplorerUpdate update, DomainItem domainItem);

        /// <summary>
        /// Represents the method that runs the tests for the selected item
        /// </summary>
        public delegate Task OnTestRunRequestedForSelectedItem(string selectedItemId);

        /// <summary>
        /// Represents the method that handles the completion of a validation
        /// </summary>
        public delegate void OnValidationComplete(bool isValid, ComplexValidationRecord solutionValidationRecord);
    }
}
