/*
 * Defines the routed commands that create solution items (solution, folder, process, service,
 * custom type, test project) and import custom types, with handlers that decide when each command
 * is enabled. The creation commands open a ProgressWindow and first create a solution without a
 * default process if none exists. They then run a private creator that adds the item under the
 * current folder, else the current test project, else the solution, with some creators skipping
 * one of these targets. Each creator passes its new item to OnItemAdded, which selects it and
 * raises ItemAdded, and logs an analytics event. Other classes call the public
 * ExecuteNewSolution(Action), which creates a solution with a default process.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Editors.CustomTypeImportEditor;
using Lanmeno.IxnoTo.UI.Windows.ProgressWindow;
using CustomType = Lanmeno.IxnoTo.Api.Model.CustomType;
using Folder = Lanmeno.IxnoTo.Api.Model.Folder;
using Process = Lanmeno.IxnoTo.Api.Model.Process;
using Service = Lanmeno.IxnoTo.Api.Model.Service;
using TestProject = Lanmeno.IxnoTo.Api.Model.TestProject;
using UIItem = Lanmeno.IxnoTo.Api.Model.UIItem;

namespace Lanmeno.IxnoTo.UI.Commands
{
    public sealed class SolutionCommands
    {
        public static RoutedCommand NewSolution { get; } = new RoutedCommand();
        public static RoutedCommand NewFolder { get; } = new RoutedCommand();
        public static RoutedCommand NewProcess { get; } = new RoutedCommand();
        public static RoutedCommand NewService { get; } = new RoutedCommand();
        public static RoutedCommand NewCustomType { get; } = new RoutedCommand();
        public static RoutedCommand ImportCustomType { get; } = new RoutedCommand();
        public static RoutedCommand AddTestProject { get; } = new RoutedCommand();

        private readonly MainViewController controller;

        #region Events

        /// <summary>
        /// Raised after a new or imported item has been selected, carrying that item.
        /// </summary>
        public event EventHandler<ItemAddedEventArgs> ItemAdded;

        #endregion

        #region Constructors

        internal SolutionCommands(MainViewController controller)
        {
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
        }

        #endregion

        #region Command handlers

        public void CanExecuteNewSolution(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.IsDebugging;
        }

        public async void ExecuteNewSolution(object sender, ExecutedRoutedEventArgs e)
        {
            // Calls the public overload with no follow-up action; its errors are caught there, so
            // none escape this async void handler.
            await ExecuteNewSolution();
        }

        public async Task ExecuteNewSolution(Action solutionCreatedAction = null)
        {
            try
            {
                using (var progressWindow = new ProgressWindow())
                {
                    // Passes true so the new solution gets a default process; the creation helpers
                    // below pass false instead.
                    var solutionCreated = await controller.UIController.StartNewSolutionAsync(progressWindow.Progress, progressWindow.Token, true);
                    if (solutionCreated)
                    {
                        DesignerAnalyticsSolutions.SolutionCreated(DesignerAnalyticsClient.Log);
                        if (solutionCreatedAction != null)
                            progressWindow.Closed += (_, _) => solutionCreatedAction();
                    }
                }
            }
            catch (Exception ex)
            {
                // Creation failures are reported in a message box instead of being rethrown.
                UIHelpers.ShowErrorMessageBox(ex);
            }
        }

        public void CanExecuteNewEntityOnItemContainer(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs an existing solution or folder; unlike the creation handlers, it never creates
            // a solution first.
            e.CanExecute = !controller.IsDebugging && ((controller.UIController.CurrentSolution != null) || (controller.UIController.CurrentFolder != null));
        }

        public void CanExecuteNewEntity(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only debugging blocks this, because the creation handlers make a solution when none
            // exists.
            e.CanExecute = !controller.IsDebugging;
        }

        public async void ExecuteNewFolder(object sender, ExecutedRoutedEventArgs e)
        {
            using (var progressWindow = new ProgressWindow())
                await ExecuteNewSolutionIfNoneExists(progressWindow.Progress, progressWindow.Token, ExecuteNewFolder);
        }

        public async void ExecuteNewProcess(object sender, ExecutedRoutedEventArgs e)
        {
            using (var progressWindow = new ProgressWindow())
                await ExecuteNewSolutionIfNoneExists(progressWindow.Progress, progressWindow.Token, ExecuteNewProcess);
        }

        public async void ExecuteNewService(object sender, ExecutedRoutedEventArgs e)
        {
            // A service cannot be created without a descriptor in the command parameter.
            if (e.Parameter == null)
                throw new Exception("No service type specified.");

            var serviceDescriptor = e.Parameter as ItemDescriptor;
            using (var progressWindow = new ProgressWindow())
                await ExecuteNewSolutionIfNoneExists(progressWindow.Progress, progressWindow.Token, () => ExecuteNewService(serviceDescriptor));
        }

        public async void ExecuteNewCustomType(object sender, ExecutedRoutedEventArgs e)
        {
            using (var progressWindow = new ProgressWindow())
                await ExecuteNewSolutionIfNoneExists(progressWindow.Progress, progressWindow.Token, ExecuteNewCustomType);
        }

        public void ExecuteImportCustomType(object sender, ExecutedRoutedEventArgs e)
        {
            // Stops when the import dialog returns false.
            if (!CustomTypeImport.Display(out var importFile, out var namespacePrefix))
                return;

            Lanmeno.IxnoTo.Api.Model.CustomType[] importedCustomTypes = null;
            // The target is chosen in priority order: folder, then test project, then solution. If
            // none is current, the result stays null and nothing is added.
            if (controller.UIController.CurrentFolder != null)
                importedCustomTypes = controller.UIController.CurrentFolder.ImportCustomType(importFile, namespacePrefix);
            else if (controller.UIController.CurrentTestProject != null)
                importedCustomTypes = controller.UIController.CurrentTestProject.ImportCustomType(importFile, namespacePrefix);
            else if (controller.UIController.CurrentSolution != null)
                importedCustomTypes = controller.UIController.CurrentSolution.ImportCustomType(importFile, namespacePrefix);
                
            if ((importedCustomTypes != null) && importedCustomTypes.Any())
            {
                // Only the first imported type is selected and announced. Importing three types
                // raises ItemAdded once and logs one analytics event.
                OnItemAdded(importedCustomTypes[0]);
                DesignerAnalyticsSolutions.CustomTypeImported(DesignerAnalyticsClient.Log);
            }
        }

        public void CanExecuteAddTestProject(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when a solution exists without a test project, so the solution-creation
            // step in ExecuteAddTestProject is skipped here.
            e.CanExecute = (controller.UIController.CurrentSolution != null) && !controller.UIController.CurrentSolution.HasTestProject && !controller.IsDebugging;
        }

        public async void ExecuteAddTestProject(object sender, ExecutedRoutedEventArgs e)
        {
            // A using declaration keeps the progress window until the method returns, after the
            // awaited work ends.
            using var progressWindow = new ProgressWindow();
            await ExecuteNewSolutionIfNoneExists(progressWindow.Progress, progressWindow.Token, ExecuteAddTestProject);
        }

        #endregion

        #region Private methods

        private void OnItemAdded(UIItem item)
        {
            // The item is selected before the event is raised, so subscribers already see it as
            // selected.
            item.IsSelected = true;
            ItemAdded?.Invoke(this, new ItemAddedEventArgs(item));
        }

        private async Task ExecuteNewSolution(IProgress<string> progress, CancellationToken token, bool createDefaultProcess)
        {
            if (await controller.UIController.StartNewSolutionAsync(progress, token, createDefaultProcess))
                DesignerAnalyticsSolutions.SolutionCreated(DesignerAnalyticsClient.Log);
        }

        /// <summary>
        /// The action is skipped when creating the solution fails or is cancelled, because the
        /// actions reach CurrentSolution.
        /// </summary>
        private async Task ExecuteNewSolutionIfNoneExists(IProgress<string> progress, CancellationToken token, Action action)
        {
            if (controller.UIController.CurrentSolution == null)
                await ExecuteNewSolution(progress, token, createDefaultProcess: false);

            // Checks CurrentSolution again instead of the creation result, so the action also runs
            // when a solution appeared by any route.
            if (controller.UIController.CurrentSolution == null)
                return;

            action?.Invoke();
        }

        private void ExecuteNewProcess()
        {
            Process process;
            // The test-project branch adds to CurrentSolution.TestProject instead of
            // CurrentTestProject.
            if (controller.UIController.CurrentFolder != null)
                process = controller.UIController.CurrentFolder.AddProcess();
            else if (controller.UIController.CurrentTestProject != null)
                process = controller.UIController.CurrentSolution.TestProject.AddProcess();
            else
                process = controller.UIController.CurrentSolution.AddProcess();

            OnItemAdded(process);
            // Expanding the parent makes the new item visible in the tree.
            process.Parent.IsExpanded = true;
            DesignerAnalyticsSolutions.ProcessCreated(DesignerAnalyticsClient.Log);
        }

        private void ExecuteNewCustomType()
        {
            CustomType customType;
            // The target is folder, then test project, then solution, as in the import handler.
            if (controller.UIController.CurrentFolder != null)
                customType = controller.UIController.CurrentFolder.AddCustomType();
            else if (controller.UIController.CurrentTestProject != null)
                customType = controller.UIController.CurrentTestProject.AddCustomType();
            else
                customType = controller.UIController.CurrentSolution.AddCustomType();

            OnItemAdded(customType);
            customType.Parent.IsExpanded = true;
            DesignerAnalyticsSolutions.CustomTypeCreated(DesignerAnalyticsClient.Log);
        }

        private void ExecuteNewFolder()
        {
            Folder folder;
            if (controller.UIController.CurrentFolder != null)
                folder = controller.UIController.CurrentFolder.AddFolder();
            else if (controller.UIController.CurrentTestProject != null)
                folder = controller.UIController.CurrentSolution.TestProject.AddFolder();
            else
                folder = controller.UIController.CurrentSolution.AddFolder();

            OnItemAdded(folder);
            folder.Parent.IsExpanded = true;
            DesignerAnalyticsSolutions.FolderCreated(DesignerAnalyticsClient.Log);
        }

        private void ExecuteNewService(ItemDescriptor serviceDescriptor)
        {
            Service service;
            // Services have no test-project branch, so without a current folder they go straight
            // into the solution.
            if (controller.UIController.CurrentFolder != null)
                service = controller.UIController.CurrentFolder.AddService(serviceDescriptor);
            else
                service = controller.UIController.CurrentSolution.AddService(serviceDescriptor);

            OnItemAdded(service);
            // Unlike the other creators, this expands the new service itself rather than its
            // parent.
            service.IsExpanded = true;
            // The descriptor's full type name is passed to the analytics event along with the log.
            DesignerAnalyticsSolutions.ServiceCreated(DesignerAnalyticsClient.Log, serviceDescriptor.FullTypeName);
        }

        private void ExecuteAddTestProject()
        {
            // Needs no target choice because the test project is added directly to the solution.
            var testProject = controller.UIController.CurrentSolution.AddTestProject();
            OnItemAdded(testProject);
        }

        #endregion

        #region Event args

        /// <summary>
        /// Carries the item passed to OnItemAdded, which is already selected when handlers receive
        /// it.
        /// </summary>
        public class ItemAddedEventArgs : EventArgs
        {
            public ItemAddedEventArgs(UIItem item)
            {
                Item = item;
            }

            public UIItem Item { get; }
        }

        #endregion
    }
}
